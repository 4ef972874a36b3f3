/*
 * Drives a firmware upload to a device's bootloader from a hex file. OpenHexFile loads the file
 * both as per-line packets and as a binary image, and reads the application version from it.
 * StartFWUpload then arms a 1 ms dispatcher timer whose tick runs UploadFW, a state machine that
 * jumps to the bootloader, reads its info, clears flash, writes one packet per hex line and sends
 * a closing jump command. Each command goes out through BldCommand and sets the shared reply
 * status to waiting. ReceivedBldReply or ReceivedBldPacket, called with a received frame, store
 * the status word, and a 100 ms timeout timer flags commands left unanswered. tbLog, pbarLog and
 * btnBreakUpload must be assigned before starting, because the states write to them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Threading;
using System.Text;
using ZennoTec;

namespace JalraRen.TXP4000_1110G
{
    /// <summary>
    /// The upload step is held in a static field, so all instances share one state machine
    /// position.
    /// </summary>
    public class Bootloader_TXP4000_1110G
    {
 #region PUBLIC PROPERTIES

        /// <summary>
        /// Full image as returned by the hex reader; here it is used only to pull the
        /// application-info block.
        /// </summary>
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One byte array per hex-file line; its length sets the packet count, and element i is
        /// sent as packet i.
        /// </summary>
        public byte[][] baHexFileAsString;
        public ulong hex_start_address;
        /// <summary>
        /// Filled by the hex reader and passed back to GetBytes so addresses are read the same way.
        /// </summary>
        public bool hexformat_32bit;

        public byte bDevAddr
        {
            get { return _bDevAddr; }
            set { _bDevAddr = value; }
        }

        /// <summary>
        /// Only displayed in the log after the bootloader info reply.
        /// </summary>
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

        public byte bFWrevBuild
        {
            get { return _bFWrevBuild; }
            set { _bFWrevBuild = value; }
        }

        #endregion

        #region PUBLIC VARIABLES

        //reply status
        public enum eBldMsgStatus : int
        {
            /// <summary>
            /// eNoReply lets the current state send its command, eWaitForReply means a command is
            /// out and timeouts are polled, eReplyRxed means uiBldStatus holds the answer, and
            /// eTxError marks a failed send.
            /// </summary>
            eNoReply = 0,
            eWaitForReply,
            eReplyRxed,
            eTxError
        };
        
        //upload state machine
        private enum eStateUpload : int
        {
            /// <summary>
            /// States run in declaration order up to eStateUploadFinished; eStateBreakUpload is
            /// entered only from the write step after bUploadEnabled is cleared.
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

        //Page Size
        private ushort _bPageSize = 1024;
        
 
        //Message Id's
        public const ushort BLD_JUMP_TO_BLD = 0x80;
        /// <summary>
        /// Command codes sent as the boot-control word of a bootloader message.
        /// </summary>
        public const ushort BLD_BOOT_CONTROL = 0x04;
        public const ushort BLD_WRITE_PAGE = 0x02;
        public const ushort BLD_CLEAR_FLASH = 0x01;
        public const ushort BLD_READ_BOOT_STATUS = 0x00;
        /// <summary>
        /// Status flags are bits of the 16-bit status word in a reply and combine by OR, e.g.
        /// 0x8001 is APP_WORD plus READY.
        /// </summary>
        public const ushort BLD_STATUS_READY = 0x01;
        public const ushort BLD_STATUS_CRC_FAIL = 0x02;
        public const ushort BLD_STATUS_NO_APP = 0x04;
        public const ushort BLD_STATUS_ERASE_FAIL = 0x08;
        public const ushort BLD_STATUS_WRITE_FAIL = 0x10;
        public const ushort BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        public const ushort BLD_STATUS_APP_WORD = 0x8000;       
        public const ushort BLD_BROADCAST_GLOBAL_ADDRESS = 0xFF;
        public const ushort BLD_JMP_TO_BLD_KEY = 0x3355;
        public const ushort BLD_CLEAR_FLASH_KEY = 0xA55A;


        private byte _bDevAddr;                                             //device address
        private byte _bPacketSize;                                          //packet size
        private bool bMsgRxedSuccesfully = false;
        /// <summary>
        /// When true, ReceivedBldReply also takes the bootloader version from bytes 10 and 11; the
        /// jump step clears it and the info step sets it.
        /// </summary>
        private bool bStatusOnlyReply = true;

        /// <summary>
        /// Status word from the latest accepted reply, with the high byte from received byte 8 and
        /// the low byte from byte 9.
        /// </summary>
        private ushort uiBldStatus;
        private byte bBldMajorVer;
        private byte bBldMinorVer;
        private ushort uiLastPacketIdx;
        private bool _bUploadEnabled = false;

        //bootloading command timeout , firmware upload 
        private bool bBldCmdTimeOuted;
        private ushort uiBldCmdTimeOutTickCnt;
        /// <summary>
        /// Limit in timeout-timer ticks, not milliseconds; BldTimeout computes it.
        /// </summary>
        private ushort uiBldCmdTimeOut;
        private const bool TMR_BLD_TIMEOUT_EN = true;
        private const bool TMR_BLD_TIMEOUT_DIS = false;

        private byte _bFWrevMinor = 0;
        private byte _bFWrevMajor = 0;
        private byte _bFWrevBuild = 0;

        //transmitt messages
        private ushort uiPacketIdx;                                         //packet index during upload
        /// <summary>
        /// Equals the number of hex lines; writing stops when the packet index reaches this value
        /// minus one.
        /// </summary>
        private ushort uiTotalPacketCount;                                  //total number of packets
        /// <summary>
        /// Retries of the current packet; the third failure aborts, and a success adds the count to
        /// uiRepeatedPacketSum and resets it.
        /// </summary>
        private ushort uiRepeatPacketCnt;                                   //counts number of retransmitted packets 
        private ushort uiRepeatedPacketSum;                                 //sum of all retransmitted packets
        /// <summary>
        /// Progress reached before writing, so packet progress is spread over the remaining range
        /// up to 100.
        /// </summary>
        private ushort uiProgressVal;                                       //progress bar value when writing starts

        /// <summary>
        /// Static, so every instance shares one upload state.
        /// </summary>
        private static eStateUpload eState = eStateUpload.eStateJumpToBld;
        private eBldMsgStatus eReplyStatus = eBldMsgStatus.eNoReply;               //reeiving flag     
        /// <summary>
        /// Start of flash clearing, used for the 12 s wait before the status is polled.
        /// </summary>
        private DateTime dtStart;
        /// <summary>
        /// Time of the last progress dot during clearing.
        /// </summary>
        private DateTime dtInterval;
        private ushort uiTickCounter;

        //TIMERS - AUTOUPLOAD
        public DispatcherTimer tmrUpload;                                   //firmware upload timer, must be used as time trigger 
        public DispatcherTimer tmrBldCmdTimeOut;

        //display log
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;

        #endregion

        #region CONSTRUCTOR
        //*************************************************************************************************************************************
        /// <summary>
        /// CONSTRUCTOR - Bootloader
        /// </summary>
        //*************************************************************************************************************************************
     

        public Bootloader_TXP4000_1110G()
        {
          
            // Both timers are started and then disabled at once (IsEnabled false stops a
            // DispatcherTimer), so nothing runs until StartFWUpload enables them.
            tmrUpload = new DispatcherTimer();
            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut = new DispatcherTimer();
            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // Timeout resolution is 100 ms; BldTimeout divides a millisecond timeout by this
            // interval to get a tick count.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;
            bUploadEnabled = true;
        }

        #endregion

        #region OPEN HEX FILE 

        //*************************************************************************************************************************************
        /// <summary>
        ///  Open HEX FILE - binary file format for microcontrollers
        /// </summary>
        /// <param name="filename">full path of file</param>
        /// <param name="sAppInfo"> information about application version and creation date</param>
        /// <returns>if file has been opened without error returns true</returns>
        //*************************************************************************************************************************************
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            // Both reads must succeed. The line form becomes the packets, and the binary form is
            // used only for the application-info bytes.
            ZennoTec.BinaryFile oHexFile = new ZennoTec.BinaryFile();

            if (oHexFile.ReadHexFileAsAciiHexLines(filename, out baHexFileAsString) && oHexFile.ReadHexFileAsBin(filename, out baHexFileAsBinary, out hexformat_32bit, 0, uint.MaxValue))
            {
                //get application info from the hex file
                //0x3f97B0 - appl info address
                byte[] ba_app_info = oHexFile.GetBytes(baHexFileAsBinary, 0x3f97B0, 16, hexformat_32bit);

                // Major, minor and build sit at offsets 5, 7 and 9 of the block read from the
                // application-info address.
                bFWrevMajor = ba_app_info[5];
                bFWrevMinor = ba_app_info[7];
                bFWrevBuild = ba_app_info[9];

                // Date bytes are printed in hex, in the order 17, 16, then 14 and 15 run together.
                sAppInfo = "    Firmware Revision : " + bFWrevMajor + "." + bFWrevMinor + "." + bFWrevBuild + Environment.NewLine +
                          "    Firmware Date      : " + ba_app_info[17].ToString("X") + "."
                                                       + ba_app_info[16].ToString("X") + "."
                                                       + ba_app_info[14].ToString("X")
                                                       + ba_app_info[15].ToString("X") + Environment.NewLine + Environment.NewLine;

                return true;
            }
            else
            {
                // The out parameter must be set on every path.
                sAppInfo = "No Application Info in hex file";
                return false;
            }
        }

        #endregion

        #region FIRMWARE UPLOAD

        //*************************************************************************************************************************************
        /// <summary>
        /// Start Uploading, initilise variables
        /// </summary>
        /// <param name="bAddress">Device Address</param>
        /// <returns>True</returns>
        //*************************************************************************************************************************************
        public bool StartFWUpload(byte bAddress)
        {
            // Needs a successful OpenHexFile first, since the packet count comes from
            // baHexFileAsString; resets the state and all counters so each upload starts from the
            // bootloader jump.
            bDevAddr = bAddress;
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            // Enabling the upload timer starts the tick loop that drives UploadFW.
            tmrUpload.IsEnabled = true;
            tmrBldCmdTimeOut.IsEnabled = true;

            eReplyStatus = eBldMsgStatus.eNoReply;
            uiTotalPacketCount = (ushort)(baHexFileAsString.Length);
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;

            return true;
        }
        #endregion

        #region BREAK UPLOAD

        //*************************************************************************************************************************************
        /// <summary>
        /// This function breaks upday proccess
        /// </summary>
        /// <returns></returns>
        //*************************************************************************************************************************************
        public bool BreakUpload()
        {
            // Clearing bUploadEnabled is what the write step checks; stopping both timers also
            // halts the loop at once, and the state returns to the start for the next
            // StartFWUpload.
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);

            return true;
        }
        #endregion

        #region FIRMWARE UPLOAD TIMER handling

        //*************************************************************************************************************************************
        /// <summary>
        ///  FIRMWARE UPLOAD TIMER handling
        /// </summary>
        //*************************************************************************************************************************************

        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while UploadFW runs so a slow step, including its Thread.Sleep
            // calls, can't have another tick queued behind it; it is restarted at the end only if
            // the upload continues.
            tmrUpload.Stop();

            // A false result ends the upload; the state stays where it failed until StartFWUpload
            // resets it.
            if (!UploadFW())
            {
               tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();
                return;
            }

            // After the last state the loop stays stopped; the Finished case in UploadFW only runs
            // if UploadFW is called again.
            if (eState == eStateUpload.eStateUploadFinished) { tmrUpload.Stop(); return; }

            tmrUpload.Start();
        }
        #endregion

        #region UPLOADING FIRMWARE STATE MACHINE
        //*************************************************************************************************************************************
        /// <summary>
        /// UPLOADING FIRMWARE STATE MACHINE
        /// </summary>
        /// <returns>if upload is OK returns true</returns>
        //*************************************************************************************************************************************

        public bool UploadFW()
        {
            // Each call does one step. Within a state, eNoReply sends the command, eWaitForReply
            // checks for a timeout, and eReplyRxed checks uiBldStatus and moves on. Returning
            // false aborts the upload.
            switch (eState)
            {
                #region Jumping to Bootloader
                case eStateUpload.eStateJumpToBld:

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        // Stops any pending timeout so a stale flag from an earlier command can't
                        // fail this one.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        // The jump reply is read for its status word only.
                        this.bStatusOnlyReply = false;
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
                        // Three status words are accepted: READY alone (0x0001), READY with
                        // APP_WORD (0x8001) or READY with NO_APP (0x0005); any other bit, such as
                        // CRC_FAIL, fails the jump.
                        if (uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) ||
                             uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY) ||
                              uiBldStatus == (BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Blocks the calling thread for 3 s before the info request goes out
                            // on the next tick.
                            Thread.Sleep(3000);
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                #endregion Jumping to bootloader

                #region Reading Bootloader information

                case eStateUpload.eStateGetBldInfo:

                    // Set before sending so the reply handler also stores the bootloader version
                    // bytes.
                    this.bStatusOnlyReply = true;

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0); 
                        if (!GetBldStatusAndInfo())
                        { UpdateStatusLog(Messages.sStatusFail, 1); return false; }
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
                        // Only READY alone (0x0001) is accepted here, unlike in the jump step.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog("   Bootloader firmware revision :"
                                                          + bBldMajorVer.ToString()
                                                          + "."
                                                          + bBldMinorVer.ToString(), 1);

                            UpdateStatusLog("   Packet Size : " + bPacketSize.ToString() + " bytes ", 1);
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // Small progress steps during preparation; the write step later
                            // spreads from the value reached to 100.
                            pbarLog.Value += 0.5;
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                #endregion

                #region Clearing flash

                case eStateUpload.eStateClearFlash:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                        // A failed ClearFlash send returns without a log line, unlike the other
                        // states.
                        if (!ClearFlash()) { return false; }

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
                            // Starts the clock for the clearing wait; no request is sent until 12
                            // s have passed.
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
                #endregion

                #region Checking Erasing status
                case eStateUpload.eStateClearingFlash:

                    // Once per second a dot is logged and progress rises by 0.5, so about 12 dots
                    // and +6 come before polling starts.
                    if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);

                        pbarLog.Value += 0.5;

                        dtInterval = DateTime.Now;
                    }

                    uiTickCounter++;

                    // After 12 s the state polls with the status request, using the same reply
                    // handling as the other states; a READY reply starts writing.
                    if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(12000))
                    {
                        if ( eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            if (!GetBldStatusAndInfo())
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false; //error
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
                                // The progress reached so far becomes the start of the write
                                // range; the cast truncates, e.g. 6.5 becomes 6.
                                uiProgressVal = (ushort)(pbarLog.Value);
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                    }
                    break;
                #endregion

                #region Writting to flash
                case eStateUpload.eStateWriteFlash:

                      if (eReplyStatus == eBldMsgStatus.eNoReply)
                      {
                          UpdateStatusLog("Packet " + uiPacketIdx.ToString() + "...", 0);

                          // A send failure counts as a retry. The status goes back to eNoReply so
                          // the same packet is resent next tick, and the third failure aborts.
                          if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
                          { 
                              UpdateStatusLog(Messages.sStatusFail, 1); 
                              eReplyStatus = eBldMsgStatus.eNoReply;
                              uiRepeatPacketCnt++; 
                              if (uiRepeatPacketCnt > 2) { return false; }
                          }
                        
                      }
                      else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                      {
                          // A timeout also counts as a retry and resends the same packet; counts 1
                          // and 2 resend, and 3 aborts.
                          if (bBldCmdTimeOuted)
                          {
                              uiRepeatPacketCnt++;
                              eReplyStatus = eBldMsgStatus.eNoReply;
                              if (uiRepeatPacketCnt > 2) { return false; }

                              BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                              UpdateStatusLog(Messages.sStatusFail, 1);
                          }
                      }
                      else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                      {
                          // The index is advanced first and undone on CRC_FAIL, so that reply
                          // resends the same packet.
                          uiPacketIdx++;

                          if (uiBldStatus == BLD_STATUS_READY)
                          {
                              uiRepeatedPacketSum += uiRepeatPacketCnt;
                              uiRepeatPacketCnt = 0;
                              UpdateStatusLog(Messages.sStatusSucces, 1);
                          }
                          else if (uiBldStatus == BLD_STATUS_CRC_FAIL)
                          {
                              uiPacketIdx--;
                              uiRepeatPacketCnt++;
                              UpdateStatusLog(Messages.sStatusFail, 1);
                              if (uiRepeatPacketCnt > 2) { return false; }
                          }
                          else
                          {
                              UpdateStatusLog(Messages.sStatusFail, 1);
                              return false;
                          }

                          //update log

                          pbarLog.Value = uiProgressVal + (((double)uiPacketIdx * (100 - uiProgressVal)) / (uiTotalPacketCount - 1));

                          // The progress above is uiProgressVal plus the written share of the
                          // rest. For example, with uiProgressVal 6, 101 packets and index 50, it
                          // is 6 + 50·94/100 = 53. Returning to eNoReply lets the next tick send
                          // the next packet.
                          eReplyStatus = eBldMsgStatus.eNoReply;
                      }


                      // Checked on every tick of the write state, so BreakUpload takes effect
                      // between packets; the next call reports the break and returns false.
                      if (!bUploadEnabled)
                      {
                          eState = eStateUpload.eStateBreakUpload;
                          return true;
                      }


                      // Writing ends when the index reaches uiTotalPacketCount − 1, so packets 0
                      // to count − 2 are sent; e.g. 5 hex lines send packets 0–3.
                      if (uiPacketIdx == (uiTotalPacketCount - 1))
                      {
                          UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum.ToString(), 1);
                          eReplyStatus = eBldMsgStatus.eNoReply;
                          eState = eStateUpload.eStateJumpToApp;
                      }

                    break;
                #endregion 

                #region Jumping to application
                case eStateUpload.eStateJumpToApp:

                    // Pauses 100 ms on every tick of this state before acting.
                    Thread.Sleep(100);
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    { 
                        UpdateStatusLog("Jumping to application...",0);
                        if ( !JumpToApp())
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
                            // The timer tick sees this state and stops the loop.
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


                #endregion

                #region Finishing uploading

                // Reached only if UploadFW is called after finishing; resets to the first state.
                case eStateUpload.eStateUploadFinished:

                    //restart
                    eState = eStateUpload.eStateJumpToBld;
                    break;

                // Entered from the write step after BreakUpload; returning false makes the tick
                // log a failure and stop.
                case eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return false;

                default:
                    break;
                #endregion
            }

            //if evething is OK returns TRUE
            return true;
        }
        #endregion

        #region Handle message replies
        
        //**************************************************************************************************************************************
        /// <summary>
        /// WaitForReply - checks whether the reply has been received
        /// </summary>
        /// <returns></returns>
        //**************************************************************************************************************************************

        public byte WaitForReply()
        {
            // Moves a waiting command to eReplyRxed once bMsgRxedSuccesfully is set, and switches
            // any other status to waiting; returns the new status as a byte.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                if (bMsgRxedSuccesfully)
                {
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                }
                else
                {
                    eReplyStatus = eBldMsgStatus.eWaitForReply;
                }
            }
            else
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
            }

            return (byte)eReplyStatus;
        }

         #endregion

        #region Bootloader Packets
        //transmitt
        //*************************************************************************************************************************************
        public bool BldCommand(ushort uiBootControl,
                               ushort uiPacketNumber,
                               byte[] baPacketData)
        {
            // Only one command may be outstanding: while waiting, a new call sends nothing,
            // refreshes the status through WaitForReply and returns false.
            if (this.eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                // Set before sending, because the receive handlers only accept a reply while the
                // status is waiting.
                eReplyStatus = eBldMsgStatus.eWaitForReply;

                if (SerialCom_TXP4000_1110G.TxMsg_WriteBootloader(bDevAddr,
                                                       uiBootControl,
                                                       uiPacketNumber,
                                                       baPacketData, TMR_BLD_TIMEOUT_EN))
                {
                    // Arms a 1000 ms timeout: 1000 / 100 ms gives 10 ticks, and the flag is set on
                    // the 11th tick, about 1.1 s after the send.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
                    return true;
                }
                else
                {
                    // The false return makes the calling state fail or, in the write step, retry
                    // the packet.
                    eReplyStatus = eBldMsgStatus.eTxError;
                    return false;
                }


            }
            else
            {
                eReplyStatus = (eBldMsgStatus)WaitForReply(); return false;
            }
        }
        //
        public bool JumpToApp()
        {
            return (BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]));
        }
        //
        public bool JumpToBld()
        {            
            return (BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]));
        }
        //
        public bool GetBldStatusAndInfo()
        {
            return (BldCommand(BLD_BOOT_CONTROL, 0, new byte[0]));
        }
        //
        public bool ReceivedBldReply(byte[] baRxData)
        {
            // A reply is ignored unless a command is waiting, and false is returned.
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                // Big-endian status word: byte 8 = 0x80 and byte 9 = 0x01 give 0x8001.
                uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);
                if (!this.bStatusOnlyReply)
                {
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;

                }
                else
                {
                    // With bStatusOnlyReply set, the version bytes are stored too.
                    bBldMajorVer = baRxData[10];
                    bBldMinorVer = baRxData[11];
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }
            return false;
        }
        //
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                // Same as ReceivedBldReply but takes only the status word, whatever
                // bStatusOnlyReply holds.
                uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);

                eReplyStatus = eBldMsgStatus.eReplyRxed;

                return true;
            }
            return false;
        }
        //
        public bool ClearFlash()
        {
            return (BldCommand(BLD_CLEAR_FLASH, 0, new byte[0]));
        }
        //
        public bool WriteDataToFlash(ushort uiPacketNumber,
                                         byte[] baPacketData)
        {
            return (BldCommand(BLD_WRITE_PAGE, uiPacketNumber, baPacketData));
        }

        //CRC for data
        public int CRC8(byte[] data, int datalength)
        {
            // Bitwise CRC-8, most significant bit first, polynomial 0x07, start value 0 and no
            // final XOR; only the first datalength bytes are used, so a zero length returns 0.
            int bCRC = 0;
            for (int k = 0; k < datalength; k++)
            {
                bCRC ^= (data[k] & 0xff);
                for (int i = 0; i < 8; i++)
                    if ((bCRC & 0x80) != 0)
                    {
                        bCRC = bCRC << 1;
                        bCRC ^= 0x07;
                    }
                    else
                        bCRC = bCRC << 1;
                // Masking to 8 bits after each byte drops the bits shifted past bit 7.
                bCRC &= 0xff;
            }

            return bCRC;
        }

        public UInt16 CRC16(byte[] data, int datalength)
        {
            // Bitwise CRC-16, most significant bit first, polynomial 0x1021, start value 0xFFFF
            // and no final XOR; a zero length returns 0xFFFF.
            UInt16 uiCRC = 0xffff;

            for (int k = 0; k < datalength; k++)
            {
                uiCRC ^= (UInt16)((data[k] & 0xff) << 8);
                for (int i = 0; i < 8; i++)
                    if ((uiCRC & 0x8000) != 0)
                    {
                        uiCRC = (ushort)(uiCRC << 1);
                        uiCRC ^= (0x1021);
                    }
                    else
                        uiCRC = (ushort)(uiCRC << 1);
            }

            return uiCRC;

        }
        #endregion

        #region DISPLAY MESSAGE WHILE UPLOADING
        //****************************************************************************************************************************************
        /// <summary>
        /// UpdateStatusLog
        /// </summary>
        /// <param name="text"> message</param>
        /// <param name="new_line">new line(1)</param>
        /// <returns></returns>
        //****************************************************************************************************************************************
        public void UpdateStatusLog(string text, byte new_line)
        {

            // new_line 1 ends the entry with a line break; 0 lets the next call continue the same
            // line, as with "Packet n..." followed by the status text.
            if (new_line == 1) 
                { text += Environment.NewLine; }
            
            //display text in log rectangle
            tbLog.AppendText(text);

            tbLog.ScrollToEnd();
        }
        #endregion

        #region EVENT MANAGER

        public static void DoEvents()
        {
            // Invokes an empty delegate synchronously at ApplicationIdle priority, so the
            // dispatcher first processes pending work of higher priority, such as rendering and
            // input.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new ThreadStart(delegate { }));
        }
      
        

        #endregion

        #region BLD COMMAND TIMEOUT

       
        
        //*************************************************************************************************************************************
        /// <summary>
        /// bld command message timeout handling
        /// </summary>
        /// <param name="enable"> if false - disable otherwise enable</param>
        /// <param name="uiTimeOut1Ms">timeout in ms</param>
        //*************************************************************************************************************************************

        private void BldTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            // Enabling turns the millisecond timeout into 100 ms ticks and clears the flag and
            // counter. Disabling stops the timer and clears the flag, so a timeout from a previous
            // command isn't seen by the next.
            if (enable)
            {
                // Integer division: 1000 ms gives 10 ticks and 150 ms gives 1.
                uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;
                tmrBldCmdTimeOut.Start();
            }
            else if (!enable)
            {
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }

        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            uiBldCmdTimeOutTickCnt++;
            // Fires once the count exceeds the limit, on tick limit + 1; the timer then stays
            // stopped until BldTimeout arms it again.
            if (uiBldCmdTimeOutTickCnt > uiBldCmdTimeOut)
            {
                tmrBldCmdTimeOut.Stop();
                uiBldCmdTimeOutTickCnt = 0;
                this.bBldCmdTimeOuted = true;
            }
        }
        #endregion
    }
}
