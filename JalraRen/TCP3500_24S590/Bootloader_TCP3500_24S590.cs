using System;
using System.Data;
using System.Text;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Threading;
using System.IO;
using System.Windows.Threading;
using MelroLio;
using System.IO.Ports;
using System.Windows.Controls.Primitives;
using GardeRex_Devices.TCP3500_24S590;
using ZennoTec;

#pragma warning disable 420     // suppress error with volatile
namespace JalraRen.TCP3500_24S590
{
    /// <summary>
    /// This class implements uploader for devices
    /// </summary>
    /// <remarks>
    /// This class contains all function which are used for firmware uploading process
    /// </remarks>
    public class Bootloader_TCP3500_24S590
    {
        #region ENUM
        /// <summary>
        /// This is the enum for all possible status replyes from device
        /// </summary>
        /// <remarks>
        /// This enum describes possible status after sending command to device.
        /// </remarks>
        public enum eBldMsgStatus : int
        {
            /// <summary>
            /// A state handler sends its command only in eNoReply. BldCommand then moves to
            /// eWaitForReply, and the receive handlers move to eReplyRxed.
            /// </summary>
            eNoReply,
            eWaitForReply,
            eReplyRxed,
            eTxError
        }

        /// <summary>
        /// This is the enum for all possible states during firmware uploading process
        /// </summary>
        /// <remarks>
        /// This enum describes firmware uploading state-machine
        /// </remarks>
        private enum eStateUpload : int
        {
            /// <summary>
            /// The states run in declaration order from eStateJumpToBld to eStateJumpToApp.
            /// eStateBreakUpload is entered only from the write state, when bUploadEnabled is
            /// cleared.
            /// </summary>
            eStateJumpToBld,
            eStateGetBldInfo,
            eStateClearFlash,
            eStateClearingFlash,
            eStateWriteFlash,
            eStateJumpToApp,
            eStateBreakUpload,
            eStateUploadFinished
        }
        #endregion

        #region variables
        // binary buffer of FW for upload
        public byte[] baHexFileAsBinary;
        // string buffer of FW for upload
        public byte[][] baHexFileAsString;
        // start address of application in hex memory
        public UInt64 hex_start_address;
        // set 2 bytes as we will use 32bit (4bytes) hex file format => all addresses with leading 0x0000!
        public bool hexformat_32bit;
        // address of concrete device
        public byte bDevAddr { get { return _bDevAddr; } set { _bDevAddr = value; } }

        private byte _bDevAddr;
        // size of bootloader packet content
        public byte bPacketSize { get { return _bPacketSize; } set { _bPacketSize = value; } } // size of bootloader packet content
        public ushort bPageSize { get { return _bPageSize; } set { _bPageSize = value; } }
        private bool bMsgRxedSuccesfully;           // Indicator of succesfull rx. 
        /// <summary>
        /// Last status word parsed from a reply, read big-endian from bytes 8 and 9.
        /// </summary>
        private UInt16 uiBldStatus;                 // Status of bootloader

        // these are the possible bootloader commands
        public const UInt16 BLD_JUMP_TO_BLD = 0x8000;
        public const UInt16 BLD_JUMP_TO_APP = 0x4000;
        public const UInt16 BLD_CLEAR_FLASH = 0x0001;
        public const UInt16 BLD_READ_BOOT_STATUS = 0x0000;
        public const UInt16 BLD_STATUS_READY = 0x0001;
        public const UInt16 BLD_STATUS_CRC_FAIL = 0x0002;
        public const UInt16 BLD_STATUS_NO_APP = 0x0004;
        public const UInt16 BLD_STATUS_ERASE_FAIL = 0x0008;
        public const UInt16 BLD_STATUS_WRITE_FAIL = 0x0010;
        public const UInt16 BLD_STATUS_APP_WORD = 0x8000;

        // these are the data to be stored in the device parameters
        private byte _bPacketSize;              // bootloader packet size in the bootloader "packet structure"
        private ushort _bPageSize = 1024;       // default page size

        // bootloader data
        private byte bBldMajorVer;              // major bootloader FW revision
        private byte bBldMinorVer;              // minor bootloader FW revision
        private UInt16 uiLastPacketIdx;

        private bool _bUploadEnabled;           // boolean which controls uploading. Can be changed to false using the BreakUpload() function at any time to stop the programming
        private bool bBldCmdTimeOuted;          // timer used for bootloader command communication
        private ushort uiBldCmdTimeOutTickCnt;  // bootloader command timeout counter
        /// <summary>
        /// Counted in ticks of tmrBldCmdTimeOut; a 1000 ms timeout becomes 10 ticks of 100 ms.
        /// </summary>
        private ushort uiBldCmdTimeOut;         // bootloader command timeout, dependent on the wait ticks, only used with the first contact with the device

        private const Boolean TMR_BLD_TIMEOUT_EN = true;
        private const Boolean TMR_BLD_TIMEOUT_DIS = false;
        private Byte _bFWrevMinor;      // minor FW revision number
        private Byte _bFWrevMajor;       // major FW revision number

        // FW upload tmr private var
        private UInt16 uiPacketIdx;
        private UInt16 uiTotalPacketCount;
        private UInt16 uiRepeatPacketCnt;
        private UInt16 uiRepeatedPacketSum;
        private UInt16 uiProgressVal;
        /// <summary>
        /// False while jumping to the bootloader and true from eStateGetBldInfo on.
        /// ReceivedBldReply reads the version nibbles only when it is true.
        /// </summary>
        private Boolean bStatusOnlyReply = true;

        private ushort uiTickCounter = 0;
        private DateTime dtStart;
        private DateTime dtInterval;
        public DispatcherTimer tmrUpload;
        private eBldMsgStatus eReplyStatus;
        public DispatcherTimer tmrBldCmdTimeOut;

        /// <summary>
        /// tbLog, pbarLog and btnBreakUpload must be assigned before StartFWUpload, because the
        /// state machine and UpdateStatusLog use them without null checks.
        /// </summary>
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;
        /// <summary>
        /// Static, so all instances of this class share one upload state.
        /// </summary>
        private static eStateUpload eState;
        #endregion variables

        /// <summary>
        /// Upload enable flag
        /// </summary>
        /// <remarks>
        /// This variable is flag which indicates that user wants brake uploading
        /// </remarks>
        public bool bUploadEnabled { get { return _bUploadEnabled; } set { _bUploadEnabled = value; } }

        /// <summary>
        /// Minor part of FW version
        /// </summary>
        /// <remarks>
        /// This variable contains minor part of FW version.
        /// </remarks>
        public byte bFWrevMinor { get { return _bFWrevMinor; } set { _bFWrevMinor = value; } }

        /// <summary>
        /// Major part of FW version
        /// </summary>
        /// <remarks>
        /// This variable contains major part of FW version.
        /// </remarks>
        public byte bFWrevMajor { get { return _bFWrevMajor; } set { _bFWrevMajor = value; } }

        // Constructor will setup a dispatcher timer for firmware upload
        /// <summary>
        /// Constructor 
        /// </summary>
        public Bootloader_TCP3500_24S590()
        {
            // Start followed by IsEnabled = false leaves both timers created but stopped.
            // StartFWUpload enables them when an upload begins.
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();
            tmrUpload.Tick += tmrUpload_Tick;
            tmrUpload.Interval = TimeSpan.FromMilliseconds(1);      // 1 ms
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.Tick += tmrBldCmdTimeOut_Tick;
            tmrBldCmdTimeOut.Interval = TimeSpan.FromMilliseconds(100);  // 100 ms
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            bUploadEnabled = true;
        }

        #region file manipulation
        /// <summary>
        /// Function for opening Hex file
        /// </summary>
        /// <param name="filename">Path and name of file</param>
        /// <param name="sAppInfo">Output string</param>
        /// <returns>
        /// Function return true for success otherwise is false
        /// </returns>
        /// <remarks>
        /// This function opens Hex file.
        /// </remarks>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
			// Each hex line becomes one packet for the write phase. The binary image is read only
			// to pull out the firmware info block.
			var Hex = new ZennoTec.BinaryFile();
            // Reads the full 32-bit address range and sets hexformat_32bit, which GetBytes
            // needs to resolve the info address.
            if (Hex.ReadHexFileAsAciiHexLines(filename, out baHexFileAsString) == true
                && Hex.ReadHexFileAsBin(filename, out baHexFileAsBinary, out hexformat_32bit, 0, 0xFFFFFFFF))
            {
                byte[] ba_fwinfo;
                // 16-byte info block at a fixed address: byte 1 is the major revision and byte 3
                // the minor.
                ba_fwinfo = Hex.GetBytes(baHexFileAsBinary, 0x3F5FEE, 16, hexformat_32bit); ;
                bFWrevMajor = ba_fwinfo[1];
                bFWrevMinor = ba_fwinfo[3];

                // The date bytes are printed in hex without zero padding, in the order 9, 8, then
                // 6 and 7 joined.
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + Environment.NewLine +
                    "    Firmware Date      : " + ba_fwinfo[9].ToString("X") + "." + ba_fwinfo[8].ToString("X") + "." +
                                        ba_fwinfo[6].ToString("X") + ba_fwinfo[7].ToString("X") + Environment.NewLine + Environment.NewLine;
                return true;
            }
            else
            {
                // On failure the binary image and revision fields keep whatever they held before.
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }
        #endregion
        // here begins actual bootloader code

        /// <summary>
        /// Function for Firmware starting
        /// </summary>
        /// <param name="bAddress">Address of device</param>
        /// <returns>
        /// Function return true for success otherwise is false
        /// </returns>
        /// <remarks>
        /// This function initializes firmware uploading process.
        /// </remarks>
        public bool StartFWUpload(byte bAddress)
        {
            bDevAddr = bAddress;            // save the passed address to a temporary variable - needed for uplading more than 1 device
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            // Enabling the upload timer makes the first tick send the jump-to-bootloader command.
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;

            // eNoReply makes the first state send its command instead of waiting for a reply.
            eReplyStatus = eBldMsgStatus.eNoReply;

            // Needs OpenHexFile to have succeeded first. The line count is truncated to 16 bits.
            uiTotalPacketCount = (ushort)baHexFileAsString.Length;

            uiRepeatedPacketSum = 0;


            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            return true;
        }

        /// <summary>
        /// Function for cancel Firmware uploading 
        /// </summary>
        /// <returns>
        /// Function return true for success otherwise is false
        /// </returns>
        /// <remarks>
        /// This function control firmware uploading and when user want break control of 
        /// output to status log.        
        /// </remarks>
        public bool BreakUpload()
        {
            // Stopping both timers means no further UploadFW step runs after this call.
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            // Resetting the state lets the next StartFWUpload begin again from the jump to
            // bootloader.
            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return true;
        }



        #region FW upload

        #region upload timer
        /// <summary>       
        /// This is the Tick event handler for eState machine dispatcher timer.
        /// </summary>       
        /// <param name="sender">This is the sender of event</param>       
        /// <param name="e">Standard event agrument</param>       
        /// <remarks>       
        /// This function handles all states for firmware uploading.        /// </remarks>       
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            // Stopped while UploadFW runs and restarted afterwards, so the next tick is timed from
            // the end of this step.
            tmrUpload.Stop();       // save processor time
            if (!UploadFW())
            {
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();
            }
            else
            {
                // if the upload is not finished, the tmr can be enabled again
                if (eState != eStateUpload.eStateUploadFinished)
                {
                    tmrUpload.Start();
                }
            }
        }
        #endregion upload timer

        /// <summary>       
        /// Function for upload firmware data to device.
        /// </summary>       
        /// <returns>
        /// Function returns true for success otherwise is false.
        /// </returns>       
        /// <remarks>       
        /// This function handles all states for firmware uploading.        /// </remarks> 
        public bool UploadFW()
        {
            // Each call performs one step. States that wait for a reply return true and are polled
            // again on the next tick.
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:  // first Jump to bootloader (required by some devices)
                    // Every state follows the same pattern: eNoReply sends the command,
                    // eWaitForReply polls the timeout flag, and eReplyRxed checks uiBldStatus.
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        // Clears any stale timeout flag before the command arms a fresh 1000 ms
                        // timeout.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        // The jump reply is parsed for the status word only, not for version
                        // bytes.
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Jumping to bootloader...", 0);
                        if (!JumpToBld())  // if this fails - there is no Bootloader
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;         // if no answer... cancel upload
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)   // wait for timeout...
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;         // if no answer... cancel upload with error
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)      // we have received message and bootloader is running
                    {
                        // Accepted status words are 0x8001 (READY with APP_WORD), 0x0005 (READY
                        // with NO_APP) and 0x0001. Any other bit, such as a failure flag, aborts
                        // the upload.
                        if ((uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) || (uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) || (uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // wait a little before next packet is sent => the bootloader initialization takes a while...
                            Thread.Sleep(3000);
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;  // device did not answer correctly         
                        }
                    }
                    break;

                case eStateUpload.eStateGetBldInfo:             // read bootloader info from the device
                    // Set before the request so that the reply is parsed together with the version
                    // nibbles.
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);

                        // Success here means only that the request was sent. The reply is checked
                        // in the eReplyRxed branch on a later tick.
                        if (!GetBldStatusAndInfo()) // some device control failure
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;       // if no answer... cancel upload with error
                        }
                        UpdateStatusLog(Messages.sStatusSucces, 1);
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)   // wait for timeout...
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;       // if no answer... cancel upload with error
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)      // we have received some info from the device
                    {
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer.ToString() + "." + bBldMinorVer.ToString(), 1);
                            UpdateStatusLog("   Packet Size : " + bPacketSize.ToString() + " bytes ", 1);
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            pbarLog.Value += 0.5;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;  // device did not answer correctly         
                        }
                    }
                    break;

                case eStateUpload.eStateClearFlash:             // clear the application part of flash memory - it should be definitelly deleted for correct FW upgrade (FW checksum run-time check)
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                        if (!ClearFlash())
                        {
                            return false;  // device control failure
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)   // wait for timeout...
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;       // if no answer... cancel upload with error
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)      // we have received some info from the device
                    {
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                            eState = eStateUpload.eStateClearingFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Erase timing starts here: a dot every second, and a status poll only
                            // after 12 s.
                            uiTickCounter = 0;
                            dtStart = DateTime.Now;
                            dtInterval = DateTime.Now;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;  // device did not answer correctly         
                        }
                    }
                    // wait a little before next packet is sent => the bootloader initialization takes a while...
                    // while its clearing we have to repeatelly read the status of device
                    break;

                case eStateUpload.eStateClearingFlash:// clearing of memory
                    // Every second adds a dot and 0.5 to the progress bar, so the 12 s wait gives
                    // about 12 dots and 6 points.
                    if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 0.5;
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;

                    // The device is not polled during the first 12 s of the erase. After that, the
                    // status request and timeout handling follow the usual pattern.
                    if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(12000))
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            if (!GetBldStatusAndInfo()) // some device control failure
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;  // device control failure
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)   // wait for timeout...
                        {
                            if (bBldCmdTimeOuted)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;       // if no answer... cancel upload with error
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)      // we have received some info from the device
                        {
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateWriteFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                // The break button is enabled only for the write phase.
                                btnBreakUpload.IsEnabled = true;
                                // Progress reached after the erase, truncated to a whole number
                                // and kept as the base for the write phase.
                                uiProgressVal = (ushort)pbarLog.Value;

                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;  // device did not answer correctly         
                            }
                        }
                    }
                    break;

                case eStateUpload.eStateWriteFlash:                // write new data to flash memory 
                    byte[] data = new byte[bPacketSize];                    // command
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Packet " + uiPacketIdx.ToString() + "...", 0);

                        // Each hex line is sent as one packet, with its index as the packet
                        // number.
                        if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            // uiRepeatPacketCnt counts send failures and timeouts for the current
                            // packet. The upload aborts once it passes 2.
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            if (uiRepeatPacketCnt > 2)
                                return false;  // device control failure
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)   // wait for timeout...
                    {
                        if (bBldCmdTimeOuted)
                        {
                            // Going back to eNoReply resends the same packet on the next tick.
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            if (uiRepeatPacketCnt > 2)
                                return false;       // if no answer... cancel upload
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0); // finish wait state
                            UpdateStatusLog(Messages.sStatusFail, 1);
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)      // we have received some info from the device
                    {
                        // The index advances before the status check. CRC_FAIL undoes this so the
                        // same packet is resent, while any other non-READY status ends the upload.
                        uiPacketIdx++;              // increase packet number regardless of reply content
                        // Adds this packet's retries to the total logged at the end, then resets
                        // the counter for the next packet.
                        if (uiBldStatus != BLD_STATUS_CRC_FAIL) { uiRepeatedPacketSum += uiRepeatPacketCnt; uiRepeatPacketCnt = 0; }
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if (uiBldStatus == BLD_STATUS_CRC_FAIL)    // try again!
                        {
                            uiPacketIdx--;
                            uiRepeatPacketCnt++;
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            if (uiRepeatPacketCnt > 2)
                                return false;  // device control failure
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;  // device did not answer correctly
                        }
                        // use uiProgressVal = pbarLog.Value; to renew pbar every eState = eStateClearingFlash; 
                        pbarLog.Value = uiProgressVal + (double)uiPacketIdx * (double)(100 - uiProgressVal) / (uiTotalPacketCount - 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }
                    // The break flag is checked only in this state, after any reply has been
                    // handled.
                    if (bUploadEnabled == false)    // to enable break the uploading process
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return true;
                    }
                    // Writing ends when the index reaches the last entry, so entries 0 to
                    // uiTotalPacketCount - 2 are written and the last entry is not sent.
                    if (uiPacketIdx == (uiTotalPacketCount - 1))
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum.ToString(), 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                    }
                    break;

                case eStateUpload.eStateJumpToApp:
                    // Blocks for 100 ms on every tick spent in this state, including while waiting
                    // for the reply.
                    Thread.Sleep(100);
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Jumping to application...", 0);
                        if (!JumpToApp()) // some device control failure
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;  // device control failure
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)   // wait for timeout...
                    {
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;       // if no answer... cancel upload with error
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)      // we have received message and bootloader jumped to app
                    {
                        if (uiBldStatus == BLD_STATUS_READY) // uses the rx buffer as only main message is checked/CRC = buffer overwrite at higher rx rates!!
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
                            return false;  // device did not answer correctly
                        }
                    }
                    break;

                // The tick handler does not restart after reaching this state, so this case runs
                // only when UploadFW is called directly. It rearms the machine for a new upload.
                case eStateUpload.eStateUploadFinished:
                    eState = eStateUpload.eStateJumpToBld;  // start new programming
                    break;

                // Returning false also makes the tick handler stop and log its failure message.
                case eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;
            }
            return true;
        }
        #endregion FW upload

        #region serial comm methods

        /// <summary>
        /// Function for checkin received message
        /// </summary>
        /// <returns>
        /// Function return byte - Bootloader eBldMsgStatus value
        /// </returns>         
        /// <remarks>
        /// This function checks if message has been received successfully, if yes it puts a flag 
        /// bMsgRxedSuccesfully (has to be set by the received message processing method) to indicate succesfull received message.        
        /// </remarks>
        public byte WaitForReply()
        {
            // bMsgRxedSuccesfully must be set by the receive processing. Otherwise every call
            // leaves eReplyStatus at eWaitForReply.
            if ((eReplyStatus == eBldMsgStatus.eWaitForReply) && bMsgRxedSuccesfully)
            {
                eReplyStatus = eBldMsgStatus.eReplyRxed;
            }
            else
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                // next is handled by the timer, see above...
            }
            return (byte)eReplyStatus;
        }

        /// <summary>
        /// Function for beginning comunication with device
        /// </summary>
        /// <param name="uiBldCmd">Bootloader command or flag</param>
        /// <param name="uiPacketNumber">Number for identification of packet</param>
        /// <param name="baPacketData">Data for device</param>
        /// <returns>
        /// Function return true for success otherwise is false.
        /// </returns>         
        /// <remarks>
        /// This function starts to sending data to device. Then wait for answer.
        /// </remarks>
        public bool BldCommand(UInt16 uiBldCmd, UInt16 uiPacketNumber, byte[] baPacketData)
        {
            // A new command is sent only when no reply is pending. While a reply is pending, the
            // call just polls WaitForReply and returns false, which callers treat as failure.
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                // send the message with waiting for reply = response to bootloader commands
                    if (SerialComMessages_TCP3500_24S590.TxMsg_WriteBootloader(bDevAddr, uiBldCmd, uiPacketNumber, baPacketData, true))
                    {
                        // The 1000 ms reply timeout is armed only after a successful send.
                        BldTimeout(true, 1000);
                        return true;
                    }
                eReplyStatus = eBldMsgStatus.eTxError;
                return false;
            }
            eReplyStatus = (eBldMsgStatus)WaitForReply();
            return false;
        }
        #endregion serial comm methods

        #region bootloader access methods
        // ---------------------------------------------------------------------------------
        // Bootloader specific methods
        // ---------------------------------------------------------------------------------
        // The BldCommand() can be used to manualy issue the bootloader commands
        // The bootloader commands exit prior to executing - here after we can check for the reply
        // To be implemented for specific device quite easily...
        // ---------------------------------------------------------------------------------

        /// <summary>
        /// This function start Jumping to application 
        /// </summary>
        /// <returns>
        /// Function return true for success otherwise is false.
        /// </returns>
        /// <remarks>
        /// This function controls Jumping to application.
        /// </remarks>
        public bool JumpToApp()
        {
            return BldCommand(BLD_JUMP_TO_APP, 0, new byte[0]);
        }

        /// <summary>
        /// This function start Jumping to bootloader 
        /// </summary>
        /// <returns>
        /// Function return true for success otherwise is false.
        /// </returns>
        /// <remarks>
        /// This function controls Jumping to bootloader.
        /// </remarks>
        public bool JumpToBld()
        {
            return BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]);
        }

        /// <summary>
        /// This function start reading status and information 
        /// </summary>
        /// <returns>
        /// Function return true for success otherwise is false.
        /// </returns>
        /// <remarks>
        /// This function controls reading status and inforamation from bootloader.
        /// </remarks>
        public bool GetBldStatusAndInfo()
        {
            return BldCommand(BLD_READ_BOOT_STATUS, 0, new byte[0]);
        }

        /// <summary>
        /// This function handles reply to reading status and information 
        /// </summary>
        /// <returns>
        /// Function return true for success otherwise is false.
        /// </returns>
        /// <remarks>
        /// This function controls reading status and inforamation from bootloader.
        /// </remarks>
        public bool ReceivedBldReply(byte[] baRxData)
        {
            // Replies are taken only while waiting, so late or unsolicited frames are ignored.
            // baRxData must hold at least 12 bytes.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                // Big-endian status word: bytes 0x80 and 0x01 give 0x8001.
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                if (bStatusOnlyReply == false)
                {
                    UInt16 a = (UInt16)(((baRxData[10] & 0x7F) << 8) + baRxData[11]);
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
                else
                {
                    // Byte 11 holds the version as two nibbles, so 0x23 gives 2.3.
                    bBldMajorVer = (byte)((baRxData[11] >> 4) & 0xf);
                    bBldMinorVer = (byte)((baRxData[11]) & 0xf);
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This function handles reply from device 
        /// </summary>
        /// <returns>
        /// Function return true for success otherwise is false.
        /// </returns>
        /// <remarks>
        /// This function controls reply from device Firmware programming.
        /// </remarks>
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            // Same status parse as ReceivedBldReply, without reading version nibbles. At least 12
            // bytes are required.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                UInt16 a = (UInt16)(((baRxData[10] & 0x7F) << 8) + baRxData[11]);
                eReplyStatus = eBldMsgStatus.eReplyRxed;
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// This function start clearing of Flash memory 
        /// </summary>
        /// <returns>
        /// Function return true for success otherwise is false.
        /// </returns>
        /// <remarks>
        /// This function controls clearing of Flash memory.
        /// </remarks>
        public bool ClearFlash()
        {
            return BldCommand(BLD_CLEAR_FLASH, 0, new byte[0]);
        }

        /// <summary>
        /// This function start writing data to Flash memory 
        /// </summary>
        /// <param name="uiPacketNumber">Number for identification of packet</param>
        /// <param name="baPacketData">Data for device</param>
        /// <returns>
        /// Function return true for success otherwise is false.
        /// </returns>
        /// <remarks>
        /// This function controls sending data to device.
        /// </remarks>
        public bool WriteDataToFlash(UInt16 uiPacketNumber, byte[] baPacketData)
        {
            // Command word 0 marks a data write; the packet number and payload carry the hex line.
            return BldCommand((UInt16)0, uiPacketNumber, baPacketData);
        }
        #endregion bootloader access methods

        #region Checksum calculation
        /// <summary>       
        /// Function for calculating data CRC8 variant
        /// </summary>       
        /// <param name="data">Field with data</param>
        /// <param name="datalength">Length of datafield</param>
        /// <returns>
        /// Function return CRC
        /// </returns>       
        /// <remarks>       
        /// This function  calculate CRC8 (polynomial 0x07) of data.        /// </remarks>       
        public int CRC8(byte[] data, int datalength)
        {
            // CRC-8 with polynomial 0x07, initial 0, and no reflection or final XOR. The ASCII
            // bytes "123456789" give 0xF4.
            int crc;
            int wk, i;

            crc = 0x00;
            for (wk = 0; wk < datalength; wk++)
            {
                crc ^= (data[wk] & 0xff);
                for (i = 0; i < 8; i++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc = crc << 1;
                        crc ^= 0x07;
                    }
                    else
                    {
                        crc = crc << 1;
                    }
                }
                // The shift can push the value past 8 bits inside the inner loop; masking once per
                // byte brings it back to 0..255.
                crc &= 0xff;
            }
            return crc;
        }

        /// <summary>       
        /// Function for calculating data CRC16 variant
        /// </summary>       
        /// <param name="data">Field with data</param>
        /// <param name="datalength">Length of datafield</param>
        /// <returns>
        /// Function return CRC
        /// </returns>       
        /// <remarks>       
        /// This function  calculate CRC16-CCITT of data.        /// </remarks>       
        public ushort CRC16(byte[] data, int datalength)
        {
            // CRC-16-CCITT Non-reflected, init 0xFFFF
            ushort crc;
            int wk, i;

            // With this setup the ASCII bytes "123456789" give 0x29B1.
            crc = 0xFFFF;
            for (wk = 0; wk < datalength; wk++)
            {
                crc = (ushort)(crc ^ ((data[wk] & 0xff) << 8));
                for (i = 0; i < 8; i++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        // The ushort cast drops the bit shifted past 16.
                        crc = (ushort)(crc << 1);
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

        #endregion

        /// <summary>       
        /// Function for updating status windows.
        /// </summary>       
        /// <param name="text">Message text</param>
        /// <param name="new_line">Specifies whether it must be written in a new line</param>
        /// <remarks>       
        /// This function writes proper text in status box.
        /// </remarks>
        public void UpdateStatusLog(string text, Byte new_line)
        {
            // Only the value 1 ends the line; any other value lets the next text continue on the
            // same line.
            if (new_line == 1)
            {
                text += Environment.NewLine;
            }
            // Touches the TextBox, so callers must be on its dispatcher thread.
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }

        /// <summary>       
        /// A method to allow processing UI events during a lengthy loop
        /// </summary>       
        /// <remarks>       
        /// A method to allow processing UI events during a lengthy loop.
        /// </remarks>
        public static void DoEvents()
        {
            // Invoking an empty delegate at ApplicationIdle returns only after the dispatcher has
            // processed pending higher-priority work such as input and rendering.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, (ThreadStart)delegate { }); //Do UI Interactions...
        }

        /// <summary>       
        /// Definition of device specific timeout
        /// </summary>
        /// <param name="enable">Boolean indication of enable opeation</param>
        /// <param name="uiTimeOut1Ms">Waiting time for response</param>        
        /// <remarks>
        /// This variable is started after all commands and is related to wait response from device.
        /// </remarks>
        private void BldTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable == true)
            {
                // Converts milliseconds to ticks by integer division: 1000 / 100 = 10. The
                // interval's millisecond component must be non-zero; it is 100 here.
                uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else if (enable == false)   // disable timer
            {
                // Stopping also clears the flag, so a stale timeout cannot fail the next command.
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }

        /// <summary>       
        /// This is the Tick event handler for bootloader command timeout dispatcher timer.
        /// </summary>       
        /// <param name="sender">This is the sender of event</param>       
        /// <param name="e">Standard event agrument</param>       
        /// <remarks>       
        /// This function handles bootloader command timeout.
        /// </remarks>
        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            uiBldCmdTimeOutTickCnt++;
            // Strictly greater, so the flag is set on tick uiBldCmdTimeOut + 1; 10 ticks of 100 ms
            // fire after about 1.1 s.
            if (uiBldCmdTimeOutTickCnt > uiBldCmdTimeOut)
            {
                tmrBldCmdTimeOut.Stop();
                uiBldCmdTimeOutTickCnt = 0;
                bBldCmdTimeOuted = true;
            }
        }


    }

}
