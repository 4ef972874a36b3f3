using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;


namespace GardeRex_Utility.MELVIVEX
{
    public class Bootloader_BPEU2509
    {

        public const ushort BLD_COMMAND_TIMEOUT_MS = 1000; // Timeout for commands in [ms]
        public enum eBldMsgStatus { eNoReply, eWaitForReply, eReplyRxed, eTxError} // enum of available states of receiving info from device
        private enum eStateUpload          { eStateJumpToBld, eStateGetBldInfo, eStateClearFlash, eStateClearingFlash, eStateWriteFlash, eStateJumpToApp, eStateBreakUpload, eStateUploadFinished } // enum of states for uploading
        private enum eStateBackUp          { eStateJumpToBldBackUp, eStateCreatingBackUp, eStateCheckBackUp, eStateReadFwRevisions, eStateJumpToApp, eStateBackUpFinished } // enum of states for backing up
        private enum eStateRestore         { eStateJumpToBldRestore, eStateRestoringFw, eStateCheckRestoredFw, eStateReadFwRevisions,  eStateJumpToApp, eStateRestoreFinished } // enum of states for restoring
        private enum eStateHold            { eStateHoldInit, eStateTryToHold, eStateHoldFinished } // enum of states for holding in booltloader

        public byte[] baHexFileAsBinary;        // hex file as array
        public byte[][] baHexFileAsString;      // hex file as an array of strings to be sent through USB

        /// <summary>
        /// These states are static, so all instances of this class share them.
        /// </summary>
        private static eStateUpload eState;                       //actual state of uploading FW
        private static eStateBackUp eStateFwBackUp;               //actual state of backing up
        private static eStateRestore eStateFwRestore;             //actual state of restoring
        private static eStateHold eStateHoldinBtl;                //actual state of holding in bootloader

        // Bootloader port states
        public const ushort BLD_JUMP_TO_BLD = 0x0080;
        public const ushort BLD_RESTORE = 0x0010;
        public const ushort BLD_BACK_UP = 0x0008;
        public const ushort BLD_BOOT_CONTROL = 0x0004;
        public const ushort BLD_WRITE_PAGE = 0x0002;
        public const ushort BLD_CLEAR_FLASH = 0x0001;
        public const ushort BLD_READ_BOOT_STATUS = 0x0000;
        public const ushort BLD_HOLD_UP = 0X00FF;

        // Status of Bootloader
        public const ushort BLD_STATUS_READY = 0x0001;
        public const ushort BLD_STATUS_CRC_FAIL = 0x0002;
        public const ushort BLD_STATUS_NO_APP = 0x0004;
        public const ushort BLD_STATUS_ERASE_FAIL = 0x0008;
        public const ushort BLD_STATUS_WRITE_FAIL = 0x0010;
        public const ushort BLD_STATUS_BACK_UP_FAIL = 0x0020;
        public const ushort BLD_STATUS_RESTORE_FAIL = 0x0040;
        public const ushort BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
        public const ushort BLD_STATUS_APP_WORD = 0x8000;

        // Addresses
        public const ushort BLD_BROADCAST_GLOBAL_ADDRESS = 0x00FF;
        
        // Keys of command
        public const ushort BLD_JMP_TO_BLD_KEY = 0x3355;
        public const ushort BLD_CLEAR_FLASH_KEY = 0xA55A;

        public const byte BLD_ACTION_UPLOAD = 0x00;
        public const byte BLD_ACTION_BACKUP = 0x01;
        public const byte BLD_ACTION_RESTORE = 0x02;
        public const byte BLD_ACTION_HOLD = 0x03;


        public ulong hex_start_address = 0;
        public bool hexformat_32bit = false;

        public eBldMsgStatus eReplyStatus;          //actual state of getting info from device

        private byte _bDevAddr = 0x00;                //BPEU2509 address to be proggramed
        private bool bMsgRxedSuccesfully = false;   //flag for info from device received successfully
        private UInt16 uiBldStatus = 0;              //last status info received from device
        private byte _bPacketSize = 0;                //size of hex data in packet at the moment
        private ushort _bPageSize = 1024;            // size of application part
        private byte bBldMajorVer = 0;              // major version of bootloader
        private byte bBldMinorVer = 0;              // minor version of bootloader

        private UInt16 uiLastPacketIdx = 0;          //legacy reasons, may not be used
        private bool bStatusOnlyReply = true;       //flag for reading actual status from bootloader
        private bool _bUploadEnabled = false;         //flag to enable upload after recognising device

        public DispatcherTimer tmrUpload;           //timer for clearing application space and uploading hexFileAsString data
        private bool bBldCmdTimeOuted = false;      //flag for timeouting from commands
        private ushort uiBldCmdTimeOutTickCnt = 0;   //bldCommandTimeOut counter
        private ushort uiBldCmdTimeOut = 0;          //bldCommandTimeOut timeout counter


        private byte _bFWrevMinor = 0;                //application firmware minor revision
        private byte _bFWrevMajor = 0;                //application firmware major revision
        private byte _bFWrevBuild = 0;                //application firmware build revision


        private ushort uiPacketIdx = 0;              //actual index of packet to write to Bootloader
        private ushort uiTotalPacketCount = 0;       //total number of packets made from hex data
        private ushort uiRepeatPacketCnt = 0;        //repeat packet enumerator to check repeating limit
        private ushort uiRepeatedPacketSum = 0;      //how many packets were repeated during whole uploading process

        private ushort uiProgressVal = 0;            //progressbar value for uploading

        private string sAllFwRevisions = "";         //string of available FW revisions

        private byte bAction;
	    private const bool TMR_BLD_TIMEOUT_EN = true;
	    private const bool TMR_BLD_TIMEOUT_DIS = false;

        private DateTime dtStart;                   // time for clearing flash memory
        private DateTime dtInterval;                // interval for writing a dot to textbox

        private UInt16 uiTickCounter;          // counter to make 100ms interval in clearing flash timer loop

        public DispatcherTimer tmrBldCmdTimeOut;    //timer after is detected that there was timeouted reply from btl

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

        public TextBox tbLog;
        public ProgressBar pbarLog;
        public Button btnBreakUpload;

        //constructor
        public Bootloader_BPEU2509()
        {
            tmrUpload = new DispatcherTimer();              // initialization of timer for uploading
            tmrBldCmdTimeOut = new DispatcherTimer();

            tmrUpload.Tick += new EventHandler(tmrUpload_Tick );       //function for timer 
            // A 1 ms interval makes each state machine advance about as fast as the dispatcher
            // allows. Setting IsEnabled to false straight after Start leaves the timer stopped
            // until StartFWUpload enables it.
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);      //every 1 ms tick action
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;

            tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
            // The 100 ms period is the unit that BldTimeout divides the requested milliseconds by.
            tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
            tmrBldCmdTimeOut.Start();
            tmrBldCmdTimeOut.IsEnabled = false;

            bUploadEnabled = true;
        }



        //function for open hex file to upload to bootloader and creating strings to be sent through USB
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            Byte[] addr;
            BinaryFile bf = new BinaryFile();
             
            if (bf.ReadBinaryFileAsText(filename, out baHexFileAsString))
            {
                // The binary form is read only after the text form has loaded. When the text form
                // fails, baHexFileAsBinary and the revision fields keep their earlier values.
                bf.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit); //baHexFileAsBinary - hex formát, 
                addr = bf.GetBytes(baHexFileAsBinary, 0x3EDFEC, 16, hexformat_32bit);   //offset 16 adres pro FW
            
                bFWrevMajor = addr[5];    // FW revision - major
                bFWrevMinor = addr[7];    // FW revision - minor
                bFWrevBuild = addr[9];    // FW revision - build

            
                // The year is read big-endian from bytes 14 and 15. Day and month are bytes 17 and
                // 16, and the revision numbers are taken from the odd bytes 5, 7 and 9.
                ushort year = (ushort) ( (addr[14] << 8) + addr[15]);
                sAppInfo =  "    Firmware Revision : " + bFWrevMajor.ToString() + "." + bFWrevMinor.ToString() + "." + bFWrevBuild.ToString() + Environment.NewLine +
                            "    Firmware Date      : " + addr[17].ToString() + "." + addr[16].ToString() + "." + year.ToString() + Environment.NewLine + Environment.NewLine;
                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";
                return false;
            }

        }

        //function to start FW uploading
        public bool StartFWUpload(byte bAddress, byte bRequiredAction)
        {
            bDevAddr = bAddress;              // address of BPEU2509 device
		    bAction = bRequiredAction;

		    if (bAction == BLD_ACTION_UPLOAD)
		    {
				    // Only the upload path resets the packet counters and bUploadEnabled. Back-up,
				    // restore and hold start from their own initial states and otherwise keep the
				    // current field values.
				    eState = eStateUpload.eStateJumpToBld; //reset state
                    bUploadEnabled = true;
				    tmrUpload.IsEnabled = true;
				    tmrBldCmdTimeOut.IsEnabled = true;
				    eReplyStatus = eBldMsgStatus.eNoReply;
				    // Each entry of baHexFileAsString becomes one packet. The cast to ushort wraps
				    // for more than 65535 entries.
				    uiTotalPacketCount = (ushort)baHexFileAsString.Length;
				    uiRepeatedPacketSum = 0;
				    uiRepeatPacketCnt = 0;
				    uiPacketIdx = 0;
				    return true;
		    }
		    else if (bAction == BLD_ACTION_BACKUP)
		    {
				    eStateFwBackUp = eStateBackUp.eStateJumpToBldBackUp; //reset state
				    tmrUpload.IsEnabled = true;
				    tmrBldCmdTimeOut.IsEnabled = true;
                    eReplyStatus = eBldMsgStatus.eNoReply;
				    return true;
		    }
		    else if (bAction == BLD_ACTION_RESTORE)
		    {
				    eStateFwRestore = eStateRestore.eStateJumpToBldRestore; //reset state
				    tmrUpload.IsEnabled = true;
				    tmrBldCmdTimeOut.IsEnabled = true;
				    eReplyStatus = eBldMsgStatus.eNoReply;
				    return true;
		    }
		    else if (bAction == BLD_ACTION_HOLD)
		    {
				    eStateHoldinBtl = eStateHold.eStateHoldInit; //reset state
				    tmrUpload.IsEnabled = true;
				    tmrBldCmdTimeOut.IsEnabled = true;
				    eReplyStatus = eBldMsgStatus.eNoReply;
				    return true;
		    }
            return false;
        }

        //function to break uploading -> set to false flag to break uploading loop in tmrUpload timer function
        public bool BreakUpload()
        {

            // Stopping both timers ends any state machine straight away, whichever action is
            // running. Only the upload state is reset here.
            bUploadEnabled = false;
            tmrUpload.IsEnabled = false;
            tmrBldCmdTimeOut.IsEnabled = false;
            eState = eStateUpload.eStateJumpToBld;
            UpdateStatusLog("Uploading has been interrupted by user!", 1);
            return true;

            
        }

        //uploading function when timer tick
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
			    // Stopping the timer first stops ticks from piling up while a state blocks in
			    // Thread.Sleep. The timer is started again only when the current state machine has
			    // neither failed nor finished.
			    tmrUpload.Stop();
			
                if (bAction == BLD_ACTION_UPLOAD)
                {
                    if (UploadFW() == false)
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
				    if (BackUpFW ()== false)
				    {
					    tmrUpload.IsEnabled = false;
					    UpdateStatusLog("Firmware back-up process failed...", 0);
					    tmrUpload.Stop();
				    }
				    else
				    {
					    if (eStateFwBackUp == eStateBackUp.eStateBackUpFinished)
					    {
						    tmrUpload.Stop ();
					    }
					    else
					    {
						    tmrUpload.Start ();
					    }
				    }
			    }
			    else if (bAction == BLD_ACTION_RESTORE)
			    {
				    if (RestoreFW() == false)
				    {
					    tmrUpload.IsEnabled = false;
					    UpdateStatusLog("Firmware restore process failed...", 0);
					    tmrUpload.Stop();
				    }
				    else
				    {
					    if (eStateFwRestore == eStateRestore.eStateRestoreFinished)
					    {
						    tmrUpload.Stop ();
					    }
					    else
					    {
						    tmrUpload.Start ();
					    }
				    }
			    }
			    else if (bAction == BLD_ACTION_HOLD)
			    {
				    if (HoldInBootloader() == false)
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
						    tmrUpload.Start ();
					    }
				    }
			    }

  	    }






        //main firmware upload state machine -> jump to bootloader, read info, clear flash, write packets, jump to application
        public bool UploadFW()
        {

            switch (eState) //checking actual state
            {
		
		// ******************** Jump -> Bootloader ********************
		
                case eStateUpload.eStateJumpToBld: //set mode to bootload
                    if (this.eReplyStatus == eBldMsgStatus.eNoReply)
                    {
                        pbarLog.Value = 0; //reset progress bar
                        btnBreakUpload.IsEnabled = false;
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        BldTimeout (TMR_BLD_TIMEOUT_DIS, 0);

                        bStatusOnlyReply = false;
                        UpdateStatusLog("Jumping to bootloader...", 0);
                        if (JumpToBld() == false) // Turn BPEU2509 to bootloader mode
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted == true)
                        {
                            BldTimeout (TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        // After the jump, the device is accepted if it reports READY, either alone
                        // or together with the APP_WORD or NO_APP bit. Any other combination
                        // counts as a failure.
                        if ((uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY)) || (uiBldStatus == (BLD_STATUS_NO_APP | BLD_STATUS_READY)) || (uiBldStatus == BLD_STATUS_READY))
                        {
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                            eState = eStateUpload.eStateGetBldInfo;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // This blocks the UI thread for 3 s, giving the bootloader time to be
                            // ready before the info request. No ticks or redraws happen during
                            // that time.
                            Thread.Sleep(3000); //3s - wait of bootloader to be prepared to recieve data
                        }
                        else
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;


		
		//******* Get Bootloader Info (status,fw revision,hw version) ********
                case eStateUpload.eStateGetBldInfo:
                    // This is set before the request goes out, so that ReceivedBldReply reads
                    // bytes 10 and 11 of the reply as the bootloader version.
                    bStatusOnlyReply = true;
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
			        {
                        UpdateStatusLog("Reading bootloader info...", 0);

                        if (GetBldStatusAndInfo() == false)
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
                            BldTimeout (TMR_BLD_TIMEOUT_DIS, 0);
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
			        }
			        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
			        {
                    if (uiBldStatus == BLD_STATUS_READY)
			        {
                        UpdateStatusLog("   Bootloader firmware revision :" + bBldMajorVer.ToString() + "." + bBldMinorVer.ToString() , 1);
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


		
		// ******************** Clear Application Region Flash ********************
                case eStateUpload.eStateClearFlash:
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            UpdateStatusLog("Start to clearing application part of flash memory ...",0);
                            if (ClearFlash() == false)
                            {
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                        {
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout (TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if (uiBldStatus == BLD_STATUS_READY)
                            {
                                UpdateStatusLog(Messages.sStatusSucces, 1); //Status "OK" with first command received
                                UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                                eState = eStateUpload.eStateClearingFlash;
                                eReplyStatus = eBldMsgStatus.eNoReply;
                                uiTickCounter = 0;
                                dtStart = DateTime.Now; //dat cas spusteni zapisu blocku
                                dtInterval = DateTime.Now; //dat cas spusteni zapisu blocku
                                
                            }
                            else
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
                        break;




		// ********************** Wait of flash clearing **********************
                case eStateUpload.eStateClearingFlash:
			        // This runs on every tick, but a dot and half a percent are added only once
			        // per second, so the log shows that the wait is still in progress.
			        if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000)) // each 1000ms 1 point added to indicate that app is not locked due to waiting of clearing
			        { //each one second write "." + update progress bar
				        UpdateStatusLog(".",0);
				        pbarLog.Value += 0.5;
				        dtInterval = DateTime.Now; //dat cas spusteni zapisu blocku
			        }
			        uiTickCounter++;
                    // No status is requested for the first 12 s after the clear command is
                    // acknowledged. After that, the status request, timeout and reply handling
                    // work like the other command states.
                    if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(12000)) //after 12s try to receive actual status from bootloader
				    {
                        if (eReplyStatus == eBldMsgStatus.eNoReply)
                        {
                            if (GetBldStatusAndInfo() == false)
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                        }
					    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
					    {
                            if (bBldCmdTimeOuted == true)
                            {
                                BldTimeout (TMR_BLD_TIMEOUT_DIS, 0);
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
					    }
					    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
					    {
                        if (uiBldStatus == BLD_STATUS_READY)
						{
                            UpdateStatusLog(Messages.sStatusSucces, 1);  //Status "OK" with first command received
                            eState = eStateUpload.eStateWriteFlash;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            btnBreakUpload.IsEnabled = true;
                            // Records where the progress bar ended after clearing, so that the
                            // packet phase fills only the part that is left.
                            uiProgressVal = (ushort)pbarLog.Value;    //flash clearing with uploading process available                            
						}
    						else
						    {
							    UpdateStatusLog(Messages.sStatusFail, 1);
							    return false;
						    }
					    }
				    }
				    break;


		//**************** Upload packets of data to bootlaoder **************** 
                case eStateUpload.eStateWriteFlash:
			        byte[] packet = new byte[this.bPacketSize];
			        if (eReplyStatus == eBldMsgStatus.eNoReply)
			        {
				        UpdateStatusLog("Packet " + uiPacketIdx + "...",0);
                        if (WriteDataToFlash (uiPacketIdx, baHexFileAsString[uiPacketIdx]) == false)
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            uiRepeatPacketCnt++;
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            // The counter is checked after it is incremented, so the third failed
                            // attempt at the same packet aborts the upload. That means two
                            // retries.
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
                            uiRepeatPacketCnt++;
                            // After a timeout the state goes back to NoReply, so the same packet
                            // index is sent again on the next tick. The counter is reset only once
                            // a reply is received.
                            eReplyStatus = eBldMsgStatus.eNoReply;
                            if (uiRepeatPacketCnt > 2)
                            {
                                return false;
                            }
			                BldTimeout (TMR_BLD_TIMEOUT_DIS, 0);
			                UpdateStatusLog(Messages.sStatusFail, 1);
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed) //packet send successfuly -> increment packet and repeat this uploading process until whole hex data is uploaded
                    {
                        // READY moves on to the next packet, CRC_FAIL resends it, and any other
                        // status ends the upload.
                        uiPacketIdx++;
                        if (uiBldStatus == BLD_STATUS_READY) 
                        {
                            uiRepeatedPacketSum += uiRepeatPacketCnt;
                            uiRepeatPacketCnt = 0;
                            UpdateStatusLog(Messages.sStatusSucces, 1);
                        }
                        else if (uiBldStatus == BLD_STATUS_CRC_FAIL)
                        {
                            // On a CRC failure the increment above is undone, so the same packet
                            // is sent again on the next tick. The fail counter is not cleared in
                            // this case, so three CRC failures in a row abort the upload.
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

                        // Spreads the rest of the progress bar over the packets. uiProgressVal is
                        // the value reached after clearing. For example, with uiProgressVal = 7,
                        // uiPacketIdx = 50 and uiTotalPacketCount = 101, the result is 7 + 50 * 93
                        // / 100 = 53.5. The 1d keeps the division in floating point.
                        pbarLog.Value = uiProgressVal + (double)uiPacketIdx * (100-uiProgressVal)/(uiTotalPacketCount-1d);
                        eReplyStatus = eBldMsgStatus.eNoReply; //send packet timer thread goes from the beginning

                    }
			        
                    //uploading break possible
			        if (bUploadEnabled == false)
			        {
				        eState = eStateUpload.eStateBreakUpload;//break uploading
				        return true; //upload timer will stop automatically at the end when bUploadEnabled = false; 
			        }

			        // Writing ends when the index reaches count minus one. With 100 entries in
			        // baHexFileAsString, this loop writes packets 0 to 98 before jumping to the
			        // application.
			        if (uiPacketIdx == uiTotalPacketCount-1) //upload finished
			        {
				        UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
				        eReplyStatus = eBldMsgStatus.eNoReply;
				        eState = eStateUpload.eStateJumpToApp;
			        }         
					    break;


		
		// ******************** Jump -> Application ********************
                case eStateUpload.eStateJumpToApp:
			        // Runs on every tick in this state. The jump-to-application step fails on a
			        // reply timeout or on a reply status other than READY.
			        Thread.Sleep(100);
			        if (eReplyStatus == eBldMsgStatus.eNoReply)
			        {
				        UpdateStatusLog("Jumping to application...", 0);
				        if (JumpToApp() == false) 
				        {
					        UpdateStatusLog(Messages.sStatusFail, 1);
					        return false;
				        }
			        }
			        else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
			        {
				        if (bBldCmdTimeOuted == true)
				        {
					        BldTimeout (TMR_BLD_TIMEOUT_DIS, 0);
					        UpdateStatusLog(Messages.sStatusFail, 1);
					        return false;
				        }
			        }
			        else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
			        {
				        if (uiBldStatus != BLD_STATUS_READY)
				        {
					        UpdateStatusLog(Messages.sStatusFail, 1);
					        return false;
				        }
				        if (uiBldStatus == BLD_STATUS_READY) 
				        {

					        UpdateStatusLog(Messages.sStatusSucces, 1);
					        eState = eStateUpload.eStateUploadFinished;
					        UpdateStatusLog("Uploading has been done succesfully!", 1);
					        btnBreakUpload.IsEnabled = true;
					        eReplyStatus = eBldMsgStatus.eNoReply;
                            
				        }
			        }
                        break;




		//******************* Upload finished, start cycle *******************
                case (eStateUpload.eStateUploadFinished):
			        // This resets the state for a later run. tmrUpload_Tick has already stopped
			        // the timer once this state is reached.
			        eState = eStateUpload.eStateJumpToBld;
				        break;


		//******************* Upload break *******************
                case eStateUpload.eStateBreakUpload:
                        UpdateStatusLog("Uploading has been interrupted by user!", 1);
                        return false;
            }


            return true;




        }


        //Back up firmware
        public bool BackUpFW()
        {

            switch (eStateFwBackUp) //checking actual state
            {
			
		//******* Jump to Bootloader ********
			case eStateBackUp.eStateJumpToBldBackUp: //set mode to bootload
				if (this.eReplyStatus == eBldMsgStatus.eNoReply)
				{
					pbarLog.Value = 0; //reset progress bar
					btnBreakUpload.IsEnabled = false;
					eReplyStatus = eBldMsgStatus.eNoReply;
					BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);

					bStatusOnlyReply = false;
					UpdateStatusLog("Jumping to bootloader...", 0);
					if (JumpToBldAndBackUp() == false) // Turn BPEU2509 to bootloader mode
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
						eStateFwBackUp = eStateBackUp.eStateCreatingBackUp;
						eReplyStatus = eBldMsgStatus.eNoReply;
						dtStart = DateTime.Now; //first time of checking interval is recorded to dtStart
						dtInterval = DateTime.Now; //first time of checking interval is recorded to dtInterval
						UpdateStatusLog("Creating Back-Up ...", 0);
                    }
					else
					{
						UpdateStatusLog(Messages.sStatusFail, 1);
						return false;
					}
				}
				break; 



		//******* Creating of back up *******
			case eStateBackUp.eStateCreatingBackUp:
				if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000)) // each 1000ms 1 point added to indicate that app is not locked due to waiting of clearing
				{ //each one second write "." + update progress bar
					UpdateStatusLog(".",0);
					// In back-up and restore, the progress bar goes up by 5 every second. That is
					// about 60 over the 12 s back-up wait and 50 over the 10 s restore wait.
					pbarLog.Value += 5;
					dtInterval = DateTime.Now; //dat cas spusteni zapisu blocku
				}
				uiTickCounter++;
 				// The back-up step does not poll the device during this fixed wait. The result is
 				// checked afterwards with a status request.
 				if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(12000)) //cca 12 s
				{
					eStateFwBackUp = eStateBackUp.eStateCheckBackUp;
				}

				break;


		//******* Check back up *******
			case eStateBackUp.eStateCheckBackUp:
				if (eReplyStatus == eBldMsgStatus.eNoReply)
				{
					UpdateStatusLog("Back-Up finished.", 1);
					UpdateStatusLog("Checking back-up...", 0);
					if (GetBldStatusAndInfo() == false)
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


		//******* Read back up revisions *******
			case eStateBackUp.eStateReadFwRevisions:
				if (eReplyStatus == eBldMsgStatus.eNoReply)
				{
					UpdateStatusLog("Read Firmware revisions ...", 0);
					if (ReadFwRevisions() == false)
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



		//******* Back up finished *******
			case (eStateBackUp.eStateBackUpFinished):
				eStateFwBackUp = eStateBackUp.eStateJumpToBldBackUp;
				 	break;
            }


            return true;




        }




        //Function to restore firmware
        public bool RestoreFW()
        {

            switch (eStateFwRestore) //checking actual state
            {
			
		//******* Jump to Bootloader ********
				case eStateRestore.eStateJumpToBldRestore: //set mode to bootload
					if (this.eReplyStatus == eBldMsgStatus.eNoReply)
					{
						pbarLog.Value = 0; //reset progress bar
						btnBreakUpload.IsEnabled = false;
						eReplyStatus = eBldMsgStatus.eNoReply;
						BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);

						bStatusOnlyReply = false;
						UpdateStatusLog("Jumping to bootloader...", 0);
						if (JumpToBldAndRestore() == false) // Turn BPEU2509 to bootloader mode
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
							dtStart = DateTime.Now; //first time of checking interval is recorded to dtStart
							dtInterval = DateTime.Now; //first time of checking interval is recorded to dtInterval
							UpdateStatusLog("Restoring firmware ...", 0);
							// Short pause after the restore command is acknowledged, before the
							// wait phase starts.
							Thread.Sleep(10);
						}
						else
						{
							UpdateStatusLog(Messages.sStatusFail, 1);
							return false;
						}
					}
					break;



		//******* Restoring of firmware *******
					case eStateRestore.eStateRestoringFw:
					if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000)) // each 1000ms 1 point added to indicate that app is not locked due to waiting of clearing
					{ //each one second write "." + update progress bar
						UpdateStatusLog(".",0);
						pbarLog.Value += 5;
						dtInterval = DateTime.Now; //dat cas spusteni zapisu blocku
					}
					uiTickCounter++;
					// Restore uses a fixed 10 s wait, which is shorter than the 12 s for back-up,
					// before its result is checked.
					if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(10000))
					{
						eStateFwRestore = eStateRestore.eStateCheckRestoredFw;
					}

					break;



		//******* Check restored fw *******
				case eStateRestore.eStateCheckRestoredFw:
					if (eReplyStatus == eBldMsgStatus.eNoReply)
					{
						UpdateStatusLog("Restoring finished.", 1);
						UpdateStatusLog("Checking restored fw...", 0);
						if (GetBldStatusAndInfo() == false)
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



		//******* Read back up revisions *******
				case eStateRestore.eStateReadFwRevisions:
					if (eReplyStatus == eBldMsgStatus.eNoReply)
					{
						UpdateStatusLog("Read Firmware revisions", 1);
						if (ReadFwRevisions() == false)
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

							UpdateStatusLog(Messages.sStatusSucces, 1);  //Status "OK" with first command received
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



		//******* Restoring finished *******
			case (eStateRestore.eStateRestoreFinished):
				eStateFwRestore = eStateRestore.eStateJumpToBldRestore;
				 	break;
            }


            return true;




        }





        //function for holding in bootloader
        public bool HoldInBootloader()
        {
            switch (eStateHoldinBtl) //checking actual state
            {
                case eStateHold.eStateHoldInit:
                    UpdateStatusLog("Trying to hold bootloader...",0);
                    dtStart = DateTime.Now; //first time of checking interval is recorded to dtStart
                    dtInterval = DateTime.Now; //first time of checking interval is recorded to dtInterval
                    eStateHoldinBtl = eStateHold.eStateTryToHold;
                    break;
                case eStateHold.eStateTryToHold:
                    if (DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000)) // each 1000ms 1 point added to indicate that app is not locked due to waiting of clearing
                    { //each one second write "." + update progress bar
                        UpdateStatusLog(".", 0);
                        pbarLog.Value += 5;
                        dtInterval = DateTime.Now; //dat cas spusteni zapisu blocku
                    }
                    // Gives up after 20 s without a READY reply. The rest of this tick still runs,
                    // so a hold request or reply can be handled in the same tick.
                    if (DateTime.Now - dtStart > TimeSpan.FromMilliseconds(20000))
                    {
                        eStateHoldinBtl = eStateHold.eStateHoldFinished;
                        UpdateStatusLog("  Device is not bootload mode !", 1);
                    }

                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {
						if (HoldUpInBootloader() == false)
						{
							UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
						}
						UpdateStatusLog(".", 0);
                    }
                    else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
                    {
                        if (bBldCmdTimeOuted == true)
                        {
                            BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                            // Unlike the other state machines, a timeout here does not fail. The
                            // state goes back to NoReply so that the hold command is sent again.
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
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                    }
                    break;
                case eStateHold.eStateHoldFinished:
                    break;
            }

            return true;
        }

        //function for checking reply - returns eReplyRxed when waiting and the message was received successfully, otherwise eWaitForReply
        public byte WaitForReply()
        {
            // Any state other than "waiting, with the received flag set" is forced to
            // eWaitForReply, including eNoReply and eReplyRxed.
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

        //sends a command to bootloader and starts reply timeout; if already waiting for reply, only the reply status is checked
	    public bool BldCommand(UInt16 uiBootControl, ushort uiPacketNumber, byte[] baPacketData, UInt16 uiBldTimeout)
        {
            // The command is sent only when no reply is pending. While a reply is pending, this
            // call only checks for the reply and returns false, so it never sends twice.
            if (!(eReplyStatus == eBldMsgStatus.eWaitForReply) )
            {
                eReplyStatus = eBldMsgStatus.eWaitForReply;
                if (SerialCom_BPEU2509.TxMsg_WriteBootloader (bDevAddr, uiBootControl, uiPacketNumber, baPacketData, true))
                {
					BldTimeout (TMR_BLD_TIMEOUT_EN, uiBldTimeout);
                    return true;
                }
                else
                {
                    // If the send fails, the status becomes eTxError, for the caller to clear.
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
        
        
        /* This function is used for asking the device for FW revisions */
        public bool BldCommand2()
        {
            //sending message to bootlaoder or device -> it has to return 0 (eWaitForReply) -> that means that it was sent succesfully with no reply and waits
            if (!(eReplyStatus == eBldMsgStatus.eWaitForReply))
            {

                eReplyStatus = eBldMsgStatus.eWaitForReply;
                // The return value of the send is not checked, so this always reports success once
                // it sends. It uses a fixed 1000 ms reply timeout.
                SerialCom_BPEU2509.TxMsg_ReadChnannelVal(bDevAddr, 6, 0);
                BldTimeout (TMR_BLD_TIMEOUT_EN, 1000);
                return true;
            }
            //if already waiting -> wait for reply -> if reply is received -> bMsgRxedSuccesfully true -> eReplyStatus = eBldMsgStatus.eReplyRxed
            else 
            {
                eReplyStatus = (eBldMsgStatus)WaitForReply();
                return false;
            }
        }



        //function for basic commands
        public bool JumpToApp()
        {
            // Sends the same control code as JumpToBld. The two differ only by the state that
            // calls them.
            return (BldCommand (BLD_JUMP_TO_BLD, 0x0000, new Byte[0], BLD_COMMAND_TIMEOUT_MS));
        }

        public bool JumpToBld()
        {
            return (BldCommand(BLD_JUMP_TO_BLD, 0x0000, new Byte[0], BLD_COMMAND_TIMEOUT_MS));
        }


	    //Function for back up
        public bool JumpToBldAndBackUp()
        {
            return BldCommand(BLD_BACK_UP, 0X0000, new Byte[0], 1000);
        }


     	//Function for restoring
        public bool JumpToBldAndRestore()
        {
            return BldCommand(BLD_RESTORE, 0X0000, new Byte[0], 1000);
        }




        public bool GetBldStatusAndInfo()
        {
            return (BldCommand (BLD_BOOT_CONTROL, 0x0000, new Byte[0], 1000));
        }

        public bool HoldUpInBootloader()
        {
            // With a 20 ms timeout, each hold attempt lasts about one timer period (100 ms), so
            // the device is asked about ten times per second.
            return BldCommand(BLD_HOLD_UP, 0X0000, new Byte[0], 20);
        }        








        public bool ReadFwRevisions()
        {
            return BldCommand2();
        }




        //Received reply from bootloader after firmware back up

        public bool ReceivedFwRevisions(String sFwRev)
        {

            // This sets eReplyRxed whatever the current state is, unlike ReceivedBldReply, which
            // requires eWaitForReply.
            eReplyStatus = eBldMsgStatus.eReplyRxed;
             
            sAllFwRevisions = sFwRev;
            
            return true;
        }

        /// <summary>
        /// This returns false and leaves uiBldStatus unchanged when no reply is expected, so late
        /// or unrequested replies are ignored.
        /// </summary>
        public bool ReceivedBldReply(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply) //check states of actually waiting for reply
            {

                // The bootloader status is big-endian in reply bytes 8 and 9. The reply must
                // therefore be at least 10 bytes long, or 12 bytes when bytes 10 and 11 are read
                // below.
                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);  //RX data (Bootloader status) parsing

                // When bStatusOnlyReply is set, bytes 10 and 11 are read as the bootloader
                // version. Otherwise both branches give the same result, so any reply that arrives
                // while waiting is accepted.
                if (bStatusOnlyReply == false)
                {
                    if (uiLastPacketIdx == (UInt16)((baRxData[10] << 8) + baRxData[11])) //not valid for now until the memory address issue is resolved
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
                    // These version bytes are logged in eStateGetBldInfo, which sets
                    // bStatusOnlyReply before sending the status request.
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

        public bool ReceivedBldPacket(byte[] baRxData)
        {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply) //check states of actually waiting for reply
            {

                uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);  //RX data (Bootloader status) parsing
                // The top bit of byte 10 is masked off before the packet index is compared. Both
                // outcomes mark the reply as received, so the comparison does not change the
                // result.
                if (uiLastPacketIdx == (UInt16)(((baRxData[10] & 0x7F) << 8) + baRxData[11])) //not valid for now until the memory address issue is resolved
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






        //function for clearing application flash pages
        public bool ClearFlash()
        {
			return BldCommand(BLD_CLEAR_FLASH, 0x0000, new Byte[0], 1000);
        }






        //Function for writing data into flash
        public bool WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData)
        {
            return BldCommand(BLD_WRITE_PAGE, uiPacketNumber, baPacketData, 1000);
        }



        //function for computing and comparing CRC (8-bit) - poly 0x7
        public int CRC8(byte[] data, int datalength)
        {
            // CRC-8 with polynomial 0x07, initial value 0, most significant bit first, no final
            // XOR. The mask after each byte keeps the value within 8 bits.
            int crc = 0x00;
            int i, j;
            for (i = 0; i < datalength; i++)
            {
                crc ^= (data[i] & 0xff);
                for (j = 0; j < 8; j++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc = (int)((crc << 1) ^ 0x7);
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
                crc = (int)(crc & 0xff);
            }
            return crc;

        }




        //function for computing and comparing CRC (16-bit) - poly 0x1021
        public ushort CRC16(byte[] data, int datalength)
        {
            // CRC-16 with polynomial 0x1021 and initial value 0xFFFF, most significant bit first,
            // no reflection and no final XOR (CRC-16/CCITT-FALSE). Shifting a ushort drops the
            // carry bit.
            ushort crc = 0xFFFF;
            int i, j;
            for (i = 0; i < datalength; i++)
            {
                crc = (ushort)((crc) ^ ((data[i] & 0xff) << 8));
                for (j = 0; j < 8; j++)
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


        //function for updateing stausLog with mod = 1 adding CR LF at the end
        public void UpdateStatusLog(String text, byte new_line)
        {
            // Only the value 1 adds a line break. Any other value appends the text to the same
            // line, which is how "..." and the status words end up on one line.
            if (new_line == 1)
                text += Environment.NewLine;
            tbLog.AppendText(text);
            tbLog.ScrollToEnd();
            
        }


        //function for program update - if the resource would be occupied
        public static void DoEvents()
        {
            // Invoking an empty delegate at ApplicationIdle priority blocks until the dispatcher
            // has handled all pending work of higher priority, such as rendering and input.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle,
                                                  new Action(delegate
                                                  {
                                                  }));
        }



	   // function for Bootloader communication timeout
	   private void BldTimeout (bool enable, ushort uiTimeOut1Ms)
		{
			if (enable)
			{
				// Converts the timeout from milliseconds into ticks of the 100 ms timer, using
				// integer division. For example, 1000 ms gives 10 ticks, and since the tick
				// handler fires only when the count exceeds this value, the command times out
				// after about 1.1 s. A value below 100 ms gives 0 ticks, so HoldUpInBootloader's
				// 20 ms times out on the first tick, after about 100 ms.
				uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
				bBldCmdTimeOuted = false;
				uiBldCmdTimeOutTickCnt = 0;
				tmrBldCmdTimeOut.Start();
			}
			else if (enable == false)
			{
				// Disabling the timeout also clears the flag, so an old timeout cannot fail the
				// next command.
				tmrBldCmdTimeOut.Stop();
				bBldCmdTimeOuted = false;
			}
		}

		private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
		{
            uiBldCmdTimeOutTickCnt++;
            // The count has to pass the limit before the flag is set, so a limit of N gives N+1
            // ticks. The timer stops itself here, and the state machines read and clear
            // bBldCmdTimeOuted through BldTimeout.
            if (uiBldCmdTimeOutTickCnt > uiBldCmdTimeOut)
			{
				tmrBldCmdTimeOut.Stop();
                uiBldCmdTimeOutTickCnt = 0;
				bBldCmdTimeOuted = true; //bylo by lepsi volat event, ale to je nemozne kvuli tomu zda timer na eventech prace nebo ne - keyboard dispatcher
			}
		}

    }

}
