/*
 * Drives a firmware upload from a parsed hex file to one or more bootloader devices, one
 * state-machine step per tick of a DispatcherTimer. StartFWUpload builds a per-device table and
 * starts the timer. UploadFW then sends addressed jump-to-bootloader commands device by device,
 * broadcasts the file's lines in batches each followed by a reply request, rewinds or advances on
 * the replies, and finally sends addressed finish-transfer commands to every device in two rounds.
 * Replies arrive through ReceivedBldReply or ReceivedBldPacket, and a second 100 ms timer, armed
 * by BldTimeout, sets bBldCmdTimeOuted. OpenHexFile must run before StartFWUpload, and the UI
 * elements must be assigned first.
 */
using ZennoTec;
using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Security.Cryptography;
using System.IO;


namespace JalraRen.LBC
{
    /// <summary>
    /// Holds all upload state in instance fields except eState, packetToBeSent and
    /// packetTotalCount, which are static and so are shared by every instance of this class.
    /// </summary>
    public class Bootloader_LBC_Broadcast
    {
        #region bootloader status codes
        // Describes the status of the message reply (received (success) or error, no reply or transmission error)
        public enum eBldMsgStatus
        {
            eNoReply = 0,
            eWaitForReply = 1,
            /// <summary>
            /// eReplyRxed (2) and eTxError (3) both have bit 1 set. The states combine device
            /// statuses with a bitwise AND that starts from eReplyRxed, so the result stays
            /// eReplyRxed only when every device is eReplyRxed or eTxError; eNoReply (0) or
            /// eWaitForReply (1) in any entry turns it into eNoReply.
            /// </summary>
            eReplyRxed = 2,
            eTxError = 3
        }

        // Bootloader flags:
        //	Transfer control flags	- describe mode of the dataRx - flash upload, CM-4 or CM-1 firmware update etc.
        public const ushort INIT_TRANSFER = 0x0000;
        /// <summary>
        /// These values go out as the control word of a bootloader frame: PACKET_DATA carries a hex
        /// line, REPLY_REQUEST asks every device for its status, and FINISH_TRANSFER is sent by
        /// both JumpToApp and EvaluateCRC.
        /// </summary>
        public const ushort PACKET_DATA = 0x0020;
        public const ushort REPLY_REQUEST = 0x0040;
        public const ushort FINISH_TRANSFER = 0x0060;
        public const ushort EVALUATE_CRC_SHA256 = 0x0080;

        //	OpCodes for bootloading process
        public const ushort BLD_CLEAR_FLASH = 0x0001;

        //  Status codes describing bootloader or application status
        public const ushort BLD_STATUS_READY = 0x0001;
        /// <summary>
        /// Single-bit masks that a device reports in bytes 9 and 10 of its reply. UploadFW mostly
        /// compares the whole word for equality and tests BLD_STATUS_CRC_FAIL on its own with a
        /// bitwise AND.
        /// </summary>
        public const ushort BLD_STATUS_CRC_FAIL = 0x0002;
        public const ushort BLD_STATUS_NO_APP = 0x0004;
        public const ushort BLD_STATUS_ERASE_FAIL = 0x0008;
        public const ushort BLD_STATUS_WRITE_FAIL = 0x0010;
        // Status flags:
        public const ushort BLD_STATUS_BROADCAST_UPLOAD = 0x4000; // CMD broadcasted messages are repliied by its devices' boards
        /// <summary>
        /// 0x6000 includes the 0x4000 broadcast bit. OR-ed with BLD_STATUS_READY it gives 0x6001,
        /// one of the three words the per-device jump states accept; the other two are 0x0005 and
        /// 0x0001.
        /// </summary>
        public const ushort BLD_STATUS_APP_WORD = 0x6000; // Application status bits (app running & valid)

        //	Address description
        public const ushort BLD_BROADCAST_GLOBAL_ADDRESS = 0x00FF; // messages for all of the devices
        // Keys
        public const ushort BLD_JMP_TO_BLD_KEY = 0x3355;    // jmp to bld mode
        /// <summary>
        /// Sent by ClearFlash in the packet-number field of the broadcast clear-flash command.
        /// </summary>
        public const ushort BLD_CLEAR_FLASH_KEY = 0xA55A;   // erase app flash
        #endregion

        #region bootloader public declarations
        /// <summary>
        /// Holds the address array passed to StartFWUpload; saDevData is built from the same array.
        /// </summary>
        public byte[] bDevAddr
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

        #region bootloader public variables

        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One byte array per hex line, each ending in CR and LF after OpenHexFile. The array index
        /// is the packet number broadcast with that line, and the array length sets the total
        /// packet count.
        /// </summary>
        public byte[][] baHexFileAsString;
        public ulong hex_start_address;
        public bool hexformat_32bit;
        private byte[] _bDevAddr;
        #endregion

        #region private bootloader declarations
        /// <summary>
        /// WaitForReply promotes the class-wide status to eReplyRxed only when this is true.
        /// </summary>
        private bool bMsgRxedSuccesfully;
        /// <summary>
        /// Class-wide bootloader status: the OR of every device's status word in the broadcast
        /// states, or the single word parsed by ReceivedBldPacket.
        /// </summary>
        private ushort uiBldStatus;
        
        #endregion

        #region private bootloader variables
        private byte _bPacketSize;
        /// <summary>
        /// ReceivedBldReply copies this into a device's uiLastPacketIdx when the reply is not
        /// status-only.
        /// </summary>
        private ushort uiLastPacketIdx;
        private ushort _bPageSize = 1024;
        private bool _bUploadEnabled;
        /// <summary>
        /// Set by tmrBldCmdTimeOut_Tick once the armed timeout has elapsed and cleared by
        /// BldTimeout; the waiting branches of UploadFW poll it.
        /// </summary>
        private bool bBldCmdTimeOuted;
        private ushort uiBldCmdTimeOutTickCnt;
        /// <summary>
        /// Timeout length in 100 ms timer ticks, computed by BldTimeout from milliseconds.
        /// </summary>
        private ushort uiBldCmdTimeOut;
        /// <summary>
        /// Readable names for the enable argument of BldTimeout.
        /// </summary>
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;
        /// <summary>
        /// Chooses how ReceivedBldReply reads bytes 11 and 12 of a reply. When true they are stored
        /// as the major and minor bootloader versions; otherwise the version fields are left
        /// untouched.
        /// </summary>
        private bool bStatusOnlyReply = true;
        private byte _bFWrevMinor;
        private byte _bFWrevMajor;
        #endregion

        #region bootloader internal variables
        /// <summary>
        /// Index of the next hex line to broadcast, also sent as its packet number. It is rewound
        /// when a batch is not fully acknowledged and reset to 0 on several failure paths.
        /// </summary>
        private ushort uiPacketIdx;
        private ushort uiTotalPacketCount;
        /// <summary>
        /// Retry counter shared by every state. Timeouts, failed line sends, rewound batches and
        /// CRC failures all add to it, and most paths give up once it passes 2.
        /// </summary>
        private ushort uiRepeatPacketCnt;
        /// <summary>
        /// Running total of retries, added to on each acknowledged reply in the write state.
        /// </summary>
        private ushort uiRepeatedPacketSum;
        /// <summary>
        /// Progress bar value captured when flash clearing finishes.
        /// </summary>
        private ushort uiProgressVal;

        /// <summary>
        /// Counts batches whose line count matched the devices' reported receive count. It feeds
        /// the batch log message and is reset when each finish-transfer round completes.
        /// </summary>
        public int packageCounter;
        public byte[] allHexData;
        /// <summary>
        /// SHA-256 of the raw hex file, set by OpenHexFile, or null if the file could not be
        /// hashed.
        /// </summary>
        public byte[] SHA256;
        /// <summary>
        /// Grows by the device count on each tick spent waiting in the write state.
        /// </summary>
        private ushort waitForReplyCount;

        /// <summary>
        /// Start of the clear-flash wait; the clearing state only looks at replies once 12 seconds
        /// have passed since this moment.
        /// </summary>
        private DateTime dtStart;
        private DateTime dtInterval;
        /// <summary>
        /// Ticks spent in the clearing state, reset when clearing starts.
        /// </summary>
        private ushort uiTickCounter;

        #endregion

        #region state definition
        /// <summary>
        /// Number of hex lines broadcast per batch before a reply request is sent. It is static, so
        /// changing it affects every instance.
        /// </summary>
        public static byte packetToBeSent = 100;
        public static int packetTotalCount = 0;
        /// <summary>
        /// Index into saDevData of the device addressed by the per-device states; it is passed on
        /// as a byte.
        /// </summary>
        ushort uiDevIdx = 0;
        /// <summary>
        /// Incremented on each acknowledged reply in the write state.
        /// </summary>
        ushort uiLocalPacketIdx = 0;
        /// <summary>
        /// Class-wide reply status used by the broadcast states; ReceivedBldReply and
        /// ReceivedBldPacket only take frames while it is eWaitForReply.
        /// </summary>
        private eBldMsgStatus eReplyStatus;


        // state variable
        private enum eStateUpload
        {
            /// <summary>
            /// From StartFWUpload the transitions run jump to bootloader, then write flash and get
            /// info alternating once per batch, then jump to app, check, and finished. Clear flash
            /// leads to clearing flash and then to write flash, and a break or a failed step ends
            /// the run.
            /// </summary>
            eStateJumpToBld = 0,
            eStateGetBldInfo,
            eStateClearFlash,
            eStateClearingFlash,
            eStateWriteFlash,
            eStateJumpToApp,
            eStateBreakUpload,
            eStateUploadFinished,
            eStateMreq,
            estateCheckCRC


        }

        /// <summary>
        /// Static, so every instance shares one upload state.
        /// </summary>
        private static eStateUpload eState;
        #endregion

        #region Dev address declarations
        /// <summary>
        /// One entry per address passed to StartFWUpload, holding that device's last reply. The
        /// entries are reset to eNoReply between steps so that the next reply can be recognised.
        /// </summary>
        public struct sDeviceData
        {
            public byte bDevAddr;               // CAN Address of marker device
            public byte bBldMajorVer;           // Bootloader major version
            public byte bBldMinorVer;           // Bootloader minor version
            public ushort uiBldStatus;          // Bootloader status
            public ushort uiLastPacketIdx;      // Last received packed index
            public eBldMsgStatus eReplyStatus;  // holds status of request of each marker device
        } // sDeviceData

        /// <summary>
        /// Built by StartFWUpload; every state indexes or loops over it, so it must exist before
        /// the timer ticks.
        /// </summary>
        sDeviceData[] saDevData;
        #endregion

        #region UIelements declarations
        /// <summary>
        /// Drives UploadFW: one step per tick, stopped during the step and restarted afterwards.
        /// </summary>
        public DispatcherTimer tmrUpload;
        /// <summary>
        /// Counts 100 ms ticks for the command timeout armed by BldTimeout.
        /// </summary>
        public DispatcherTimer tmrBldCmdTimeOut;
        /// <summary>
        /// tbLog, pbarLog and btnBreakUpload must be assigned before an upload starts, because the
        /// log, the progress code and the clear-flash code use them directly.
        /// </summary>
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;
        #endregion

        /// <summary>
        /// Creates both timers stopped. Start followed by IsEnabled = false leaves each one with
        /// its handler and interval set, so nothing runs until StartFWUpload enables them.
        /// bUploadEnabled starts out true.
        /// </summary>
        public Bootloader_LBC_Broadcast()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();
            tmrUpload.Tick += tmrUpload_Tick;
            // A 1 ms interval, so the next step follows as soon as the dispatcher gets to it.
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += tmrBldCmdTimeOut_Tick;
            // A 100 ms tick; BldTimeout divides timeouts by this value to get a tick count.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;
            bUploadEnabled = true;
        }

        public void StartIT()
        {
            Thread Thread1 = new Thread(new ThreadStart(UploadTest));
            Thread1.Start();
        }

        /// <summary>
        /// Reads the file as a list of ASCII hex lines through the BinaryFile reader, appends CR
        /// and LF to each line, hashes the whole file and returns true. If the reader reports
        /// failure, it returns false with sAppInfo set to "fail". packetTotalCount and
        /// packageCounter are reset first, whatever the outcome.
        /// </summary>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            
            packetTotalCount = 0;
            packageCounter = 0;

            if (new ZennoTec.BinaryFile().ReadHexFileAsAciiHexLines(filename, out baHexFileAsString))
               {
                for (int i = 0; i < baHexFileAsString.Length; i++)
                {
                    // Each line is copied into an array two bytes longer so that CR and LF can
                    // follow it. For example, a 43-byte line becomes 45 bytes ending in 0x0D 0x0A.
                    byte[] temp = new byte[baHexFileAsString[i].Length + 2];
                    Array.Copy(baHexFileAsString[i], temp, baHexFileAsString[i].Length);
                    temp[temp.Length - 2] = (byte)'\r';
                    temp[temp.Length - 1] = (byte)'\n';
                    baHexFileAsString[i] = temp;
                }
                // Hashes the file on disk, not the extended lines. A hashing failure leaves SHA256
                // null, but the method still returns true.
                SHA256 = GetSHA256(filename);
                sAppInfo = "...";
                return true;
            }
            else
            {
                sAppInfo = "fail";
                return false;
            }
        }


        /// <summary>
        /// Prepares a run for the given addresses and enables both timers, so the next upload tick
        /// begins with the jump-to-bootloader step. OpenHexFile must have succeeded and pbarLog
        /// must be set. At least one address is needed, because the first step reads saDevData[0].
        /// Always returns true.
        /// </summary>
        public bool StartFWUpload(byte[] bAddress)
        {
            bDevAddr = bAddress;
            // set the bootloader to be addressed with configured can address
            saDevData = new sDeviceData[bAddress.Length];
            for (int i = 0; i < bAddress.Length; i++)
            {
                saDevData[i].bDevAddr = bAddress[i];
            }

            // initiate upload process ( jump to bootloader )
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;
            eReplyStatus = eBldMsgStatus.eNoReply;
            // Cast to ushort, so the line count must stay below 65536.
            uiTotalPacketCount = (ushort)baHexFileAsString.Length;
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            // set 100% for progress bar value
            pbarLog.Maximum = baHexFileAsString.Count() / 100;
            Protocol_LBC.ResetRxedMessageFrame();
            uiDevIdx = 0;
            return true;
        }

        /// <summary>
        /// Stops both timers and resets the static state to the jump-to-bootloader step, so a later
        /// StartFWUpload begins from the start. Always returns true.
        /// </summary>
        public bool BreakUpload()
        {
            // if fw upload has been started, initiate break of upload process
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return true;
        }

        /// <summary>
        /// Hashes a byte array. Take over the full length copies the whole array, and any
        /// exception, such as one from a null argument, returns null.
        /// </summary>
        public byte[] GetSHA256(byte[] hexFileByteArray)
        {
            try
            {
                byte[] fileData = hexFileByteArray;
                var sha256 = new SHA256Managed();
                return sha256.ComputeHash(fileData.Take(hexFileByteArray.Length).ToArray<byte>());
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Hashes the raw bytes of the file, and the using block disposes the stream. Any failure,
        /// such as a missing file under FileMode.Open, returns null.
        /// </summary>
        public byte[] GetSHA256(string filename)
        {
            try
            {
                using (var fileStream = new FileStream(filename, FileMode.Open))
                {
                    var sha256 = new SHA256Managed();
                    return sha256.ComputeHash(fileStream);
                }
            }
            catch
            {
                return null;
            }
        }



        /************** private methods **********************/
        private void UploadTest()
        {
        }


        /// <summary>
        /// Stops the timer before running one step, so that the 1 ms interval restarts after the
        /// step and not during it. The timer is restarted unless the step failed or the upload
        /// finished. On failure the handler logs, zeroes uiTotalPacketCount and leaves eState as it
        /// was.
        /// </summary>
        private void tmrUpload_Tick(object sender, EventArgs e)
        {

            tmrUpload.Stop();
            if (!UploadFW())
            {
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                uiTotalPacketCount = 0;
                tmrUpload.Stop();
                return;
            }
            if (eState == eStateUpload.eStateUploadFinished)
            {
                tmrUpload.Stop();
                return;
            }
            else
                tmrUpload.Start();


        }

        /// <summary>
        /// Runs one upload step for the current eState and returns false when the upload must stop.
        /// Each state either sends a command and marks the relevant statuses eWaitForReply, or
        /// polls those statuses and the timeout flag to decide whether to retry, advance or fail.
        /// Several states block the calling thread with Thread.Sleep, for up to 3 seconds per
        /// device.
        /// </summary>
        public bool UploadFW()
        {
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:
                    // The batch line counter starts at 0, so the first write step compares the
                    // devices' received count against zero lines sent.
                    Protocol_LBC.repeatMessagesInPackage = 0;
                    // Per-device step: only saDevData[uiDevIdx] is inspected, and devices are
                    // jumped to the bootloader one at a time.
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        for (int i=0; i < saDevData.Length; i++)
                        {
                            // Clears every device's previous reply so that the addressed reply can
                            // be recognised.
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;
                        }
                        // No timeout runs before the send; BldCommand arms a 2000 ms timeout once
                        // the frame goes out.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        
                        // Replies in this step carry no version fields.
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr + " - Init transfer...", 0);
                        // Set before sending, because ReceivedBldReply ignores replies unless the
                        // class-wide status is waiting.
                        eReplyStatus = eBldMsgStatus.eWaitForReply;

                        // uiDevIdx is cast to byte for BldCommand, which addresses the frame with
                        // that device's address.
                        if (!JumpToBld(((byte)(uiDevIdx))))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // in this state we are waiting for the response to our previous command
                        if (bBldCmdTimeOuted)
                        {
                            // A timeout here fails the upload at once, with no retry.
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Accepts only 0x6001, 0x0005 or 0x0001; any other word, including one
                        // with an error bit, fails the upload.
                        if (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) || saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_READY | BLD_STATUS_NO_APP) || saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Blocks the thread running the timer tick for 3 seconds before the
                            // next device is addressed.
                            Thread.Sleep(3000);
                            uiDevIdx++;
                            // After the last device the run goes straight to writing, with all
                            // replies cleared and device iteration back at 0.
                            if (uiDevIdx == saDevData.Length)
                            {
                                eState = eStateUpload.eStateWriteFlash;
                                uiDevIdx = 0;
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



                //*************************************eStateGetBldInfo*******************************************
                case eStateUpload.eStateGetBldInfo:
                    // Replies to the reply request carry the bootloader major and minor versions
                    // in bytes 11 and 12.
                    bStatusOnlyReply = true;
                    // eTxError also leads to a new request. That status is left behind when a line
                    // send in the batch failed or when an earlier request failed to go out.
                    if (eReplyStatus == eBldMsgStatus.eNoReply || eReplyStatus == eBldMsgStatus.eTxError)
                    {
                        // Arms 1500 ms; BldCommandBroadcast re-arms the same value after a
                        // successful send.
                        BldTimeout(TMR_BLD_TIMEOUT_EN, 1500);
                        // Broadcasts REPLY_REQUEST to every device at once; a send failure ends
                        // the upload.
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
                            // On timeout all replies are discarded and the request goes out again
                            // on the next tick. Once the shared retry counter passes 2, the line
                            // index and batch counter are reset and the step fails.
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            for (int x = 0; x < saDevData.Length; x++)
                            {
                                saDevData[x].eReplyStatus = eBldMsgStatus.eNoReply;
                                saDevData[x].uiBldStatus = 0;
                            }

                            if (uiRepeatPacketCnt > 2)
                            {
                                uiPacketIdx = 0;
                                uiRepeatPacketCnt = 0;
                                packageCounter = 0;
                                return false;
                            }
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail + "timeOuted eWaitForReply", 1);
                        }
                        // Starts from eReplyRxed and ANDs in every device's status, so the result
                        // stays eReplyRxed only if all devices answered; eTxError also keeps it.
                        // The status words are ORed together for the check on the next tick. For
                        // example, devices at eReplyRxed and eWaitForReply give 2 & 1 = 0, so
                        // waiting continues.
                        eBldMsgStatus _eReplyStatus = eBldMsgStatus.eReplyRxed;
                        uiBldStatus = 0;
                        for (int x = 0; x < saDevData.Length; x++)
                        {
                            _eReplyStatus &= saDevData[x].eReplyStatus;
                            uiBldStatus |= saDevData[x].uiBldStatus;
                        }
                        if (_eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            eReplyStatus = eBldMsgStatus.eReplyRxed;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // A complete round of replies clears the retry counter.
                        uiRepeatPacketCnt = 0;
                        // Only a combined word of exactly 0x0001 lets the upload continue. Because
                        // the words are ORed, any other bit reported by any device fails the
                        // upload.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                UpdateStatusLog(String.Format("Read data{0} ", saDevData[i].bBldMinorVer), 1);
                            }

                            // If lines remain, another batch follows; otherwise the line index
                            // resets and the finish-transfer round starts.
                            if (uiPacketIdx < baHexFileAsString.Count())
                            {
                                eState = eStateUpload.eStateWriteFlash;
                            }
                            else
                            {
                                Thread.Sleep(2);
                                uiPacketIdx = 0;
                                eState = eStateUpload.eStateJumpToApp;
                            }
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                                saDevData[i].uiBldStatus = 0;
                            }
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;

                //*************************************eStateClearFlash*******************************************
                case eStateUpload.eStateClearFlash:
                    // Clear-flash replies carry no version fields.
                    bStatusOnlyReply = false;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // ClearFlash broadcasts the erase command with its key. On success the
                        // wait moves to the clearing state with a 15-second timeout, which
                        // replaces the 1500 ms one armed by the send.
                        if (ClearFlash())
                        {
                            eState = eStateUpload.eStateClearingFlash;

                            BldTimeout(TMR_BLD_TIMEOUT_EN, 15000);

                            // Both timestamps start now: dtStart gates the 12-second wait, and
                            // dtInterval is refreshed each second.
                            uiTickCounter = 0;
                            dtStart = DateTime.Now;
                            dtInterval = DateTime.Now;
                        }
                        else
                            return false;
                    }
                    break;

                //**********************************eStateClearingFlash********************************************
                case eStateUpload.eStateClearingFlash:
                    if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;
                    // Replies and timeouts are ignored for the first 12 seconds. After that, each
                    // tick checks the replies until the 150-tick timeout flag sets, about 15.1
                    // seconds after arming.
                    if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(12000))
                    {
                        if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            // in this state we are waiting for the response to our previous command
                            if (bBldCmdTimeOuted)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                return false;
                                
                            }
                            else
                            {
                                // Uses the same all-devices AND as the info step, but uiBldStatus
                                // is ORed onto its current value without being cleared first, so
                                // bits already in it carry over.
                                eBldMsgStatus _eReplyStatus = eBldMsgStatus.eReplyRxed;
                                for (int i = 0; i < saDevData.Length; i++)
                                {
                                    _eReplyStatus &= saDevData[i].eReplyStatus;
                                    uiBldStatus |= saDevData[i].uiBldStatus;
                                }
                                if (_eReplyStatus == eBldMsgStatus.eReplyRxed)
                                {
                                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                                }
                            }
                        }
                        else
                        {
                            if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                            {
                                // A combined word of exactly 0x0001 moves on to writing and
                                // re-enables the break button; anything else fails.
                                if (uiBldStatus == BLD_STATUS_READY)
                                {
                                    eState = eStateUpload.eStateWriteFlash;
                                    eReplyStatus = eBldMsgStatus.eNoReply;

                                    for (int x = 0; x < saDevData.Length; x++)
                                    {
                                        saDevData[x].eReplyStatus = eBldMsgStatus.eNoReply;
                                    }
                                    btnBreakUpload.IsEnabled = true;
                                    // Captures the progress value at the start of writing.
                                    uiProgressVal = (ushort)pbarLog.Value;
                                    
                                }
                                else
                                    return false;
                            }

                        }
                    }
                    break;
                //*************************************eStateWriteFlash*******************************************
                case eStateUpload.eStateWriteFlash:
                    // Batch step: sends up to packetToBeSent lines, then hands over to the info
                    // step to ask every device for a reply.
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        BldTimeout(TMR_BLD_TIMEOUT_EN, 1500);
                        // repeatMessagesInPackage still holds the number of lines sent in the
                        // previous batch. If the devices' reported received count differs, the
                        // index is rewound by that many lines and the whole batch is resent. For
                        // example, with 100 lines sent and 97 reported, uiPacketIdx goes from 200
                        // back to 100.
                        if (Protocol_LBC.recievedMessagesCountInReply != Protocol_LBC.repeatMessagesInPackage)
                        {
                            uiRepeatPacketCnt++;
                            uiPacketIdx -= Protocol_LBC.repeatMessagesInPackage;
                        }
                        else
                        {
                            // A matching count advances the progress bar by one batch.
                            pbarLog.Value++;
                            packageCounter ++;
                        }
                        Protocol_LBC.repeatMessagesInPackage = 0;
                        // Lines past the end are skipped, so the last batch can be shorter; 250
                        // lines go out as 100, 100 and 50.
                        for(ushort i = 0; i<packetToBeSent; ++i)
                        {
                            if (uiPacketIdx < baHexFileAsString.Count())
                            {
                                // WriteDataToFlash broadcasts the line without waiting for a
                                // reply. A failed send retries the same line by stepping i back,
                                // and the upload fails once the shared retry counter passes 2.
                                if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                                {
                                    uiRepeatPacketCnt++;
                                    i--;
                                    UpdateStatusLog(String.Format("Retry attempt {0}...", uiRepeatPacketCnt), 1);
                                    if (uiRepeatPacketCnt > 2)
                                    {
                                        uiPacketIdx = 0;
                                        return false;
                                    }
                                }
                                else
                                {

                                    // Pauses 1 ms between lines. The counter records how many
                                    // lines this batch holds, both for the next comparison and as
                                    // the packet number of the reply request.
                                    Thread.Sleep(1);
                                    Protocol_LBC.repeatMessagesInPackage++;
                                    uiPacketIdx++;
                                }
                            }
                        }
                        // The total in the log is the line count divided by 100, not by
                        // packetToBeSent.
                        UpdateStatusLog(String.Format("Package {0} of {1} sent ({2} packets) )", packageCounter, baHexFileAsString.Count() / 100, Bootloader_LBC_Broadcast.packetToBeSent) , 1);
                        Thread.Sleep(1);
                        // The info step sends the reply request on the next tick and, while lines
                        // remain, returns here for the next batch.
                        eState = eStateUpload.eStateGetBldInfo;
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)
                        {
                            // On timeout the replies are discarded, and the step fails once the
                            // shared retry counter passes 2, as in the info step.
                            uiRepeatPacketCnt++;
                            UpdateStatusLog(String.Format("Repeating..."), 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                                saDevData[i].uiBldStatus = 0;
                            }

                            if (uiRepeatPacketCnt > 2)
                            {
                                uiPacketIdx = 0;
                                return false;
                            }
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                        }
                        // Uses the same all-devices AND and status OR as the info step;
                        // waitForReplyCount grows by the device count each tick.
                        eBldMsgStatus _eReplyStatus = eBldMsgStatus.eReplyRxed;
                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            _eReplyStatus &= saDevData[i].eReplyStatus;
                            uiBldStatus |= saDevData[i].uiBldStatus;
                            waitForReplyCount++;
                        }
                        if (_eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            eReplyStatus = eBldMsgStatus.eReplyRxed;
                        }

                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // An acknowledged reply moves one line forward. A reported CRC failure
                        // steps back to the same index and fails once the counter passes 3, while
                        // any other word that is not ready simply continues.
                        uiPacketIdx++;
                        uiRepeatedPacketSum += uiRepeatPacketCnt;
                        uiRepeatPacketCnt = 0;
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog( Messages.sStatusSucces, 1);
                        }
                        else if ((uiBldStatus & BLD_STATUS_CRC_FAIL) != 0)
                        {
                            uiPacketIdx--;
                            uiRepeatPacketCnt++;
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            if (uiRepeatPacketCnt > 3)
                            {
                                return false;
                            }
                        }

                        eReplyStatus = eBldMsgStatus.eNoReply;
                        for (int i=0; i < saDevData.Length; i++)
                        {
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                        }
                        // continue with next packet transmission
                        uiLocalPacketIdx++;
                    }
                    if (!bUploadEnabled)
                    {
                        // When bUploadEnabled is false the state becomes eStateBreakUpload, whose
                        // step returns false.
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }

                    // Only outside a batch send, once every line has been sent.
                    if (eState == eStateUpload.eStateWriteFlash && uiPacketIdx >= uiTotalPacketCount)
                    {
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                        for (int i = 0; i < saDevData.Length; i++)
                        {
                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;
                        }
                    }

                    break;

                //***************************************eStateJumpToApp******************************
                case eStateUpload.eStateJumpToApp:
                    // Pauses 100 ms on every tick of this state.
                    Thread.Sleep(100);
                    // Per-device finish step: as in the jump-to-bootloader step, each device in
                    // turn gets an addressed FINISH_TRANSFER command through JumpToApp.
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        for (int i=0; i < saDevData.Length; i++)
                        {

                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;
                        }
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;

                        // in this state we are waiting for the response to our previous command
                        eReplyStatus = eBldMsgStatus.eWaitForReply;
                        if (!JumpToApp(((byte)(uiDevIdx)), null))
                        {
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // in this state we are waiting for the response to our previous command
                        if (bBldCmdTimeOuted)
                        {
                            // A timeout clears the replies and returns false either way; the
                            // counter only decides whether it is reset first.
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            for (int i = 0; i < saDevData.Length; i++)
                            {
                                saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                                saDevData[i].uiBldStatus = 0;
                            }
                            if (uiRepeatPacketCnt > 2)
                            {
                                uiRepeatPacketCnt = 0;
                                return false;
                            }
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Accepts the same three words as the jump-to-bootloader step. After a 500
                        // ms pause the next device is addressed, and after the last one the check
                        // round starts on device 0.
                        if (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) || saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_READY | BLD_STATUS_NO_APP) || saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_READY))
                        {
                            Thread.Sleep(500);
                            uiDevIdx++;
                            if (uiDevIdx == saDevData.Length)
                            {
                                eState = eStateUpload.estateCheckCRC;
                                UpdateStatusLog("Going to Step CHECK CRC", 1);
                                
                                packageCounter = 0;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                uiDevIdx = 0;
                                for (int i = 0; i < saDevData.Length; i++)
                                {
                                    saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    break;
                // Check round: repeats the per-device FINISH_TRANSFER exchange of the previous
                // state through JumpToApp, then marks the upload finished.
                case eStateUpload.estateCheckCRC:
                    Thread.Sleep(100);
                    if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        for (int i = 0; i < saDevData.Length; i++)
                        {

                            saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                            saDevData[i].uiBldStatus = 0;
                        }
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;

                        // in this state we are waiting for the response to our previous command
                        eReplyStatus = eBldMsgStatus.eWaitForReply;
                        if (!JumpToApp(((byte)(uiDevIdx)), null))
                        {
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // in this state we are waiting for the response to our previous command
                        if (bBldCmdTimeOuted)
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
                                uiRepeatPacketCnt = 0;
                                return false;
                            }
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            return false;
                        }
                    }
                    else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) || saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_READY | BLD_STATUS_NO_APP) || saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_READY))
                        {
                            Thread.Sleep(500);
                            uiDevIdx++;
                            // After the last device the state becomes eStateUploadFinished, which
                            // tmrUpload_Tick uses to stop the timer.
                            if (uiDevIdx == saDevData.Length)
                            {
                                eState = eStateUpload.eStateUploadFinished;
                                UpdateStatusLog("Uploading has been done succesfully!", 1);

                                packageCounter = 0;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                uiDevIdx = 0;
                                for (int i = 0; i < saDevData.Length; i++)
                                {
                                    saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    break;
                //*************************************eStateBreakUpload*******************************************
                case eStateUpload.eStateBreakUpload:
                    // Returning false makes tmrUpload_Tick log a failure and stop.
                    return false;
            }
            return true;
        }



        /// <summary>
        /// Promotes the class-wide status to eReplyRxed only if it was waiting and
        /// bMsgRxedSuccesfully is set; in every other case it forces eWaitForReply. Returns the new
        /// status as a byte, which callers cast back.
        /// </summary>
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
        /// Broadcasts one command to address 255, the value of BLD_BROADCAST_GLOBAL_ADDRESS, marks
        /// every device and the class-wide status as waiting, and arms a 1500 ms timeout on
        /// success. If a reply is still awaited, nothing is sent: the status is rechecked through
        /// WaitForReply and false is returned. A failed send sets eTxError.
        /// </summary>
        public bool BldCommandBroadcast(ushort uiBldCmd, ushort uiPacketNumber, byte[] baPacketData)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                for (int i = 0; i < saDevData.Length; i++)
                {
                    saDevData[i].eReplyStatus = eBldMsgStatus.eWaitForReply;
                }

                if (SerialCom_LBC.TxMsg_WriteBootloader(255, uiBldCmd, uiPacketNumber, baPacketData, true))
                {
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1500);
                    return true;
                }
                eReplyStatus = eBldMsgStatus.eTxError;
                return false;
            }
            eReplyStatus = (eBldMsgStatus)WaitForReply();
            return false;
        }

        /// <summary>
        /// With bWaitForReply true, this broadcast marks all statuses waiting and arms a 15-second
        /// timeout. With false it only sends, leaving statuses and timeout untouched unless the
        /// send fails, which sets eTxError; WriteDataToFlash uses this form for each data line.
        /// </summary>
        public bool BldCommandBroadcast(ushort uiBldCmd, ushort uiPacketNumber, byte[] baPacketData, bool bWaitForReply)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                if (bWaitForReply)
                {
                    eReplyStatus = eBldMsgStatus.eWaitForReply;
                    for (int i = 0; i < saDevData.Length; i++)
                    {
                        saDevData[i].eReplyStatus = eBldMsgStatus.eWaitForReply;
                    }

                    if (SerialCom_LBC.TxMsg_WriteBootloader(255, uiBldCmd, uiPacketNumber, baPacketData, true))
                    {
                        BldTimeout(TMR_BLD_TIMEOUT_EN, 15000);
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
                    if (SerialCom_LBC.TxMsg_WriteBootloader(255, uiBldCmd, uiPacketNumber, baPacketData, false))
                    {
                        return true;
                    }
                    else
                    {
                        eReplyStatus = eBldMsgStatus.eTxError;
                        return false;
                    }
                }
            }
            else
            {
                eReplyStatus = (eBldMsgStatus)WaitForReply();
                return false;
            }
        }

        /// <summary>
        /// Generic function for sending bootloader command to a specific device.
        /// </summary>
        public bool BldCommand(byte bDevIdx, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData)
        {
            // Addressed form of the broadcast: it tracks only the chosen device's status, sends to
            // that device's address and arms a 2000 ms timeout. If that device is still waiting,
            // WaitForReply's result is copied into its entry and false is returned; that call also
            // changes the class-wide status.
            if (saDevData[bDevIdx].eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                saDevData[bDevIdx].eReplyStatus = eBldMsgStatus.eWaitForReply;
                if (SerialCom_LBC.TxMsg_WriteBootloader(saDevData[bDevIdx].bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true))
                {
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 2000);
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
                return false;
            }
        }


        /// <summary>
        /// Sends FINISH_TRANSFER to one device, with the device's address as the packet number and
        /// data as the payload; UploadFW passes null.
        /// </summary>
        public bool JumpToApp(byte bDevIdx, byte[] data)
        {
            return BldCommand(bDevIdx, FINISH_TRANSFER, saDevData[bDevIdx].bDevAddr, data);
        }

        /// <summary>
        /// Sends the same FINISH_TRANSFER command as JumpToApp.
        /// </summary>
        public bool EvaluateCRC(byte bDevIdx, byte[] data)
        {
            return BldCommand(bDevIdx, FINISH_TRANSFER, saDevData[bDevIdx].bDevAddr, data);
        }

        /// <summary>
        /// Sends INIT_TRANSFER to one device, with an empty payload and its address as the packet
        /// number.
        /// </summary>
        public bool JumpToBld(byte bDevIdx)
        {
            return BldCommand(bDevIdx, INIT_TRANSFER, saDevData[bDevIdx].bDevAddr, new byte[0]);
        }



        /// <summary>
        /// Broadcasts REPLY_REQUEST with an empty payload and the number of lines in the last batch
        /// as the packet number.
        /// </summary>
        public bool GetBldStatusAndInfo()
        {

            if (Protocol_LBC.repeatMessagesInPackage == 0)
                return BldCommandBroadcast(REPLY_REQUEST, Protocol_LBC.repeatMessagesInPackage, new byte[0]);
            else
                return BldCommandBroadcast(REPLY_REQUEST, Protocol_LBC.repeatMessagesInPackage, new byte[0]);
        }



        /// <summary>
        /// Records one device's reply, but only while the class-wide status is waiting, and only
        /// into the first entry whose address matches and whose own status is waiting. The status
        /// word is byte 9 (high) and byte 10 (low); for example, 0x00 and 0x05 give 0x0005. Returns
        /// false when no entry takes the frame, as with a second reply from the same device. The
        /// frame must hold at least 13 bytes.
        /// </summary>
        public bool ReceivedBldReply(byte bRxAddr, byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                for (int i = 0; i < saDevData.Length; i++)
                {
                    if (bRxAddr == saDevData[i].bDevAddr)
                    {
                        if (saDevData[i].eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            saDevData[i].uiBldStatus = (ushort)(baRxData[9] << 8);
                            saDevData[i].uiBldStatus += baRxData[10];
                            // Status-only replies carry the bootloader major and minor versions in
                            // bytes 11 and 12.
                            if (bStatusOnlyReply)
                            {
                                saDevData[i].bBldMajorVer = baRxData[11];
                                saDevData[i].bBldMinorVer = baRxData[12];
                            }
                            else
                            {
                                // Other replies copy uiLastPacketIdx from this class rather than
                                // from the frame.
                                saDevData[i].uiLastPacketIdx = uiLastPacketIdx;
                                ushort uiBldLastPacketIdx = saDevData[i].uiLastPacketIdx;
                                ushort uiRxdLastPacketIdx = (ushort)(baRxData[11] << 8); uiRxdLastPacketIdx += baRxData[12];
                            }
                            saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the class-wide status word from bytes 9 and 10 and marks the class-wide reply as
        /// received, without touching any device entry. The frame is ignored unless a reply is
        /// awaited.
        /// </summary>
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (ushort)(baRxData[9] << 8);
                uiBldStatus += baRxData[10];
                ushort uiBldLastPacketIdx = uiLastPacketIdx;
                ushort uiRxdLastPacketIdx = (ushort)(baRxData[11] << 8); uiRxdLastPacketIdx += baRxData[12];
                eReplyStatus = eBldMsgStatus.eReplyRxed;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Broadcasts the erase command with BLD_CLEAR_FLASH_KEY in the packet-number field and
        /// waits for replies.
        /// </summary>
        public bool ClearFlash()
        {
            return BldCommandBroadcast(BLD_CLEAR_FLASH, BLD_CLEAR_FLASH_KEY, new byte[0]);
        }

        /// <summary>
        /// Broadcasts one hex line under its index without waiting for a reply.
        /// </summary>
        public bool WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            return BldCommandBroadcast(PACKET_DATA, uiPacketNumber, baPacketData, false);
        }


        #region CRC Calculation routines

        /// <summary>
        /// Bitwise CRC-8 with polynomial 0x07, most significant bit first. The start value 0xFFFF
        /// acts as 0xFF, because only bit 7 is tested and the result is masked to 8 bits after
        /// every byte. A datalength of 0 skips the loop and returns 0xFFFF; a datalength beyond the
        /// array throws.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int crc = 0xFFFF;

            for (int i = 0; i < datalength; ++i)
            {
                crc = crc ^ ((data[i] & 0xFF));
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc = crc << 1;
                        crc = crc ^ 0x7;
                    }
                    else
                    {
                        crc = crc << 1;
                    }
                }

                crc = (crc & 0xFF);
            }
            return crc;
        }

        /// <summary>
        /// Bitwise CRC-16 with polynomial 0x1021, start value 0xFFFF, most significant bit first
        /// and no final XOR, the parameters of CRC-16/CCITT-FALSE. Each byte is XORed into the high
        /// byte, and the ushort casts drop the bit shifted out. A datalength of 0 returns 0xFFFF.
        /// </summary>
        public ushort CRC16(byte[] data, int datalength)
        {
            ushort crc = 0xFFFF;

            for (int i = 0; i < datalength; i++)
            {
                crc = (ushort)(crc ^ ((data[i] & 0xFF) << 8));
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (ushort)(crc << 1);
                        crc = (ushort)(crc ^ 0x1021);
                    }
                    else
                    {
                        crc = (ushort)(crc << 1);
                    }
                }
            }
            return crc;
        }
        #endregion

        /// <summary>
        /// Appends text to tbLog, adding a newline when new_line is 1, and scrolls to the end.
        /// Dispatcher.CurrentDispatcher is the calling thread's dispatcher, so Invoke runs the
        /// append synchronously on that same thread.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1)
            {
                text += Environment.NewLine;
            }

            // need to use invoke due to the CurrRXMsg.Add thread access exception
            Dispatcher.CurrentDispatcher.Invoke((Action)(() =>
            {
                tbLog.AppendText(text);
                tbLog.ScrollToEnd();
                return;
            })
            );
        }

        /// <summary>
        /// Invokes an empty delegate at ApplicationIdle priority on the application dispatcher, so
        /// the call returns only after work queued at higher priority has been processed.
        /// </summary>
        public static void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle,
                (ThreadStart)delegate { });
        }

        /// <summary>
        /// Arms or cancels the command timeout. Enabling converts milliseconds to 100 ms ticks by
        /// integer division, clears the flag and counter, and starts the tick timer: 1500 ms gives
        /// 15, so the flag sets on the 16th tick, about 1.6 s later, and anything under 100 ms sets
        /// it on the first tick. Disabling stops the timer and clears the flag but leaves the
        /// counter as it is.
        /// </summary>
        private void BldTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable)
            {
                // set the global flag for bootloader timeout indication
                uiBldCmdTimeOut = (ushort)((uiTimeOut1Ms) / (Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds)));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                // start tick timer of timeout counter
                tmrBldCmdTimeOut.Start();
                return;
            }
            else
            {
                if (!enable)
                {
                    // stop tick timer of timeout counter
                    tmrBldCmdTimeOut.Stop();
                    // clear global flag for bootloader timeout indication
                    bBldCmdTimeOuted = false;
                    return;
                }
            }
        }

        /// <summary>
        /// Counts ticks, and once the count exceeds the armed limit, stops itself, resets the count
        /// and sets bBldCmdTimeOuted for UploadFW to see.
        /// </summary>
        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            uiBldCmdTimeOutTickCnt++;
            if (uiBldCmdTimeOutTickCnt > uiBldCmdTimeOut)
            {
                tmrBldCmdTimeOut.Stop();
                tmrBldCmdTimeOut.IsEnabled = false;
                uiBldCmdTimeOutTickCnt = 0;
                bBldCmdTimeOuted = true;
            }
        }
    }
}
