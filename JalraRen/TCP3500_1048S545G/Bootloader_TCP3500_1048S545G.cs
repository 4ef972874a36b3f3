/*
 * Uploads firmware to one device over the serial link, as a state machine that a 1 ms
 * DispatcherTimer steps through one pass at a time. OpenHexFile loads the image, with one text row
 * per packet, and reads the revision info. StartFWUpload resets the counters and enables the
 * timer. Each tick calls UploadFW, which jumps to the bootloader, reads the bootloader info,
 * clears flash, waits for the clearing, writes each packet and jumps to the application. Each
 * command goes out through BldCommand, which sets eReplyStatus to waiting and arms a timeout
 * counted in 100 ms ticks; ReceivedBldReply stores the status and marks the reply received, and
 * the next pass acts on it.
 */
using System;
using System.Threading; 
using System.Windows.Threading; 
using System.Windows.Controls; 
using System.Windows;


namespace JalraRen.TCP3500_1048S545G
{
    public class Bootloader_TCP3500_1048S545G 
    {
        /// <summary>
        /// Reply phase of the current command, which UploadFW branches on in every step: eNoReply
        /// means the next pass sends the command, eWaitForReply means a command is out, eReplyRxed
        /// means ReceivedBldReply stored a status, and eTxError means the send failed.
        /// </summary>
        public enum eBldMsgStatus
        {
            eNoReply = 0,
            eWaitForReply,
            eReplyRxed,
            eTxError
        }

        /// <summary>
        /// Binary image from BinaryFile.ReadBinaryFile; here it is only used by OpenHexFile to read
        /// the application info block.
        /// </summary>
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One row per packet: StartFWUpload takes the row count as the packet count, and
        /// eStateWriteFlash sends row uiPacketIdx as the payload of packet uiPacketIdx. It stays
        /// null until OpenHexFile has read the file.
        /// </summary>
        public byte[][] baHexFileAsString;

        /// <summary>
        /// Command codes passed to BldCommand; flash data packets use command 0 and carry their
        /// packet number instead.
        /// </summary>
        public const UInt16 BLD_JUMP_TO_BLD = 0x8000;
        public const UInt16 BLD_JUMP_TO_APP = 0x4000;
        public const UInt16 BLD_CLEAR_FLASH = 0x0001;
        public const UInt16 BLD_READ_BOOT_STATUS = 0x0000;

        /// <summary>
        /// Bit flags in the 16-bit status word that ReceivedBldReply builds. The jump-to-bootloader
        /// step accepts READY alone or combined with NO_APP (0x0005) or APP_WORD (0x8001); later
        /// steps accept only exactly READY.
        /// </summary>
        public const UInt16 BLD_STATUS_READY = 0x0001;
        public const UInt16 BLD_STATUS_CRC_FAIL = 0x0002;
        public const UInt16 BLD_STATUS_NO_APP = 0x0004;
        public const UInt16 BLD_STATUS_APP_WORD = 0x8000;

        private byte _bDevAddr = 0x00; 
        public byte bDevAddr { get { return (_bDevAddr); } set{ _bDevAddr = value; } }

        /// <summary>
        /// Set by ReadBinaryFile and passed back to GetBytes, so the info block is read in the same
        /// layout as the image.
        /// </summary>
        public Boolean hexformat_32bit = false;

        /// <summary>
        /// Upload steps in the order UploadFW moves through them; eStateBreakUpload is entered only
        /// from eStateWriteFlash when bUploadEnabled has been cleared.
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
        /// Read by WaitForReply, which promotes a waiting command to received only while this is
        /// true.
        /// </summary>
        bool bMsgRxedSuccesfully = false; 


        /// <summary>
        /// Status word from the last reply, high byte first: reply bytes 0x00, 0x01 give 0x0001,
        /// which is READY.
        /// </summary>
        UInt16 uiBldStatus = 0;


        private byte _bPacketSize = 0; 
        public byte bPacketSize { get { return (_bPacketSize); } set { _bPacketSize = value; } }

        /// <summary>
        /// Index of the packet being written; it only moves forward for a READY reply in
        /// eStateWriteFlash.
        /// </summary>
        UInt16 uiPacketIdx = 0;
        UInt16 uiTotalPacketCount = 0;

        /// <summary>
        /// Attempts spent on the current packet, and the sum of those retries over all written
        /// packets, which is logged when writing ends.
        /// </summary>
        UInt16 uiRepeatPacketCnt = 0;
        UInt16 uiRepeatedPacketSum = 0;

         



        /// <summary>
        /// Static, so every instance of this class shares one upload step; StartFWUpload and
        /// BreakUpload set it back to eStateJumpToBld.
        /// </summary>
        private static eStateUpload eState;


        
        /// <summary>
        /// Bootloader version nibbles, stored by ReceivedBldReply in status-only mode and shown in
        /// the log.
        /// </summary>
        byte bBldMajorVer = 0;
        byte bBldMinorVer = 0;

        /// <summary>
        /// Compared with the packet number in replies that are not status-only.
        /// </summary>
        ushort uiLastPacketIdx = 0;
        Bootloader_TCP3500_1048S545G.eBldMsgStatus eReplyStatus;

        /// <summary>
        /// Values for the enable parameter of BldTimeout.
        /// </summary>
        const bool TMR_BLD_TIMEOUT_EN = true;
        const bool TMR_BLD_TIMEOUT_DIS = false;

        /// <summary>
        /// Steps UploadFW; its 1 ms interval is the pause between passes, and the tick handler
        /// stops it while a pass runs.
        /// </summary>
        public DispatcherTimer tmrUpload = new DispatcherTimer();

        /// <summary>
        /// Chooses how ReceivedBldReply reads the reply after the status: false during the jump to
        /// the bootloader (packet number), true from the bootloader-info step on (version nibbles).
        /// </summary>
        bool bStatusOnlyReply = true; 
        /// <summary>
        /// Progress bar value when writing starts; write progress is scaled from this value up to
        /// 100.
        /// </summary>
        ushort uiProgressVal = 0;

        /// <summary>
        /// Cleared by BreakUpload; eStateWriteFlash checks it at the end of each pass.
        /// </summary>
        bool _bUploadEnabled = false; 
        public bool bUploadEnabled
        {
            get { return(_bUploadEnabled); }
            set { _bUploadEnabled = value; }
        }

        /// <summary>
        /// Ticks every 100 ms while a command waits for its reply; BldTimeout sets its limit.
        /// </summary>
        public DispatcherTimer tmrBldCmdTimeOut = new DispatcherTimer();

        /// <summary>
        /// Timeout state: the flag is set by the tick handler once the count passes
        /// uiBldCmdTimeOut, and cleared whenever BldTimeout arms or disarms the timeout.
        /// </summary>
        bool bBldCmdTimeOuted = false;
        ushort uiBldCmdTimeOutTickCnt = 0;
        ushort uiBldCmdTimeOut = 0;
        /// <summary>
        /// dtStart marks when flash clearing began, for the 12 s wait; dtInterval marks the last
        /// progress dot.
        /// </summary>
        DateTime dtStart, dtInterval;
        ushort uiTickCounter=0;


        /// <summary>
        /// Application firmware revision, read from the image by OpenHexFile.
        /// </summary>
        private byte _bFWrevMinor = 0x00; 
        public byte bFWrevMinor
        {
            get { return(_bFWrevMinor); }
            set { _bFWrevMinor = value; }
        }
        private byte _bFWrevMajor = 0x00; 
        public byte bFWrevMajor
        {
            get { return(_bFWrevMajor); }
            set { _bFWrevMajor = value; }
        }


        /// <summary>
        /// Log, progress and cancel controls that UploadFW and UpdateStatusLog update; the fields
        /// start as new instances and can be replaced.
        /// </summary>
        public TextBox tbLog = new TextBox();
        public ProgressBar pbarLog = new ProgressBar(); 
        public Button btnBreakUpload = new Button();

        /// <summary>
        /// Both timers are started and then disabled at once, since setting IsEnabled to false
        /// stops a DispatcherTimer, so neither ticks until StartFWUpload enables them.
        /// </summary>
        public Bootloader_TCP3500_1048S545G()
        {
            this.tmrUpload.Tick += new EventHandler(this.tmrUpload_Tick);
            this.tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            this.tmrUpload.Start();           
            this.tmrUpload.IsEnabled = false;

            this.tmrBldCmdTimeOut.Tick += new EventHandler(this.tmrBldCmdTimeOut_Tick);
            this.tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            this.tmrBldCmdTimeOut.Start();
            this.tmrBldCmdTimeOut.IsEnabled = false;
                        
            this.bUploadEnabled = true; 
        }

        /// <summary>
        /// Reads the text rows first and, only if that works, the binary image, then 16 bytes at
        /// 0x3F5FEE of the image. The revision comes from bytes 1 and 3. The date text joins bytes
        /// 9, 8, 6 and 7 in hex without padding, so a byte 0x05 prints as "5". When the text read
        /// fails, it returns false with a fixed message and leaves the binary image untouched.
        /// </summary>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            BinaryFile bin_file = new BinaryFile();
            if (bin_file.ReadBinaryFileAsText(filename, out baHexFileAsString))
            {
                bin_file.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit);
                byte[] baApplicationInfo = bin_file.GetBytes(baHexFileAsBinary, 0x3F5FEE, 16, hexformat_32bit);
                bFWrevMajor = baApplicationInfo[1];
                bFWrevMinor = baApplicationInfo[3];
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + Environment.NewLine +
                "    Firmware Date      : " + baApplicationInfo[9].ToString("X") + "." + baApplicationInfo[8].ToString("X") + "." +
                baApplicationInfo[6].ToString("X") + baApplicationInfo[7].ToString("X") + Environment.NewLine +
                Environment.NewLine;
                return (true);
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return (false);
            }
        }

        /// <summary>
        /// Needs a successful OpenHexFile first, because the packet count is the row count of
        /// baHexFileAsString, cast to UInt16. Resets the step, the reply phase and the counters,
        /// and enables both timers. The first pass stops the timeout timer again before JumpToBld
        /// arms it. Nothing is sent here, and the result is always true.
        /// </summary>
        public bool StartFWUpload(byte bAddress)
        {
            bDevAddr = bAddress; 
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;     
            this.tmrUpload.IsEnabled = true;
            this.tmrBldCmdTimeOut.IsEnabled = true;

            this.eReplyStatus = eBldMsgStatus.eNoReply; 

            this.uiTotalPacketCount = (UInt16)baHexFileAsString.Length;
            this.uiRepeatedPacketSum = 0;
            this.uiRepeatPacketCnt = 0;
            this.uiPacketIdx = 0;

            return(true); 
        }

        /// <summary>
        /// Stops both timers and resets the step, so no further pass runs. eReplyStatus keeps its
        /// value until the next StartFWUpload resets it.
        /// </summary>
        public bool BreakUpload()
        {
            this.bUploadEnabled = false; 
            this.tmrUpload.IsEnabled = false;
            this.tmrBldCmdTimeOut.IsEnabled = false;

            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);

            return (true); 
        }

        /// <summary>
        /// Stops the timer for the length of the pass so that passes never overlap. It restarts the
        /// timer only when UploadFW returned true and the step is not finished. A false result logs
        /// the failure and leaves the timer stopped, which ends the upload.
        /// </summary>
        void tmrUpload_Tick(object sender, EventArgs e)
        {
      
            tmrUpload.Stop();         
            if (!UploadFW())
            {
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", (byte)(0));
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
        /// One pass of the upload. Most steps use three phases keyed by eReplyStatus: on eNoReply
        /// send the step's command, on eWaitForReply fail if the timeout flag is set, and on
        /// eReplyRxed check uiBldStatus and either advance with eNoReply or fail. Any failure
        /// returns false, and the caller then stops.
        /// </summary>
        public bool UploadFW()
        {
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        // Starts from an empty progress bar and disables cancel until flash
                        // writing begins.
                        pbarLog.Value = 0; 
                        this.btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;

                        // Stops any timeout left from StartFWUpload or an earlier command before
                        // JumpToBld arms a fresh one. Setting bStatusOnlyReply to false makes
                        // ReceivedBldReply read the packet number, not version nibbles.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Jumping to bootloader...", 0);
                        if (JumpToBld() == false)
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                        }
                    }
                    else if (eReplyStatus == Bootloader_TCP3500_1048S545G.eBldMsgStatus.eWaitForReply)
                    {
                        // eWaitForReply:
                        if (bBldCmdTimeOuted == true)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                        }
                    }
                    else if (eReplyStatus == Bootloader_TCP3500_1048S545G.eBldMsgStatus.eReplyRxed)
                    {
                        // eReplyRxed:
                        if ((uiBldStatus == (BLD_STATUS_READY | BLD_STATUS_APP_WORD)) ||
                            (uiBldStatus == (BLD_STATUS_READY | BLD_STATUS_NO_APP)) ||
                            (uiBldStatus == BLD_STATUS_READY))                            
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply ; 
                           // Blocks the dispatcher thread for 3 s after the bootloader answers, so
                           // no other dispatcher work, including timeout ticks, runs meanwhile;
                           // the info request goes out on the next pass.
                           Thread.Sleep(3000);                          
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                            
                        }
                    }

                    break;
                case eStateUpload.eStateGetBldInfo:
                   
                    // From here on every reply is parsed as status-only, including the clear,
                    // write and jump-to-application replies, because only the jump-to-bootloader
                    // send sets this back to false.
                    bStatusOnlyReply = true; 

                    if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                    {                     
                        UpdateStatusLog("Reading bootloader info...", 0);
                        if (GetBldStatusAndInfo() == false)
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                        }

                        // Success here only means the request went out; a later pass checks the
                        // reply.
                        UpdateStatusLog(Messages.sStatusSucces, 1);
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // eWaitForReply:
                        if (bBldCmdTimeOuted == true)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                        }

                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // eReplyRxed:
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            // The version was stored from reply byte 5 by ReceivedBldReply;
                            // progress then gains 0.5.
                            UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer.ToString() + "." + bBldMinorVer.ToString(), 1);
                            UpdateStatusLog("   Packet Size : " + (bPacketSize).ToString() + " bytes ", 1);
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply; 
                            
                            pbarLog.Value += .5; 
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);                             
                        }                     
                    }
                    break;



                case eStateUpload.eStateClearFlash:
                    if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                    {                        
                        UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                        // ClearFlash leaves the phase at eWaitForReply, so a true result just
                        // leaves the switch.
                        if (ClearFlash() == true)
                        {
                            //break out of switch and wait for reply
                        }
                        else
                        {
                            //error
                            return (false);
                        }
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // eWaitForReply:
                        if (bBldCmdTimeOuted == true)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                        }

                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // eReplyRxed:
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                            // The ready reply only acknowledges the clear command;
                            // eStateClearingFlash then waits for the clearing itself, timed from
                            // here.
                            eState = eStateUpload.eStateClearingFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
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
                case eStateUpload.eStateClearingFlash:
                    // Once a second a dot is logged and progress rises by 0.5, so the 12 s wait
                    // adds about 6.
                    if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += .5;
                         
                        dtInterval = DateTime.Now;
                    }

                    uiTickCounter++;  
                    // Before 12 s have passed since dtStart, passes only draw dots. After that a
                    // status request is sent. A READY reply starts writing; any other status ends
                    // the upload.
                    if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(12000))
                    {
                        //if too long wasn't an answer, check status
                        if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            if (GetBldStatusAndInfo() == false)
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return (false);
                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {

                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return (false);
                            }
                        }
                        else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                eState = eStateUpload.eStateWriteFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                this.btnBreakUpload.IsEnabled = true;

                                // The cast drops the fraction, so a bar at 6.5 stores 6 as the
                                // base for write progress.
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
                case eStateUpload.eStateWriteFlash:
                    
                    byte[] baPacketData = new byte[bPacketSize];
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    { 
                        UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);
                     
                        // Sends row uiPacketIdx with its index as the packet number. A failed send
                        // puts the phase back to eNoReply, so the same packet goes out again on
                        // the next pass.
                        if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[(int)(uiPacketIdx)]))
                        {                                                                  
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            uiRepeatPacketCnt++;
                            // A packet gets at most three attempts. The counter is only reset when
                            // the packet is written, and uiRepeatedPacketSum collects the retries
                            // for the final log line.
                            if(uiRepeatPacketCnt > 2)
                            {
                                return (false);
                            } 
                        }
                                                
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        // eWaitForReply:
                        if (bBldCmdTimeOuted == true)
                        {
                            // A timeout counts as a failed attempt, and the phase returns to
                            // eNoReply so the same packet is resent.
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            if (uiRepeatPacketCnt > 2)
                            {
                                return (false);
                            }
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);                           
                        }

                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // eReplyRxed:
                        
                            uiPacketIdx++;


                            // The index has already been advanced. READY keeps it and adds this
                            // packet's retries to the sum; CRC_FAIL steps it back so the same
                            // packet is resent; any other status ends the upload.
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
                            
                            // Scales write progress from uiProgressVal up to 100. With a base of 6
                            // and 101 rows, index 50 gives 6 + 50 * 94 / 100 = 53, and index 100
                            // gives 100.
                            pbarLog.Value = (double)(uiProgressVal + ((double)uiPacketIdx * (double)(100-uiProgressVal))/((double)(uiTotalPacketCount-1)));
                          
                            eReplyStatus = eBldMsgStatus.eNoReply;                         
                        
                    }

                    // When bUploadEnabled is false, the step becomes eStateBreakUpload; that
                    // step's next pass logs the interruption and returns false.
                    if (bUploadEnabled == false)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return (true);
                    }

                    // Writing ends when the index reaches uiTotalPacketCount - 1. With 101 rows,
                    // rows 0 to 99 are sent and acknowledged before the jump to the application.
                    if (uiPacketIdx == uiTotalPacketCount -1)
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                    }

                    break;

                case eStateUpload.eStateJumpToApp:

                    // The 100 ms pause runs on every tick in this state, including while waiting
                    // for the reply. A missing or non-ready reply ends the upload.
                    Thread.Sleep(100); 
                    //jump to app with jumptoapp message
                    if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Jumping to application...", 0);
                        if (JumpToApp() == false)
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                        }
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted == true)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                        }
                    }
                    else if (this.eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // After a ready reply the step becomes eStateUploadFinished and cancel is
                        // enabled again. The tick handler then stops the timer, so the step stays
                        // there until StartFWUpload or BreakUpload resets it.
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateUploadFinished;
                            UpdateStatusLog("Uploading has been done succesfully!", 1);

                            this.btnBreakUpload.IsEnabled = true;
                            this.eReplyStatus = eBldMsgStatus.eNoReply; 
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                        }
                    }
                    break;
                // Reached only when UploadFW runs again after finishing; it goes back to the first
                // step.
                case eStateUpload.eStateUploadFinished:
                    eState = eStateUpload.eStateJumpToBld;
                    break;

                // Returning false makes tmrUpload_Tick log the failure as well and stay stopped.
                case eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return (false);
            }

            return (true); 
        }

        /// <summary>
        /// Promotes a waiting command to eReplyRxed only when bMsgRxedSuccesfully is set; otherwise
        /// the phase becomes or stays eWaitForReply. The enum value goes out as a byte from 0 to 3,
        /// which BldCommand casts back.
        /// </summary>
        public byte WaitForReply()
        {
            if ((eReplyStatus == eBldMsgStatus.eWaitForReply) &&
                (bMsgRxedSuccesfully == true))
            {
                eReplyStatus = Bootloader_TCP3500_1048S545G.eBldMsgStatus.eReplyRxed;
            }
            else
            {
                eReplyStatus =eBldMsgStatus.eWaitForReply; 
            }

            return ((byte)eReplyStatus); 
        }

        /// <summary>
        /// Sends one bootloader command to bDevAddr with the wait-for-reply flag true and arms a
        /// 1000 ms timeout when the send succeeds. While a command is still waiting, nothing is
        /// sent and false comes back, which the steps treat as a failure. A failed send leaves
        /// eTxError: eStateWriteFlash resets it to eNoReply for a retry, and the other steps return
        /// false.
        /// </summary>
        public bool BldCommand(UInt16 uiBldCmd, UInt16 uiPacketNumber, byte[] baPacketData)
        {
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {               
                // The status is set to waiting before transmitting, so a reply that arrives during
                // TxMsg_WriteBootloader is still accepted by ReceivedBldReply.
                eReplyStatus = Bootloader_TCP3500_1048S545G.eBldMsgStatus.eWaitForReply;
                if (SerialCom_TCP3500_1048S545G.TxMsg_WriteBootloader(bDevAddr, uiBldCmd, uiPacketNumber, baPacketData,true))
                {
                    // 1000 ms at the 100 ms tick gives a limit of 10 ticks; the flag is set on the
                    // 11th tick, about 1.1 s after sending.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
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
                eReplyStatus = (Bootloader_TCP3500_1048S545G.eBldMsgStatus)WaitForReply(); 
                return (false);                
            }
        }

        public bool JumpToApp()
        {
            return(BldCommand(BLD_JUMP_TO_APP, 0, new byte[0]));
        }

        public bool JumpToBld()
        {
            return (BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]));
        }

        public bool GetBldStatusAndInfo()
        {
            return (BldCommand(BLD_READ_BOOT_STATUS, 0, new byte[0]));
        }


        /// <summary>
        /// Stores a reply only while a command is waiting; otherwise it returns false and changes
        /// nothing. The reply needs at least six bytes. Bytes 0 and 1 form the status, high byte
        /// first; how the rest is read depends on bStatusOnlyReply.
        /// </summary>
        public bool ReceivedBldReply(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                uiBldStatus = (UInt16)((baRxData[0] << 8) + (baRxData[1]));
                if (bStatusOnlyReply == false)
                {
                    // The packet number comes from bytes 4 and 5 with the top bit masked, so 0x80,
                    // 0x05 gives 5. A match and a mismatch both mark the reply received.
                    if (uiLastPacketIdx == (UInt16)(((baRxData[4] & 0x7F) << 8) + (baRxData[5])))
                    {
                        eReplyStatus = Bootloader_TCP3500_1048S545G.eBldMsgStatus.eReplyRxed;
                        return (true);
                    }
                    else
                    {
                        //error
                        eReplyStatus = Bootloader_TCP3500_1048S545G.eBldMsgStatus.eReplyRxed;
                        return (true);
                    }
                }
                else
                {
                    // Byte 5 is split into nibbles, so 0x23 gives major 2 and minor 3.
                    bBldMajorVer = (byte)((baRxData[5] >> 4) & (0x0F));
                    bBldMinorVer = (byte)((baRxData[5]) & (0x0F));
                    eReplyStatus = Bootloader_TCP3500_1048S545G.eBldMsgStatus.eReplyRxed;
                    return (true);
                }
            }
            else
            {
                return (false);
            }
        }

        public bool ClearFlash()
        {
            return (BldCommand(BLD_CLEAR_FLASH, 0, new byte[0]));
        }

        
        /// <summary>
        /// Flash data uses command code 0; eStateWriteFlash supplies the packet number and the
        /// payload.
        /// </summary>
        public bool WriteDataToFlash(UInt16 uiPacketNumber, byte[] baPacketData)
        {
            return (BldCommand(0, uiPacketNumber, baPacketData));
        }





        /// <summary>
        /// Appends the text and scrolls to the end. Only new_line 1 adds a line break, so the
        /// result of a "..." progress line lands on the same line.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1)
                text += Environment.NewLine;
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        } 

       

        /// <summary>
        /// Arming turns the millisecond limit into whole ticks of tmrBldCmdTimeOut by integer
        /// division: 1000 / 100 = 10, while 150 would give 1. It then resets the count and the flag
        /// and starts the timer. Disarming stops the timer and clears the flag.
        /// Interval.Milliseconds is only the millisecond part of the interval, which is the whole
        /// interval for the 100 ms set in the constructor.
        /// </summary>
        private void BldTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable == TMR_BLD_TIMEOUT_EN)
            {
                this.uiBldCmdTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                this.bBldCmdTimeOuted = false;
                this.uiBldCmdTimeOutTickCnt = 0;
                this.tmrBldCmdTimeOut.Start();

            }
            else if (enable == TMR_BLD_TIMEOUT_DIS)
            {
                this.tmrBldCmdTimeOut.Stop();
                this.bBldCmdTimeOuted = false;

            }
        }

        /// <summary>
        /// Counts ticks; once the count exceeds the limit it stops itself and sets
        /// bBldCmdTimeOuted. The current step reads that flag in its eWaitForReply phase on the
        /// next pass.
        /// </summary>
        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
        {
            this.uiBldCmdTimeOutTickCnt++;
            if (this.uiBldCmdTimeOutTickCnt > this.uiBldCmdTimeOut)
            {
                this.tmrBldCmdTimeOut.Stop();
                this.uiBldCmdTimeOutTickCnt = 0;
                this.bBldCmdTimeOuted = true;
            }
        }






    }
}
