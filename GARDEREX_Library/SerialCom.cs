/*
 * Runs a request/reply exchange over COM's port through a pluggable Protocol that must be assigned
 * to the static protocol field before use. SendMessage copies the bytes into a TxMessage on the
 * normal or high-priority queue; EnableSerialCom starts a writer thread that waits on
 * AlowWriteEvent, or on a timeout chosen by whether the head message expects a reply, and then
 * starts a task that dequeues and writes one message. Received bytes come from COM's handler into
 * ReadRxData, where the protocol frames them; a complete frame raises CanBeParsedByAddres, disarms
 * the reply timer and releases the writer. The DispatcherTimer counts ticks after a
 * reply-expecting send and, past the limit, has the protocol enqueue a timed-out message and
 * releases the writer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;




namespace GARDEREX_Library
{
    public static class LockObject
    {
        public static object lockobject = new object();
    }
    public static class SerialCom
    {
        /// <summary>
        /// Every send, receive and timeout path calls into this object, so it must be set before
        /// enabling or queuing anything.
        /// </summary>
        public static Protocol protocol;

		public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;
		/// <summary>
		/// Raised on the serial port's event thread with a null sender and the framed message.
		/// </summary>
		public static event EventHandler<Protocol.RxMessage> CanBeParsedByAddres;
		/// <summary>
		/// Raised from a task thread, and only when COM.Write returned true.
		/// </summary>
		public static event EventHandler<Protocol.TxMessage> LastMessageSentEvt;

		#region Buffers
		/// <summary>
		/// Buffers
		/// </summary>
        public static AutoResetEvent AlowWriteEvent = new AutoResetEvent(false);
		//rx
		private static ConcurrentQueue<Protocol.RxMessage> rxMessageBuf = new ConcurrentQueue<Protocol.RxMessage>();
		//tx
		private static ObservableCollection<string> recievedMessagesStrings = new ObservableCollection<string>();
		private static ConcurrentQueue<Protocol.TxMessage> txMessageBuf = new ConcurrentQueue<Protocol.TxMessage>();
		/// <summary>
		/// The writer checks this queue first, so normal messages wait until it is empty.
		/// </summary>
		private static ConcurrentQueue<Protocol.TxMessage> txMessageBufHighPriority = new ConcurrentQueue<Protocol.TxMessage>();

		public static ConcurrentQueue<Protocol.RxMessage> RxMessageBuf
		{
			get => rxMessageBuf;
			set
			{
				rxMessageBuf = value;
				StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("RxMessageBuf"));
			}
		}
		public static ObservableCollection<string> RecievedMessagesStrings
		{
			get => recievedMessagesStrings;
			set
			{
				recievedMessagesStrings = value;
				StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("RecievedMessagesStrings"));
			}
		}
		/// <summary>
		/// SendMessage enqueues through this property while the writer reads the field on each
		/// pass, so after a replacement new messages and sending both use the new queue.
		/// </summary>
		public static ConcurrentQueue<Protocol.TxMessage> TxMessageBuf
		{
			get => txMessageBuf;
            set
            {
                txMessageBuf = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("TxMessageBuf"));
            }
        }
		public static ConcurrentQueue<Protocol.TxMessage> TxMessageBufHighPriority
		{
			get => txMessageBufHighPriority;
			set
			{
				txMessageBufHighPriority = value;
				StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("TxMessageBufHighPriority"));
			}
		}
		#endregion
		#region Channels
		private static bool _bSerialComEnabled = false;
        /// <summary>
        /// Clearing it ends the writer loop at its next check.
        /// </summary>
        public static bool bSerialComEnabled
        {
			get { return _bSerialComEnabled; }
			set 
			{ 
				_bSerialComEnabled = value;
				StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("bSerialComEnabled"));
			}
		}


		#endregion
		#region serail comunucation count variables
		/// <summary>
		/// Incremented once per reply timeout, also when the timeout handling throws.
		/// </summary>
		private static ulong timeoutCount = 0;
        public static ulong TimeOutCount
        {
            get { return timeoutCount; }
            set
            {
                timeoutCount = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("TimeOutCount"));
            }
        }

        private static int composedOK = 0;
        public static int ComposedOK
        {
            get { return composedOK; }
            set
            {
                composedOK = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("ComposedOK"));
            }
        }

        private static int composedNOK = 0;
        public static int ComposedNOK
        {
            get { return composedNOK; }
            set
            {
                composedNOK = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("ComposedNOK"));
            }
        }

        private static ulong savedMessagesCount = 0;
        public static ulong SavedMessagesCount
        {
            get { return savedMessagesCount; }
            set
            {
                savedMessagesCount = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("SavedMessagesCount"));
            }
        }

        /// <summary>
        /// Counts writes where COM.Write returned true.
        /// </summary>
        private static ulong sentMessagesCount = 0;
        public static ulong SentMessagesCount
        {
            get { return sentMessagesCount; }
            set
            {
                sentMessagesCount = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("SentMessagesCount"));
            }
        }

        /// <summary>
        /// Counts writes where COM.Write returned false, which happens when the port had to be
        /// reopened first.
        /// </summary>
        private static ulong sentMessagesCrashCount = 0;
        public static ulong SentMessagesCrashCount
        {
            get { return sentMessagesCrashCount; }
            set
            {
                sentMessagesCrashCount = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("SentMessagesCrashCount"));
            }
        }

        private static ulong recievedMessagesCount = 0;
        public static ulong RecievedMessagesCount
        {
            get { return recievedMessagesCount; }
            set
            {
                recievedMessagesCount = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("RecievedMessagesCount"));
            }
        }
		#endregion
		/// <summary>
		/// Updated after every write attempt, successful or not, and handed to the protocol when a
		/// reply times out.
		/// </summary>
		private static Protocol.TxMessage lastSentMessage;
		public static Protocol.TxMessage LastSentMessage
		{
			get { return lastSentMessage; }
			set { lastSentMessage = value; }
		}
		/// <summary>
		/// Milliseconds; MsgReplyTimeout turns it into ticks, e.g. 1500 / 100 ms = 15 ticks.
		/// </summary>
		private static ushort tmr_timeout_value = 1500;

		public static ushort TMR_TIMEOUT_VALUE //Recieve requested message maximum wait time
		{
			get { return tmr_timeout_value; }
			set { tmr_timeout_value = value; }
		}

		/// <summary>
		/// Added to the writer's wait; with the defaults a reply-expecting head message waits at
		/// most 1500 + 250 = 1750 ms, a no-reply one 50 + 250 = 300 ms.
		/// </summary>
		private static ushort tmr_timeout_value_margin_to_timeout_value_with_reply = 250; //margin to recieve the TIMEOUT_VALUE
		public static ushort TMR_TIMEOUT_VALUE_MARGIN_TO_TIMEOUT_VALUE_WITH_REPLY
        {
			get { return tmr_timeout_value_margin_to_timeout_value_with_reply; }
			set { tmr_timeout_value_margin_to_timeout_value_with_reply = value; }
		}
        public const bool WAIT_REPLY = true;
		public const bool NO_REPLY = false;
		/// <summary>
		/// Used as the writer's wait when the head message has bWaitReply false.
		/// </summary>
		private static ushort tmr_timeout_value_no_reply = 50; //If not recieve (WAIT_REPLY) from the TIMEOUT_VALUE - next Transmit will happen after this time
		public static ushort TMR_TIMEOUT_VALUE_NO_REPLY
        {
			get { return tmr_timeout_value_no_reply; }
			set { tmr_timeout_value_no_reply = value; }
		}
		public const bool PARITY = true;
		public const bool NO_PARITY = false;
		private const bool TMR_TIMEOUT_EN = true;    //keepthe margin so recieve have time
		private const bool TMR_TIMEOUT_DIS = false;  //MC2.0 default - not used
		
		/// <summary>
		/// Applied when serial com is enabled; MsgReplyTimeout divides by its millisecond count
		/// converted to ushort, so it must round to between 1 and 65535 ms.
		/// </summary>
		private static TimeSpan _tmrReplyMessageTimeoutTickInterval = new TimeSpan(0, 0, 0, 0, 100);
		public static TimeSpan tmrReplyMessageTimeoutTickInterval
		{
            get { return _tmrReplyMessageTimeoutTickInterval; }
            set { _tmrReplyMessageTimeoutTickInterval = value; }
        }

		/// <summary>
		/// Assigned on enable and never reset to null here, so ClearTxBuffers works only before the
		/// first enable.
		/// </summary>
		internal static Thread WriteThread;
		internal static bool bRxEnable = false;
		/// <summary>
		/// Created when SerialCom is first used, so its ticks run on that thread's dispatcher.
		/// </summary>
		internal static System.Windows.Threading.DispatcherTimer tmrMsgReplyTimeOut = new System.Windows.Threading.DispatcherTimer();
        private static int taskCount = 0;

        //variables for timeout - this is more like debbug counter
        private static ushort uiMsgReplyTimeOut = 0;
		/// <summary>
		/// Reset when a wait is armed and when it expires; exposed read-only.
		/// </summary>
		private static ushort uiMsgReplyTimeOutTickCnt = 0;
        public static ushort MsgReplyTimeOutTickCnt
        {
            get { return uiMsgReplyTimeOutTickCnt; }
        }

		#region methods
		/// <summary>
		/// Tries to connect when COM is not connected and carries on whatever the result; only the
		/// change from disabled to enabled starts the writer and prepares the timer. Enabling when
		/// already enabled does nothing more, and true is returned in every case.
		/// </summary>
		public static bool EnableSerialCom(bool bEnable)
        {
			if (bEnable && !COM.Connected) { COM.connect(); }

			if (bEnable && !bSerialComEnabled)
			{
				bSerialComEnabled = true;
				// Removing before adding keeps one handler across repeated disable/enable cycles.
				tmrMsgReplyTimeOut.Tick -= tmrMsgReplyTimeOut_Tick;
				tmrMsgReplyTimeOut.Tick += new EventHandler(tmrMsgReplyTimeOut_Tick);

				var PortName = COM.PortName;
				// A new writer thread is created on each enable; it exits by itself once
				// bSerialComEnabled turns false.
				WriteThread = new Thread(WriteOperation);
				WriteThread.Start();

                tmrMsgReplyTimeOut.Interval = tmrReplyMessageTimeoutTickInterval;
				// Start sets the interval up, then IsEnabled false leaves the timer idle until
				// MsgReplyTimeout arms it after a reply-expecting send.
				tmrMsgReplyTimeOut.Start();//start at rx_enable
				tmrMsgReplyTimeOut.IsEnabled = false;
				return true;
			}
			else if (!bEnable)
			{
				bSerialComEnabled = false;
			    AlowWriteEvent.Set(); // the writer loop ends once serial com is disabled
                tmrMsgReplyTimeOut.Stop();
				tmrMsgReplyTimeOut.IsEnabled = false;
				return true;
			}
			return true;
		}

		/// <summary>
		/// With a limit of 15 the work runs on tick 16, about 1.6 s after arming. If the port is
		/// closed the count keeps rising and the check repeats each tick; if handling throws the
		/// timer is disarmed without releasing the writer, which then resumes after its own wait.
		/// </summary>
		private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
		{
			uiMsgReplyTimeOutTickCnt++;
			if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
			{
                try
                {
					if (COM.comPortIsOpen())
					{
						if (LastSentMessage != null)
						{
							protocol.createTimeOutedEmptyMessage(LastSentMessage, RxMessageBuf);
							
						}
						uiMsgReplyTimeOutTickCnt = 0; TimeOutCount++;
						tmrMsgReplyTimeOut.IsEnabled = false;
						AlowWriteEvent.Set();
					}
				}
                catch
                {
					uiMsgReplyTimeOutTickCnt = 0; TimeOutCount++;
					tmrMsgReplyTimeOut.IsEnabled = false;
				}
			}
		}

        //DONT DEBBUG COMMUNICATION USE SERIAL MONITORING!!!
        private static void WriteOperation()
		{
            ConcurrentQueue<Protocol.TxMessage> TxMsgBufFinal;
            int holdTimeout = 0;
			// When both queues are empty the loop goes straight to its next check without waiting.
			while (bSerialComEnabled)
			{
				#region peek at messages
				if (txMessageBufHighPriority.Count != 0)
                {
                    TxMsgBufFinal = txMessageBufHighPriority;
                }
                else if (txMessageBuf.Count != 0)
                {
                    TxMsgBufFinal = txMessageBuf;
                }
                else
                {
                    continue;
                }

                try
                {
                    var last = protocol.ReturnNewTxMessage();
                    // TryPeek overwrites last; if it finds nothing, last is null and holdTimeout
                    // keeps the previous value.
                    TxMsgBufFinal.TryPeek(out last);

                    if (last != null)
                    {
                        holdTimeout = last.bWaitReply ? TMR_TIMEOUT_VALUE : TMR_TIMEOUT_VALUE_NO_REPLY;
                    }
                }
                catch { ;}

				#endregion

				//during debuggin put the number to higher - 50000
				AlowWriteEvent.WaitOne(holdTimeout + TMR_TIMEOUT_VALUE_MARGIN_TO_TIMEOUT_VALUE_WITH_REPLY);
				
				// Reached once the event is set by a reply, a timeout or disabling, or when the
				// wait runs out; the task is not awaited, so the next pass may run while it is
				// still sending.
				Task SerialTask = new Task(() => SendTxDataSafe(TxMsgBufFinal));
				SerialTask.Start();
			}
		}
		#region New methods
		/// <summary>
		/// A missing connection is only logged, since COM.Write tries to reconnect itself; a
		/// message is sent only while no reply is pending, i.e. the timer is disarmed.
		/// </summary>
		private static void SendTxDataSafe(ConcurrentQueue<Protocol.TxMessage> txMsgBufFinal)
		{
            if (!COM.Connected)
            {
				try
				{
					COM.catchException(new Exception("Found no connection in SendTXdatasafe"));
				}
				catch { ;}
			}
            if (!tmrMsgReplyTimeOut.IsEnabled)
            {
				if (txMsgBufFinal.Count != 0)
				{
					Console.WriteLine("Message" + txMsgBufFinal.Count.ToString());

					Protocol.TxMessage nextMessage = protocol.ReturnNewTxMessage();

					txMsgBufFinal.TryDequeue(out nextMessage);

					var prevMessage = LastSentMessage?.baTxMessage;

					//serial com write attemt
					if (COM.Write(nextMessage.baTxMessage.Length, nextMessage.baTxMessage))
					{
						SentMessagesCount++;
						Console.WriteLine("Written");
						LastMessageSentEvt?.Invoke(null, nextMessage);
					}
					else
					{
						SentMessagesCrashCount++;
						Console.WriteLine("Not Written");
					}
					// Recorded even when the write returned false.
					LastSentMessage = nextMessage;
					if (nextMessage.bWaitReply)
					{
						// Only reply-expecting messages arm the timer; after a no-reply message
						// the next send is gated just by the writer's wait.
						MsgReplyTimeout(true, TMR_TIMEOUT_VALUE);
					}
				}
				else
				{
					Console.WriteLine("Empty Task");
                }
			}
			else
			{
				Console.WriteLine("TimerIsNotDisabledDontKnowWhy");
			}
		}

        #endregion

        //serial com recieve task
        internal static void ReadRxData(byte bIncomingRxByte)
		{
            // Fed one byte at a time by COM's receive handler; a working message object is created
            // on first use, and RxedMessageFrame returns true with the finished message once a
            // frame is complete.
            try
            {
				byte bHold1 = 0;
				bHold1 = bIncomingRxByte;

				if (protocol.SRxedMessage == null)
				{
					protocol.SRxedMessage = protocol.ReturnNewRxMessage();
				}

                var rxMessage = protocol.SRxedMessage;

                if (protocol.RxedMessageFrame(bHold1, out rxMessage))//this one is automaticly restored
				{
					// Disarms the timer so a reply that made it in time does not also produce a
					// timeout.
					MsgReplyTimeout(false, TMR_TIMEOUT_VALUE);

					RecievedMessagesCount++;
					CanBeParsedByAddres?.Invoke(null, rxMessage);

					Console.WriteLine("Message Recieved - Writing Enabled");

					//serial com write allowed - set it here since this is a place for successful recieved message!
					AlowWriteEvent.Set();
				}
			}
			catch (Exception e)
            {
				// A failing byte is logged and dropped; the next byte is still passed to the
				// framer.
				COM.catchException(e);
			}
		}
		/// <summary>
		/// MS poll timeout for messages
		/// </summary>
		private static void MsgReplyTimeout(bool enable, UInt16 uiTimeOut1Ms)
		{
			// Converts milliseconds to whole ticks with integer division, e.g. 1500 / 100 = 15 and
			// 1550 / 100 = 15, and arming restarts the count from zero. Disabling only stops a
			// running timer.
			if (enable == true)
			{
				uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.TotalMilliseconds));
				uiMsgReplyTimeOutTickCnt = 0;
				tmrMsgReplyTimeOut.IsEnabled = true;
			}
			else if (enable == false)
			{
				if (tmrMsgReplyTimeOut.IsEnabled == true) { tmrMsgReplyTimeOut.IsEnabled = false; }
			}
		}
        #endregion



		/// <summary>
		/// Copies the bytes so the caller may reuse its array; always uses the normal queue, and
		/// returns false only for null data.
		/// </summary>
		public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
			if (baTxMessageData != null)
			{
				Protocol.TxMessage Msg = protocol.ReturnNewTxMessage();

				Msg.baTxMessage = new byte[baTxMessageData.Length];
				Array.Copy(baTxMessageData, Msg.baTxMessage, baTxMessageData.Length);

				Msg.bWaitReply = bWaitReply;

				TxMessageBuf.Enqueue(Msg);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Low and its alias Normal go to the normal queue; High and its aliases HIGH and Control
		/// go to the high-priority queue; any other value is not queued but still returns true.
		/// </summary>
		public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply, Protocol.MsgPriority priority)
        {
			if (baTxMessageData != null)
			{
				Protocol.TxMessage Msg = protocol.ReturnNewTxMessage();

				Msg.baTxMessage = new byte[baTxMessageData.Length];
				Array.Copy(baTxMessageData, Msg.baTxMessage, baTxMessageData.Length);

				Msg.bWaitReply = bWaitReply;

                switch (priority)
                {
					case Protocol.MsgPriority.Low:
						TxMessageBuf.Enqueue(Msg);
						break;
					case Protocol.MsgPriority.High:
						TxMessageBufHighPriority.Enqueue(Msg);
						break;
					default:
						break;
				}
				return true;
			}
			return false;
		}

        /// <summary>
        /// Assigns the fields directly, so no change event is raised, and refuses once a writer
        /// thread has been created.
        /// </summary>
        public static bool ClearTxBuffers()
        {
            if (SerialCom.WriteThread == null)
            {
				txMessageBuf = new ConcurrentQueue<Protocol.TxMessage>();
				txMessageBufHighPriority = new ConcurrentQueue<Protocol.TxMessage>();
                return true;
            }
         
			return false;
		}
	}
}
