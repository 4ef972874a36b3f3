/*
 * Uploads new firmware to a device's bootloader over a serial link, run as a state machine that
 * advances one step per tick of tmrUpload. OpenHexFile must run first: it fills the packet arrays
 * and reads the firmware revision from the image. StartFWUpload then resets the counters and
 * enables the timers, and every tick calls UploadFW. Each state sends one command through
 * BldCommand, which moves eReplyStatus from eNoReply to eWaitForReply. Later ticks poll until
 * ReceivedBldReply or ReceivedBldPacket stores the status word and marks the reply received, or
 * until tmrBldCmdTimeOut sets bBldCmdTimeOuted. The order is jump to bootloader, read info, clear
 * flash, wait, write packets, jump to application. The caller must assign tbLog, pbarLog and
 * btnBreakUpload before starting, because the steps write progress and log text to them.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using System.Windows.Controls;
using System.IO;
using System.Windows;

namespace JalraRen.TCP3500_1048S368G
{
    public class Bootloader_TCP3500_1048S368G
    {
        /// <summary>
        /// Whole image as returned by BinaryFile.ReadBinaryFile; it is used here only to read the
        /// application info block.
        /// </summary>
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One byte array per packet; the write state sends these in index order, and their count
        /// becomes uiTotalPacketCount.
        /// </summary>
        public byte[][] baHexFileAsString;

        public byte bDevAddr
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

        byte _bDevAddr = 0;
        bool bMsgRxedSuccesfully = false;
        /// <summary>
        /// Status word from the last reply, taken big-endian from reply bytes 0 and 1.
        /// </summary>
        ushort uiBldStatus = 0;
        byte _bPacketSize = 0;
        ushort _bPageSize = 1024;

        public ulong hex_start_address = 0;
        public bool hexformat_32bit = false;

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

        byte bBldMajorVer = 0;
        byte bBldMinorVer = 0;
        ushort uiLastPacketIdx = 0;
        /// <summary>
        /// Chooses how ReceivedBldReply reads a reply: when true, byte 5 holds the bootloader
        /// version nibbles; when false, bytes 4 and 5 hold a packet index.
        /// </summary>
        bool bStatusOnlyReply = true;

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

        bool _bUploadEnabled = false;

        DateTime dtStart;
        /// <summary>
        /// dtStart times the fixed wait after the clear command; dtInterval paces the one-second
        /// progress dots.
        /// </summary>
        DateTime dtInterval;
        ushort uiTickCounter;
        /// <summary>
        /// Set by the timeout tick when a reply has taken too long; the states read it only while
        /// eReplyStatus is eWaitForReply.
        /// </summary>
        bool bBldCmdTimeOuted = false;
        ushort uiBldCmdTimeOutTickCnt = 0;
        ushort uiBldCmdTimeOut = 0;

        /** Controll Words **/
        /** Jump to bootloader **/
        public const ushort BLD_JUMP_TO_BLD = 1 << 15;
        /** Jump to application **/
        public const ushort BLD_JUMP_TO_APP = 1 << 14;
        /** Clear all flash memory except bootloader section **/
        public const ushort BLD_CLEAR_FLASH = 1 << 0;
        /** Read bootloader status **/
        public const ushort BLD_READ_BOOT_STATUS = 0;

        /** Bootloader status **/
        public const ushort BLD_STATUS_READY = 1 << 0;//Flah clearing/Flash writing OK
        /// <summary>
        /// The state machine compares uiBldStatus with these bits using ==, so any extra bit makes
        /// a reply count as failed, except the READY combinations accepted after the jump to
        /// bootloader.
        /// </summary>
        public const ushort BLD_STATUS_CRC_FAIL = 1 << 1; //Packet CRC fail
        public const ushort BLD_STATUS_NO_APP = 1 << 2; //App section has no code
        public const ushort BLD_STATUS_ERASE_FAIL = 1 << 3; //Cleraing flash fail
        public const ushort BLD_STATUS_WRITE_FAIL = 1 << 4; //Flash writing fail
        public const ushort BLD_STATUS_APP_WORD = 1 << 15;//App word available

        byte _bFWrevMinor = 0;
        byte _bFWrevMajor = 0;


        ushort uiPacketIdx = 0;
        ushort uiTotalPacketCount = 0;
        ushort uiRepeatPacketCnt = 0;
        ushort uiRepeatedPacketSum = 0;

        public DispatcherTimer tmrUpload;
        public DispatcherTimer tmrBldCmdTimeOut;

        const bool TMR_BLD_TIMEOUT_EN = true;
        const bool TMR_BLD_TIMEOUT_DIS = false;

        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;
        ushort uiProgressVal = 0;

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

        public enum eBldMsgStatus
        {
            eNoReply,
            eWaitForReply,
            eReplyRxed,
            eTxError
        }
        /// <summary>
        /// Handshake state shared between sending and receiving: eNoReply means the current step
        /// still has to send, eWaitForReply means a command is out, and eReplyRxed means
        /// uiBldStatus holds a fresh answer.
        /// </summary>
        eBldMsgStatus eReplyStatus;

        enum eStateUpload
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
        /// Because this field is static, every instance of the class shares one upload state.
        /// </summary>
        static eStateUpload eState;


        /// <summary>
        /// Both timers are created idle: Start followed by IsEnabled = false leaves them stopped
        /// until StartFWUpload enables them.
        /// </summary>
        public Bootloader_TCP3500_1048S368G()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();

            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            // A 1 ms interval asks for ticks as fast as the dispatcher will run them, so the pace
            // of the upload depends mostly on the device's replies.
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // Timeouts are counted in 100 ms ticks; BldTimeout converts milliseconds into this
            // tick count.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            bUploadEnabled = true;
        }


        /// <summary>
        /// Open file and returns string with hex firmware informations from fw file..
        /// </summary>
        /// <param name="filename">Path to hex file with new FW</param>
        /// <param name="sAppInfo">String with firmware info</param>
        /// <returns>bool</returns>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            byte[] baAppInfoTemp;
            BinaryFile bFile = new BinaryFile();

            // The packet list must load; if it does not, nothing else is read and the info string
            // says there is no application info.
            if (bFile.ReadBinaryFileAsText(filename, out baHexFileAsString))
            {
                bFile.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit);
                // Reads 16 bytes at a fixed address of the image; byte 1 is the major revision and
                // byte 3 the minor revision.
                baAppInfoTemp = bFile.GetBytes(baHexFileAsBinary, 0x3F5FEE, 16, hexformat_32bit);

                bFWrevMajor = baAppInfoTemp[1];
                bFWrevMinor = baAppInfoTemp[3];
                // The date is printed from bytes 9 and 8, separated by dots, then bytes 6 and 7
                // run together, each as hex with no padding.
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + Environment.NewLine +
                    "    Firmware Date      : " + baAppInfoTemp[9].ToString("X") + "." + baAppInfoTemp[8].ToString("X") + "."
                    + baAppInfoTemp[6].ToString("X") + baAppInfoTemp[7].ToString("X") + Environment.NewLine +
                    Environment.NewLine;
                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }


        /// <summary>
        /// Starts firmware upload. Sets timer and states for state machine.
        /// </summary>
        /// <param name="bAddress"></param>
        /// <returns></returns>
        public bool StartFWUpload(byte bAddress)
        {
            // Needs baHexFileAsString from a successful OpenHexFile, because its length sets the
            // packet count. The UI fields must also be set, since the first step writes to them.
            bDevAddr = bAddress;
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            // Starting from eNoReply makes the first tick send the jump command instead of waiting
            // for a reply.
            eReplyStatus = eBldMsgStatus.eNoReply;
            uiTotalPacketCount = (ushort)baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            
            return true;
        }


        public bool BreakUpload()
        {
            // Stops both timers at once and puts the machine back at the jump state, so a later
            // StartFWUpload begins a fresh sequence.
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);

            return true;
        }


        /// Tick for tmUpload timer
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while a step runs and restarted afterwards, so the next tick is
            // timed from the end of this step, even after the blocking sleeps some steps contain.
            tmrUpload.Stop();

            if (!UploadFW())
            {
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();
            }
            else
            {
                // On success the timer stays stopped; the state is reset to the jump state only if
                // UploadFW runs again.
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
        /// State machine for the upload process.
        /// </summary>
        /// <returns></returns>
        public bool UploadFW()
        {
            // Most states follow the same three-phase pattern: on eNoReply send the command, on
            // eWaitForReply check the timeout, and on eReplyRxed check uiBldStatus and either move
            // on or fail. Returning false makes the tick handler log the failure and stop.
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        // Clears any leftover timeout flag from a previous command before the jump
                        // command is sent.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        // The jump reply is read in packet-index form, not as version info.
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
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // After the jump, READY is accepted alone or together with NO_APP or
                        // APP_WORD, so a device with no application can still be flashed.
                        if (uiBldStatus == BLD_STATUS_READY || uiBldStatus == (BLD_STATUS_READY | BLD_STATUS_NO_APP) || uiBldStatus == (BLD_STATUS_READY | BLD_STATUS_APP_WORD))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Blocks the dispatcher thread for 3 seconds before the info request,
                            // and the UI does not respond during that time.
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
                    // Set on every tick of this state, so the info reply is parsed for version
                    // nibbles.
                    bStatusOnlyReply = true;

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);
                        if (!GetBldStatusAndInfo())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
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
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (uiBldStatus == BLD_STATUS_READY)                        
                        {
                            UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer.ToString() + "." + bBldMinorVer.ToString(), 1);
                            UpdateStatusLog("   Packet Size : " + bPacketSize.ToString() + " bytes ", 1);
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Each step before writing adds half a point to the progress bar.
                            pbarLog.Value = pbarLog.Value + 0.5;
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
                        // A failed send of the clear command returns false; the tick handler then
                        // logs the generic failure.
                        if (ClearFlash())
                        {
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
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
                            // Marks the start of the fixed wait during which the device erases its
                            // flash.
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

                    // About once a second, logs a dot and adds 0.5 to the progress bar while the
                    // erase runs.
                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value = pbarLog.Value + 0.5;
                        dtInterval = DateTime.Now;
                    }

                    uiTickCounter++;

                    // The bootloader is not polled until 12 seconds have passed, and those 12
                    // seconds add about 6 points of progress. After that, status requests repeat
                    // each round until one returns READY.
                    if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(12000))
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
                            if (bBldCmdTimeOuted)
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
                                btnBreakUpload.IsEnabled = true;
                                // Stores the progress reached so far as the base for the packet
                                // phase, truncated to a whole number.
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

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {

                        UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);
                        // Sends the packet at uiPacketIdx. A send failure leaves eNoReply so the
                        // next tick retries, and a third straight failure (count above 2) ends the
                        // upload.
                        if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            uiRepeatPacketCnt++;
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // On a timeout the same packet is resent on the next tick, because the
                        // index has not moved; the retry counter is shared with send failures and
                        // CRC failures.
                        if (bBldCmdTimeOuted)
                        {
                            uiRepeatPacketCnt++;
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
                        // The index moves ahead before the status is checked; a CRC failure moves
                        // it back so the same packet is sent again.
                        uiPacketIdx++;

                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            // Adds this packet's retries to the total reported at the end, then
                            // resets the per-packet count so each packet gets its own three tries.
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
                                return false;
                            }
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }

                        // Spreads the rest of the bar over the packets. For example, with a base
                        // of 7, 101 packets and index 50: 7 + 50 * 93 / 100 = 53.5, and the bar
                        // reaches 100 when the index equals the count minus 1.
                        pbarLog.Value = (double)uiProgressVal + uiPacketIdx * (100 - uiProgressVal) / (double)(uiTotalPacketCount - 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }

                    // A cleared bUploadEnabled sends the machine to the break state, which reports
                    // the interruption on the next call.
                    if (!bUploadEnabled)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }
                    // The write phase ends when uiPacketIdx reaches uiTotalPacketCount - 1; the
                    // machine then moves to jump-to-application with a fresh handshake.
                    if (uiPacketIdx == uiTotalPacketCount - 1)
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);                        
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                    }
                    break;

                case eStateUpload.eStateJumpToApp:

                    // A 100 ms pause between polls in this state.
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
                        if (bBldCmdTimeOuted)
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
                    // Puts the machine back at the first state, so another upload can start from
                    // the top.
                    eState = eStateUpload.eStateJumpToBld; //just in case if other firmware is uploaded
                    break;

                case eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);

                    // Returning false here makes the tick handler stop the timer and log a failure
                    // after the interruption message.
                    return false;
            }
            return true;
        }



        /// <summary>
        /// Sets state variable of message
        /// </summary>
        /// <returns>Message state</returns>
        public byte WaitForReply()
        {
            // Returns the handshake state as a byte; whichever branch runs, the result is
            // eWaitForReply unless bMsgRxedSuccesfully is set while already waiting.
            if (eBldMsgStatus.eWaitForReply == eReplyStatus)
            {
                if (bMsgRxedSuccesfully)
                {
                    eReplyStatus = Bootloader_TCP3500_1048S368G.eBldMsgStatus.eReplyRxed;
                }
                else
                {
                    eReplyStatus = Bootloader_TCP3500_1048S368G.eBldMsgStatus.eWaitForReply;
                }
            }
            else
            {
                eReplyStatus = Bootloader_TCP3500_1048S368G.eBldMsgStatus.eWaitForReply;
            }

            return (byte)eReplyStatus;
        }

        /// <summary>
        /// Sends only when no command is already waiting. eWaitForReply is set before transmitting,
        /// so a reply that arrives right away is accepted. After a successful send, a 1000 ms
        /// timeout starts, which is 10 ticks of the 100 ms timer.
        /// </summary>
        public bool BldCommand(ushort uiBldCmd, ushort uiPacketNumber, byte[] baPacketData)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                if (SerialCom_TCP3500_1048S368G.TxMsg_WriteBootloader(bDevAddr, uiBldCmd, uiPacketNumber, baPacketData, true))
                {
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
                    return true;
                }
                // A failed transmit leaves eTxError; the write state clears this back to eNoReply
                // to retry, while the other states fail at once.
                eReplyStatus = eBldMsgStatus.eTxError;
                return false;
            }
            else
            {
                // While a command is still waiting, calling again sends nothing and returns false.
                eReplyStatus = (eBldMsgStatus)WaitForReply();
                return false;
            }
        }

        public bool JumpToApp()
        {            
            // Control commands carry packet number 0 and an empty payload; only the control word
            // differs.
            return BldCommand(BLD_JUMP_TO_APP, 0, new byte[0]);
        }
        public bool JumpToBld()
        {
            return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]);
        }
        public bool GetBldStatusAndInfo()
        {
            return BldCommand(BLD_READ_BOOT_STATUS, 0, new byte[0]);
        }

        /// <summary>
        /// Accepts a reply only while a command is waiting; otherwise it changes nothing and
        /// returns false.
        /// </summary>
        public bool ReceivedBldReply(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {

                // Big-endian status word: bytes 0x00, 0x01 give 0x0001, which is BLD_STATUS_READY.
                uiBldStatus = (ushort)((baRxData[0] << 8) + baRxData[1]);                

                if (!bStatusOnlyReply)
                {                    
                    // The packet index is 15 bits: the top bit of byte 4 is masked off before it
                    // is joined with byte 5.
                    if (uiLastPacketIdx == (ushort)(((ushort)(baRxData[4] & 0x7F) << 8) + baRxData[5]))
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
                    // Byte 5 holds the bootloader version as two nibbles, so 0x23 reads as version
                    // 2.3.
                    bBldMajorVer = (byte)((baRxData[5] >> 4) & 0x0F);
                    bBldMinorVer = (byte)(baRxData[5] & 0x0F);
                    eReplyStatus = eBldMsgStatus.eReplyRxed;

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Parses the same layout as the packet-index form of ReceivedBldReply, with no version
        /// parsing.
        /// </summary>
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (ushort)((baRxData[0] << 8) + baRxData[1]);
                if (uiLastPacketIdx == (ushort)(((ushort)(baRxData[4] & 0x7F) << 8) + baRxData[5]))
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

        public bool ClearFlash()
        {
            return BldCommand(BLD_CLEAR_FLASH, 0, new byte[0]);
        }

        public bool WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            // A data write uses control word 0 and carries the packet number and its bytes.
            return BldCommand(0, uiPacketNumber, baPacketData);
        }
        /// <summary>
        /// CRC-8 with polynomial 0x07, initial value 0, MSB first and no final XOR. The value is
        /// masked back to 8 bits after each byte, so a single byte 0x01 gives 0x07.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int crc = 0;
            for (uint j = 0; j < datalength; j++)
            {
                crc ^= (int)data[j] & 0xFF;
                for (int i = 0; i < 8; i++)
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
        /// CRC-16 with polynomial 0x1021, initial value 0xFFFF, MSB first, no reflection and no
        /// final XOR.
        /// </summary>
        public ushort CRC16(byte[] data, int datalength)
        {
            ushort crc = 0xFFFF;

            for (int j = 0; j < datalength; j++)
            {
                // Shift binds tighter than XOR, so each data byte is moved into the high byte
                // before it is XORed in.
                crc = (ushort)(crc ^ ((int)(data[j]) & 0xFF) << 8);
                /* Cycle through each bit. */
                for (int i = 0; i < 8; i++)
                {
                    /* Is the MSB 1? */
                    if ((crc & 0x8000) != 0)
                    {
                        /* Shift and XOR the CRC with the 'magic' number. */
                        crc <<= 1;
                        crc ^= 0x1021;
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }
            /* Return the CRC value.*/
            return crc;
        }

        public void UpdateStatusLog(string text, byte new_line)
        {
            // Only new_line == 1 adds a line break, so status words can be written after a step's
            // text on the same line.
            if (new_line == 1) text += Environment.NewLine;
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }


        public static void DoEvents()
        {
            // Synchronously runs an empty delegate at ApplicationIdle priority, which lets pending
            // higher-priority dispatcher work such as input and rendering finish first.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(delegate { }));
        }

        /*TIMEOUT GENERATION FOR BOOTLOADER COMMNAND REPLIES */
        private void BldTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable == true)
            {
                // Converts milliseconds into ticks: 1000 / 100 = 10. Interval.Milliseconds is only
                // the millisecond part of the TimeSpan, so this depends on the interval staying
                // under one second.
                uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else if (enable == false)
            {
                // Stopping also clears the flag, so a timeout from an earlier command cannot fail
                // the next one.
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }

        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {

            uiBldCmdTimeOutTickCnt++;

            // The comparison is strictly greater, so with a limit of 10 the flag is set on the
            // 11th tick, about 1.1 seconds after the send.
            if (uiBldCmdTimeOutTickCnt > uiBldCmdTimeOut)
            {
                tmrBldCmdTimeOut.Stop();
                uiBldCmdTimeOutTickCnt = 0;
                bBldCmdTimeOuted = true;
            }
        }

    }
}
