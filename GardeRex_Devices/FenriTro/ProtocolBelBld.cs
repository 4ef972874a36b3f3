/*
 * Builds the command messages for a bootloader and device-log protocol, and decodes three kinds of
 * reply from it. Each GetMsg_ or session builder makes a new Message with a command byte from the
 * constants below and a fixed-layout Data payload. Where a payload carries a sub-device id, that
 * id is usually the last byte. Each ParseMsg_ method accepts only a reply whose Cmd matches the
 * request constant it pairs with and whose Data is long enough. If either check fails, it returns
 * false and leaves every output zeroed.
 */
using System;
using ZennoTec;
namespace FenriTro
{
	public static class ProtocolObbetixBld
	{
		// CMD definitions
		public const byte INIT_CLOSE_PROGRAMING_SESSION = 193; // C1
		public const byte CMD_INIT_TRANSFER = 194;             // C2
		public const byte CMD_SEND_DATA = 195;                 // C3
		public const byte CMD_WRITE = 196;                     // C4
		public const byte CMD_FORCE_BOOTLOADER = 197;          // C5h
		public const byte CMD_TRANSFER_FW_FILE_CMD = 202;      // TransferFWFileCmd CA
		public const byte CMD_FINISH_TRANSFER = 207;           // CF
		public const byte CMD_GET_BOOTLOADER_INFO = 209;       // D1
		public const byte CMD_GET_BOOTLOADER_STATUS = 210;     // D2
		public const byte CMD_PS_BOOT_MODE = 211;              // D3
		public const byte CMD_LOG_CLEAR = 224;                 // E0
		public const byte CMD_LOG_WRITE = 225;                 // E1
		public const byte CMD_LOG_GET_FROM_DEVICE = 226;       // E2
		public const byte CMD_LOG_GET_INFO = 227;              // E3

		/// <summary>
		/// Low byte bits are state bits and high byte bits are error bits; values combine, so test
		/// them with HasFlag or a mask, not equality.
		/// </summary>
		[FlagsAttribute]
		public enum fBldStatus : int
		{
			fBusyState = 0x0001,
			fGeneralError = 0x0002,
			fAppMode = 0x0004,
			fInitReady = 0x0008,
			fErraseError = 0x0100,
			fWriteError = 0x0200,
			fSendDataError = 0x0400,
			fWriteLogError = 0x0800,
			fEraseLogError = 0x1000,
			fNewBldShaError = 0x2000,
			fAppShaError = 0x4000,
		}

		public static Message InitProgrammingSession(byte subdeviceId, UInt16 productId)
		{
			Message msg = new Message
			{
				Cmd = INIT_CLOSE_PROGRAMING_SESSION,
				Data = new byte[5],
			};
			// Init and close share one command byte and differ only in the second payload byte
			// (0x33 here, 0x77 in CloseProgrammingSession). The product id goes out low byte
			// first, so 0x1234 becomes 0x34, 0x12.
			msg.Data[0] = 0x55;
			msg.Data[1] = 0x33;
			msg.Data[2] = subdeviceId;
			msg.Data[3] = (byte)(productId & 0xff);
			msg.Data[4] = (byte)(productId >> 8);
			return msg;
		}

		public static Message CloseProgrammingSession(byte subdeviceId, UInt16 productId)
		{
			Message msg = new Message
			{
				Cmd = INIT_CLOSE_PROGRAMING_SESSION,
				Data = new byte[5],
			};
			msg.Data[0] = 0x55;
			msg.Data[1] = 0x77;
			msg.Data[2] = subdeviceId;
			msg.Data[3] = (byte)(productId & 0xff);
			msg.Data[4] = (byte)(productId >> 8);
			return msg;
		}

		public static Message GetMsg_InitFlash(byte subdeviceId)
		{
			Message msg = new Message()
			{
				Cmd = CMD_INIT_TRANSFER,
				Data = new byte[3]
			};
			msg.Data[0] = 0x5A;
			msg.Data[1] = 0xA5;
			msg.Data[2] = subdeviceId;
			return msg;
		}

		public static Message GetMsg_SendData(byte[] sendData)
		{
			Message msg = new Message();
			msg.Cmd = CMD_SEND_DATA;
			// A null sendData throws here. An empty array gives an empty payload.
			msg.Data = new byte[sendData.Length];
			Array.Copy(sendData, msg.Data, sendData.Length);
			return msg;
		}

		public static Message GetMsg_FinishTransfer(byte[] signature)
		{
			Message msg = null;
			msg = new Message();
			msg.Cmd = CMD_FINISH_TRANSFER;
			msg.Data = new byte[signature.Length];
			// An empty signature still produces a message, just with a zero-length payload.
			if (signature.Length != 0)
			{
				Array.Copy(signature, msg.Data, signature.Length);
			}
			return msg;
		}

		public static Message GetMsg_LogClear(byte subdeviceId)
		{
			Message msg = new Message()
			{
				Cmd = CMD_LOG_CLEAR,
				Data = new byte[3]
			};
			msg.Data[0] = 0;
			msg.Data[1] = 0;
			msg.Data[2] = subdeviceId;
			return msg;
		}


		public static Message GetMsg_LogGetFromDevice(byte subdeviceId, UInt16 logIndex)
		{
			Message msg = new Message()
			{
				Cmd = CMD_LOG_GET_FROM_DEVICE,
				Data = new byte[3]
			};
			// Little-endian index, so index 300 (0x012C) is sent as 0x2C, 0x01.
			msg.Data[0] = (byte)(logIndex);
			msg.Data[1] = (byte)(logIndex >> 8);
			msg.Data[2] = subdeviceId;
			return msg;
		}

		public static Message GetMsg_LogGetInfo(byte subdeviceId)
		{
			Message msg = new Message()
			{
				Cmd = CMD_LOG_GET_INFO,
				Data = new byte[3]
			};
			msg.Data[0] = 0;
			msg.Data[1] = 0;
			msg.Data[2] = subdeviceId;
			return msg;
		}

		public static Message GetMsg_LogWrite(byte[] logData)
		{
			Message msg = new Message()
			{
				Cmd = CMD_LOG_WRITE,
				Data = logData
			};
			return msg;
		}

		public static Message GetMsg_Write(UInt32 numOfWriteHexLines)
		{
			Message msg = new Message()
			{
				Data = new byte[2]
			};
			// Only the low 16 bits of the count are sent. For example, 70000 (0x11170) goes out as
			// 0x70, 0x11, which reads back as 4464.
			msg.Data[0] = (byte)numOfWriteHexLines;
			msg.Data[1] = (byte)(numOfWriteHexLines >> 8);
			msg.Cmd = CMD_WRITE;
			return msg;
		}

		public static Message GetMsg_ForceBootloader(byte subdeviceId)
		{
			Message msg = new Message()
			{
				Cmd = CMD_FORCE_BOOTLOADER,
				Data = new byte[3]
			};
			msg.Data[0] = 0xB0;
			msg.Data[1] = 0xB0;
			msg.Data[2] = subdeviceId;
			return msg;
		}

		/// <summary>
		/// This request and the status request below carry no payload, only the command byte.
		/// </summary>
		public static Message GetMsg_BldInfo()
		{
			Message msg = new Message()
			{
				Cmd = CMD_GET_BOOTLOADER_INFO,
				Data = new byte[0]
			};
			return msg;
		}

		public static Message GetMsg_BldStatus()
		{
			Message msg = new Message()
			{
				Cmd = CMD_GET_BOOTLOADER_STATUS,
				Data = new byte[0]
			};
			return msg;
		}

		public static bool ParseMsg_BldInfo(Message msg, out byte bldVerMajor, out byte bldVerMinor, out UInt16 packetSize, out byte supportedBldVer)
		{
			// The outputs are cleared first so a false return never leaves stale values in them.
			bldVerMajor = 0;
			bldVerMinor = 0;
			packetSize = 0;
			supportedBldVer = 0;
			if (msg.Cmd != CMD_GET_BOOTLOADER_INFO)
			{
				return false;
			}
			if (msg.Data == null || msg.Data.Length < 5)
			{
				return false;
			}

			bldVerMajor = msg.Data[0];
			bldVerMinor = msg.Data[1];
			// The packet size is little-endian. Data[2]=0x00 and Data[3]=0x01 give 256.
			packetSize = (UInt16)(msg.Data[2] + (msg.Data[3] << 8));
			supportedBldVer = msg.Data[4];
			return true;
		}

		public static bool ParseMsg_BldStatus(Message msg, out fBldStatus status)
		{
			status = 0x00;
			if (msg.Cmd != CMD_GET_BOOTLOADER_STATUS)
			{
				return false;
			}
			if (msg.Data == null || msg.Data.Length < 2)
			{
				return false;
			}
			// Two little-endian bytes form the flag set. Data[0]=0x09 and Data[1]=0x01 give
			// 0x0109, which is fBusyState, fInitReady and fErraseError together.
			status = (fBldStatus)(msg.Data[0] + (((byte)msg.Data[1]) << 8));
			return true;
		}

		public static bool ParseMsg_LogInfo(Message msg, out int numOfLogs, out bool IsLogErased, out int logVersion)
		{
			numOfLogs = 0;
			logVersion = 0;
			IsLogErased = false;
			if (msg.Cmd != CMD_LOG_GET_INFO)
			{
				return false;
			}
			if (msg.Data == null || msg.Data.Length < 5)
			{
				return false;
			}
			// Unlike the other fields in this protocol, the log count is big-endian: Data[0]=0x01
			// and Data[1]=0x02 give 258. Data[2] is not read.
			numOfLogs = msg.Data[1] + (msg.Data[0] << 8);
			// Any nonzero Data[3] counts as erased.
			if (msg.Data[3] != 0)
			{
				IsLogErased = true;
			}
			logVersion = msg.Data[4];
			return true;
		}
	}
}
