using System;
using System.Collections.Concurrent;

namespace GARDEREX_Library
{
    /// <summary>
    /// SerialCom calls into this for every byte read and every message queued, so
    /// SerialCom.protocol must be set before anything is sent or received.
    /// </summary>
    public abstract class Protocol
    {
		/// <summary>
		/// ////priorities for messages buffer
		/// </summary>
		public enum MsgPriority
		{
			Low = 0,
			High,
			HIGH = High,
			Control = High,
			Normal = Low,
		}


        /// <summary>
        /// abstract functions should be implemented in protocol library where c_MessageProtocol implemented
        /// mostly to setup serial communication and methods to setup messages
        /// </summary>
        public abstract TxMessage ReturnNewTxMessage();
		
        public abstract RxMessage ReturnNewRxMessage();

        /// <summary>
        /// Called from the reply timer when no reply arrived in time. It is given the last sent
        /// message and the receive queue, so an entry for the unanswered request can be added.
        /// </summary>
        public abstract bool createTimeOutedEmptyMessage(
            TxMessage lastSentMessage,
            ConcurrentQueue<RxMessage> RxMessageBuf);

        public object TxMessageBuf { get; internal set; }
        /// <summary>
        /// ReadRxData creates this from ReturnNewRxMessage when it is null.
        /// </summary>
        public RxMessage SRxedMessage { get; set; }
		public abstract class RxMessage
		{
			public byte bChannel_id;
			public byte bChannel_code;
			public byte bLength;
			public byte bReceiverAddress;
			public byte bSenderAddress;
			public byte[] baRxMessageData;
			public byte bRxMessageDataByteCount;
			public byte bStatus;
			public UInt16 uiCRC;
			public DateTime RecievedAt;
			public bool NoDataRecieved_InTimeout;
		}
		public abstract class TxMessage
		{
			public bool bWaitReply;
			public bool bParity;
			public byte[] baTxMessage;
		}

		/// <summary>
		/// framing function should be implemented by yourself
		/// basicly this function should let know when a messaage is recieved from which address and what type of message
		/// for example inside of device has messages from many different sources its forwarding to different communication libraries to interprite it
		/// this is made like this so various packet types could be recieved - like DLC in CAN or subpackets in RS232 with device addressing like %RS485
		/// </summary>
		public virtual bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg) //keep in mind this is double framing not first framing
		{
			// Called once per received byte. Return true only when a frame is complete, with the
			// finished message in the out parameter.
			throw new ArgumentException("Do implement your own protocol");
		}
	}
}
