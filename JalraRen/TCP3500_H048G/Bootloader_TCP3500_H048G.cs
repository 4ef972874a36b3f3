using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace JalraRen.TCP3500_H048G
{
    /// <summary>
    /// Drives the bootloader upload as a state machine polled by a 1 ms dispatcher timer; every
    /// step is sent once and then waited on through eReplyStatus until the reply, a timeout or a
    /// give-up.
    /// </summary>
    public class Bootloader_TCP3500_H048G
    {        
        public byte[] baHexFileAsBinary;           // DataBuffer to hold binary file data
        public byte[][] baHexFileAsString;         // DataBuffer to hold nucleo file strings for each line
        public ulong hex_start_address = 0x00000000U;  // hex starting address
        public Boolean hexformat_32bit = false;    // hex is 16bit or 32bit

        #region BLD Command Messages
        //UpDate com States
        public enum eBldMsgStatus
        {
            eNoReply = 0,
            eWaitForReply = 1,
            eReplyRxed = 2,
            eTxError = 3
        }

        //UpDate Firmware States
        private enum eStateUpload
        {
            eStateJumpToBld = 0,
            eStateGetBldInfo,
            eStateClearFlash,
            eStateClearingFlash,
            eStateWriteFlash,
            eStateJumpToApp,
            eStateBreakUpload,
            eStateUploadFinished,
        }

        //BlD COMMAND 
        public const UInt16 BLD_JUMP_TO_BLD = 0x8000;      // start bootloader
        public const UInt16 BLD_JUMP_TO_APP = 0x4000;      // start application        
        public const UInt16 BLD_CLEAR_FLASH = 0x0001;                             // Clear Flash
        public const UInt16 BLD_READ_BOOT_STATUS = 0x0000;                             // Read boot status

        //BLD reply
        public const UInt16 BLD_STATUS_READY = 0x0001;
        public const UInt16 BLD_STATUS_CRC_FAIL = 0x0002;
        public const UInt16 BLD_STATUS_NO_APP = 0x0004;
        public const UInt16 BLD_STATUS_ERASE_FAIL = 0x0008;
        public const UInt16 BLD_STATUS_WRITE_FAIL = 0x0010;
        public const UInt16 BLD_STATUS_APP_WORD = 0x8000;

        #endregion

        #region Bootload Variables

        Bootloader_TCP3500_H048G.eBldMsgStatus eReplyStatus;// Reply status from BOOT
        /// <summary>
        /// Static, so every instance shares one upload state.
        /// </summary>
        private static eStateUpload eState;        // New Firmware upload states
        public DispatcherTimer tmrUpload;           // DispatcherTimer variable for Upload process
        public DispatcherTimer tmrBldCmdTimeOut;    // DispatcherTimer variable for BLD Command process
        const Boolean TMR_BLD_TIMEOUT_EN = true;       // use in enable parameter in BldTimeout function
        const Boolean TMR_BLD_TIMEOUT_DIS = false;     // use in enable parameter in BldTimeout function

        private byte _bDevAddr = 0x00;                      // The addres of TCP3500-H048G wants to upload
        private UInt16 uiPacketIdx = 0;                     // DataBuffer index       
        private UInt16 uiTotalPacketCount = 0;              // Contains total firmware image packet count             
        private Boolean bMsgRxedSuccesfully = false;        // true if reply succesfully rxed from BLD
        private UInt16 uiRepeatPacketCnt = 0;               // if tx packet fails count repeats
        private UInt16 uiRepeatedPacketSum = 0;             // Contains total number of repeated packets during upload
        private UInt16 uiBldStatus = 0;                     //Bootloader Status 
        private UInt16 uiProgressVal = 0;                   // Progress bar value when flash writing starts
        private DateTime dtStart;
        private DateTime dtInterval;
        private UInt16 uiTickCounter = 0;
        public byte bDevAddr
        {
            get { return _bDevAddr; }
            set { _bDevAddr = value; }
        }
        private byte _bPacketSize = 0x00;
        public byte bPacketSize
        {
            get { return _bPacketSize; }
            set { _bPacketSize = value; }
        }
        private UInt16 _bPageSize = 1024;
        public UInt16 bPageSize
        {
            get { return _bPageSize; }
            set { _bPageSize = value; }
        }

        private byte bBldMajorVer = 0;                      // BLD App firmware version 
        private byte bBldMinorVer = 0;                      // BLD App firmware version
        private UInt16 uiLastPacketIdx = 0;                 // The last rx'ed packet index
        private Boolean bStatusOnlyReply = true;            // 1 if reply has only status data 
        private Boolean _bUploadEnabled = false;            // 1 if Upload is enabled
        public Boolean bUploadEnabled
        {
            get { return _bUploadEnabled; }
            set { _bUploadEnabled = value; }
        }
        private Boolean bBldCmdTimeOuted = false;           // TimeOut flag for TxModbus          
        private UInt16 uiBldCmdTimeOutTickCnt = 0;          // TickCount for BLD Command timeout        
        private UInt16 uiBldCmdTimeOut = 0;                 // TimeOut value for BLD Command 
        
        #endregion

        #region New Firmware Upload
        private byte _bFWrevMinor = 0x00;
        public byte bFWrevMinor
        {
            get { return _bFWrevMinor; }
            set { _bFWrevMinor = value; }
        }
        private byte _bFWrevMajor = 0x00;
        public byte bFWrevMajor
        {
            get { return _bFWrevMajor; }
            set { _bFWrevMajor = value; }
        }
        
        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;

        #endregion

        #region Bootloader constructor & Upload Firmware functions
        
        public Bootloader_TCP3500_H048G()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();
            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            // Starting then disabling leaves the timer stopped with its interval set;
            // StartFWUpload enables it.
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // 100 ms tick, the unit BldTimeout divides its millisecond timeout by.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;
            bUploadEnabled = true;
        }

        /// <summary>
        /// The identifier is 16 bytes at 0x003F5FEE in the binary image; revision comes from bytes
        /// 1 and 3, the date from bytes 9, 8, 6 and 7 printed as hex.
        /// </summary>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            BinaryFile NucleoFirmware = new BinaryFile();

            // Read file contents to string table, so Hex file can be uploaded to nucleo
            if (NucleoFirmware.ReadBinaryFileAsText(filename, out baHexFileAsString))
            {
                // Read hex file as binary
                NucleoFirmware.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit);                
                // Application Firmware Identifier
                byte[] baAppFirmwareIdentifier = NucleoFirmware.GetBytes(baHexFileAsBinary, 0x003F5FEEU, 16, hexformat_32bit);
                bFWrevMajor = baAppFirmwareIdentifier[1];
                bFWrevMinor = baAppFirmwareIdentifier[3];
                sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + Environment.NewLine +
                           "    Firmware Date      : " + baAppFirmwareIdentifier[9].ToString("X") + "." + baAppFirmwareIdentifier[8].ToString("X") + "." + baAppFirmwareIdentifier[6].ToString("X") + baAppFirmwareIdentifier[7].ToString("X") + Environment.NewLine+Environment.NewLine;
                return (true);
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return (false);
            }
        }

        // Start to upload
        public Boolean StartFWUpload(byte bAddress)
        {
            bDevAddr = bAddress;
            // Reset flags
            eState = eStateUpload.eStateJumpToBld;
            bUploadEnabled = true;
            tmrUpload.IsEnabled = true;     
            tmrBldCmdTimeOut.IsEnabled = true;
            eReplyStatus = eBldMsgStatus.eNoReply;   
            // Calculate total firmware image packet count            
            uiTotalPacketCount = (UInt16)(baHexFileAsString.Length);
            uiRepeatedPacketSum = 0;
            uiRepeatPacketCnt = 0;
            uiPacketIdx = 0;
            return (true);
        }

        //Break Uploading when cancel button clicked
        public Boolean BreakUpload()
        {
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return (true);
        }

        // Timer tick event for New FW Upload
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            // Stopping during the step keeps a slow step such as Thread.Sleep from being
            // re-entered by the next tick; the timer restarts only while the upload goes on.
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

        // New Firmware Upload Function
        public Boolean UploadFW()
        {            
            switch (eState)
            {
                #region Jump to BLD 

                case eStateUpload.eStateJumpToBld:
                    // No Reply
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0;// initialize progress bar
                        btnBreakUpload.IsEnabled = false;       // uploading has just started, break disabled
                        // Call Jump To Bootloader command 
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        
                        // Clears a timeout flag left from an earlier command so it can't fail this
                        // one at once.
                        BldTimeout(TMR_BLD_TIMEOUT_DIS, 0); // stop timeout timer, in case it is active
                        bStatusOnlyReply = false;
                        UpdateStatusLog("Jumping to bootloader...", 0);
                        if (!(JumpToBld()))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                        }
                    }
                    // Wait for reply timeout check
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        //If timeout, start over                        
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                        }
                    }
                    // Succesfuly received reply from BLD, so check Bootloader Return Status.
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // If Jump to Bootloader Command, response will be BLD_STATUS_READY,
                        // optionally together with BLD_STATUS_APP_WORD or BLD_STATUS_NO_APP
                        if (uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) || uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY) || uiBldStatus == BLD_STATUS_READY)
                        {
                            // Update Log 
                            UpdateStatusLog(Messages.sStatusSucces, 1);

                            // When UI  returns BLD_STATUS_READY, continue with reading Bootloader data
                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;

                            // Blocks the UI thread 3 s while the unit settles in the bootloader
                            // before the next command.
                            Thread.Sleep(3000);

                        }
                        else   // Any other errors..
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                        }
                    }
                    break;
                #endregion

                #region Get Bootloader info

                case eStateUpload.eStateGetBldInfo:
                    // No Reply
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Reading bootloader info...", 0);

                        // Call GetBldInfo command 
                        if (!(GetBldStatusAndInfo()))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                        }
                        else
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                    }
                    // Wait for reply till timeout
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        //If timeout, start over                        
                        if (bBldCmdTimeOuted)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                        }
                    }
                    // Check Bootloader Return Status..
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (uiBldStatus == BLD_STATUS_READY)  //so BLD ready.  check bld info
                        {
                            // Update Log
                            UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer.ToString() + "." + bBldMinorVer.ToString(), 1);
                            UpdateStatusLog("   Packet Size : "+bPacketSize.ToString() + " bytes ", 1);
                            UpdateStatusLog(Messages.sStatusSucces, 1);                            
                            // Go to ClearFlash
                            eState = eStateUpload.eStateClearFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            pbarLog.Value = (pbarLog.Value + 0.5);//update progress bar
                        }
                        else   // Any other errors..
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                        }
                    }
                    break;

                #endregion

                #region Clear Flash

                case eStateUpload.eStateClearFlash:
                    // No Reply
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                        
                        // If ClearFlash returns with true, wait for BldCommand's reply
                        // If it returns with false, stop
                        if ((ClearFlash()))
                        {
                        }                        
                        else
                        {
                            return (false);
                        }
                    }                    
                    // Wait for reply from BLD CLEAR FLASH command
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {                        
                        if (bBldCmdTimeOuted)  // Bld command is timeouted, stop
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                        }
                    }
                    // Data rx'ed successfuly from TCP3500-H048G
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        if (uiBldStatus == BLD_STATUS_READY) //check bld info
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            UpdateStatusLog("Clearing (it can takes few seconds)...", 0);

                            eState = eStateUpload.eStateClearingFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            uiTickCounter = 0;
                            dtStart = DateTime.Now;
                            dtInterval = DateTime.Now;
                        }
                        else   // Any other errors..
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                        }
                    }                   
                    break;

                #endregion

                #region Clearing Flash...
                case eStateUpload.eStateClearingFlash:
                    // Logs a dot and adds 0.5 to the progress bar about once per second while the
                    // erase runs.
                    if ((DateTime.Now - dtInterval) > TimeSpan.FromMilliseconds(1000))
                    {
                        UpdateStatusLog(".", 0);
                        pbarLog.Value = (pbarLog.Value + 0.5);//update progress bar
                        dtInterval = DateTime.Now;
                    }
                    uiTickCounter++;   
                    // The status is not polled for the first 12 s of the erase; polling sooner
                    // would get a reply before the erase ends.
                    if ((DateTime.Now - dtStart) > TimeSpan.FromMilliseconds(12000)) // after 12 seconds poll READ_BOOT_STATUS
                    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {   
                            if (!(GetBldStatusAndInfo()))
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return (false);
                            }                            
                        }
                        // Wait for reply till timeout
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            //If timeout, start over                        
                            if (bBldCmdTimeOuted)
                            {
                                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return (false);
                            }                            
                        }
                        // Check Bootloader Return Status..
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_STATUS_READY)  //so BLD ready.  check bld info
                            {
                                // Update Log
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                // Go to WriteFlash
                                eState = eStateUpload.eStateWriteFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                btnBreakUpload.IsEnabled = true;
                                // Progress reached so far becomes the base that the packet share
                                // is added to.
                                uiProgressVal = (UInt16)pbarLog.Value;
                            }
                            else   // Any other errors..
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return (false);
                            }
                        }
                    }
                    break;
                #endregion

                #region Write Firmware image to Flash memory

                case eStateUpload.eStateWriteFlash:
                    // Not used below; the packet data comes straight from the hex-file line.
                    byte[] baBuffer = new byte[bPacketSize];// to send data array

                    // Send flash data packets
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);
                        // A false return here can also mean the previous command is still waiting;
                        // that call moves the state on through WaitForReply and still counts as a
                        // repeat.
                        if (!(WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx])))   // packet # & image data
                        {                            
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            uiRepeatPacketCnt++;
                            if (uiRepeatPacketCnt > 2)
                            {
                                // Repetition is more than 2, so give up                                
                                return (false);
                            }
                        }
                    }
                    // Wait for reply from BLD PACKET command
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {                        
                        if (bBldCmdTimeOuted)
                        {
                            // After three failed tries for one packet the upload stops; the count
                            // resets once that packet is written.
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            if (uiRepeatPacketCnt > 2)
                            {
                                // Repetition is more than 2, so give up
                                return (false);
                            }

                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                        }
                    }
                    // Data rx'ed from TCP3500-H048G                
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // The index moves on before the status is checked; a CRC fail steps it
                        // back, any other failing status ends the upload.
                        uiPacketIdx++;
                        // Packet transferred and programmed
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            uiRepeatedPacketSum = (UInt16)(uiRepeatedPacketSum + uiRepeatPacketCnt);
                            uiRepeatPacketCnt = 0;
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        // CRC error, so try to upload same packet
                        else if (uiBldStatus == BLD_STATUS_CRC_FAIL) {                            
                            uiPacketIdx--; //try again with same packet, so decrememet previously incremented packet no
                            uiRepeatPacketCnt++;
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            if (uiRepeatPacketCnt > 2)
                            {
                                // Repetition is more than 2, so give up                                
                                return (false);
                            }                                                        
                        }
                        else
                        {                            
                            UpdateStatusLog(Messages.sStatusFail, 1);                            
                            return (false);
                        }
                        // Scales the rest of the bar over the packets, e.g. base 5, 101 packets,
                        // index 50 gives 5 + 50*95/100 = 52.5.
                        pbarLog.Value = (uiProgressVal + (double)((uiPacketIdx*(100-uiProgressVal))/(double)(uiTotalPacketCount-1)));
                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }
                    // If upload process is being interrupted by user's click to cancel button, 
                    // go to break upload state
                    if (!bUploadEnabled)
                    {
                        eState = eStateUpload.eStateBreakUpload;
                        return (true);
                    }

                    // When last packet transferred, go to jump to app
                    if (uiPacketIdx == (uiTotalPacketCount - 1))
                    {
                        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        eState = eStateUpload.eStateJumpToApp;
                    }
                    break;

                #endregion

                #region Jump to APP

                case eStateUpload.eStateJumpToApp:
                    // Gives the unit a pause after the last packet; it runs on every tick while
                    // waiting for the reply.
                    Thread.Sleep(100);//wait a few moment after last packet                  

                    // No Reply                    
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        UpdateStatusLog("Jumping to application...", 0);
                        if (!(JumpToApp()))
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                        }
                    }                 
                    // Wait for reply from BLD JUMP TO APP command
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted)  // Bld command is timeouted, stop
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                        }
                    }
                    // Data rx'ed successfuly from TCP3500-H048G
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // Application started
                        if (uiBldStatus == BLD_STATUS_READY)
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateUploadFinished;
                            UpdateStatusLog("Uploading has been done succesfully!", 1);
                            btnBreakUpload.IsEnabled = true;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                        }
                        else   // Any other errors..
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return (false);
                        }
                    }
                    break;
                #endregion

                #region UploadFinished/Break

                // Upload Finished successfuly or break upload due to some reason..
                case eStateUpload.eStateUploadFinished:
                    // Only reached when a tick runs after finish; the tick handler stops the timer
                    // on finish, so this is a reset for a later upload.
                    eState = eStateUpload.eStateJumpToBld;
                    break;
                case eStateUpload.eStateBreakUpload:
                    UpdateStatusLog("Uploading has been interrupted by user!", 1);
                    return (false);
                #endregion
            }
            return(true);
        }
        #endregion

        #region BLD Command & Reply Functions

        //Check for BldCommand reply
        public byte WaitForReply()
        {
            // Moves to ReplyRxed only if a reply flag is set; otherwise it stays waiting.
            if ((eReplyStatus == eBldMsgStatus.eWaitForReply) && (bMsgRxedSuccesfully))
                eReplyStatus = eBldMsgStatus.eReplyRxed;
            else
                eReplyStatus = eBldMsgStatus.eWaitForReply;
            return ((byte)(eReplyStatus));
        }

        public Boolean BldCommand(UInt16 uiBldCmd, UInt16 uiPacketNumber, byte[] baPacketData)
        {
            // A command is only sent when nothing is waiting; during a wait the call checks for
            // the reply and returns false.
            if (eReplyStatus != eBldMsgStatus.eWaitForReply)
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;                

                if (SerialCom_TCP3500_H048G.TxMsg_WriteBootloader(bDevAddr, uiBldCmd, uiPacketNumber, baPacketData, true))
                {
                    // Each command waits 1000 ms, which is 10 ticks of the 100 ms timer.
                    BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
                    return (true);
                }
                else
                {
                    // TxError has no branch in UploadFW; each state ends the upload or resends.
                    eReplyStatus = eBldMsgStatus.eTxError;
                    return (false);
                }
            }
            else
            {
                eReplyStatus = (eBldMsgStatus)WaitForReply();
                return (false);
            }
        }

        public bool JumpToApp()
        {
            return (BldCommand(BLD_JUMP_TO_APP, 0, new byte[0]));
        }

        public bool JumpToBld()
        {
            return (BldCommand(BLD_JUMP_TO_BLD, 0, new byte[0]));
        }

        public bool GetBldStatusAndInfo()
        {
            return (BldCommand(BLD_READ_BOOT_STATUS, 0, new byte[0]));
        }
        //Received Bld Reply
        public bool ReceivedBldReply(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                //update uiBldStatus
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                if (!bStatusOnlyReply)
                {
                    // Both branches accept the reply, so a packet-number mismatch is not rejected.
                    if (uiLastPacketIdx == (UInt16)(((baRxData[10] & 0x7f) << 8) + baRxData[11]))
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
                    // Version packs two nibbles into byte 11, e.g. 0x23 gives 2.3.
                    bBldMajorVer = (byte)((baRxData[11] >> 4) & 0x0f);
                    bBldMinorVer = (byte)(baRxData[11] & 0x0f);
                    eReplyStatus = eBldMsgStatus.eReplyRxed;
                    return true;
                }
            }
            else
            {                
                return false;
            }
        }
        //Received Data Packet
        public bool ReceivedBldPacket(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
                // update uiBldStatus    
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);
                
                if (uiLastPacketIdx == (UInt16)(((baRxData[10] & 0x7f) << 8) + baRxData[11]))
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
        //Clear Flash
        public bool ClearFlash()
        {
            return (BldCommand(BLD_CLEAR_FLASH, 0, new byte[0]));
        }        
        //Write Data to Flash
        public bool WriteDataToFlash (UInt16 uiPacketNumber, byte[] baPacketData)
        {
            // Command 0 with data is a flash write; it equals BLD_READ_BOOT_STATUS and differs
            // only by packet number and data.
            return (BldCommand(0, uiPacketNumber, baPacketData));
        }
        #endregion

        #region CRC Functions        
        /// <summary>
        /// MSB-first CRC-8, polynomial 0x07, initial 0, no final XOR; datalength must not exceed
        /// data.Length.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
             int crc = 0;   //initial value
             int polynomial = 0x7;   
             int i, j;
             for (i = 0; i < datalength; i++)
             {
                 crc ^= data[i]&0xFF ;
                 for (j = 0; j < 8; j++)
                 {
                     if ((crc & 0x80) != 0)
                     {
                         crc = (int)((crc << 1) ^ polynomial);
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
        /// MSB-first CRC-16, polynomial 0x1021, initial 0xFFFF, no final XOR.
        /// </summary>
        public UInt16 CRC16(byte[] data, int datalength)
        {
             UInt16 crc = 0xFFFF; 
             int i, j;
             for(i=0;i<datalength;i++)
             {
                 crc = (UInt16)(crc ^ ((data[i]&0xFF) << 8));
                 for (j=0; j<8; j++)//8 bit count
                 {
                     if ((crc & 0x8000)!=0)
                     {
                         crc = (UInt16)((crc << 1)^0x1021);
                     }
                     else
                     {
                         crc = (UInt16)(crc<<1);
                     }
                        
                 }
             }
             return crc;
        }
        
        #endregion

        #region Main Window Related

        // Update Status Log of main serial window
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1)
                text += Environment.NewLine;
                
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
        }

        public static void DoEvents()
        {
            Application.Current.Dispatcher.Invoke(
                DispatcherPriority.ApplicationIdle,
                new ThreadStart(delegate { }));
        }
        #endregion

        #region TimeOut Routines
        /// <summary>
        /// BLD_Command reply TimeOut
        /// </summary>
        private void BldTimeout(Boolean enable, UInt16 uiTimeOut1Ms)
        {
            if (enable) //start timeout
            {
                // Timeout in ticks, e.g. 1000 / 100 = 10; the flag is set on the 11th tick, since
                // the check is greater than.
                uiBldCmdTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
                bBldCmdTimeOuted = false;
                uiBldCmdTimeOutTickCnt = 0;

                // Start restarts the interval, so a new command gets the full time even if the
                // timer was running.
                tmrBldCmdTimeOut.Start();
            }
            else if (!enable)//if not enabled stop timer and reset flags
            {
                tmrBldCmdTimeOut.Stop();
                bBldCmdTimeOuted = false;
            }
        }


        private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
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
