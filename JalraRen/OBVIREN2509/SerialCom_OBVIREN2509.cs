/*
 * Runs a request/reply serial link. Callers build framed messages and queue them in ring buffers,
 * a write thread sends them one at a time to COMport (and a second queue to COMport2), and a read
 * thread assembles incoming bytes into frames. Each frame goes to the devices whose address
 * matches and to the Utility log. After sending a frame that waits for a reply, the write thread
 * holds further sends until a complete frame arrives or the reply timer fires. A second timer
 * resets the frame assembler when bytes stop mid-frame. EnableSerialCom must run first, because it
 * starts both threads and gives both DispatcherTimers the 100 ms interval that the timeout helpers
 * divide by.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Threading;
using System.Windows;

using MelroLio;

namespace JalraRen.OBVIREN2509
{
	/// <summary>
	/// All state is static and shared by the calling thread, the two worker threads and the
	/// dispatcher thread that runs the timer ticks. Only the Tx tail is guarded by a lock.
	/// </summary>
	public static class SerialCom_OBVIREN2509
	{

		/// <summary>
		/// Both loops also compare Thread.CurrentThread with these fields, so a thread left over
		/// from an earlier enable quits once the field names a newer thread.
		/// </summary>
		public static Thread 				readThread, writeThread;
		/// <summary>
		/// Each worker loop checks its flag on every pass, so clearing it ends that thread within
		/// one sleep.
		/// </summary>
		public static bool 					_bReadThreadEnable = false, _bWriteThreadEnable = false;
		public static bool 					bReadThreadEnable				{ get { return _bReadThreadEnable; } 	set { _bReadThreadEnable = value; } }
	    public static bool 					bWriteThreadEnable				{ get { return _bWriteThreadEnable; } 	set { _bWriteThreadEnable = value; } }
        /// <summary>
        /// ReadRxData fills this ring at bRxMessageBufHead, and SortRxedMessagesByAddress empties
        /// it at bRxMessageBufTail. Equal head and tail means the ring is empty.
        /// </summary>
        public static Protocol_OBVIREN2509.RxMessage[]   
            								RxMessageBuf = new Protocol_OBVIREN2509.RxMessage[RX_MSG_BUF_SIZE];  
        public static byte[] 				baDeviceAddressList;

		public const byte 					RX_MSG_BUF_SIZE = 40;
		public static Protocol_OBVIREN2509.TxMessage[] 
											saTxMessageBuf = new Protocol_OBVIREN2509.TxMessage[TX_MSG_BUF_SIZE];


		/// <summary>
		/// Both indices stay in 0..RX_MSG_BUF_SIZE-1 because each wraps to 0 when it reaches the
		/// size.
		/// </summary>
		public static byte 					bRxMessageBufTail               = 0, bRxMessageBufHead = 0;

		public const byte 					TX_MSG_BUF_SIZE = 40;
		/// <summary>
		/// SendMessage advances the head. The write thread advances the tail, and ResetTxBuffer may
		/// also move it.
		/// </summary>
		public static byte 					bTxMessageBufTail               = 0, bTxMessageBufHead = 0;
		/// <summary>
		/// Guards the tail when both the write thread and ResetTxBuffer may move it.
		/// </summary>
		private static readonly object		oTxTailLock = new object();


		/// <summary>
		/// A separate queue for COMport2. It is sent in the same write-loop pass as the main queue,
		/// but it never starts a reply timeout.
		/// </summary>
		public static Protocol_OBVIREN2509.TxMessage[] 
											saTxMessageBuf2ndCOM = new Protocol_OBVIREN2509.TxMessage[TX_MSG_BUF_SIZE];
		public static byte 					bTxMessageBufTail2ndCOM         = 0, bTxMessageBufHead2ndCOM = 0;

		public static bool 					_bLockThread                    = true;
		public const bool 					WAIT_REPLY = true, NO_REPLY = false;
		
		/// <summary>
		/// Set to true after a frame that waits for a reply is sent. While it is true, the write
		/// thread sends nothing from either queue.
		/// </summary>
		public static bool 					bRxEnable                       = false;		
		/// <summary>
		/// Counts 100 ms ticks after a reply-expecting send. When it expires it clears bRxEnable so
		/// sending resumes.
		/// </summary>
		public static System.Windows.Threading.DispatcherTimer	
											tmrMsgReplyTimeOut              = new System.Windows.Threading.DispatcherTimer();
		/// <summary>
		/// Restarted by every received byte. If bytes stop before a frame completes, it resets the
		/// frame assembler.
		/// </summary>
		public static System.Windows.Threading.DispatcherTimer	
											tmrMsgRxTimeout                 = new System.Windows.Threading.DispatcherTimer();
		private const bool 					TMR_TIMEOUT_EN = true, TMR_TIMEOUT_DIS = false;
		private static bool 				bMsgReplyTimeOuted = false;
		/// <summary>
		/// Tick counters and their limits. A timeout fires on the first tick where the counter
		/// exceeds the limit.
		/// </summary>
		private static UInt16 				uiMsgReplyTimeOutTickCnt = 0, uiMsgReplyTimeOut = 0;
        private static bool 				bMsgRxTimeOuted = false;
        private static UInt16 				uiMsgRxTimeOutTickCnt = 0, uiMsgRxTimeOut = 0;

		private static winMainWindow 		_winMain;
		private static bool 				_bSerialComEnabled = false;
		public static bool 					bSerialComEnabled				{ get { return _bSerialComEnabled; } 	set { _bSerialComEnabled = value; } }
		public static winMainWindow 		winMain							{ get { return _winMain; } 				set { _winMain = value; } }

		/// <summary>
		/// Returns false only when enabling is requested while the link is off but either thread
		/// flag is still set. Enabling an already enabled link, or disabling a disabled one,
		/// returns true and does nothing.
		/// </summary>
		public static bool EnableSerialCom(bool bEnable)
		{
			if ((bEnable == true) &&							// Try serial COM Enable
                (bSerialComEnabled == false))                   // SERIAL COM disabled
            {
				if ((bReadThreadEnable == false) && (bWriteThreadEnable == false))
                {
					readThread 			= new Thread(ReadRxData);
					writeThread 		= new Thread(SendTxData);
                	bReadThreadEnable 	= true;
					// A newly created thread is Unstarted, never Stopped, so Start always runs
					// here.
					if(readThread.ThreadState != ThreadState.Stopped)
					{
						readThread.Start();
					}
                	bWriteThreadEnable = true;
					if(writeThread.ThreadState != ThreadState.Stopped)
					{
						writeThread.Start();
					}
					// Priority is raised after Start, so each thread begins at normal priority.
					writeThread.Priority 		= ThreadPriority.Highest;
					readThread.Priority 		= ThreadPriority.Highest;
                	_bSerialComEnabled 			= true;
					// Removing the handler before adding it keeps one subscription per timer
					// across repeated enable/disable cycles.
					tmrMsgRxTimeout.Tick        -= new EventHandler(tmrMsgRxTimeout_Tick);
					tmrMsgRxTimeout.Tick        += new EventHandler(tmrMsgRxTimeout_Tick);					// Timer for Msg Rx timeout start  keep message in read buffer waiting
                	tmrMsgRxTimeout.Interval    = new TimeSpan(0, 0, 0, 0, 100);
					// Starting and then disabling leaves the timer stopped but with its interval
					// set. MsgRxTimeout and MsgReplyTimeout switch it on when needed.
					tmrMsgRxTimeout.Start();
                	tmrMsgRxTimeout.IsEnabled   = false;
					tmrMsgReplyTimeOut.Tick     -= new EventHandler(tmrMsgReplyTimeOut_Tick);
					tmrMsgReplyTimeOut.Tick     += new EventHandler(tmrMsgReplyTimeOut_Tick);				// Timer for Msg Rx timeout start 
                	tmrMsgReplyTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
					tmrMsgReplyTimeOut.Start();
                	tmrMsgReplyTimeOut.IsEnabled = false;  
                	return(true);
				}
				return(false);
			}
			else if ((bEnable == false) &&                       // Try serial COM Disable
                     (bSerialComEnabled == true)) 
            {
                // Disabling only clears the flags. The threads are not joined; each ends on its
                // next loop check, which comes after at most a few milliseconds of sleep.
                bReadThreadEnable 			    = false;
                bWriteThreadEnable 			    = false;
                _bSerialComEnabled 				= false;
                return(true);
            }
            else
				return(true);
		}
		
		/// <summary>
		/// Write-thread body. On each pass it sends at most one frame from each queue, and only
		/// when no reply is pending and the reply timer is off.
		/// </summary>
		public static void SendTxData()
		{
            bRxEnable = false;
            while((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))	// Write thread loop
            {
                // re-enable rx is data reply time-out and tx buffer has message
                if((bMsgReplyTimeOuted == true) && (bRxEnable == true))     // data reply expected timeout                            
                {
                    // Clears a stale wait so the next condition can let a send through.
                    bRxEnable 				= false;
                    bMsgReplyTimeOuted 		= false;
                }
                // The reply timer being off is required too, so a frame is not sent while an
                // earlier reply timeout is still counting.
                if ((bRxEnable == false) && (false == tmrMsgReplyTimeOut.IsEnabled)) // 1st time after powerUp wait till Port is opened and then set Rx to ready
                {
					// The tail is read once so that the write, the log entry and the conditional
					// advance all use the same slot, even if ResetTxBuffer moves the tail
					// meanwhile.
					byte bSentTail = bTxMessageBufTail;
					if(bTxMessageBufHead != bSentTail)	
					{
						if(saTxMessageBuf[bSentTail].bWaitReply == true)									// if wait for reply then start reply timeout
                    	{	    
                        	// 20 ms divided by the 100 ms interval gives a limit of 0 ticks. The
                        	// first tick makes the count 1, which exceeds 0, so the wait ends on
                        	// the first tick, about 100 ms later.
                        	MsgReplyTimeout(TMR_TIMEOUT_EN, 20);                                                    // start reply timeout		
                        	bRxEnable = true;                                                                       // re-enable rx to receive therefrom        
                    	}
						// Byte 2 of the frame is the receiver address placed by
						// CreateCompleteTxMessage, and its top bit is masked off before logging.
						COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
						((Utility)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 0x7F), saTxMessageBuf[bSentTail].baTxMessage);		// Add Txed Message to Utility Device TAB     

						// The tail moves on only if ResetTxBuffer has not moved it meanwhile.
						lock (oTxTailLock)
						{
							// Example: the frame in slot 5 is sent while ResetTxBuffer sets the
							// tail to 9. Since 9 is not 5, the tail stays at 9. Advancing to 6
							// would instead re-queue slots 6 to 8, which the reset had dropped.
							if (bTxMessageBufTail == bSentTail) bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
						}
						// The flag is flipped rather than set, so any change in its value marks a
						// send.
						COMport.ComBinding.bComActivity = !COMport.ComBinding.bComActivity;
					}
					// 2nd COM if populated
					if(bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)	
					{
						// This queue has no lock. Its tail is only changed here.
						COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);

						bTxMessageBufTail2ndCOM ++;
						if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE) bTxMessageBufTail2ndCOM = 0;
					}

                    // An extra 8 ms pause follows every pass that was allowed to send, in addition
                    // to the 2 ms below.
                    Thread.Sleep(8);
                }
                Thread.Sleep(2);
            }
		}

		/// <summary>
		/// Read-thread body. It drains COMport's FIFO byte by byte into Protocol_OBVIREN2509's
		/// frame assembler, stores each finished frame, and dispatches it at once on this thread.
		/// </summary>
		public static void ReadRxData()
		{
            byte                                    eVfdByteRead;
            Protocol_OBVIREN2509.RxMessage             saRxMessage;

            while((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))   		// read message thread loop ( NOTE must be highest priority)
            {
                // All available bytes are consumed before the 1 ms sleep. The thread check also
                // ends this inner loop if the thread has been replaced.
                while((Thread.CurrentThread == readThread) && (COMport.GetFifoByte(out eVfdByteRead) == true))
                {
                    // Code to process the Received Characters
                    MsgRxTimeout(TMR_TIMEOUT_EN, 200);
                    // The line above restarts the frame timer on every byte: 200 / 100 gives a
                    // limit of 2, so it fires on the third tick without a byte, roughly 200 to 300
                    // ms after the last one.
                    if(Protocol_OBVIREN2509.RxedMessageFrame(eVfdByteRead, out saRxMessage) == true)
                    {
                        // Clearing this lets the write thread send its next frame on its next
                        // pass.
                        bRxEnable = false;                           // disable Rx byte as we got the message
                        // When disabling, the timeout value is ignored; only a running timer is
                        // stopped.
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);    // disable reply timeout
                        RxMessageBuf[bRxMessageBufHead] = saRxMessage;
                        bRxMessageBufHead ++;
                        if(bRxMessageBufHead == RX_MSG_BUF_SIZE) bRxMessageBufHead = 0;
                        MsgRxTimeout(TMR_TIMEOUT_DIS, 200);
                        // Called once per stored frame, so each frame is consumed right after it
                        // is stored. The device and Utility callbacks run on this read thread.
                        SortRxedMessagesByAddress();
                    }
                }
                Thread.Sleep(1);
            }
		}

		/// <summary>
		/// Hands the oldest buffered frame to every device whose address matches, then to the
		/// Utility log, and then advances the tail. DevList entry 0 must be the Utility and every
		/// later entry a Device_OBVIREN2509, or the casts throw. Devices with broadcast enabled are
		/// skipped, and two devices with the same address both get the frame.
		/// </summary>
		public static void SortRxedMessagesByAddress()
		{
			byte 		bReceiver;
			byte[]	 	baRxMessageData = null;
			

			if(bRxMessageBufHead != bRxMessageBufTail)			// there is received message to be read as rx buffer have message
			{
				baRxMessageData 	= RxMessageBuf[bRxMessageBufTail].baRxMessageData;
				// The same value, 1, is passed as the second argument for every matching device.
				bReceiver 		  	= 1;
				//start from index 1 to skip the Utility
				for(Int32 i = 1; i < DeviceManager.DevList.Count; i++)
				{
					if(((Device_OBVIREN2509)DeviceManager.DevList[i]).bBroadCastEnabled == false)
					{
						if(RxMessageBuf[bRxMessageBufTail].bReceiverAddress == DeviceManager.DevList[i].bDevAddr)
						{
							DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bReceiverAddress, bReceiver, baRxMessageData);
						}
					}
				}
                ((Utility)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bReceiverAddress, baRxMessageData);		// Add Rxed Message to Utility Device TAB

				// Exactly one frame is consumed per call.
				bRxMessageBufTail ++;
				if(bRxMessageBufTail == RX_MSG_BUF_SIZE) bRxMessageBufTail = 0;
			}
		}        


        /// <summary>
        /// The status byte is read before the length check, so the message must reach
        /// REPLY_STATUS_OFFSET. Messages shorter than 11 bytes return null with address 0.
        /// </summary>
        public static byte[]    	RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out UInt16 bEepromAddress)
		{
			byte[] 					bData = null;

        	bCtrlStatus 	= baRxMsgData[Protocol_OBVIREN2509.REPLY_STATUS_OFFSET];
			if(baRxMsgData.Length >= 11)
			{
				bData = new byte[baRxMsgData.Length - Protocol_OBVIREN2509.REPLY_MSG_HEADER_SIZE - Protocol_OBVIREN2509.ADDR_WORDVAL_SIZE - 1];
				// Big-endian address: bytes 0x12 then 0x34 give 0x1234.
				bEepromAddress 	= (UInt16)((baRxMsgData[Protocol_OBVIREN2509.REPLY_REG_OFFSET] << 8) + (baRxMsgData[Protocol_OBVIREN2509.REPLY_REG_OFFSET + 1] & 0xFF));
				Array.Copy(baRxMsgData, Protocol_OBVIREN2509.RXBUF_WRRESP_DATA_OFFSET, bData, 0, bData.Length);				
			}
			else
				bEepromAddress = 0;
			return(bData);
		}
		/// <summary>
		/// The pointer comes from the register byte. The value is returned only when the length
		/// byte exceeds WRREP_MSG_LEN_NOREPLY; otherwise INVALID_WORD_VALUE is returned.
		/// </summary>
		public static UInt16 	RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
		{
			bCalibrPointer = 0;
        	bCtrlStatus 	= baRxMsgData[Protocol_OBVIREN2509.REPLY_STATUS_OFFSET];
			bCalibrPointer 	= (byte)(baRxMsgData[Protocol_OBVIREN2509.REPLY_REG_OFFSET] & 0xFF);
			if ( baRxMsgData[Protocol_OBVIREN2509.REPLY_LENGTH_OFFSET] > Protocol_OBVIREN2509.WRREP_MSG_LEN_NOREPLY )
			{
				// High byte at data offset +1, low byte at +2. For example, 0x01 and 0xF4 give
				// 500.
				return((UInt16)((baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 2] & 0xFF) + (baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 1] << 8)));
			}
			else
				return(Protocol_OBVIREN2509.INVALID_WORD_VALUE);
		}

		/// <summary>
		/// Converts milliseconds into whole 100 ms ticks, rounding down. The interval must already
		/// be set by EnableSerialCom; with a zero interval the division throws.
		/// </summary>
		private static void MsgReplyTimeout(bool enable, UInt16 uiTimeOut1Ms)
		{    
        	if (enable == true)        // ON message frame timeout
        	{
            	uiMsgReplyTimeOut               		= (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));   // get the tick count for timeout
            	bMsgReplyTimeOuted              		= false;
            	uiMsgReplyTimeOutTickCnt        		= 0;
            	tmrMsgReplyTimeOut.IsEnabled    		= true;
        	}
        	else if((enable == false) && (tmrMsgReplyTimeOut.IsEnabled == true))        // OFF message frame timeout
        	{
            	tmrMsgReplyTimeOut.IsEnabled    		= false;
            	bMsgReplyTimeOuted              		= false;        
        	}    
		}

		/// <summary>
		/// Runs on the dispatcher thread. With limit 0 it fires on the first tick; with limit 5 it
		/// fires on the sixth.
		/// </summary>
		private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)        // Message timeout timer tick occurs every 100ms
		{
			uiMsgReplyTimeOutTickCnt ++;
			if(uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
			{		                                        
				tmrMsgReplyTimeOut.IsEnabled 	= false;
				uiMsgReplyTimeOutTickCnt 		= 0;
                bMsgReplyTimeOuted 				= true;
                // Lets the write thread send again even though no reply arrived.
                bRxEnable 						= false;              
				COMport.InitFifo();
            }
        }    

		/// <summary>
		/// Same tick conversion as MsgReplyTimeout. Re-enabling resets the count but not the
		/// timer's phase, so the actual delay can be up to one tick longer.
		/// </summary>
		private static void MsgRxTimeout(bool enable, UInt16 uiTimeOut1Ms)
		{    
        	if (enable == true)        											// ON message Rx timeout
        	{
            	uiMsgRxTimeOut               		= (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgRxTimeout.Interval.Milliseconds));   // get the tick count for timeout
            	bMsgRxTimeOuted              		= false;
            	uiMsgRxTimeOutTickCnt        		= 0;
            	tmrMsgRxTimeout.IsEnabled    		= true;
        	}
        	else if((enable == false) && (tmrMsgRxTimeout.IsEnabled == true))   // OFF message Rx timeout
        	{
            	tmrMsgRxTimeout.IsEnabled    		= false;
            	bMsgRxTimeOuted              		= false;        
        	}    
		}

		private static void tmrMsgRxTimeout_Tick(object sender, EventArgs e)    // Message Rx timeout timer tick occurs every 100ms
		{
			uiMsgRxTimeOutTickCnt ++;
			if(uiMsgRxTimeOutTickCnt > uiMsgRxTimeOut)
			{		                                        
				tmrMsgRxTimeout.IsEnabled 		= false;
				uiMsgRxTimeOutTickCnt 			= 0;
                bMsgRxTimeOuted 				= true;
                // Discards the partial frame, so the next byte starts a new frame.
                Protocol_OBVIREN2509.ResetRxedMessageFrame();              				// Reset Rx buffer incase of garbage message
            }
        }    


		/// <summary>
		/// Returns false, without queueing, when the ring is full. Example: with head 39 and tail
		/// 0, (39 + 1) % 40 equals 0, so the frame is refused.
		/// </summary>
		public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)	// call this when you wanna send message from packet buffer
		{
			if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
				return (false);
			// The frame is copied into a new array, so the caller may reuse its buffer after this
			// returns.
			saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
			for(int i = 0; i < baTxMessageData.Length; i++)
			{
				saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
			}
			saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;
			bTxMessageBufHead ++;
			// A frame that would bring head onto tail is refused above, so at most 39 frames wait.
			if (bTxMessageBufHead == TX_MSG_BUF_SIZE) bTxMessageBufHead = 0;

			return (true);
		}

		/// <summary>
		/// Same ring logic on the second-COM queue. bWaitReply is stored, but the write loop sends
		/// these frames without checking it.
		/// </summary>
		public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)	// call this when you wanna send message from packet buffer
		{
			if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
				return (false);
			saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];
			for(int i = 0; i < baTxMessageData.Length; i++)
			{
				saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];
			}
			saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;
			bTxMessageBufHead2ndCOM ++;
			if (bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE) bTxMessageBufHead2ndCOM = 0;

			return (true);
		}

		/// <summary>
		/// Drops every queued, unsent main-queue frame by moving the tail onto the head. The
		/// second-COM queue is left alone.
		/// </summary>
		public static void ResetTxBuffer()
		{
			lock (oTxTailLock)
			{
				bTxMessageBufTail               = bTxMessageBufHead;
			}
		}


		
		/// <summary>
		/// Frame layout: start byte, length, receiver, sender, reply request, INTERNAL_MSG, data,
		/// then the checksum. The frame is therefore 7 bytes longer than the data; for example, 2
		/// data bytes give a 9-byte frame.
		/// </summary>
		public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
		{
			byte[] 		bMsg;
			UInt16 		usCheckSum = 0;

			bMsg = new byte[bTxdata.Length + 6 + 1];
			bMsg[0] = (Byte)Protocol_OBVIREN2509.CMD_START;
			bMsg[1] = (Byte)(Protocol_OBVIREN2509.CMD_MSG_LEN_WITHOUT_DATA + (Byte)bTxdata.Length);	// header and checksum bytes plus data length
			bMsg[2] = bReceiverAddr;
			bMsg[3] = Protocol_OBVIREN2509.SenderAddress;
			bMsg[4] = bReplyRequest;	// to request reply and No flash boot
			bMsg[5] = Protocol_OBVIREN2509.INTERNAL_MSG; 
			for(int i = 0; i < bTxdata.Length; i ++)
			{
				bMsg[6 + i] = bTxdata[i];
			}
			// The checksum is the low byte of the sum of every byte before it. Bytes summing to
			// 0x1F3 give 0xF3, so wrapping of the 16-bit sum does not change the result.
			for(int i = 0; i < bMsg.Length - 1; i ++)
			{
				usCheckSum += bMsg[i];
				
			}
			bMsg[bMsg.Length -1] = (Byte)(usCheckSum & 0xFF);

			return(bMsg);
		}

		/// <summary>
		/// Queues a read request for the channel and waits for its reply. The value arrives later
		/// through ReadRxData, and the method always returns null.
		/// </summary>
		public static ushort[]							TxMsg_ReadChnannelVal(Byte bReceiverAddress, Byte bChannelID, UInt16 uiData)
		{
			// Only the channel code and the read direction are set; the remaining bytes stay zero.
			Byte[]			bData = new Byte[Protocol_OBVIREN2509.saChannels[bChannelID].bReadArgsLengthInBytes + Protocol_OBVIREN2509.ADDR_WORDVAL_SIZE];

			bData[Protocol_OBVIREN2509.CMD_OFFSET]   = Protocol_OBVIREN2509.saChannels[bChannelID].bChannel_code;
			bData[Protocol_OBVIREN2509.RD_WR_OFFSET] = Protocol_OBVIREN2509.READ_DIR;
			SerialCom_OBVIREN2509.SendMessage(SerialCom_OBVIREN2509.CreateCompleteTxMessage(bReceiverAddress, bData, Protocol_OBVIREN2509.REPLY_WITH_STATUS), SerialCom_OBVIREN2509.WAIT_REPLY);
			return(null);
		}

		/// <summary>
		/// Always waits for a reply, whatever bResponseRequest asks of the device.
		/// </summary>
		public static ushort[]							TxMsg_WriteChnannelVal(Byte bReceiverAddress, Byte bChannelID, Byte[] bData, byte bResponseRequest)
		{
			Byte[]		bTxData = new Byte[Protocol_OBVIREN2509.saChannels[bChannelID].bWriteArgsLengthInBytes + Protocol_OBVIREN2509.ADDR_WORDVAL_SIZE];
			bTxData[Protocol_OBVIREN2509.CMD_OFFSET]   		= Protocol_OBVIREN2509.saChannels[bChannelID].bChannel_code;
			bTxData[Protocol_OBVIREN2509.RD_WR_OFFSET] 		= Protocol_OBVIREN2509.WRITE_DIR;
			if(Protocol_OBVIREN2509.saChannels[bChannelID].bWriteArgsLengthInBytes > 0) 
			{
				for (int i = 0; i < Protocol_OBVIREN2509.saChannels[bChannelID].bWriteArgsLengthInBytes; i++)
				{
					// bData must hold at least the channel's write-args length in bytes.
					bTxData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + i] = bData[i];
				}
			}
			SendMessage(CreateCompleteTxMessage(bReceiverAddress, bTxData, bResponseRequest), WAIT_REPLY);
			return(null);
		}
		public static ushort[]							TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, byte[] baEepromData, bool bCustomerOnly)
		{
			Byte[]		bData = new Byte[baEepromData.Length + Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.EEPROM_CUST_DATA_CH_ID].bWriteArgsLengthInBytes + Protocol_OBVIREN2509.ADDR_WORDVAL_SIZE];

			// When baEepromData is empty, the channel-code byte is left at 0.
			if(bCustomerOnly == true)
			{
				if(baEepromData.Length > 0)
					bData[Protocol_OBVIREN2509.CMD_OFFSET]   		= Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.EEPROM_CUST_DATA_CH_ID].bChannel_code;
			}
			else 
			{
				if(baEepromData.Length > 0)
					bData[Protocol_OBVIREN2509.CMD_OFFSET]   		= Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.EEPROM_ALL_DATA_CH_ID].bChannel_code;
			}
			bData[Protocol_OBVIREN2509.RD_WR_OFFSET] 		= Protocol_OBVIREN2509.WRITE_DIR;
			// bDataPointer is a byte, so the first of these two bytes is always 0 and the second
			// holds the whole pointer.
			bData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + Protocol_OBVIREN2509.ADDR_LOWBYTE_OFFSET] 		= (byte)((bDataPointer >> 8) & 0xFF);
			bData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + Protocol_OBVIREN2509.ADDR_HIGHBYTE_OFFSET] 		= (byte) (bDataPointer       & 0xFF);

			for (int i = 0; i < baEepromData.Length; i++)
			{
				bData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + 2 + i] = baEepromData[i];
			}

			SendMessage(CreateCompleteTxMessage(bReceiverAddress, bData, Protocol_OBVIREN2509.REPLY_WITHOUT_STATUS), WAIT_REPLY);
			return(null);
		}

		/// <summary>
		/// The buffer size always comes from the customer channel, even when the all-data channel
		/// code is chosen.
		/// </summary>
		public static ushort[]							TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, bool bCustomerOnly)
		{
			Byte[]		bData = new Byte[Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.EEPROM_CUST_DATA_CH_ID].bReadArgsLengthInBytes + Protocol_OBVIREN2509.ADDR_WORDVAL_SIZE];

			if(bCustomerOnly == true)
			{
				bData[Protocol_OBVIREN2509.CMD_OFFSET]   		= Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.EEPROM_CUST_DATA_CH_ID].bChannel_code;
			}
			else 
			{
				bData[Protocol_OBVIREN2509.CMD_OFFSET]   		= Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.EEPROM_ALL_DATA_CH_ID].bChannel_code;
			}
			bData[Protocol_OBVIREN2509.RD_WR_OFFSET] 		= Protocol_OBVIREN2509.READ_DIR;

			bData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + Protocol_OBVIREN2509.ADDR_LOWBYTE_OFFSET] 		= (byte)((bDataPointer >> 8) & 0xFF);
			bData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + Protocol_OBVIREN2509.ADDR_HIGHBYTE_OFFSET] 		= (byte) (bDataPointer       & 0xFF);
			// Only the low 8 bits of uiLength are sent. For example, 300 becomes 44.
			bData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + Protocol_OBVIREN2509.ADDR_WORDVAL_SIZE]   		= (byte)uiLength;

			SendMessage(CreateCompleteTxMessage(bReceiverAddress, bData, Protocol_OBVIREN2509.REPLY_WITH_STATUS), WAIT_REPLY);
			return(null);
		}

		public static ushort[]							TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
		{
			Byte[]			bData = new Byte[Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.CALIBR_DATA_CH_ID].bReadArgsLengthInBytes + Protocol_OBVIREN2509.ADDR_WORDVAL_SIZE];

			bData[Protocol_OBVIREN2509.CMD_OFFSET]   		= Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.CALIBR_DATA_CH_ID].bChannel_code;
			bData[Protocol_OBVIREN2509.RD_WR_OFFSET] 		= Protocol_OBVIREN2509.READ_DIR;
			// The pointer is the first data byte. The reply is decoded by
			// RxMsg_ReadCalibrationData.
			bData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + 0] 		= bCalibPointer;

			SendMessage(CreateCompleteTxMessage(bReceiverAddress, bData, Protocol_OBVIREN2509.REPLY_WITH_STATUS), WAIT_REPLY);
			return(null);
		}

		/// <summary>
		/// Sent with NO_REPLY, so no reply timeout starts and the write thread goes straight on.
		/// Returns true whether or not the frame was queued.
		/// </summary>
		public static bool							TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
		{
			Byte[]		bData = new Byte[Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.CALIBR_DATA_CH_ID].bWriteArgsLengthInBytes + Protocol_OBVIREN2509.ADDR_WORDVAL_SIZE];

			bData[Protocol_OBVIREN2509.CMD_OFFSET]   		= Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.CALIBR_DATA_CH_ID].bChannel_code;
			bData[Protocol_OBVIREN2509.RD_WR_OFFSET] 		= Protocol_OBVIREN2509.WRITE_DIR;
			bData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + 0] 		= bCalibPointer;
			// Big-endian value: 500 becomes 0x01, 0xF4.
			bData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + 1] 		= (byte)((uiData >> 8) & 0xFF);
			bData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + 2] 		= (byte)(uiData & 0xFF);

			SendMessage(CreateCompleteTxMessage(bReceiverAddress, bData, Protocol_OBVIREN2509.REPLY_WITHOUT_STATUS), NO_REPLY);
			return(true);
		}
		
		public static ushort[]							TxMsg_WriteDebugStatusWord(Byte bReceiverAddress, UInt16 uiData)
		{
			// Unlike the other writers, the buffer is not extended by ADDR_WORDVAL_SIZE.
			Byte[]			bData    	= new Byte[Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.STSW_DATA_CH_ID].bWriteArgsLengthInBytes];
			
			bData[Protocol_OBVIREN2509.CMD_OFFSET]   		= Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.STSW_DATA_CH_ID].bChannel_code;
			bData[Protocol_OBVIREN2509.RD_WR_OFFSET] 		= Protocol_OBVIREN2509.WRITE_DIR;		// Write command
			// 0xFFFF sends two zero bytes. Any other value is sent big-endian, so 0x1234 gives
			// 0x12, 0x34.
			if(uiData != 0xFFFF)     // DebugStatusWord
			{
				bData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + 0] 		= (byte)(uiData >> 8);							// Most significant Byte MSB 
				bData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + 1] 		= (byte)(uiData & 0xFF);						// Least significant Byte LSB
			}
			else
			{
				bData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + 0] 		= 0;							// Most significant Byte MSB 
				bData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + 1] 		= 0;							// Least significant Byte LSB
			}
			SendMessage(CreateCompleteTxMessage(bReceiverAddress, bData, Protocol_OBVIREN2509.REPLY_WITH_STATUS), WAIT_REPLY);

			return(null);
		}

		public static bool							TxMsg_WriteBootloader(byte bReceiverAddress, UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData, bool bWaitReply)
		{
			// Uses channel entry 24. The CRC lands in the last byte only when that channel's
			// write-args length equals CMD_DATA_OFFSET + 3.
			Byte[]		bData = new Byte[Protocol_OBVIREN2509.saChannels[24].bWriteArgsLengthInBytes + baPacketData.Length + 1];		// bootloader channel

			bData[Protocol_OBVIREN2509.CMD_OFFSET]   		= Protocol_OBVIREN2509.saChannels[24].bChannel_code;
			bData[Protocol_OBVIREN2509.RD_WR_OFFSET] 		= Protocol_OBVIREN2509.WRITE_DIR;
			// Only the low byte of uiBootControl is sent. The packet number follows big-endian.
			bData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + 0] 		= (byte)uiBootControl;
			bData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + 1] 		= (byte)(uiPacketNumber >> 8);
			bData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + 2] 		= (byte)(uiPacketNumber & 0xFF);
			for (int i = 0; i < baPacketData.Length; i++)
			{
				bData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + 3 + i] = baPacketData[i];
			}
			// CRC8 covers every byte of bData except the CRC byte itself.
			bData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + 3 + baPacketData.Length] = (byte)Protocol_OBVIREN2509.CRC8(bData, bData.Length - 1);	// packet CRC

			SendMessage(CreateCompleteTxMessage(bReceiverAddress, bData, Protocol_OBVIREN2509.REPLY_WITH_STATUS), WAIT_REPLY);
			return(true);
		}
		
		/// <summary>
		/// Decodes four big-endian words from eight data bytes. Any further array slots stay 0, and
		/// the message must reach data offset + 8.
		/// </summary>
		public static UInt16[]							RxMsg_ReadDebugStatusWordValue(Byte[] baRxMsgData, out Byte bCtrlStatus)
		{
			UInt16[]			saVal = new UInt16[Protocol_OBVIREN2509.MAX_STSW_NUMBER];
			
			bCtrlStatus = baRxMsgData[Protocol_OBVIREN2509.REPLY_STATUS_OFFSET];
	        saVal[0] = (UInt16)((baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 1] & 0xFF) + (baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET] << 8));
	        saVal[1] = (UInt16)((baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 3] & 0xFF) + (baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 2] << 8));
	        saVal[2] = (UInt16)((baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 5] & 0xFF) + (baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 4] << 8));
	        saVal[3] = (UInt16)((baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 7] & 0xFF) + (baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 6] << 8));
			return (saVal);
		}

		/// <summary>
		/// Returns the big-endian word at the data offset, or INVALID_WORD_VALUE when the length
		/// byte is not above WRREP_MSG_LEN_NOREPLY.
		/// </summary>
		public static UInt16								RxMsg_SendChannelValue(byte[] baRxMsgData, out Byte bCtrlStatus)
		{
			bCtrlStatus = baRxMsgData[Protocol_OBVIREN2509.REPLY_STATUS_OFFSET];
			if ( baRxMsgData[Protocol_OBVIREN2509.REPLY_LENGTH_OFFSET] > Protocol_OBVIREN2509.WRREP_MSG_LEN_NOREPLY )
			{		// General channel value length=4:length+var(2bytes)+status(1byte)
				return((UInt16)((baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 1] & 0xFF) + (baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET] << 8)));
			}
			else
				return(Protocol_OBVIREN2509.INVALID_WORD_VALUE);
		}		
		
		/// <summary>
		/// Builds three dash-separated groups of three two-digit numbers. A group is "NA" when its
		/// first two bytes match the invalid markers. Example: 1,2,3, then an invalid group, then
		/// 10,0,7 gives "01.02.03-NA-10.00.07". A value of 100 or more prints three digits.
		/// </summary>
		public static string							RxMsg_SendFwValue(byte[] baRxMsgData, out Byte bCtrlStatus)
		{
			string				sFwVer;

			// build and return firmware version string
			if((baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET] & 0xFF) == Protocol_OBVIREN2509.FC_INVALID && (baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 1] & 0xFF) == Protocol_OBVIREN2509.SEC_INVALID)
				sFwVer = "NA-";
			else
				sFwVer = (baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET] & 0xFF).ToString("00")  + "." + (baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 1] & 0xFF).ToString("00")  + "." + (baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 2] & 0xFF).ToString("00")  + "-";
			if((baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 3] & 0xFF) == Protocol_OBVIREN2509.FC_INVALID && (baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 4] & 0xFF) == Protocol_OBVIREN2509.SEC_INVALID)
				sFwVer = sFwVer + "NA-";
			else
				sFwVer = sFwVer + (baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 3] & 0xFF).ToString("00") + "." + (baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 4] & 0xFF).ToString("00") + "." + (baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 5] & 0xFF).ToString("00") + "-";
			// The third group compares its first byte with 0x04 rather than FC_INVALID.
			if((baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 6] & 0xFF) == 0x04 && (baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 7] & 0xFF) == Protocol_OBVIREN2509.SEC_INVALID)
				sFwVer = sFwVer + "NA";
			else
				sFwVer = sFwVer + (baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 6] & 0xFF).ToString("00") + "." + (baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 7] & 0xFF).ToString("00") + "." + (baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + 8] & 0xFF).ToString("00");
			bCtrlStatus = baRxMsgData[Protocol_OBVIREN2509.REPLY_STATUS_OFFSET];
			return(sFwVer);
		}
		
		/// <summary>
		/// Copies as many bytes as the config channel's read-args length, starting at the data
		/// offset.
		/// </summary>
		public static byte[]							RxMsg_ReadConfigWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
		{
			byte[]					baConfigWord = new byte[Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.CONFIG_CH_ID].bReadArgsLengthInBytes];

			bCtrlStatus = baRxMsgData[Protocol_OBVIREN2509.REPLY_STATUS_OFFSET];
			for(int i = 0; i < Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.CONFIG_CH_ID].bReadArgsLengthInBytes; i ++)
			{
				baConfigWord[i] = baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + i];
			}				
			return(baConfigWord);
		}
		
		/// <summary>
		/// Same copy as RxMsg_ReadConfigWordValue, sized by CONFIG_CH_ID2.
		/// </summary>
		public static byte[]							RxMsg_ReadConfigWord2Value(byte[] baRxMsgData, out byte bCtrlStatus)
		{
			byte[]					baConfigWord = new byte[Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.CONFIG_CH_ID2].bReadArgsLengthInBytes];

			bCtrlStatus = baRxMsgData[Protocol_OBVIREN2509.REPLY_STATUS_OFFSET];
			for(int i = 0; i < Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.CONFIG_CH_ID2].bReadArgsLengthInBytes; i ++)
			{
				baConfigWord[i] = baRxMsgData[Protocol_OBVIREN2509.REPLY_DATA_OFFSET + i];
			}				
			return(baConfigWord);
		}
		
		public static void 						TxMsg_SetPwmDuty(Byte bDevAddr, UInt16  uiDuty, bool bReverseDirection, bool bEnable)
		{
			byte[]				bTxMsgData	= new Byte[0];
			byte[]				bTxData 	= new byte[Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.MOTD_CTRL_CH_ID].bWriteArgsLengthInBytes + Protocol_OBVIREN2509.ADDR_WORDVAL_SIZE];
			
			// A duty above 100 sends nothing and gives the caller no error.
			if(uiDuty <= 100)
			{
				bTxData[Protocol_OBVIREN2509.CMD_OFFSET]   		= Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.MOTD_CTRL_CH_ID].bChannel_code;
				bTxData[Protocol_OBVIREN2509.RD_WR_OFFSET] 		= Protocol_OBVIREN2509.WRITE_DIR;
				// The shift binds tighter than the OR, so the reverse flag sets bit 7 (0x80) above
				// the masked duty.
				bTxData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + Protocol_OBVIREN2509.PWM_DUTY_HIGHBYTE_OFFSET]    = (byte)((Protocol_OBVIREN2509.PWM_DUTY_HIGHBYTE_MASK & uiDuty) | System.Convert.ToByte(bReverseDirection) << 7 );
				bTxData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + Protocol_OBVIREN2509.PWM_ENABLE_OFFSET] 		    = System.Convert.ToByte(bEnable);
				bTxMsgData = SerialCom_OBVIREN2509.CreateCompleteTxMessage(bDevAddr, bTxData, Protocol_OBVIREN2509.REPLY_WITHOUT_STATUS);
				SerialCom_OBVIREN2509.SendMessage(bTxMsgData, SerialCom_OBVIREN2509.NO_REPLY);
			}
		}

		/// <summary>
		/// The first data byte is fixed and the second carries bDebugWord. The frame is sent
		/// without waiting for a reply.
		/// </summary>
		public static void 						TxMsg_SetDebugWord(Byte bDevAddr, Byte bDebugWord)
		{
			byte[]				bTxMsgData	= new Byte[0];
			byte[]				bTxData 	= new byte[Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.DBGWORD_CH_ID].bWriteArgsLengthInBytes + Protocol_OBVIREN2509.ADDR_WORDVAL_SIZE];
			
			{
				bTxData[Protocol_OBVIREN2509.CMD_OFFSET]   		    = Protocol_OBVIREN2509.saChannels[Protocol_OBVIREN2509.DBGWORD_CH_ID].bChannel_code;	// Debug word channel
				bTxData[Protocol_OBVIREN2509.RD_WR_OFFSET] 			= Protocol_OBVIREN2509.WRITE_DIR;	// Write command
				bTxData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + 0] 		= 0xA5;		// Most significant Byte MSB 
				bTxData[Protocol_OBVIREN2509.CMD_DATA_OFFSET + 1] 		= bDebugWord;	// Least significant Byte LSB
				bTxMsgData = SerialCom_OBVIREN2509.CreateCompleteTxMessage(bDevAddr, bTxData, Protocol_OBVIREN2509.REPLY_WITHOUT_STATUS);
				SerialCom_OBVIREN2509.SendMessage(bTxMsgData, SerialCom_OBVIREN2509.NO_REPLY);
			}
		}
		
		/// <summary>
		/// Builds a flag word: 0x0004 when the output is enabled, plus 0x0001 to clear errors, plus
		/// 0x0010 to save to EEPROM. All three together give 0x0015.
		/// </summary>
		public static void 						TxMsg_SetOutputVoltage(Byte bDevAddr, UInt16 uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
		{
			UInt16 				uiConfigParams;
			
	    	if(bOutEnabled == true)																	// update outen flag
	     		uiConfigParams = 0x0004;
	    	else
	     		uiConfigParams = 0x0000;
	    	if(bClearErrors == true)																// update ClrErr flag
	     		uiConfigParams = (UInt16)(uiConfigParams + 0x0001);
	    	if(bSaveToEeprom == true)																// update save to EEPROM flag
	     		uiConfigParams = (UInt16)(uiConfigParams + 0x0010);
		}
    }
}
