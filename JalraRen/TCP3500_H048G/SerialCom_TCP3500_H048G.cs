/*
 * Runs serial traffic for TCP3500_H048G devices. Sender methods build payloads,
 * CreateCompleteTxMessage frames them, and SendMessage queues each frame in a 40-slot ring that a
 * write thread sends to COMport; a second ring feeds COMport2 with short CRC8-tagged packets. A
 * read thread passes COMport bytes to the protocol parser, buffers each complete frame and hands
 * it to device objects and a logger in DeviceManager.DevList. A queued message marked to wait for
 * a reply holds back later sends until a frame arrives or a 10 ms DispatcherTimer on the
 * application dispatcher runs out. bRxEnable, that timer and the ring indices are static state
 * shared by both threads and the dispatcher.
 */
using System;
using System.Threading;
using System.Windows.Threading;
namespace JalraRen.TCP3500_H048G
{
	public static class SerialCom_TCP3500_H048G
	{
		/// <summary>
		/// ReadRxData and SendTxData loop only while the running thread is the one stored here, so
		/// storing new threads ends the older loops after their current pass.
		/// </summary>
		public static Thread readThread;
		public static Thread writeThread;
		public static bool _bReadThreadEnable;
		public static bool _bWriteThreadEnable;
		public static bool bReadThreadEnable
		{
			get
			{
				return _bReadThreadEnable;
			}
			set
			{
				_bReadThreadEnable = value;
			}
		}
		public static bool bWriteThreadEnable
		{
			get
			{
				return _bWriteThreadEnable;
			}
			set
			{
				_bWriteThreadEnable = value;
			}
		}
		public static byte[] baDeviceAddressList;
		public const byte RX_MSG_BUF_SIZE = 40;
		public const byte TX_MSG_BUF_SIZE = 40;
		/// <summary>
		/// Received-frame ring: ReadRxData stores at the head and calls SortRxedMessagesByAddress
		/// straight away, which consumes the entry at the tail, so the tail follows the head one
		/// frame at a time.
		/// </summary>
		public static Protocol_TCP3500_H048G.RxMessage[] RxMessageBuf = new Protocol_TCP3500_H048G.RxMessage[40];
		/// <summary>
		/// Main send ring: head == tail means empty, and head one slot behind tail (mod 40) means
		/// full, so at most 39 messages wait.
		/// </summary>
		public static Protocol_TCP3500_H048G.TxMessage[] saTxMessageBuf = new Protocol_TCP3500_H048G.TxMessage[40];
		public static byte bRxMessageBufTail = 0;
		public static byte bRxMessageBufHead = 0;
		public static byte bTxMessageBufTail = 0;
		public static byte bTxMessageBufHead = 0;
		/// <summary>
		/// Held only by ResetTxBuffer and the writer's tail advance; SendMessage and the head index
		/// run without it.
		/// </summary>
		private static readonly object oTxBufLock = new object();
		/// <summary>
		/// Second-port ring with the same empty/full rule; its entries go out without waiting for a
		/// reply.
		/// </summary>
		public static Protocol_TCP3500_H048G.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TCP3500_H048G.TxMessage[40];
		public static byte bTxMessageBufTail2ndCOM = 0;
		public static byte bTxMessageBufHead2ndCOM = 0;
		public static bool _bLockThread = true;
		public const bool WAIT_REPLY = true;
		public const bool NO_REPLY = false;
		/// <summary>
		/// True while a sent message awaits its reply. The writer sets it; the reader clears it on
		/// any complete frame, and the writer clears it after a timeout.
		/// </summary>
		public static bool bRxEnable = false;
		/// <summary>
		/// Built in a static initializer from Application.Current.Dispatcher, so a WPF Application
		/// must exist when the class is first used. Ticks run on that dispatcher.
		/// </summary>
		public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 10), DispatcherPriority.Normal, tmrMsgReplyTimeOut_Tick, System.Windows.Application.Current.Dispatcher);
		public static DispatcherTimer tmrSerial = new DispatcherTimer();
		/// <summary>
		/// Set by the tick handler when the reply window ends, cleared by the writer or by
		/// MsgReplyTimeout.
		/// </summary>
		private static bool bMsgReplyTimeOuted = false;
		private static ushort uiMsgReplyTimeOutTickCnt = 0;
		private static ushort uiMsgReplyTimeOut = 0;
		private const bool TMR_TIMEOUT_EN = true;
		private const bool TMR_TIMEOUT_DIS = false;
		private static bool _bSerialComEnabled = false;
		private static winMainWindow _winMain;
		
		
		
		
		public static bool bSerialComEnabled
		{
			get
			{
				return _bSerialComEnabled;
			}
			set
			{
				_bSerialComEnabled = value;
			}
		}
		public static winMainWindow winMain
		{
			get
			{
				return _winMain;
			}
			set
			{
				_winMain = value;
			}
		}
		/// <summary>
		/// Enabling while enabled, or disabling while disabled, changes nothing, and every path
		/// returns true. Disabling only clears flags: the loops end after their current pass and
		/// are not joined.
		/// </summary>
		public static bool EnableSerialCom(bool bEnable)
		{
			if (bEnable && !bSerialComEnabled)
			{
				readThread = new Thread(ReadRxData);
				writeThread = new Thread(SendTxData);
				bReadThreadEnable = true;
				// A thread just created is Unstarted, so these checks pass here.
				if (readThread.ThreadState != ThreadState.Stopped)
				{
					readThread.Start();
				}
				bWriteThreadEnable = true;
				if (writeThread.ThreadState != ThreadState.Stopped)
				{
					writeThread.Start();
				}
				writeThread.Priority = ThreadPriority.Highest;
				readThread.Priority = ThreadPriority.Highest;
				bSerialComEnabled = true;
				return true;
			}
			if (!bEnable && bSerialComEnabled)
			{
				bReadThreadEnable = false;
				bWriteThreadEnable = false;
				bSerialComEnabled = false;
				return true;
			}
			return true;
		}
		/// <summary>
		/// Control bits are 4 output on, 1 clear errors and 16 save to EEPROM; for example, output
		/// on with clear errors gives 5.
		/// </summary>
		public static void TxMsg_SetOutputVoltage(byte bDevAddr, ushort uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
		{
			ushort uiControl;
			if (bOutEnabled)
			{
				uiControl = 4;
			}
			else
			{
				uiControl = 0;
			}
			if (bClearErrors)
			{
				uiControl |= 1;
			}
			if (bSaveToEeprom)
			{
				uiControl |= 16;
			}
			if (!bSendOver2ndCOM)
			{
				// Indices 0–5 are filled, so channel 3's write-args length must be at least 4.
				// Byte 1 is 128 on writes and 0 on reads throughout this class.
				byte[] baTxData = new byte[Protocol_TCP3500_H048G.saChannels[3].bWriteArgsLengthInBytes + 2];
				baTxData[0] = Protocol_TCP3500_H048G.saChannels[3].bChannel_code;
				baTxData[1] = 128;
				baTxData[2] = (byte)(uiVoltage >> 8);
				baTxData[3] = (byte)(uiVoltage & 0xFF);
				baTxData[4] = (byte)(uiControl >> 8);
				baTxData[5] = (byte)(uiControl & 0xFF);
				// Reply request 1 but queued without waiting, so the writer does not hold later
				// sends for this reply.
				SendMessage(CreateCompleteTxMessage(bDevAddr, baTxData, 1), false);
			}
			else
			{
				// The second-port packet is not framed by CreateCompleteTxMessage. It carries only
				// the control word's low byte, and the CRC8 result of the first four bytes goes
				// last; voltage 300 gives 0x01, 0x2C at indices 1–2.
				byte[] baTxData2ndCOM = new byte[5];
				baTxData2ndCOM[0] = Protocol_TCP3500_H048G.saChannels[3].bChannel_code;
				baTxData2ndCOM[1] = (byte)(uiVoltage >> 8);
				baTxData2ndCOM[2] = (byte)(uiVoltage & 0xFF);
				baTxData2ndCOM[3] = (byte)(uiControl & 0xFF);
				baTxData2ndCOM[4] = (byte)Protocol_TCP3500_H048G.CRC8(baTxData2ndCOM, baTxData2ndCOM.Length - 1);
				SendMessage2ndCOM(baTxData2ndCOM, false);
			}
		}
		public static void TxMsg_SetOutputVoltageGlobal(byte bDevAddr, ushort uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSaveToEeprom)
		{
			ushort uiControl;
			if (bOutEnabled)
			{
				uiControl = 4;
			}
			else
			{
				uiControl = 0;
			}
			if (bClearErrors)
			{
				uiControl |= 1;
			}
			if (bSaveToEeprom)
			{
				uiControl |= 16;
			}
			byte[] baTxData = new byte[Protocol_TCP3500_H048G.saChannels[3].bWriteArgsLengthInBytes + 2];
			baTxData[0] = Protocol_TCP3500_H048G.saChannels[3].bChannel_code;
			baTxData[1] = 128;
			baTxData[2] = (byte)(uiVoltage >> 8);
			baTxData[3] = (byte)(uiVoltage & 0xFF);
			baTxData[4] = (byte)(uiControl >> 8);
			baTxData[5] = (byte)(uiControl & 0xFF);
			// Same payload as the main-port path of TxMsg_SetOutputVoltage, but with reply request
			// 0.
			SendMessage(CreateCompleteTxMessage(bDevAddr, baTxData, 0), false);
		}
		public static ushort[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, ushort uiData)
		{
			byte[] baTxData = new byte[(int)Protocol_TCP3500_H048G.saChannels[24].bWriteArgsLengthInBytes + 2];
			baTxData[0] = Protocol_TCP3500_H048G.saChannels[24].bChannel_code;
			baTxData[1] = 128;
			// 0xFFFF is sent as zero, not as itself.
			if (uiData != 65535)
			{
				baTxData[2] = (byte)(uiData >> 8);
				baTxData[3] = (byte)(uiData & 0xFF);
			}
			else
			{
				baTxData[2] = 0;
				baTxData[3] = 0;
			}
			SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxData, 1), true);
			// Always null; any reply reaches devices through the read thread.
			return null;
		}
		public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, bool bWaitReply)
		{
			// The CRC lands in the last byte at index 5 + packet length only when channel 26's
			// write-args length is 5. Only the low byte of uiBootControl is sent.
			byte[] baTxData = new byte[Protocol_TCP3500_H048G.saChannels[26].bWriteArgsLengthInBytes + baPacketData.Length + 1];
			baTxData[0] = Protocol_TCP3500_H048G.saChannels[26].bChannel_code;
			baTxData[1] = 128;
			baTxData[2] = (byte)uiBootControl;
			baTxData[3] = (byte)(uiPacketNumber >> 8);
			baTxData[4] = (byte)(uiPacketNumber & 0xFF);
			for (int i = 0; i < baPacketData.Length; i++)
			{
				baTxData[5 + i] = baPacketData[i];
			}
			baTxData[5 + baPacketData.Length] = (byte)Protocol_TCP3500_H048G.CRC8(baTxData, baTxData.Length - 1);
			SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxData, 1), true);
			// Returns true even when SendMessage refused the message because the ring was full.
			return true;
		}
		public static ushort[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData)
		{
			// A read request is the channel code and 0; further bytes up to the read-args length
			// stay zero.
			byte[] baTxData = new byte[Protocol_TCP3500_H048G.saChannels[(int)bChannelID].bReadArgsLengthInBytes + 2];
			baTxData[0] = Protocol_TCP3500_H048G.saChannels[(int)bChannelID].bChannel_code;
			baTxData[1] = 0;
			SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxData, 1), true);
			return null;
		}
		public static ushort[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
		{
			byte[] baTxData = new byte[Protocol_TCP3500_H048G.saChannels[(int)bChannelID].bWriteArgsLengthInBytes + 2];
			baTxData[0] = Protocol_TCP3500_H048G.saChannels[(int)bChannelID].bChannel_code;
			baTxData[1] = 128;
			if (Protocol_TCP3500_H048G.saChannels[(int)bChannelID].bWriteArgsLengthInBytes > 0)
			{
				for (int i = 0; i < Protocol_TCP3500_H048G.saChannels[(int)bChannelID].bWriteArgsLengthInBytes; i++)
				{
					// bData must hold at least the channel's write-args length in bytes.
					baTxData[2 + i] = bData[i];
				}
			}
			SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxData, bResponseRequest), true);
			return null;
		}
		public static ushort[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
		{
			byte[] baTxData = new byte[baEepromData.Length + Protocol_TCP3500_H048G.saChannels[22].bWriteArgsLengthInBytes + 2];
			// Channel 22 for customer-only data, else 23. Empty data leaves byte 0 at 0. The size
			// always uses channel 22's write-args length.
			if (bCustomerOnly)
			{
				if (baEepromData.Length != 0)
				{
					baTxData[0] = Protocol_TCP3500_H048G.saChannels[22].bChannel_code;
				}
			}
			else if (baEepromData.Length != 0)
			{
				baTxData[0] = Protocol_TCP3500_H048G.saChannels[23].bChannel_code;
			}
			baTxData[1] = 128;
			// bDataPointer is a byte, so byte 2 is always 0 and byte 3 carries the pointer.
			baTxData[2] = (byte)(bDataPointer >> 8);
			baTxData[3] = (byte)(bDataPointer & 0xFF);
			for (int i = 0; i < baEepromData.Length; i++)
			{
				baTxData[4 + i] = baEepromData[i];
			}
			// Reply request 0 but queued as waiting, so the writer holds later sends until a frame
			// arrives or the reply timer runs out.
			SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxData, 0), true);
			return null;
		}
		public static ushort[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, bool bCustomerOnly)
		{
			byte[] baTxData = new byte[Protocol_TCP3500_H048G.saChannels[22].bReadArgsLengthInBytes + 2];
			if (bCustomerOnly)
			{
				baTxData[0] = Protocol_TCP3500_H048G.saChannels[22].bChannel_code;
			}
			else
			{
				baTxData[0] = Protocol_TCP3500_H048G.saChannels[23].bChannel_code;
			}
			baTxData[1] = 0;
			baTxData[2] = (byte)(bDataPointer >> 8);
			baTxData[3] = (byte)(bDataPointer & 0xFF);
			// Only the low byte of uiLength is sent.
			baTxData[4] = (byte)uiLength;
			SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxData, 1), true);
			return null;
		}
		public static ushort[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
		{
			byte[] baTxData = new byte[Protocol_TCP3500_H048G.saChannels[25].bReadArgsLengthInBytes + 2];
			baTxData[0] = Protocol_TCP3500_H048G.saChannels[25].bChannel_code;
			baTxData[1] = 0;
			baTxData[2] = bCalibPointer;
			SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxData, 1), true);
			return null;
		}
		public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
		{
			// The pointer goes at index 2 and the value at indices 3–4, high byte first.
			byte[] baTxData = new byte[Protocol_TCP3500_H048G.saChannels[25].bWriteArgsLengthInBytes + 2];
			baTxData[0] = Protocol_TCP3500_H048G.saChannels[25].bChannel_code;
			baTxData[1] = 128;
			baTxData[2] = bCalibPointer;
			baTxData[3] = (byte)(uiData >> 8);
			baTxData[4] = (byte)(uiData & 0xFF);
			SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxData, 0), true);
			return true;
		}
		/// <summary>
		/// Byte 1 is the frame length. Above 10, a value is present in bytes 8–9, high byte first:
		/// 0x01, 0x2C gives 300. Otherwise 0xFFFF means no value.
		/// </summary>
		public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
		{
			// Offset 7 is the status byte, returned to the caller whatever the length.
			bCtrlStatus = baRxMsgData[7];
			if (baRxMsgData[1] > 10)
			{
				return (ushort)((baRxMsgData[9] & 0xFF) + (baRxMsgData[8] << 8));
			}
			return ushort.MaxValue;
		}
		public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
		{
			// Bytes 8–13 become zero-padded decimal pairs: 1,2,3,4,5,6 gives "01.02.03-04.05.06";
			// values of 100 or more give three digits. The frame must be at least 14 bytes long.
			string strFwVersion = (baRxMsgData[8] & 0xFF).ToString("00") + "." + (baRxMsgData[9] & 0xFF).ToString("00") + "." + (baRxMsgData[10] & 0xFF).ToString("00") + "-" + (baRxMsgData[11] & 0xFF).ToString("00") + "." + (baRxMsgData[12] & 0xFF).ToString("00") + "." + (baRxMsgData[13] & 0xFF).ToString("00");
			bCtrlStatus = baRxMsgData[7];
			return strFwVersion;
		}
		public static ushort[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
		{
			ushort[] uiaStatusWords = new ushort[4];
			bCtrlStatus = baRxMsgData[7];
			// Four big-endian words at offsets 8–15; for example, 0x12, 0x34 gives 0x1234.
			uiaStatusWords[0] = (ushort)((baRxMsgData[9] & 0xFF) + (baRxMsgData[8] << 8));
			uiaStatusWords[1] = (ushort)((baRxMsgData[11] & 0xFF) + (baRxMsgData[10] << 8));
			uiaStatusWords[2] = (ushort)((baRxMsgData[13] & 0xFF) + (baRxMsgData[12] << 8));
			uiaStatusWords[3] = (ushort)((baRxMsgData[15] & 0xFF) + (baRxMsgData[14] << 8));
			return uiaStatusWords;
		}
		public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out ushort bEepromAddress)
		{
			byte[] baEepromData = null;
			bCtrlStatus = baRxMsgData[7];
			// Uses the array length, not byte 1. A 15-byte frame gives the address from bytes 8–9
			// and 4 data bytes from offsets 10–13, leaving out the last byte. Shorter than 11
			// bytes gives null and address 0.
			if (baRxMsgData.Length >= 11)
			{
				baEepromData = new byte[baRxMsgData.Length - 8 - 2 - 1];
				bEepromAddress = (ushort)((baRxMsgData[8] << 8) + (baRxMsgData[9] & 0xFF));
				Array.Copy(baRxMsgData, 10, baEepromData, 0, baEepromData.Length);
			}
			else
			{
				bEepromAddress = 0;
			}
			return baEepromData;
		}
		public static ushort RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
		{
			bCalibrPointer = 0;
			bCtrlStatus = baRxMsgData[7];
			// The pointer at offset 8 is read whatever the length. The value needs a length above
			// 11, else 0xFFFF.
			bCalibrPointer = (byte)(baRxMsgData[8] & 0xFF);
			if (baRxMsgData[1] > 11)
			{
				// The value is big-endian in bytes 9–10: 0x03, 0xE8 gives 1000.
				return (ushort)((baRxMsgData[10] & 0xFF) + (baRxMsgData[9] << 8));
			}
			return ushort.MaxValue;
		}
		/// <summary>
		/// Copies the frame into the head slot so the caller's array can be reused. When the ring
		/// is full it returns false and the message is dropped.
		/// </summary>
		public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
		{
			if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
			{
				return false;
			}
			saTxMessageBuf[(int)bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
			for (int i = 0; i < baTxMessageData.Length; i++)
			{
				saTxMessageBuf[(int)bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
			}
			saTxMessageBuf[(int)bTxMessageBufHead].bWaitReply = bWaitReply;
			// The head wraps from 40 back to 0.
			bTxMessageBufHead++;
			if (bTxMessageBufHead == 40)
			{
				bTxMessageBufHead = 0;
			}
			return true;
		}
		public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
		{
			if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
			{
				return false;
			}
			saTxMessageBuf2ndCOM[(int)bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];
			for (int i = 0; i < baTxMessageData.Length; i++)
			{
				saTxMessageBuf2ndCOM[(int)bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];
			}
			saTxMessageBuf2ndCOM[(int)bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;
			bTxMessageBufHead2ndCOM++;
			if (bTxMessageBufHead2ndCOM == 40)
			{
				bTxMessageBufHead2ndCOM = 0;
			}
			return true;
		}
		/// <summary>
		/// Drops every pending message by moving the tail to the head. The lock makes the writer's
		/// equality check see this move, so it won't advance the tail past the head and make stale
		/// slots look queued.
		/// </summary>
		public static void ResetTxBuffer()
		{
			lock (oTxBufLock)
			{
				bTxMessageBufTail = bTxMessageBufHead;
			}
		}
		/// <summary>
		/// Frame layout is 0xFF, total length, receiver, sender, reply request, 1, payload,
		/// checksum. A 6-byte payload gives a 13-byte frame with byte 1 = 13. The checksum is the
		/// low byte of the sum of all earlier bytes; a sum of 0x2A7 gives 0xA7.
		/// </summary>
		public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
		{
			byte[] baMessage = new byte[bTxdata.Length + 6 + 1];
			ushort uiChecksum = 0;
			baMessage[0] = byte.MaxValue;
			baMessage[1] = (byte)(7 + (byte)bTxdata.Length);
			baMessage[2] = bReceiverAddr;
			baMessage[3] = Protocol_TCP3500_H048G.SenderAddress;
			baMessage[4] = bReplyRequest;
			baMessage[5] = 1;
			for (int i = 0; i < bTxdata.Length; i++)
			{
				baMessage[6 + i] = bTxdata[i];
			}
			for (int j = 0; j < baMessage.Length - 1; j++)
			{
				uiChecksum = (ushort)(uiChecksum + baMessage[j]);
			}
			baMessage[baMessage.Length - 1] = (byte)(uiChecksum & 0xFF);
			return baMessage;
		}
		/// <summary>
		/// Each pass sends at most one message from each ring, and only while no reply is pending
		/// and the reply timer is stopped.
		/// </summary>
		public static void SendTxData()
		{
			bRxEnable = false;
			while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
			{
				// After the timer expires with a reply still pending, both flags clear so the next
				// message can go.
				if (bMsgReplyTimeOuted && bRxEnable)
				{
					bRxEnable = false;
					bMsgReplyTimeOuted = false;
				}
				if (!bRxEnable && !tmrMsgReplyTimeOut.IsEnabled)
				{
					// Snapshot of the tail, so the slot sent is the one checked before advancing.
					byte bSentTail = bTxMessageBufTail;
					if (bTxMessageBufHead != bSentTail)
					{
						if (saTxMessageBuf[(int)bSentTail].bWaitReply)
						{
							// 20 ms over a 10 ms interval gives 2 ticks. The tick handler stops
							// when the count exceeds 2, so the window is about 30 ms.
							MsgReplyTimeout(true, 20);
							bRxEnable = true;
						}
						COMport.Write(saTxMessageBuf[(int)bSentTail].baTxMessage.Length, saTxMessageBuf[(int)bSentTail].baTxMessage);
						((Utility)(object)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[(int)bSentTail].baTxMessage[2] & 0x7F), saTxMessageBuf[(int)bSentTail].baTxMessage);
						lock (oTxBufLock)
						{
							// If ResetTxBuffer moved the tail meanwhile, it is left as is.
							if (bTxMessageBufTail == bSentTail)
							{
								bTxMessageBufTail++;
								if (bTxMessageBufTail == 40)
								{
									bTxMessageBufTail = 0;
								}
							}
						}
					}
					// The second port sends one message per pass. It only runs inside the same
					// gate, so it waits while the main port waits for a reply.
					if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
					{
						COMport2.Write(saTxMessageBuf2ndCOM[(int)bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[(int)bTxMessageBufTail2ndCOM].baTxMessage);
						bTxMessageBufTail2ndCOM++;
						if (bTxMessageBufTail2ndCOM == 40)
						{
							bTxMessageBufTail2ndCOM = 0;
						}
					}
					Thread.Sleep(8);
				}
				Thread.Sleep(2);
			}
		}
		/// <summary>
		/// Drains all bytes in the COMport FIFO, then sleeps 1 ms before polling again.
		/// </summary>
		public static void ReadRxData()
		{
			while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
			{
				while (COMport.GetFifoByte(out var bRxedByte))
				{
					if (Protocol_TCP3500_H048G.RxedMessageFrame(bRxedByte, out var RxedMessage))
					{
						// Any complete frame ends the wait, whichever device sent it. The 500 is
						// ignored when disabling.
						bRxEnable = false;
						MsgReplyTimeout(enable: false, 500);
						RxMessageBuf[bRxMessageBufHead] = RxedMessage;
						bRxMessageBufHead++;
						if (bRxMessageBufHead == 40)
						{
							bRxMessageBufHead = 0;
						}
						SortRxedMessagesByAddress();
					}
				}
				Thread.Sleep(1);
			}
		}
		/// <summary>
		/// Devices from index 1 get each frame as event type 1, and DevList[0] logs it as incoming.
		/// </summary>
		public static void SortRxedMessagesByAddress()
		{
			byte bEventType = 0;
			byte[] baRxMessageData = null;
			if (bRxMessageBufHead != bRxMessageBufTail)
			{
				baRxMessageData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
				bEventType = 1;
				for (int i = 1; i < DeviceManager.DevList.Count; i++)
				{
					// Devices with broadcast or search enabled take every frame; the rest only
					// take frames from their own address.
					if (((Device_TCP3500_H048G)(object)DeviceManager.DevList[i]).bBroadCastEnabled || ((Device_TCP3500_H048G)(object)DeviceManager.DevList[i]).bSearchEnabled)
					{
						DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bEventType, baRxMessageData);
					}
					else if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr)
					{
						DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bEventType, baRxMessageData);
					}
				}
				((Utility)(object)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, baRxMessageData);
				bRxMessageBufTail++;
				if (bRxMessageBufTail == 40)
				{
					bRxMessageBufTail = 0;
				}
			}
		}
		/// <summary>
		/// The tick count is the timeout divided by the millisecond part of the interval, which
		/// must be nonzero; here it is 10. Disabling does nothing when the timer is already
		/// stopped.
		/// </summary>
		private static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
		{
			if (enable)
			{
				uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
				bMsgReplyTimeOuted = false;
				uiMsgReplyTimeOutTickCnt = 0;
				tmrMsgReplyTimeOut.IsEnabled = true;
			}
			else if (!enable && tmrMsgReplyTimeOut.IsEnabled)
			{
				tmrMsgReplyTimeOut.IsEnabled = false;
				bMsgReplyTimeOuted = false;
			}
		}
		private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
		{
			uiMsgReplyTimeOutTickCnt++;
			// Strictly greater, so the timer runs one tick beyond the computed count.
			if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
			{
				tmrMsgReplyTimeOut.IsEnabled = false;
				uiMsgReplyTimeOutTickCnt = 0;
				bMsgReplyTimeOuted = true;
			}
		}
		private static void tmrSerial_Tick(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// True only when the reply timer is stopped, no reply is pending and the main ring is
		/// empty; the second-port ring is not checked.
		/// </summary>
		public static bool NoMoreMessagesExpected()
		{
			if (!tmrMsgReplyTimeOut.IsEnabled && !bRxEnable && bTxMessageBufTail == bTxMessageBufHead)
			{
				return true;
			}
			return false;
		}
	}
}
