/*
 * Maps a UInt16 control word to button captions, and runs a firmware upload to a device's
 * bootloader as a state machine paced by a timer. OpenHexFile must run before StartFWUpload,
 * because it loads the image rows whose count becomes the packet count. StartFWUpload resets the
 * counters and enables both timers. Each tick of tmrUpload then runs UploadFW once, which either
 * sends one command through BldCommand or checks the reply state. Replies arrive through
 * ReceivedBldReply or ReceivedBldPacket, which store the status word and set eReplyStatus, while
 * tmrBldCmdTimeOut sets bBldCmdTimeOuted about one second after each send. tbLog, pbarLog and
 * btnBreakUpload must be assigned before the first tick, since UploadFW writes to them.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Threading;
using System.Windows.Threading;
using System.Timers;
using System.Diagnostics;

namespace JalraRen.LORVOVEL_01
{
    #region Control Word Button
    // Button Text converter
    public class ControlWordButtonTextValue : IValueConverter
    {
        /// <summary>
        /// Treats the binding parameter as a bit position and returns the caption for toggling that
        /// bit, so the text names the action that flips the current state. A parameter that fails
        /// to parse leaves position 0 and acts as the StandBy bit. Positions other than 0, 1, 3 and
        /// 4 give "error", and a value that is not a UInt16 returns the integer 0. Example: value
        /// 0x0011 with parameter "4" has bit 4 set, so the caption is "Disable OVP".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte parameterBitPosition;

            byte.TryParse((string)parameter, out parameterBitPosition);

            if (value.GetType() == typeof(UInt16))
            {
                UInt16 tempUShort = (UInt16)value;

                switch (parameterBitPosition)
                {
                    case 0:  // StandBy
                        if ((tempUShort & (0x0001 << 0)) == (0x0001 << 0))
                            return ("Clear StandBy");   // StandBy on  -> Clear
                        else
                            return ("Set StandBy");     // StandBy off -> Set
                    case 1:  // Inhibit
                        if ((tempUShort & (0x0001 << 1)) == (0x0001 << 1))
                            return ("Clear Inhibit");   // Inhibit on  -> Clear	
                        else
                            return ("Set Inhibit");     // Inhibit off -> Set
                    case 3:  // 2-Phase
                        if ((tempUShort & (0x0001 << 3)) == (0x0001 << 3))
                            return ("Set 2-Phase");     // 3 phase -> Set 2 Phase
                        else
                            return ("Set 3-Phase");     // 2 Phase -> Set 3 Phase
                    case 4:  // Enable OVP
                        if ((tempUShort & (0x0001 << 4)) == (0x0001 << 4))
                            return ("Disable OVP");     // OVP Enable  -> Disable
                        else
                            return ("Enable OVP");      // OVP Disable -> Enable
                    default:
                        return ("error");
                }
            }

            return 0;
        }

        /// <summary>
        /// Captions are not converted back; every call returns 0.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }



    #endregion


    public class Bootloader_LORVOVEL_01
    {
        /// <summary>
        /// Reply state of the single outstanding command. eNoReply lets the current stage send,
        /// eWaitForReply means a command is out, eReplyRxed means a receive method stored a status,
        /// and eTxError means the send failed. Each stage resets it to eNoReply before moving on.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply = (int)0,
            eWaitForReply,
            eReplyRxed,
            eTxError
        }

        /// <summary>
        /// Stages of UploadFW, walked in declaration order from eStateJumpToBld to eStateJumpToApp;
        /// eStateUploadFinished and eStateBreakUpload end a run.
        /// </summary>
        enum eStateUpload
        {
            eStateJumpToBld = (int)0,
            eStateGetBldInfo,
            eStateClearFlash,
            eStateClearingFlash,
            eStateWriteFlash,
            eStateJumpToApp,
            eStateBreakUpload,
            eStateUploadFinished
        }

        public ulong hex_start_address = 0;
        public bool hexformat_32bit = false;
        /// <summary>
        /// Whole image as read by BinaryFile.ReadBinaryFile; OpenHexFile takes the revision and
        /// date bytes from it.
        /// </summary>
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One byte array per row of the file. Row i is sent as packet i, and the row count sets
        /// uiTotalPacketCount.
        /// </summary>
        public byte[][] baHexFileAsString;

        /// <summary>
        /// Command words passed to BldCommand. A flash write also uses word 0, with the packet
        /// number and row bytes as payload.
        /// </summary>
        public const UInt16 BLD_JUMP_TO_BLD           = 0x8000;
        public const UInt16 BLD_JUMP_TO_APP           = 0x4000;
        public const UInt16 BLD_CLEAR_FLASH           = 0x0001;
        public const UInt16 BLD_READ_BOOT_STATUS      = 0x0000;

        /// <summary>
        /// Bits of the status word in a reply. Stages compare the whole word with ==, so READY
        /// combined with any other bit counts as a failure, except for the two combinations the
        /// JumpToBld stage accepts.
        /// </summary>
        public const UInt16 BLD_STATUS_READY          = 0x0001;
        public const UInt16 BLD_STATUS_CRC_FAIL       = 0x0002;
        public const UInt16 BLD_STATUS_NO_APP         = 0x0004;
        public const UInt16 BLD_STATUS_ERASE_FAIL     = 0x0008;
        public const UInt16 BLD_STATUS_WRITE_FAIL     = 0x0010;
        public const UInt16 BLD_STATUS_APP_WORD       = 0x8000;

        private byte _bDevAddr = 0;
        private bool bMsgRxedSuccesfully = false;

        private DateTime dtStart;
        private DateTime dtInterval;
        private ushort uiTickCounter;
        /// <summary>
        /// Status word from bytes 8 and 9 of the latest reply, high byte first.
        /// </summary>
        private UInt16 uiBldStatus = 0;

        private byte _bPacketSize = 0;
        private UInt16 _bPageSize = 1024;
        private byte bBldMajorVer = 0;
        private byte bBldMinorVer = 0;

        private eBldMsgStatus eReplyStatus;
        private UInt16 uiLastPacketIdx = 0;
        /// <summary>
        /// False while the JumpToBld stage runs and true from the info stage on; ReceivedBldReply
        /// reads the version nibbles only when it is true.
        /// </summary>
        private bool bStatusOnlyReply = true;
        private bool _bUploadEnabled = false;
        /// <summary>
        /// Set by tmrBldCmdTimeOut_Tick once the command timeout runs out; BldTimeout clears it on
        /// every arm and disarm.
        /// </summary>
        private bool bBldCmdTimeOuted = false;
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;
        /// <summary>
        /// Ticks of 100 ms counted since the last send, and the limit that BldTimeout computes from
        /// the requested milliseconds.
        /// </summary>
        private UInt16 uiBldCmdTimeOutTickCnt = 0;
        private UInt16 uiBldCmdTimeOut = 0;
        private byte _bFWrevMinor = 0;
        private byte _bFWrevMajor = 0;

        /// <summary>
        /// Created stopped; each tick runs one UploadFW step.
        /// </summary>
        public DispatcherTimer tmrUpload;
        public DispatcherTimer tmrBldCmdTimeOut;
        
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
        public byte bPacketSize
        {
            get
            {
                return _bPacketSize;
            }
            set
            {
                _bPacketSize = value;
            }
        }
        public UInt16 bPageSize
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


        private UInt16 uiPacketIdx = 0;
        private UInt16 uiTotalPacketCount = 0;
        /// <summary>
        /// Failed tries of the current packet: send errors, timeouts and CRC-fail replies. The
        /// third failure ends the upload.
        /// </summary>
        private UInt16 uiRepeatPacketCnt = 0;
        /// <summary>
        /// Sum of the failure counts of packets that later got a reply other than CRC_FAIL; it is
        /// logged once writing ends.
        /// </summary>
        private UInt16 uiRepeatedPacketSum = 0;
        /// <summary>
        /// Progress bar value when writing starts, truncated to an integer; packet progress scales
        /// from here up to 100.
        /// </summary>
        private UInt16 uiProgressVal = 0;

        /// <summary>
        /// Static, so every instance shares one stage.
        /// </summary>
        private static eStateUpload eState;

        // Constructor
        public Bootloader_LORVOVEL_01()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();

            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            // With a 1 ms interval the machine advances one step per tick, about as fast as the
            // dispatcher allows.
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            // Start followed by IsEnabled = false leaves the timer stopped until StartFWUpload
            // enables it.
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // BldTimeout divides by this interval's millisecond part, so 100 ms is the granularity
            // of every command timeout.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;
            bUploadEnabled = true;
        }

        public System.Windows.Controls.TextBox tbLog;
        public System.Windows.Controls.ProgressBar pbarLog;
        public System.Windows.Controls.Button btnBreakUpload;


        /*************** Starting of the Bootloader Commands ***************/

        // Desciption :
        //   Opens the hex file and extracts the Application Version and String
        //
        // Calls : BinaryFile
        //
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            BinaryFile hex_file = new BinaryFile();
            // Success depends only on the text read; the result of the binary read is not checked.
            if (hex_file.ReadBinaryFileAsText(filename, out baHexFileAsString))
            {
                hex_file.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit);
                // Takes 16 bytes at the fixed image address 0x3F5FEE, read in the address format
                // that the binary read reported.
                byte[] baAppData = hex_file.GetBytes(baHexFileAsBinary, 0x3F5FEE, 16, hexformat_32bit);
    
                // Bytes 1 and 3 of that block are the major and minor revision, kept in the public
                // properties as well as shown.
                bFWrevMajor = baAppData[1];
                bFWrevMinor = baAppData[3];

                // The date line prints bytes 9, 8, 6 and 7 in hex without leading zeros, with
                // bytes 6 and 7 run together.
                sAppInfo =
                      "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + Environment.NewLine
                    + "    Firmware Date      : " + baAppData[0x9].ToString("X") + "." + baAppData[8].ToString("X") + "." + baAppData[6].ToString("X") + baAppData[7].ToString("X") +
                    Environment.NewLine + Environment.NewLine;
                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }

        // Desciption :
        //   Starts the uploading process on the Timer
        //
        public bool StartFWUpload(byte bAddress)
        {
            bDevAddr = bAddress;
            // Every run begins with the bootloader jump.
            eState = Bootloader_LORVOVEL_01.eStateUpload.eStateJumpToBld;

            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            // Clearing the reply state makes the first tick send JumpToBld at once.
            eReplyStatus = eBldMsgStatus.eNoReply;
            // Requires baHexFileAsString from OpenHexFile; its row count is the packet count.
            uiTotalPacketCount = (UInt16)baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;

            return true;
        }
        // Desciption :
        //   Breaks the uploading process, will not upload any more messages
        //   Upload Break button cut off
        //
        public bool BreakUpload()
        {
            // Stopping both timers means no further step runs. eState goes back to the first
            // stage.
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = Bootloader_LORVOVEL_01.eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return true;
        }

        // Desciption :
        //   Timer event for uploading the New Firmware
        //   Both of uploading the firmware to DC3.3K and uploading the firmware to Split Charger are executed 
        //   via "tmrUpload"
        //
        private void tmrUpload_Tick(System.Object sender, System.EventArgs e)
        {
            // Stopping first makes the 1 ms interval count from the end of this step. The timer
            // restarts only when the step succeeded and the upload has not finished.
            tmrUpload.Stop();
            if (!UploadFW())
            {
                // A false step ends the run, and StartFWUpload must be called again to retry.
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();
            }
            else
            {
                if (eState == Bootloader_LORVOVEL_01.eStateUpload.eStateUploadFinished)
                {
                    tmrUpload.Stop();
                }
                else
                {
                    tmrUpload.Start();
                }
            }
        }

        //
        //   Sequence
        //      JumpToBld => GetBldInfo => Clear flash => Clearing flash => WriteFlash => JumpToApp => Break Uploading
        // 
        public bool UploadFW()
        {
            // Each call does one step of the current stage. Most stages follow the same pattern on
            // eReplyStatus: eNoReply sends the stage's command, eWaitForReply fails once
            // bBldCmdTimeOuted is set, and eReplyRxed checks uiBldStatus and moves to the next
            // stage with eNoReply. It returns false when the upload must end.
            switch (eState)
            {
                // =============== [ Start bootloader ] ===============
                case Bootloader_LORVOVEL_01.eStateUpload.eStateJumpToBld:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // Only the first send of a run resets the bar and locks the break button;
                        // the button is unlocked once erasing is over.
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;

                        // Disarms any timer left from an earlier run; BldCommand arms it again
                        // after the send.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        // The reply to this command is read for its packet index field rather than
                        // for version nibbles.
                        bStatusOnlyReply = false;

                        UpdateStatusLog("Jumping to bootloader...", 0);
                        // JumpToBld returns false both on a send error and when a command is still
                        // pending. The state here is eNoReply, so false means the send failed.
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
                        // 0x8001 (application marker plus ready) and 0x0005 (ready with no
                        // application) are both accepted, as is plain READY below; any other word
                        // ends the upload.
                        if ((uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY))
                           || (uiBldStatus == (BLD_STATUS_READY | BLD_STATUS_NO_APP)))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = Bootloader_LORVOVEL_01.eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Blocks the dispatcher thread for 3 s before the next stage sends,
                            // and the window does not respond meanwhile.
                            System.Threading.Thread.Sleep(3000); 
                        }
                        else if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            // JumpToBld msg is a also Bootloader connection 
                            // command that's why GetStatus command is used for both of 
                            // uploading to Split Charger and NEU
                            // Thus following stage can be executed
                            eState = Bootloader_LORVOVEL_01.eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            System.Threading.Thread.Sleep(3000); 
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;

                // =============== [ Bootloader info ] ===============
                case Bootloader_LORVOVEL_01.eStateUpload.eStateGetBldInfo:
                    // From here on, replies are read for the bootloader version nibbles.
                    bStatusOnlyReply = true;

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);

                        // Success is logged as soon as the request is sent, and again when the
                        // reply is checked.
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
                            eState = Bootloader_LORVOVEL_01.eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Each half step before writing adds 0.5, so uiProgressVal later holds
                            // the integer part of their sum.
                            pbarLog.Value += 0.5;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;

                // =============== [ Clear Flash ] ===============
                case Bootloader_LORVOVEL_01.eStateUpload.eStateClearFlash:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Start to clearing application part of flash memory ...", 0);

                        // A failed send returns false without a log line.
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
                            eState = Bootloader_LORVOVEL_01.eStateUpload.eStateClearingFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // dtStart times the fixed 12 s erase wait, and dtInterval times the
                            // progress dots that come once per second.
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

                // =============== [ Clearing Flash ] ===============
                case Bootloader_LORVOVEL_01.eStateUpload.eStateClearingFlash:
                    // When more than 1 s has passed since the last dot, another dot is written and
                    // 0.5 is added to the bar.
                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;

                    // No status is requested until 12 s after the erase was accepted. After that
                    // the stage polls status with the usual send, wait and check steps.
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
                                eState = Bootloader_LORVOVEL_01.eStateUpload.eStateWriteFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                // Breaking is allowed only from the write stage on, because
                                // bUploadEnabled is checked only there.
                                btnBreakUpload.IsEnabled = true;
                                // Example: a bar at 6.5 is stored as 6.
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

                // =============== [ Flash writing ] ===============
                case Bootloader_LORVOVEL_01.eStateUpload.eStateWriteFlash:
                    byte[] baPacketData = new byte[bPacketSize];

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);

                        // Row uiPacketIdx of the hex text goes out as packet number uiPacketIdx,
                        // at whatever length the row has.
                        if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            // A send error counts as a failed try and resets the reply state, so
                            // the next tick sends the same packet again.
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            if (uiRepeatPacketCnt > 2)
                                return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            // A timeout counts like a send error. On the third failure the upload
                            // ends before the timer is disarmed.
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            if (uiRepeatPacketCnt > 2)
                                return false;
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The index is advanced first and stepped back on a CRC failure, so the
                        // same row is resent.
                        uiPacketIdx++;
                        // Any status other than CRC_FAIL closes this packet's tries and adds its
                        // failure count to the sum.
                        if (uiBldStatus != BLD_STATUS_CRC_FAIL)
                        {
                            uiRepeatedPacketSum += uiRepeatPacketCnt;
                            uiRepeatPacketCnt = 0;
                        }
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if (uiBldStatus == BLD_STATUS_CRC_FAIL)
                        {
                            uiPacketIdx--;
                            uiRepeatPacketCnt++;
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            if (uiRepeatPacketCnt > 2)
                                return false;
                        }
                        else
                        {
                            // Any other non-READY status (write fail, erase fail, ...) ends the upload.
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        // Scales the bar from uiProgressVal to 100 over the packets. Example:
                        // uiProgressVal 6, 101 rows and index 50 give 6 + 50 * 94 / 100 = 53;
                        // index 100 gives 100.
                        pbarLog.Value = uiProgressVal + (double)uiPacketIdx * (100 - uiProgressVal) / (uiTotalPacketCount - 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }

                    // Checked on every write-stage tick, so a cleared bUploadEnabled takes effect
                    // after the current step.
                    if (bUploadEnabled == false)
                    {
                        eState = Bootloader_LORVOVEL_01.eStateUpload.eStateBreakUpload;
                        return true;
                    }

                    // Writing ends when the index reaches the last row, so rows 0 to
                    // uiTotalPacketCount - 2 are sent.
                    if (uiPacketIdx == uiTotalPacketCount - 1)
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = Bootloader_LORVOVEL_01.eStateUpload.eStateJumpToApp;
                    }
                    break;

                // =============== [ Jumping to Application ] ===============
                case Bootloader_LORVOVEL_01.eStateUpload.eStateJumpToApp:
                    // Pauses 100 ms on the dispatcher thread in every tick of this stage, wait
                    // ticks included.
                    System.Threading.Thread.Sleep(100);

                    // A missing reply ends the upload once the command timeout passes.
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
                            // tmrUpload_Tick stops the timer on seeing this stage, so the
                            // eStateUploadFinished case below runs only if UploadFW is called
                            // again.
                            eState = Bootloader_LORVOVEL_01.eStateUpload.eStateUploadFinished;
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

                // =============== [ Finish current works and wait for next order ] ===============
                case Bootloader_LORVOVEL_01.eStateUpload.eStateUploadFinished:
                    // Returns to the first stage and reports success.
                    eState = Bootloader_LORVOVEL_01.eStateUpload.eStateJumpToBld;
                    break;

                // Reached when bUploadEnabled was cleared during writing. Returning false also
                // makes tmrUpload_Tick log the failure line.
                case Bootloader_LORVOVEL_01.eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
            }
            return true;
        }

        // WaitForReply is the function to check whether Split Charger
        // has replied the command.
        // 
        public byte WaitForReply()
        {
            // Moves to eReplyRxed only when a command is pending and bMsgRxedSuccesfully is set.
            // In every other case, eNoReply and eReplyRxed included, it sets eWaitForReply.
            if ((eReplyStatus == eBldMsgStatus.eWaitForReply) && bMsgRxedSuccesfully == true)
                eReplyStatus = eBldMsgStatus.eReplyRxed;
            else
                eReplyStatus = eBldMsgStatus.eWaitForReply;

            return (byte)eReplyStatus;
        }

        // Send the Bootloading Command (Jump On Bld, Request Bld Info.,  Clear Flash , Write Flash, Jump On App) to Split Charger
        // Transmitting the command and return
        public bool BldCommand(UInt16 uiBldCmd, UInt16 uiPacketNumber, byte[] baPacketData)
        {
            bool _bRetVal;

            // Only one command may be outstanding. While one is pending, the call sends nothing,
            // refreshes the state through WaitForReply and returns false, which callers treat like
            // a failed send.
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                _bRetVal = SerialCom_LORVOVEL_01.TxMsg_WriteBootloader(bDevAddr, uiBldCmd, uiPacketNumber, baPacketData, true);
                if (_bRetVal)
                {
                    // Arms a 1000 ms reply timeout, which BldTimeout turns into 10 ticks of 100
                    // ms.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
                    return _bRetVal;
                }
                else
                {
                    // Callers see false. The write stage resets the state to eNoReply to retry,
                    // and the other stages end the upload.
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
        /// Status-only commands carry an empty payload and packet number 0.
        /// </summary>
        public bool JumpToApp()
        {
            byte[] PacketData = new byte[0];
            return BldCommand(BLD_JUMP_TO_APP, 0, PacketData);
        }
        public bool JumpToBld()
        {
            byte[] PacketData = new byte[0];
            return BldCommand(BLD_JUMP_TO_BLD, 0, PacketData);
        }
        public bool GetBldStatusAndInfo()
        {
            byte[] PacketData = new byte[0];
            return BldCommand(BLD_READ_BOOT_STATUS, 0, PacketData);
        }

        // 1st one of Received Reply Process 
        // executed after reception of Split Charger Reply  => Sending command => Split Charger's reply => Reply Process
        // Run Reply Process after Jump To Bld
        public bool ReceivedBldReply(byte[] baRxData)
        {
            // A frame is taken only while a command is pending; otherwise the call returns false
            // and the state is unchanged. Bytes 8 and 9 form the status, high byte first, so 0x00
            // followed by 0x01 gives READY.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);

                if (bStatusOnlyReply == false)
                {
                    // Bytes 10 and 11 are read as a 15-bit packet index with the top bit of byte
                    // 10 dropped. A match and a mismatch with uiLastPacketIdx both mark the reply
                    // as received.
                    if (uiLastPacketIdx == (UInt16)(  ((baRxData[10] & 0x7F) << 8) + baRxData[11] ))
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
                else //2nd one of Received Reply Process
                {
                    // Byte 11 holds the bootloader version in nibbles: 0x23 reads as major 2,
                    // minor 3.
                    bBldMajorVer = (byte)((byte)(baRxData[11] >> 4) & 0x0F);
                    bBldMinorVer = (byte)(baRxData[11] & (0x0F));
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        // 3rd of Received Reply Process
        // executed after reception of Split Charger Reply 
        // Reply Sequence was at "Received Bld Reply (2nd of RX Reply Process)"
        // but it didn't have any allowance to get any reply.
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            // Same checks as the packet-index path of ReceivedBldReply: the status comes from
            // bytes 8 and 9, and the reply is marked received whatever the index in bytes 10 and
            // 11.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);

                if (uiLastPacketIdx == (UInt16)(((baRxData[10] & 0x7F) << 8) + baRxData[11]))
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
            byte[] PacketData = new byte[0];
            return BldCommand(BLD_CLEAR_FLASH, 0, PacketData);
        }

        // Sending 32 bytes of packetdata (1 packet)
        // 
        public bool WriteDataToFlash(UInt16 uiPacketNumber, byte[] baPacketData)
        {
            // Uses command word 0, with the packet number and the row's bytes as payload.
            return BldCommand(0, uiPacketNumber, baPacketData);
        }

        /// <summary>
        /// Bitwise CRC-8 over the first datalength bytes, with polynomial 0x07, start value 0, most
        /// significant bit first and no final XOR. Example: the single byte 0x01 shifts seven times
        /// to 0x80, and the eighth shift gives 0x100 ^ 0x07, which is masked to 0x07.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int i, j;
            int crc = 0;

            for (i = 0; i < datalength; i++)
            {
                crc ^= (data[i] & 0xff);   /* XOR-in the next byte      */
                for (j = 0; j < 8; j++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x07;
                    }
                    else
                        crc <<= 1;
                }
                // Masking after each byte drops the bits shifted past bit 7.
                crc &= 0xff;
            }
            return crc;
        }

        /* byte order is reverted */
        public UInt16 CRC16(byte[] data, int datalength)
        {
            // Bitwise CRC with polynomial 0x1021, start value 0xFFFF, most significant bit first
            // and no final XOR, which is the CCITT-FALSE variant. The ASCII bytes "123456789" give
            // 0x29B1.
            int i, j;
            ushort crc = 0xFFFF;

            for (i = 0; i < datalength; i++)
            {
                // Each byte enters the top 8 bits of the 16-bit register.
                crc = (ushort)(crc ^ (UInt16)((UInt16)(data[i] & 0xff) << 8)); /* XOR-in the next byte      */
                for (j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x1021;  /* 0xFFFF ^ (CCITT-CRC) */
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
        /// Appends to tbLog and scrolls to the end. new_line 1 adds a line break; any other value
        /// keeps the next text on the same line, as with "Packet n..." followed by its result.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1)
                text = text + System.Environment.NewLine;
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
            return;
        }

        public static void DoEvents()
        {
            // Invoke at ApplicationIdle returns only after the dispatcher has handled queued work
            // of higher priority, such as rendering and input.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate { }));
        }

        private void BldTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable == true)
            {
                // Converts milliseconds to ticks: 1000 ms over a 100 ms interval gives 10.
                // Interval.Milliseconds is only the sub-second part, so the interval must keep a
                // nonzero millisecond part.
                uiBldCmdTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else if (enable == false)
            {
                // Disarming also clears the flag, so the next wait starts without a timeout.
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }

        private void tmrBldCmdTimeOut_Tick(System.Object sender, System.EventArgs e)
        {
            // The flag is set on the first tick past the limit: with a limit of 10, on the 11th
            // tick, about 1.1 s after the send.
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
