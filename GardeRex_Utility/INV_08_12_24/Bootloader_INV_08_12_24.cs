/*
 * Drives a device's bootloader over the serial link to upload a hex image, back up or restore its
 * firmware, or hold it in bootloader mode, writing progress to a text box and a progress bar.
 * OpenHexFile loads the image and its revision info. StartFWUpload picks the action and resets
 * that action's state machine, and a 1 ms DispatcherTimer then runs one step of it per tick. A
 * step sends a command through BldCommand or BldCommand2; later ticks check a timeout flag raised
 * by a second 100 ms timer until one of the receive methods stores the reply's status and marks it
 * received. eReplyStatus, uiBldStatus and the timeout flag are shared by all four operations, and
 * CRC8 and CRC16 are standalone checksum helpers.
 */
using Microsoft.Win32;
using System;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace GardeRex_Utility.INV_08_12_24
{
    /// <summary>
    /// Holds the loaded image, the output controls and the bookkeeping for the one command in
    /// flight. Callers assign tbLog, pbarLog and btnBreakUpload before starting an operation,
    /// because every state machine writes to them.
    /// </summary>
    public class Bootloader_INV_08_12_24
    {
        /// <summary>
        /// Filled by OpenHexFile with the file's binary image; hexformat_32bit tells GetBytes how
        /// to address it.
        /// </summary>
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One row per packet: row n is sent as packet number n by the write state, and the row
        /// count becomes uiTotalPacketCount when an upload starts.
        /// </summary>
        public byte[][] baHexFileAsString;

        /// <summary>
        /// Default reply timeout in milliseconds; BldTimeout turns it into ticks of
        /// tmrBldCmdTimeOut, 1000 / 100 = 10 ticks.
        /// </summary>
        public const ushort BLD_COMMAND_TIMEOUT_MS = 1000;

        /// <summary>
        /// Boot-control words passed to BldCommand as uiBootControl; each wrapper method further
        /// down sends one of them with packet number 0 except WriteDataToFlash, which sends the
        /// packet index.
        /// </summary>
        public const ushort BLD_JUMP_TO_BLD = 0x0080;
        public const ushort BLD_RESTORE = 0x0010;
        public const ushort BLD_BACK_UP = 0x0008;
        public const ushort BLD_BOOT_CONTROL = 0x0004;
        public const ushort BLD_WRITE_PAGE = 0x0002;
        public const ushort BLD_CLEAR_FLASH = 0x0001;
        public const ushort BLD_READ_BOOT_STATUS = 0x0000;
        public const ushort BLD_HOLD_UP = 0x00FF;

        /// <summary>
        /// Status bits read from bytes 8 and 9 of a reply into uiBldStatus. The state machines
        /// compare the whole word, not single bits, so READY together with APP_WORD is 0x8001 and
        /// passes only where that exact combination is listed.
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

        public const ushort BLD_BROADCAST_GLOBAL_ADDRESS = 0x00FF;
        public const ushort BLD_JMP_TO_BLD_KEY = 0x3355;
        public const ushort BLD_CLEAR_FLASH_KEY = 0xA55A;

        /// <summary>
        /// Values of bAction; they choose which state machine tmrUpload_Tick advances.
        /// </summary>
        public const byte BLD_ACTION_UPLOAD = 0x00;
        public const byte BLD_ACTION_BACKUP = 0x01;
        public const byte BLD_ACTION_RESTORE = 0x02;
        public const byte BLD_ACTION_HOLD = 0x03;


        /// <summary>
        /// Arguments for the enable parameter of BldTimeout.
        /// </summary>
        private const Boolean TMR_BLD_TIMEOUT_EN = true;
        private const Boolean TMR_BLD_TIMEOUT_DIS = false;

        /// <summary>
        /// Progress of the current command: eNoReply means nothing is pending, BldCommand moves it
        /// to eWaitForReply or eTxError, and the receive methods move it to eReplyRxed. Each
        /// state-machine step branches on this value.
        /// </summary>
        public enum eBldMsgStatus { eNoReply = 0, eWaitForReply, eReplyRxed, eTxError };

        /// <summary>
        /// Steps of BackUpFW, in the order they run.
        /// </summary>
        private enum eStateBackUp
        {
            eStateJumpToBldBackUp = 0,
            eStateCreatingBackUp,
            eStateCheckBackUp,
            eStateReadFwRevisions,
            eStateJumpToApp,
            eStateBackUpFinished
        }

        /// <summary>
        /// Steps of HoldInBootloader, in the order they run.
        /// </summary>
        private enum eStateHold
        {
            eStateHoldInit = 0,
            eStateTryToHold,
            eStateHoldFinished
        }

        /// <summary>
        /// Steps of RestoreFW, in the order they run.
        /// </summary>
        private enum eStateRestore
        {
            eStateJumpToBldRestore = 0,
            eStateRestoringFw,
            eStateCheckRestoredFw,
            eStateReadFwRevisions,
            eStateJumpToApp,
            eStateRestoreFinished
        }

        /// <summary>
        /// Steps of UploadFW. eStateBreakUpload is entered only from the write step when
        /// bUploadEnabled is false.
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

        /// <summary>
        /// Device address put into every command by BldCommand and BldCommand2; StartFWUpload sets
        /// it.
        /// </summary>
        private byte _bDevAddr = 0x00;
        /// <summary>
        /// Read by WaitForReply; only a true value lets WaitForReply report eReplyRxed.
        /// </summary>
        private bool bMsgRxedSuccesfully = false;

        /// <summary>
        /// Status word of the last reply, written by ReceivedBldReply and ReceivedBldPacket and
        /// compared by every state once a reply has arrived.
        /// </summary>
        ushort uiBldStatus = 0x0000;
        byte _bPacketSize = 0x00;
        ushort _bPageSize = 1024;
        /// <summary>
        /// Bootloader version, taken from bytes 10 and 11 of a reply while bStatusOnlyReply is
        /// true.
        /// </summary>
        private byte bBldMajorVer = 0x00, bBldMinorVer = 0x00;
        private ushort uiLastPacketIdx = 0x0000;

        /// <summary>
        /// Chooses how ReceivedBldReply reads bytes 10 and 11. It is false while jumping to the
        /// bootloader and true from the info request on, when those bytes are stored as the
        /// bootloader version.
        /// </summary>
        private Boolean bStatusOnlyReply = true;
        private Boolean _bUploadEnabled = false;
        /// <summary>
        /// dtStart marks the start of a timed wait and dtInterval the last progress dot; the clear,
        /// back-up, restore and hold steps set both when their wait begins.
        /// </summary>
        private DateTime dtStart, dtInterval;
        private ushort uiTickCounter = 0;
        private byte bAction = 0;
        /// <summary>
        /// Shared by the sending path, the timeout checks and the receive methods; it is public, so
        /// code outside the class can also read or set it.
        /// </summary>
        public eBldMsgStatus eReplyStatus;
        /// <summary>
        /// Set by tmrBldCmdTimeOut_Tick once the armed timeout has elapsed and cleared by
        /// BldTimeout; the wait branches of the state machines poll it.
        /// </summary>
        private Boolean bBldCmdTimeOuted = false;
        private ushort uiBldCmdTimeOutTickCnt = 0;
        private ushort uiBldCmdTimeOut = 0;
        /// <summary>
        /// Revision bytes read from the hex file by OpenHexFile.
        /// </summary>
        private byte _bFWrevMinor = 0x00;
        private byte _bFWrevMajor = 0x00;
        private byte _bFWrevBuild = 0x00;


        // Update and upload variables

        public ulong hex_start_address = 0x0;
        /// <summary>
        /// Set by ReadBinaryFile and passed on to GetBytes.
        /// </summary>
        public bool hexformat_32bit = false;

        /// <summary>
        /// Index of the packet row being sent; a ready reply advances it, while CRC failures and
        /// timeouts leave it in place so the same row is sent again.
        /// </summary>
        private ushort uiPacketIdx = 0;
        private ushort uiTotalPacketCount = 0;
        /// <summary>
        /// Failures of the current packet, cleared on a ready reply; uiRepeatedPacketSum adds them
        /// up for the final log line.
        /// </summary>
        private ushort uiRepeatPacketCnt = 0;
        private ushort uiRepeatedPacketSum = 0;
        /// <summary>
        /// Progress-bar value when writing starts; the write step spreads the range from here up to
        /// 100 over the packets.
        /// </summary>
        private ushort uiProgressVal = 0;
        /// <summary>
        /// tmrUpload runs one state-machine step per tick; tmrBldCmdTimeOut counts 100 ms ticks
        /// toward a reply timeout.
        /// </summary>
        public DispatcherTimer tmrUpload;
        public DispatcherTimer tmrBldCmdTimeOut;

        /// <summary>
        /// Static, so the current step of each operation is shared by every instance of the class.
        /// </summary>
        private static eStateUpload eState;
        private static eStateBackUp eStateFwBackUp;
        private static eStateRestore eStateFwRestore;
        private static eStateHold eStateHoldinBtl;

        /// <summary>
        /// Output controls assigned by the caller; the state machines and UpdateStatusLog
        /// dereference them directly, so they must be set before an operation starts.
        /// </summary>
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;
        /// <summary>
        /// Revision text stored by ReceivedFwRevisions and logged at the end of a back-up or
        /// restore.
        /// </summary>
        String sAllFwRevisions = "";

        public byte bDevAddr { get => _bDevAddr; set => _bDevAddr = value; }
        public byte bPacketSize { get => _bPacketSize; set => _bPacketSize = value; }
        public ushort bPageSize { get => _bPageSize; set => _bPageSize = value; }
        public bool bUploadEnabled { get => _bUploadEnabled; set => _bUploadEnabled = value; }
        public byte bFWrevMinor { get => _bFWrevMinor; set => _bFWrevMinor = value; }
        public byte bFWrevMajor { get => _bFWrevMajor; set => _bFWrevMajor = value; }
        public byte bFWrevBuild { get => _bFWrevBuild; set => _bFWrevBuild = value; }

        /// <summary>
        /// Both timers are started and then disabled at once, so they exist with their handlers and
        /// intervals set but stay idle until StartFWUpload sets IsEnabled, which on a
        /// DispatcherTimer starts it again.
        /// </summary>
        public Bootloader_INV_08_12_24()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();

            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            tmrUpload.Interval = TimeSpan.FromMilliseconds(1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            tmrBldCmdTimeOut.Interval = TimeSpan.FromMilliseconds(100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            bUploadEnabled = true;
        }

        /// <summary>
        /// Reads the file twice, first as packet rows and, only when that succeeds, as a binary
        /// image. From the image it asks GetBytes for 16 bytes at 0x3EDFEC and builds the revision
        /// text from bytes 5, 7 and 9 and a date from bytes 17, 16 and a year in bytes 14 and 15.
        /// On failure sAppInfo holds a fixed message, and baHexFileAsBinary and the revision
        /// properties keep their old values.
        /// </summary>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            BinaryFile hexfile = new BinaryFile();

            if (hexfile.ReadBinaryFileAsText(filename, out baHexFileAsString))
            {
                hexfile.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit);

                byte[] baAppInfo = hexfile.GetBytes(baHexFileAsBinary, 0x3EDFEC, 16, hexformat_32bit);

                bFWrevMajor = (byte)(baAppInfo[5]);
                bFWrevMinor = (byte)(baAppInfo[7]);
                bFWrevBuild = (byte)(baAppInfo[9]);

                // The year is big-endian: bytes 0x01 and 0x02 give 1 * 256 + 2 = 258.
                UInt16 buildyear = (UInt16)((baAppInfo[14] << 8) + baAppInfo[15]);
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + "." + bFWrevBuild.ToString() + Environment.NewLine +
                "    Firmware Date      : " + baAppInfo[17] + "." + baAppInfo[16] + "." + buildyear.ToString() + Environment.NewLine + Environment.NewLine;

                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }

        // Update/Upload API

        public Boolean StartFWUpload(byte bAddress, byte bRequiredAction)
        {
            // Records the target and the action, then resets the chosen operation's state machine
            // and reply status and enables both timers, so the next tmrUpload tick runs the first
            // step. An upload needs baHexFileAsString already loaded by OpenHexFile, because its
            // row count becomes the packet total and the retry counters and index start again at
            // zero. An action value other than the four constants returns false and leaves the
            // timers as they were.
            bDevAddr = bAddress;
            bAction = bRequiredAction;


            if (bAction == BLD_ACTION_UPLOAD)
            {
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
            else if (bAction == BLD_ACTION_BACKUP)
            {
                eStateFwBackUp = eStateBackUp.eStateJumpToBldBackUp;
                tmrUpload.IsEnabled = true;
                tmrBldCmdTimeOut.IsEnabled = true;
                eReplyStatus = eBldMsgStatus.eNoReply;

                return true;
            }
            else if (bAction == BLD_ACTION_RESTORE)
            {
                eStateFwRestore = eStateRestore.eStateJumpToBldRestore;
                tmrUpload.IsEnabled = true;
                tmrBldCmdTimeOut.IsEnabled = true;
                eReplyStatus = eBldMsgStatus.eNoReply;

                return true;
            }
            else if (bAction == BLD_ACTION_HOLD)
            {
                eStateHoldinBtl = eStateHold.eStateHoldInit;
                tmrUpload.IsEnabled = true;
                tmrBldCmdTimeOut.IsEnabled = true;
                eReplyStatus = eBldMsgStatus.eNoReply;

                return true;
            }

            return false;
        }

        public Boolean BreakUpload()
        {
            // Stops both timers and clears bUploadEnabled, so no further step runs until
            // StartFWUpload is called again. The upload state goes back to its first step, and no
            // message is sent to the bootloader.
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return true;
        }

        /// <summary>
        /// Runs one step of the state machine selected by bAction. The timer is stopped while the
        /// step runs and started again only when the step returned true and has not reached its
        /// finished state, so the 1 ms interval counts from the end of each step. A false return
        /// disables the timer and logs a failure line, except for the hold action, which stops
        /// without one.
        /// </summary>
        void tmrUpload_Tick(object sender, EventArgs e)
        {
            // Stop timer durnation of loop
            tmrUpload.Stop();

            if (bAction == BLD_ACTION_UPLOAD)
            {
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
            else if (bAction == BLD_ACTION_BACKUP)
            {
                if (!BackUpFW())
                {
                    tmrUpload.IsEnabled = false;
                    UpdateStatusLog("Firmware back-up process failed...", 0);
                    tmrUpload.Stop();
                }
                else
                {
                    if (eStateFwBackUp == eStateBackUp.eStateBackUpFinished)
                    {
                        tmrUpload.Stop();
                    }
                    else
                    {
                        tmrUpload.Start();
                    }
                }
            }
            else if (bAction == BLD_ACTION_RESTORE)
            {
                if (!RestoreFW())
                {
                    tmrUpload.IsEnabled = false;
                    UpdateStatusLog("Firmware restore process failed...", 0);
                    tmrUpload.Stop();
                }
                else
                {
                    if (eStateFwRestore == eStateRestore.eStateRestoreFinished)
                    {
                        tmrUpload.Stop();
                    }
                    else
                    {
                        tmrUpload.Start();
                    }
                }
            }
            else if (bAction == BLD_ACTION_HOLD)
            {
                if (!HoldInBootloader())
                {
                    tmrUpload.IsEnabled = false;
                    tmrUpload.Stop();
                }
                else
                {
                    if (eStateHoldinBtl == eStateHold.eStateHoldFinished)
                    {
                        tmrUpload.Stop();
                    }
                    else
                    {
                        tmrUpload.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Advances the upload by one step per call: jump to the bootloader, read its info, clear
        /// flash, wait for the erase, write the packets one by one, then send the final jump
        /// command. Returns false to end the operation; true means carry on, or done once
        /// eStateUploadFinished is reached.
        /// </summary>
        public Boolean UploadFW()
        {
            // Most states follow the same three phases keyed on eReplyStatus. With eNoReply the
            // command is sent; with eWaitForReply the step only checks the timeout flag; with
            // eReplyRxed it checks uiBldStatus and, when that is acceptable, moves to the next
            // state and resets eReplyStatus to eNoReply. A timeout or an unexpected status ends
            // the operation.
            switch (eState)
            {
                // Send jump to bdl and check if the lodaer is attached to any driver
                case eStateUpload.eStateJumpToBld:
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            pbarLog.Value = 0;
                            btnBreakUpload.IsEnabled = false;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Clears any pending timeout before the first command; BldCommand arms
                            // a fresh one when it sends.
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            // Replies to the jump are not read as version data; the info step sets
                            // this back to true.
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
                            // Accepts READY alone (0x0001) or together with APP_WORD (0x8001) or
                            // NO_APP (0x0005); any other status word ends the upload.
                            if ((uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) || (uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) || (uiBldStatus == BLD_STATUS_READY))
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateGetBldInfo;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                // Holds the dispatcher thread for 3 s before the info request goes
                                // out on the next tick; the window handles no input during that
                                // time.
                                Thread.Sleep((int)(3000));
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        break;
                    }

                // Read bootloader revisions
                case eStateUpload.eStateGetBldInfo:
                    {
                        // Set before the request so that ReceivedBldReply stores bytes 10 and 11
                        // of the reply as the bootloader version logged below.
                        bStatusOnlyReply = true;
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Reading bootloader info...", 0);

                            if (!GetBldStatusAndInfo())
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }

                            // Logged when the request is sent; the reply itself is judged in the
                            // eReplyRxed branch on a later tick.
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

                                UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer.ToString() + "." + bBldMinorVer.ToString(), 1);
                                // bPacketSize is whatever was set through its property; the reply
                                // does not change it.
                                UpdateStatusLog("   Packet Size : " + bPacketSize.ToString() + " bytes ", 1);
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateClearFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                pbarLog.Value += 0.5;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        break;
                    }

                //Send clear command to bootloader to clear the app flash memory
                case eStateUpload.eStateClearFlash:
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                            // A failed send returns false without a log line of its own;
                            // tmrUpload_Tick then logs the general failure.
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
                                // Starts the erase wait: the clearing state runs for 12 s before
                                // it asks for the status.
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
                    }

                //Wait the clearning time
                case eStateUpload.eStateClearingFlash:
                    {
                        // Logs a dot and adds 0.5 to the progress bar about once a second,
                        // whatever the reply state.
                        if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                        {
                            UpdateStatusLog(".", 0);
                            pbarLog.Value += 0.5;
                            dtInterval = DateTime.Now;
                        }

                        uiTickCounter++;

                        // Only after 12 s does the step poll the bootloader; before that each tick
                        // only updates the dots. The poll then uses the same three phases as the
                        // other states.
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
                                    // The break button becomes usable here, for the packet
                                    // writing, and again once the upload has finished.
                                    btnBreakUpload.IsEnabled = true;
                                    // The cast truncates the bar value, so 6.5 becomes 6, and
                                    // packet progress is added on top of this base.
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
                    }

                //Send new packet to bootloader to flash memory
                case eStateUpload.eStateWriteFlash:
                    {
                        byte[] baPacket = new byte[bPacketSize];

                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            // The line stays open so that the success or failure text logged next
                            // continues it.
                            UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);

                            // Sends the packet at the current index. A transmit failure is retried
                            // on the next tick because the state is reset to eNoReply, and the third
                            // retry ends the upload.
                            if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                // Back to eNoReply, so the next tick sends the same packet again.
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
                            if (bBldCmdTimeOuted == true)
                            {
                                // A timeout counts as a failure of this packet. On the first and
                                // second the state returns to eNoReply and the packet is sent
                                // again; the third ends the upload.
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
                            // The index is advanced first and rolled back only on a CRC failure.
                            // Any other non-ready status is logged as a failure and ends the
                            // upload.
                            uiPacketIdx++;

                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                // The retries used for this packet are added to the session total
                                // and the counter is cleared only on a ready reply, so CRC failures
                                // of the same packet add up to the limit.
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

                            // Spreads the range from uiProgressVal to 100 over the packet indexes:
                            // with uiProgressVal 6, 101 packets and uiPacketIdx 50 the bar shows 6
                            // + 50 * 94 / 100 = 53.
                            pbarLog.Value = uiProgressVal + (double)uiPacketIdx * (100 - uiProgressVal) / (uiTotalPacketCount - 1);

                            eReplyStatus = eBldMsgStatus.eNoReply;
                        }

                        // Checked on every tick of this state, after any reply handling; a cleared
                        // bUploadEnabled sends the next tick to eStateBreakUpload, which logs the
                        // interruption and returns false.
                        if (!bUploadEnabled)
                        {
                            eState = eStateUpload.eStateBreakUpload;
                            return true;
                        }

                        // The write state ends once the index equals uiTotalPacketCount - 1; the
                        // summed failures are logged and the upload goes on to the jump step.
                        if (uiPacketIdx == (uiTotalPacketCount - 1))
                        {
                            UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            eState = eStateUpload.eStateJumpToApp;
                        }
                        break;
                    }

                //Try jump to application
                case eStateUpload.eStateJumpToApp:
                    {
                        // A short pause between polls of the jump-to-application reply. A timeout
                        // or a non-ready reply ends the upload.
                        Thread.Sleep(100);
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
                                // Enabled again at the end; the first step disabled it.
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
                    }

                // Runs only when the machine is stepped again after finishing, and returns it to
                // its first state.
                case eStateUpload.eStateUploadFinished:
                    {
                        eState = eStateUpload.eStateJumpToBld;
                        break;
                    }

                // Reached after a user break seen in the write state; returning false makes
                // tmrUpload_Tick stop the timer.
                case eStateUpload.eStateBreakUpload:
                    {
                        UpdateStatusLog("Uploading has been interrupted by user!", 1);
                        return false;
                    }

                default:
                    {
                        break;
                    }
            }

            return true;
        }

        /// <summary>
        /// Back-up runs as: send BLD_BACK_UP and check the reply, wait a fixed 12 s, ask for the
        /// status, then request the firmware revisions through BldCommand2. During the wait the
        /// bootloader is not queried; only time and the bar advance.
        /// </summary>
        public Boolean BackUpFW()
        {
            switch (eStateFwBackUp)
            {
                // Send back-up command to bootloader
                case eStateBackUp.eStateJumpToBldBackUp:
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            pbarLog.Value = 0;
                            btnBreakUpload.IsEnabled = false;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            // As in the upload, replies to this first command are not read as
                            // version data.
                            bStatusOnlyReply = false;

                            UpdateStatusLog("Jumping to bootloader...", 0);
                            if (!JumpToBldAndBackUp())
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
                            // Same accepted status words as the upload's jump step: 0x0001, 0x8001
                            // or 0x0005.
                            if ((uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) || (uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) || (uiBldStatus == BLD_STATUS_READY))
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eStateFwBackUp = eStateBackUp.eStateCreatingBackUp;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                dtStart = DateTime.Now;
                                dtInterval = DateTime.Now;

                                UpdateStatusLog("Creating Back-Up ...", 0);
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        break;
                    }

                // Wait back-up process (few seconds)
                case eStateBackUp.eStateCreatingBackUp:
                    {
                        if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                        {
                            UpdateStatusLog(".", 0);
                            // Adding 5 per second over the 12 s wait raises the bar by about 60.
                            pbarLog.Value += 5;
                            dtInterval = DateTime.Now;
                        }

                        uiTickCounter++;

                        if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(12000))
                        {
                            // Moves on after 12 s whatever the device is doing; the check state
                            // then asks for the status.
                            eStateFwBackUp = eStateBackUp.eStateCheckBackUp;
                        }
                        break;
                    }

                // Check back-up process
                case eStateBackUp.eStateCheckBackUp:
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Back-Up finished.", 1);
                            UpdateStatusLog("Checking back-up...", 0);
                            if (!GetBldStatusAndInfo())
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                            // Logged when the request is sent; the back-up is judged from the
                            // reply in the eReplyRxed branch.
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
                                UpdateStatusLog("Back-up is valid", 1);
                                eStateFwBackUp = eStateBackUp.eStateReadFwRevisions;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                pbarLog.Value += 0.5;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        break;
                    }

                // Read Fw revisions
                case eStateBackUp.eStateReadFwRevisions:
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Read Firmware revisions ...", 0);
                            // The revision request goes through BldCommand2, and its answer
                            // arrives through ReceivedFwRevisions, which sets eReplyRxed but
                            // leaves uiBldStatus unchanged; the READY test below therefore sees
                            // the status from the back-up check.
                            if (!ReadFwRevisions())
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
                                eStateFwBackUp = eStateBackUp.eStateBackUpFinished;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                UpdateStatusLog(" Fw Revsions :" + sAllFwRevisions, 1);
                                UpdateStatusLog(" Firmware Back-up done! ", 1);
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        break;
                    }

                case eStateBackUp.eStateBackUpFinished:
                    {
                        // Returns the back-up machine to its first state if it is stepped again
                        // after finishing.
                        eStateFwBackUp = eStateBackUp.eStateJumpToBldBackUp;
                        break;
                    }

                default:
                    {
                        break;
                    }
            }
            return true;
        }

        /// <summary>
        /// Same flow as BackUpFW, with BLD_RESTORE as the first command and a 10 s wait instead of
        /// 12 s.
        /// </summary>
        public Boolean RestoreFW()
        {
            switch (eStateFwRestore)
            {
                // Send restore command to bootloader
                case eStateRestore.eStateJumpToBldRestore:
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            pbarLog.Value = 0;
                            btnBreakUpload.IsEnabled = false;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            bStatusOnlyReply = false;

                            UpdateStatusLog("Jumping to bootloader...", 0);
                            if (!JumpToBldAndRestore())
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
                            if ((uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) || (uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) || (uiBldStatus == BLD_STATUS_READY))
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eStateFwRestore = eStateRestore.eStateRestoringFw;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                dtStart = DateTime.Now;
                                dtInterval = DateTime.Now;

                                UpdateStatusLog("Restoring firmware ...", 0);

                                // A 10 ms pause on the dispatcher thread before the wait state
                                // starts on the next tick.
                                Thread.Sleep(10);
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        break;
                    }

                // Wait restoring process (few seconds)
                case eStateRestore.eStateRestoringFw:
                    {

                        if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                        {
                            UpdateStatusLog(".", 0);
                            // Adding 5 per second over the 10 s wait raises the bar by about 50.
                            pbarLog.Value += 5;
                            dtInterval = DateTime.Now;
                        }

                        uiTickCounter++;

                        // Unlike the upload's erase wait, this state never polls; it moves to the
                        // check after 10 s.
                        if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(10000))
                        {
                            eStateFwRestore = eStateRestore.eStateCheckRestoredFw;
                        }
                        break;
                    }

                // Check restored firmware
                case eStateRestore.eStateCheckRestoredFw:
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Restoring finished.", 1);
                            UpdateStatusLog("Checking restored fw...", 0);
                            if (!GetBldStatusAndInfo())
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
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog("   Restored firmware is valid", 1);
                                eStateFwRestore = eStateRestore.eStateReadFwRevisions;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                pbarLog.Value += 0.5;
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        break;
                    }

                // Read Fw revisions
                case eStateRestore.eStateReadFwRevisions:
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Read Firmware revisions", 1);
                            // Same reply path as in the back-up: the READY test below sees the
                            // status stored by the restore check.
                            if (!ReadFwRevisions())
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
                                eStateFwRestore = eStateRestore.eStateRestoreFinished;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                UpdateStatusLog(" Fw Revsions :" + sAllFwRevisions, 1);
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        break;
                    }

                case eStateRestore.eStateRestoreFinished:
                    {
                        // Returns the restore machine to its first state if it is stepped again
                        // after finishing.
                        eStateFwRestore = eStateRestore.eStateJumpToBldRestore;
                        break;
                    }

                default:
                    {
                        break;
                    }
            }
            return true;
        }

        /// <summary>
        /// Sends BLD_HOLD_UP over and over for up to 20 s until the device answers READY. Each
        /// command has a 20 ms timeout, which BldTimeout turns into 20 / 100 = 0 ticks, so a
        /// missing reply is flagged on the first timeout tick, about 100 ms after sending.
        /// </summary>
        public Boolean HoldInBootloader()
        {
            switch (eStateHoldinBtl)
            {
                case eStateHold.eStateHoldInit:
                    {
                        UpdateStatusLog("Trying to hold bootloader...", 0);
                        // Starts the 20 s window and the once-a-second dots.
                        dtStart = DateTime.Now;
                        dtInterval = DateTime.Now;

                        eStateHoldinBtl = eStateHold.eStateTryToHold;

                        break;
                    }

                case eStateHold.eStateTryToHold:
                    {
                        if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                        {
                            UpdateStatusLog(".", 0);
                            pbarLog.Value += 5;
                            dtInterval = DateTime.Now;
                        }

                        // After 20 s without a READY reply the operation ends as finished, not
                        // failed, so tmrUpload_Tick stops without a failure line.
                        if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(20000))
                        {
                            eStateHoldinBtl = eStateHold.eStateHoldFinished;
                            UpdateStatusLog("  Device is not bootload mode !", 1);
                        }

                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            if (!HoldUpInBootloader())
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                            // One dot for each hold command sent, on top of the once-a-second
                            // dots.
                            UpdateStatusLog(".", 0);
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted == true)
                            {
                                // A timeout here is not a failure: the state goes back to eNoReply
                                // so the next tick sends another hold command.
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                eReplyStatus = eBldMsgStatus.eNoReply;
                            }

                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog("  Device is in bootload mode", 1);
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                eStateHoldinBtl = eStateHold.eStateHoldFinished;
                            }
                            else
                            {
                                // Any reply status other than READY ends the hold with false.
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }

                        break;
                    }

                case eStateHold.eStateHoldFinished:
                    {
                        break;
                    }

                default:
                    {
                        break;
                    }
            }
            return true;
        }

        /// <summary>
        /// Moves eReplyStatus to eReplyRxed only when a command is pending and bMsgRxedSuccesfully
        /// is true. Every other case sets eWaitForReply, so a call made with eNoReply or eTxError
        /// also marks a command as pending. Returns the new value as a byte.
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
        /// Sends one command unless one is already pending. When none is pending it sends through
        /// TxMsg_WriteBootloader; success arms the timeout with uiBldTimeout and returns true, and
        /// a failed send sets eTxError and returns false. When a command is pending it sends
        /// nothing, only polls WaitForReply, and returns false.
        /// </summary>
        public Boolean  BldCommand(ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, ushort uiBldTimeout)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                // Set before transmitting; the receive methods accept a reply only in this state.
                eReplyStatus = eBldMsgStatus.eWaitForReply;

                if (SerialCom_INV_08_12_24.TxMsg_WriteBootloader(bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true) == true)
                {
                    BldTimeout(TMR_BLD_TIMEOUT_EN, uiBldTimeout);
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
                return false;
            }
        }

        /// <summary>
        /// Same pending check as BldCommand, but sends a channel read with the arguments 6 and 0
        /// through TxMsg_ReadChnannelVal and always uses the 1000 ms default timeout. Its result is
        /// not read, so the send branch returns true.
        /// </summary>
        public Boolean BldCommand2()
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, 6, 0);
                BldTimeout(TMR_BLD_TIMEOUT_EN, BLD_COMMAND_TIMEOUT_MS);

                return true;
            }
            else
            {
                eReplyStatus = (eBldMsgStatus)WaitForReply();
                return false;
            }
        }

        /// <summary>
        /// Each wrapper from here to HoldUpInBootloader sends one boot-control word with packet
        /// number 0 and no data through BldCommand, and has the same return rules.
        /// </summary>
        public Boolean JumpToApp()
        {
            return BldCommand(BLD_JUMP_TO_BLD, 0x0000, new byte[0], BLD_COMMAND_TIMEOUT_MS);
        }

        public Boolean JumpToBld()
        {
            return BldCommand(BLD_JUMP_TO_BLD, 0x0000, new byte[0], BLD_COMMAND_TIMEOUT_MS);
        }

        public Boolean JumpToBldAndBackUp()
        {
            return BldCommand(BLD_BACK_UP, 0x0000, new byte[0], BLD_COMMAND_TIMEOUT_MS);
        }

        public Boolean JumpToBldAndRestore()
        {
            return BldCommand(BLD_RESTORE, 0x0000, new byte[0], BLD_COMMAND_TIMEOUT_MS);
        }

        public Boolean GetBldStatusAndInfo()
        {
            return BldCommand(BLD_BOOT_CONTROL, 0x0000, new byte[0], BLD_COMMAND_TIMEOUT_MS);
        }

        public Boolean HoldUpInBootloader()
        {
            // The 20 ms timeout rounds down to zero timeout ticks in BldTimeout.
            return BldCommand(BLD_HOLD_UP, 0x0000, new byte[0], 20);
        }

        public Boolean ReadFwRevisions()
        {
            // The only command sent through BldCommand2; its reply comes back through
            // ReceivedFwRevisions.
            return BldCommand2();
        }

        /// <summary>
        /// Accepts a reply only while a command is pending; otherwise it returns false and changes
        /// nothing. The status word is big-endian in bytes 8 and 9, so 0x80 followed by 0x01 gives
        /// 0x8001. With bStatusOnlyReply true, bytes 10 and 11 are stored as the bootloader major
        /// and minor version. In both branches the reply is marked received, and baRxData must hold
        /// at least 12 bytes.
        /// </summary>
        public Boolean ReceivedBldReply(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);

                if (!bStatusOnlyReply)
                {
                    if (uiLastPacketIdx == (ushort)((baRxData[10] << 8) + baRxData[11]))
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
        /// Marks a reply received whatever the current state and stores the revision text;
        /// uiBldStatus keeps its previous value.
        /// </summary>
        public Boolean ReceivedFwRevisions(String sFwRev)
        {
            eReplyStatus = eBldMsgStatus.eReplyRxed;
            sAllFwRevisions = sFwRev;
            return true;
        }


        /// <summary>
        /// Works like ReceivedBldReply for packet replies: it reads the big-endian status from
        /// bytes 8 and 9, marks the reply received, and returns false when no command is pending.
        /// The packet number in bytes 10 and 11 is read with the top bit of byte 10 masked off by
        /// 0x7F.
        /// </summary>
        public Boolean ReceivedBldPacket(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);

                if (uiLastPacketIdx == (ushort)(((baRxData[10] & 0x7F) << 8) + baRxData[11]))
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

        public Boolean ClearFlash()
        {
            return BldCommand(BLD_CLEAR_FLASH, 0x0000, new byte[0], BLD_COMMAND_TIMEOUT_MS);
        }

        public Boolean WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            // uiPacketNumber goes out as the command's packet number and baPacketData as its
            // payload; the write state passes the row index and the row itself.
            return BldCommand(BLD_WRITE_PAGE, uiPacketNumber, baPacketData, BLD_COMMAND_TIMEOUT_MS);
        }

        /// <summary>
        /// MSB-first CRC-8 over the first datalength bytes, with polynomial 0x07, start value 0 and
        /// no final XOR; masking with 0xFF after each shift keeps crc within one byte. For the
        /// single byte 0x01 the bit moves up through seven shifts to 0x80, and the eighth shift
        /// gives 0x100 ^ 0x07, masked to 0x07.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int crc = 0;
            for (int i = 0; i < datalength; ++i)
            {
                crc ^= data[i] & 0xFF;
                for (int j = 0; j < 8; ++j)
                {
                    if ((crc & (0x80)) != 0)
                    {
                        crc = crc << 1;
                        crc ^= 0x07;
                    }
                    else
                    {
                        crc = crc << 1;
                    }

                    crc = crc & 0xFF;
                }
            }

            return crc;
        }

        public UInt16 CRC16(byte[] data, int datalength)
        {
            // MSB-first CRC-16 with polynomial 0x1021, start value 0xFFFF and no final XOR. Each
            // byte is XORed into the high byte before its eight shifts, and the UInt16 casts drop
            // the bit shifted out. With datalength 0 the result is 0xFFFF.
            UInt16 wCrc = (UInt16)0xFFFF;
            for (int i = 0; i < datalength; i++)
            {
                wCrc ^= (UInt16)((data[i]) << 8);
                for (int j = 0; j < 8; j++)
                {
                    if ((wCrc & 0x8000) != 0)
                        wCrc = (UInt16)((wCrc << 1) ^ (0x1021));
                    else
                        wCrc <<= 1;
                }
            }
            return wCrc;
        }
        #region Update and SWVersion functions

        // Update status log...
        public void UpdateStatusLog(String text, byte new_line)
        {
            // Any new_line value other than 1 leaves the line open; this is how a step's message
            // and its later success or failure text end up on one line.
            if (new_line == 1) text += Environment.NewLine;
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }

        // Release proccesses
        public static void DoEvents()
        {
            // Invoke blocks until the dispatcher runs the empty delegate at ApplicationIdle
            // priority, so queued work of higher priority, such as rendering and input, runs
            // first.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle,
                new ThreadStart(delegate { }));
        }

        // Timeout for uploading bootloader
        private void BldTimeout(Boolean enable, ushort uiTimeOut1Ms)
        {
            // Converts milliseconds into ticks of tmrBldCmdTimeOut: Interval.Milliseconds is 100
            // here, so 1000 ms gives 10 and 20 ms gives 0. Enabling restarts the count and clears
            // the flag. Disabling stops the timer and clears the flag but leaves the count, which
            // the next enable resets.
            if (enable == true)
            {
                uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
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
        /// The flag is set on the first tick where the count exceeds the limit, so a limit of 10
        /// fires on the 11th tick, about 1.1 s after arming, and a limit of 0 fires on the first
        /// tick, about 100 ms after arming.
        /// </summary>
        void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            uiBldCmdTimeOutTickCnt++;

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
