/*
 * Uploads a hex file to a device bootloader over serial, one packet per hex-file row, as a state
 * machine advanced by a 1 ms DispatcherTimer on the UI thread. Each tick runs UploadFW once.
 * UploadFW sends a command through BldCommand, then polls until ReceivedBldReply or
 * ReceivedBldPacket stores the device status word and marks the reply received. Alternatively, a
 * 100 ms timeout timer sets bBldCmdTimeOuted. OpenHexFile must run before StartFWUpload, and
 * tbLog, pbarLog and btnBreakUpload must be assigned before the first tick. The states shared
 * between these paths are eReplyStatus, uiBldStatus and the timeout flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Threading;

using ZennoTec;
using JalraRen;

namespace JalraRen.TXP3500_1048G
{
    public partial class Bootloader_TXP3500_1048G
    {
        #region Constants
        /// <summary>
        /// Command codes, passed as uiBootControl to BldCommand.
        /// </summary>
        public const UInt16 BLD_JUMP_TO_BLD = 0x80;
        public const UInt16 BLD_BOOT_CONTROL = 0x4;
        public const UInt16 BLD_WRITE_PAGE = 0x2;
        public const UInt16 BLD_CLEAR_FLASH = 0x1;
        public const UInt16 BLD_READ_BOOT_STATUS = 0x0;

        /// <summary>
        /// Bits of the device status word. The states compare the whole word against exact values:
        /// for example, the jump step accepts 0x8001, 0x0005 or 0x0001, and the later steps accept
        /// only 0x0001.
        /// </summary>
        public const UInt16 BLD_STATUS_READY = 0x01;
        public const UInt16 BLD_STATUS_CRC_FAIL = 0x02;
        public const UInt16 BLD_STATUS_NO_APP = 0x04;
        public const UInt16 BLD_STATUS_ERASE_FAIL = 0x08;
        public const UInt16 BLD_STATUS_WRITE_FAIL = 0x10;
        public const UInt16 BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        public const UInt16 BLD_STATUS_APP_WORD = 0x8000;                                                                                         

        public const UInt16 BLD_BROADCAST_GLOBAL_ADDRESS = 255;

        public const UInt16 BLD_JMP_TO_BLD_KEY = 0x3355;
        public const UInt16 BLD_CLEAR_FLASH_KEY = 0xA55A;
        #endregion
        #region Enums
        /// <summary>
        /// Handshake for a single command. eNoReply means the next command may be sent.
        /// eWaitForReply is set by BldCommand. eReplyRxed is set by the receive methods. eTxError
        /// is set when transmission fails.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply = 0,
            eWaitForReply,
            eReplyRxed,
            eTxError
        }
        /// <summary>
        /// Upload steps, taken in declaration order from jumping to the bootloader through to
        /// finishing; eStateBreakUpload is entered only from the write step.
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
        }
        #endregion
        #region Properties
        public byte bDevAddr
        {
            get { return ( _bDevAddr ); }
            set { _bDevAddr = value; }
        }
        public byte bPacketSize
        {
            get { return ( _bPacketSize ); }
            set { _bPacketSize = value; }
        }
        public UInt16 bPageSize
        {
            get { return (_bPageSize); }
            set { _bPageSize = value; }

        }
        public bool bUploadEnabled
        {
            get { return (_bUploadEnabled); }
            set { _bUploadEnabled = value; }
        }
        public byte bFWrevMinor
        {
            get { return (_bFWrevMinor); }
            set { _bFWrevMinor = value; }
        }
        public byte bFWrevMajor
        {
            get { return (_bFWrevMajor); }
            set { _bFWrevMajor = value; }
        }
        public byte bFWrevBuild
        {
            get { return (_bFWrevBuild); }
            set { _bFWrevBuild = value; }
        }
        #endregion
        #region Private Global Variables
        byte _bDevAddr;
        /// <summary>
        /// Only when this is true does WaitForReply turn a pending wait into eReplyRxed.
        /// </summary>
        Boolean bMsgRxedSuccesfully;
        /// <summary>
        /// Status word taken big-endian from reply bytes 8 and 9; UploadFW compares it against the
        /// BLD_STATUS values.
        /// </summary>
        UInt16 uiBldStatus;
        private UInt16 _bPageSize = 1024;
        private byte _bPacketSize;
        private byte bBldMajorVer;
        private byte bBldMinorVer;
        private UInt16 uiLastPacketIdx;
        private bool _bUploadEnabled;
        private bool bBldCmdTimeOuted;
        /// <summary>
        /// Counts 100 ms timeout ticks against uiBldCmdTimeOut, which is also measured in ticks.
        /// </summary>
        private UInt16 uiBldCmdTimeOutTickCnt;
        private UInt16 uiBldCmdTimeOut;
        private const bool TMR_BLD_TIMEOUT_EN = true;       // Tick Counter Enable
        private const bool TMR_BLD_TIMEOUT_DIS = false;     // Tick Counter Disable
        /// <summary>
        /// Selects how ReceivedBldReply reads reply bytes 10 and 11. When true they are the
        /// bootloader major and minor versions; when false they are only a packet index and are not
        /// stored. The jump step sets it to false, and the info step sets it to true for the rest
        /// of the upload.
        /// </summary>
        private Boolean bStatusOnlyReply = true;
        private byte _bFWrevMinor;
        private byte _bFWrevMajor;
        private byte _bFWrevBuild;

        /// <summary>
        /// Whole hex file as a binary image; OpenHexFile reads the firmware revision from it.
        /// </summary>
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One entry per hex-file row; each row is sent as one flash packet, and the row count sets
        /// uiTotalPacketCount.
        /// </summary>
        public byte[][] baHexFileAsString;
        private eBldMsgStatus eReplyStatus;

        /// <summary>
        /// Index of the packet currently being written; it advances only after a READY reply.
        /// </summary>
        UInt16 uiPacketIdx;
        UInt16 uiTotalPacketCount;
        /// <summary>
        /// Failed attempts for the current packet; the third failure aborts the upload.
        /// </summary>
        UInt16 uiRepeatPacketCnt;
        UInt16 uiRepeatedPacketSum;
        /// <summary>
        /// Progress bar value when writing starts, truncated to a whole number; it is the base from
        /// which writing fills the bar to 100.
        /// </summary>
        UInt16 uiProgressVal;

        /// <summary>
        /// Static, so every instance of this class shares one upload state.
        /// </summary>
        private static eStateUpload eState;

        /// <summary>
        /// dtStart marks the start of the flash-erase wait, and dtInterval marks the last progress
        /// dot printed.
        /// </summary>
        DateTime dtStart;
        DateTime dtInterval;
        UInt16 uiTickCounter;
        #endregion
        #region Global Timers
        public DispatcherTimer tmrUpload;
        public DispatcherTimer tmrBldCmdTimeOut;
        #endregion
        #region Public Globals
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;
        public ulong hex_start_address;
        public bool hexformat_32bit;
        #endregion
        #region Constructor
        /// <summary>
        /// Each timer is started and then disabled, so it is wired up but stays idle until
        /// StartFWUpload enables both.
        /// </summary>
        public Bootloader_TXP3500_1048G()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();

            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1); // every 1ms(minimun msek we have) here we can fit this to any suitable value
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100); // every 100ms
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            bUploadEnabled = true;
        }
        #endregion
        /// <summary>
        /// Loads the hex file twice: as rows, one per flash packet, and as a binary image from
        /// which the firmware revision and date are read. Returns false, with a fixed message, only
        /// when the rows or the image cannot be read.
        /// </summary>
        public Boolean OpenHexFile(String filename, out String sAppInfo)
        {
            Byte[] baBuff;
            ZennoTec.BinaryFile binfile = new ZennoTec.BinaryFile();

            if (binfile.ReadHexFileAsAciiHexLines(filename, out baHexFileAsString) && binfile.ReadHexFileAsBin(filename, out baHexFileAsBinary, out hexformat_32bit, 0x00000000, (uint)0xFFFFFFFF))
            {
                // The revision bytes sit at offsets 5, 7 and 9 of the block read at this fixed
                // image address.
                baBuff = binfile.GetBytes(baHexFileAsBinary, ((uint)0x3f6410), 16, hexformat_32bit);
                bFWrevMajor = baBuff[5];
                bFWrevMinor = baBuff[7];
                bFWrevBuild = baBuff[9];
                // Date bytes are printed in hex with no padding, so 0x05 prints as "5" and 0x23 as
                // "23".
                sAppInfo =
                    "    Firmware Revision : " + bFWrevMajor.ToString() + ".".ToString() + bFWrevMinor.ToString() + ".".ToString() + bFWrevBuild.ToString() + Environment.NewLine +
                    "    Firmware Date      : " + baBuff[17].ToString("X") + ".".ToString() + baBuff[16].ToString("X") + ".".ToString() +
                    baBuff[14].ToString("X") + baBuff[15].ToString("X") + Environment.NewLine + Environment.NewLine;
                return (true);
            }
            sAppInfo = "No Application Info in hex file";
            return (false);
        }

        #region Upload Process
        /// <summary>
        /// Resets every counter and enables both timers, so the next upload tick sends the jump
        /// command. baHexFileAsString must already be loaded, or the row count read here throws.
        /// More than 65535 rows would wrap the UInt16 count.
        /// </summary>
        public Boolean StartFWUpload(Byte bAddress)
        {
            bDevAddr = bAddress;

            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;

            eReplyStatus = eBldMsgStatus.eNoReply;
            uiTotalPacketCount = (UInt16)baHexFileAsString.Length;

            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            return (true);
        }
        /// <summary>
        /// Disabling tmrUpload stops further ticks; the state is reset so a later StartFWUpload
        /// begins from the jump step.
        /// </summary>
        public Boolean BreakUpload()
        {
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;

            UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return (true);
        }

        /// <summary>
        /// The timer is stopped while UploadFW runs, so no tick starts before this one finishes,
        /// including during its Thread.Sleep calls.
        /// </summary>
        private void tmrUpload_Tick(object sender, EventArgs e)
        {     
            tmrUpload.Stop();
            
            if ( !UploadFW())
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
            // Restarted only when the step succeeded and the upload is not finished; a false
            // result leaves the timer off and ends the upload.
            tmrUpload.Start();
        }
        /// <summary>
        /// Runs one step per call and returns false to abort. In most states the work depends on
        /// eReplyStatus: with no reply yet it sends the command, while waiting it checks for a
        /// timeout, and with a reply received it checks uiBldStatus and moves on.
        /// </summary>
        public Boolean UploadFW()
        {

            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            pbarLog.Value = 0;
                            btnBreakUpload.IsEnabled = false;

                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Stops any leftover timeout before sending; BldCommand restarts it at
                            // 1000 ms once the command has gone out.
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            // The jump reply carries only status, so bytes 10 and 11 must not
                            // overwrite the version fields.
                            bStatusOnlyReply = false;
                            UpdateStatusLog("Jumping to bootloader...", 0);
                            if (JumpToBld() == false)
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return (false);
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return (false);
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // Any status outside these three exact values aborts, including a
                            // READY word with another bit set.
                            if (uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) ||
                                uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY) ||
                                uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateGetBldInfo;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                // Blocks the dispatcher thread for 3 s before the next tick sends
                                // the info request, so the log and progress bar do not repaint
                                // during this time.
                                Thread.Sleep(3000);
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return (false);
                            }
                        }

                        break;
                    }
                case eStateUpload.eStateGetBldInfo:
                    {
                        // Set on every tick in this state, so the info reply is decoded as
                        // bootloader version bytes.
                        bStatusOnlyReply = true;
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Reading bootloader info...", 0);
                            // Success is logged as soon as the request is sent; the result of the
                            // reply is logged separately below.
                            if (GetBldStatusAndInfo() == false)
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return (false);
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
                                return (false);
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // Only a status of exactly READY is accepted here.
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer.ToString() + "." + bBldMinorVer.ToString(), 1);
                                UpdateStatusLog("   Packet Size : " + bPacketSize.ToString() + " bytes ", 1);
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateClearFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                pbarLog.Value = (pbarLog.Value + 0.5);
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return (false);
                            }
                        }


                        break;
                    }
                case eStateUpload.eStateClearFlash:
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                            if (ClearFlash() == false)
                            {
                                // A failed send aborts without a failure line in the log.
                                return (false);
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return (false);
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

                                // Starts the erase wait; the clearing state measures its 12 s
                                // pause and its one-second dots from these times.
                                uiTickCounter = 0;
                                dtStart = DateTime.Now;
                                dtInterval = DateTime.Now;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return (false);
                            }
                        }
                        break;
                    }
                // For the first 12 s no command is sent. Each second prints a dot and adds 0.5 to
                // the progress bar, so about 12 dots and 6 points are added before the status
                // query.
                case eStateUpload.eStateClearingFlash:
                    {
                        if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                        {
                            UpdateStatusLog(".", 0);
                            pbarLog.Value = (pbarLog.Value + 0.5);
                            dtInterval = DateTime.Now;
                        }
                        uiTickCounter++;

                        // After the pause, the status query follows the same send, wait and check
                        // pattern as the other states, while the dots keep coming until a reply
                        // arrives.
                        if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(12000))
                        {
                            if (eReplyStatus == eBldMsgStatus.eNoReply)
                            {
                                if (GetBldStatusAndInfo() == false)
                                {
                                    UpdateStatusLog(Messages.sStatusFail, 1);
                                    return (false);
                                }
                            }
                            else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                            {
                                if (bBldCmdTimeOuted)
                                {
                                    BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                    UpdateStatusLog(Messages.sStatusFail, 1);
                                    return (false);
                                }
                            }
                            else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                            {

                                if (uiBldStatus == BLD_STATUS_READY)
                                {
                                    UpdateStatusLog(Messages.sStatusSucces, 1);
                                    eState = eStateUpload.eStateWriteFlash;
                                    eReplyStatus = eBldMsgStatus.eNoReply;
                                    btnBreakUpload.IsEnabled = true;
                                    // For example, if the bar stands at 7.5, writing starts from
                                    // 7.
                                    uiProgressVal = (UInt16)pbarLog.Value;
                                }
                                else
                                {
                                    UpdateStatusLog(Messages.sStatusFail, 1);
                                    return (false);
                                }
                            }
                        }
                        break;
                    }
                case eStateUpload.eStateWriteFlash:
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Packet " + uiPacketIdx.ToString() + "...", 0);
                            // A failed send counts as a failed attempt and leaves eNoReply set, so
                            // the next tick sends the same packet again. The third failure aborts
                            // the upload.
                            if (WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]) == false)
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                uiRepeatPacketCnt++;
                                if (uiRepeatPacketCnt > 2)
                                {
                                    return (false);
                                }
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            // A timed-out packet counts as a failed attempt and is resent on the
                            // next tick, unless this was its third failure.
                            if (bBldCmdTimeOuted)
                            {
                                uiRepeatPacketCnt++;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                if (uiRepeatPacketCnt > 2)
                                {
                                    return (false);
                                }
                                else
                                {
                                    BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                    UpdateStatusLog(Messages.sStatusFail, 1);
                                }
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            // The index advances before the status is checked; a CRC failure steps
                            // it back so that the same packet is resent.
                            uiPacketIdx++;

                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                // Retries of the packet just written are added to the total logged
                                // at the end, then the count restarts for the next packet.
                                uiRepeatedPacketSum += uiRepeatPacketCnt;
                                uiRepeatPacketCnt = 0;
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                            }
                            else if (uiBldStatus == BLD_STATUS_CRC_FAIL)
                            {
                                uiPacketIdx--;
                                uiRepeatPacketCnt++;
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                if (uiRepeatPacketCnt > 2)
                                {
                                    return (false);
                                }
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return (false);
                            }
                            // Spreads the rest of the bar over the packets. For example, with a
                            // base of 7, 101 rows and index 50, the value is 7 + 50 × 93 / 100 =
                            // 53.5; index 100 gives exactly 100.
                            pbarLog.Value = (uiProgressVal + (double)uiPacketIdx * (100 - uiProgressVal) / (uiTotalPacketCount - 1.0));
                            eReplyStatus = eBldMsgStatus.eNoReply;
                        }
                        // Checked on every tick of this state, so clearing bUploadEnabled stops
                        // the upload after the current packet step.
                        if (bUploadEnabled == false)
                        {
                            eState = eStateUpload.eStateBreakUpload;
                            return (true);
                        }
                        // Writing ends when the index reaches the last row, so rows 0 up to count
                        // − 2 are sent; with 101 rows, packets 0 to 99 are written.
                        if (uiPacketIdx == (uiTotalPacketCount - 1))
                        {
                            UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum.ToString(), 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            eState = eStateUpload.eStateJumpToApp;
                        }
                        break;
                    }
                case eStateUpload.eStateJumpToApp:
                    {
                        // Sleeps 100 ms on every tick in this state, including each tick spent
                        // waiting for the reply.
                        Thread.Sleep(100);
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Jumping to application...", 0);
                            if (JumpToApp() == false)
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return (false);
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return (false);
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateUploadFinished;
                                UpdateStatusLog("Uploading has been done succesfully!", 1);
                                btnBreakUpload.IsEnabled = true;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return (false);
                            }
                        }
                        break;
                    }
                // tmrUpload_Tick stops the timer once the state is finished, so this reset runs
                // only if UploadFW is called again afterwards.
                case eStateUpload.eStateUploadFinished:
                    {
                        eState = eStateUpload.eStateJumpToBld;
                        break;
                    }
                case eStateUpload.eStateBreakUpload:
                    {
                        // Returning false also makes tmrUpload_Tick log its failure line.
                        UpdateStatusLog("Uploading has been interrupted by user!", 1);
                        return (false);
                    }
            }

            return (true);
        }

        /// <summary>
        /// When a reply has been flagged as received during a wait, this moves eReplyStatus to
        /// eReplyRxed. In every other case, including eNoReply and eReplyRxed, it forces the status
        /// to eWaitForReply. It returns the resulting enum value as a byte (0–3).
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

            return (byte)(eReplyStatus);
        }
        #endregion
        #region Chip Specific Commands
        /// <summary>
        /// Sends one command only when none is pending. The state is marked as waiting before
        /// transmitting, so the receive methods accept the answer. A successful send arms a 1000 ms
        /// timeout; a failed send sets eTxError and returns false.
        /// </summary>
        public Boolean BldCommand(UInt16 uiBootControl, UInt16 uiPacketNumber, Byte[] baPacketData)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                if (SerialCom_TXP3500_1048G.TxMsg_WriteBootloader(bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true) == true)
                {
                    BldTimeout(TMR_BLD_TIMEOUT_EN, (1000));
                    return (true);
                }
                else
                {
                    eReplyStatus = eBldMsgStatus.eTxError;
                    return (false);
                }
            }
            else
            {
                // A call made while a command is pending sends nothing and returns false.
                eReplyStatus = (eBldMsgStatus)WaitForReply();
                return (false);
            }
        }
        public Boolean JumpToApp()
        {
            return (BldCommand(BLD_JUMP_TO_BLD,
                 0,new byte[0]));
        }
        public Boolean JumpToBld()
        {
            return (BldCommand(BLD_JUMP_TO_BLD,
                 0,new byte[0]));
        }
        public Boolean GetBldStatusAndInfo()
        {
            return (BldCommand(BLD_BOOT_CONTROL,
                 0, new byte[0]));
        }

        /// <summary>
        /// Accepts a reply only while a command is pending and returns false otherwise. The reply
        /// must hold at least 12 bytes. For example, bytes 8–9 of 0x80, 0x01 give the status
        /// 0x8001.
        /// </summary>
        public Boolean ReceivedBldReply(Byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);

                // The packet index in bytes 10–11 is read but not stored; only the status word and
                // the reply state change here.
                if (bStatusOnlyReply == false)
                {
                    UInt16 uiLocalPacketIdx = (UInt16)((baRxData[10] << 8) + baRxData[11]);
                    UInt16 uiDataOffset = uiLastPacketIdx;
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return (true);
                }
                else
                {
                    bBldMajorVer = baRxData[10];
                    bBldMinorVer = baRxData[11];
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return (true);
                }
            }
            return (false);
        }
        /// <summary>
        /// Same acceptance rule as ReceivedBldReply, but it ignores bStatusOnlyReply and never
        /// touches the version fields.
        /// </summary>
        public Boolean ReceivedBldPacket(Byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                // The top bit of byte 10 is masked off, so the index can be at most 0x7FFF.
                UInt16 uiLocalPacketIdx = (UInt16)(((baRxData[10] & 0x7F) << 8) + baRxData[11]);
                UInt16 uiDataOffset = uiLastPacketIdx;
                eReplyStatus = eBldMsgStatus.eReplyRxed;
                return (true);
            }
            return (false);
        }

        public Boolean ClearFlash()
        {
            return (BldCommand(BLD_CLEAR_FLASH, 0, new byte[0]));
        }
        public Boolean WriteDataToFlash(UInt16 uiPacketNumber, Byte[] baPacketData)
        {
            return (BldCommand(BLD_WRITE_PAGE, uiPacketNumber, baPacketData));
        }
        /// <summary>
        /// MSB-first CRC-8 with polynomial 0x07, a start value of 0 and no final XOR, taken over
        /// the first datalength bytes. A length of zero returns 0. For example, the single byte
        /// 0x01 shifts left seven times to 0x80, and the eighth shift gives 0x100 ^ 0x07, masked to
        /// 0x07.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int crc = 0;
            for (int i = 0; i < datalength; i++)
            {
                crc ^= data[i] & 0xff;
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc <<= 1;
                        crc ^= (0x07);
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
                // During the bit loop the value can grow past 8 bits; masking after each byte
                // keeps the result in 0–255.
                crc &= 0xff;
            }
            return (crc);
        }
        /// <summary>
        /// MSB-first CRC-16 with polynomial 0x1021, a start value of 0xFFFF and no final XOR
        /// (CCITT-FALSE); the ASCII bytes "123456789" give 0x29B1.
        /// </summary>
        public UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 crc = 0xFFFF;
            for (int i = 0; i < datalength; i++)
            {
                crc ^= (UInt16)((data[i] & 0xff) << 8);
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        // The shift on a UInt16 drops the bit that has just left the top, so no
                        // masking is needed.
                        crc <<= 1;
                        crc ^= (0x1021);
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }

            return (crc);
        }
        #endregion
        #region Additional Methods
        /// <summary>
        /// Only a new_line of 1 ends the line, so a step message such as "Jumping to bootloader..."
        /// and the following success or failure text appear on the same log line.
        /// </summary>
        public void UpdateStatusLog(String text, byte new_line)
        {

            if (new_line == 1)
            {
                text += Environment.NewLine;
            }
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
            
        }
        /// <summary>
        /// Invokes an empty delegate at ApplicationIdle priority and blocks until it runs, which
        /// lets all queued work of higher priority run first.
        /// </summary>
        public static void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate { }));
        }
        #endregion
        #region Command-Timeout
        private void BldTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable == true)
            {
                // Converts milliseconds to 100 ms timer ticks, so 1000 gives a limit of 10.
                // Interval.Milliseconds is only the milliseconds part of the interval, so an
                // interval of a whole number of seconds would make this divide by zero.
                uiBldCmdTimeOut = (UInt16)(uiTimeOut1Ms / System.Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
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
        /// Counts ticks while a command is pending; UploadFW sees the flag on its next tick.
        /// </summary>
        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            uiBldCmdTimeOutTickCnt++;
            // With a limit of 10, the flag is set on the 11th tick, about 1.1 s after the send.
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
