/*
 * Builds request frames for addressed devices, queues them, sends them from a dedicated write
 * thread, and receives and routes reply frames on a read thread. The TxMsg_ builders pack a
 * channel code, a read/write flag and big-endian arguments, wrap them with
 * CreateCompleteTxMessage, and push the result into a 40-slot ring through SendMessage. SendTxData
 * drains that ring one frame at a time. When a frame asks for a reply, it sets bRxEnable, starts a
 * dispatcher timer and holds later frames until ReadRxData assembles a complete frame or the timer
 * expires. Received frames pass through a second ring to SortRxedMessagesByAddress, which hands
 * each to the matching devices and to the message log. EnableSerialCom must be called before
 * anything queued is actually written.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using JalraRen.LBC;

namespace JalraRen.LBC
{
    public static class SerialCom_LBC
    {
        /// <summary>
        /// Loop flags for the read and write threads; clearing them lets the running loops end on
        /// their next pass.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;
        /// <summary>
        /// Receive ring indexed by bRxMessageBufHead (next write) and bRxMessageBufTail (next frame
        /// to route).
        /// </summary>
        public static Protocol_LBC.RxMessage[] RxMessageBuf = new Protocol_LBC.RxMessage[RX_MSG_BUF_SIZE];
        /// <summary>
        /// Transmit ring for the first port: SendMessage advances the head, and the write thread or
        /// ResetTxBuffer moves the tail.
        /// </summary>
        public static Protocol_LBC.TxMessage[] saTxMessageBuf = new Protocol_LBC.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bRxMessageBufTail = 0, bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0, bTxMessageBufHead = 0;
        /// <summary>
        /// Guards every change to bTxMessageBufTail, so a reset and the write thread's advance
        /// cannot interleave.
        /// </summary>
        private static readonly object oTxTailLock = new object();
        /// <summary>
        /// Separate ring for raw frames on the second port; these frames never wait for a reply.
        /// </summary>
        public static Protocol_LBC.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_LBC.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bTxMessageBufTail2ndCOM = 0, bTxMessageBufHead2ndCOM = 0;
		public static bool _bLockThread = true;
        public static Thread readThread, writeThread;
        public static byte[] baDeviceAddressList;
        /// <summary>
        /// One slot in each ring is always left empty to tell full from empty, so a 40-slot ring
        /// holds at most 39 messages.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;
        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;
        private static winMainWindow _winMain;
        /// <summary>
        /// True while the write thread is waiting for a reply to the last frame it sent; no new
        /// frame goes out on the first port while it is set.
        /// </summary>
        public static bool bRxEnable = false;
		/// <summary>
		/// The timer ticks every 10 ms on the application dispatcher, so its ticks run on the UI
		/// thread. Because it is built in the static initializer, Application.Current must exist
		/// when this class is first used.
		/// </summary>
		public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 10), DispatcherPriority.Normal, tmrMsgReplyTimeOut_Tick, Application.Current.Dispatcher);
        public static DispatcherTimer tmrSerial = new DispatcherTimer();
        /// <summary>
        /// Set by the tick handler once the tick count passes uiMsgReplyTimeOut; the write thread
        /// clears it and stops waiting.
        /// </summary>
        private static bool bMsgReplyTimeOuted = false;
        private static UInt16 uiMsgReplyTimeOutTickCnt = 0;
        private static UInt16 uiMsgReplyTimeOut = 0;
        private static bool _bSerialComEnabled = false;

        public static bool bReadThreadEnable
        {
            get { return _bReadThreadEnable; }
            set { _bReadThreadEnable = value; }
        }
        public static bool bWriteThreadEnable
        {
            get { return _bWriteThreadEnable; }
            set { _bWriteThreadEnable = value; }
        }
        public static bool bSerialComEnabled
        {
            get { return _bSerialComEnabled; }
            set { _bSerialComEnabled = value; }
        }
        public static winMainWindow winMain
        {
            get { return _winMain; }
            set { _winMain = value; }
        }

        // Common Communication functions
        public static bool EnableSerialCom(bool bEnable)
        {
			// Each enable creates new Thread objects. A loop left over from an earlier enable sees
			// that it is no longer readThread or writeThread and exits, even if the flags are
			// already true again.
			if ((bEnable == true) && (bSerialComEnabled == false))	// enable serial comm
			{
				readThread = new Thread(ReadRxData);
				writeThread = new Thread(SendTxData);

				bReadThreadEnable = true;
				// A freshly constructed thread is Unstarted, not Stopped, so this test passes and
				// the thread is started.
				if (readThread.ThreadState != ThreadState.Stopped)		// start read thread
					readThread.Start();

				bWriteThreadEnable = true;
				if (writeThread.ThreadState != ThreadState.Stopped)		// start write thread
					writeThread.Start();

				// The priority is raised after Start, while the loops are already running.
				writeThread.Priority = ThreadPriority.Highest;
				readThread.Priority = ThreadPriority.Highest;

                bSerialComEnabled = true;
			}
			else if ((bEnable == false) && (bSerialComEnabled == true))	// disable serial comm 
			{
                // Disabling only clears the flags; the loops finish their current pass and return,
                // and the threads are not joined.
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;
			}

			// Returns true in every case, including when the call changes nothing.
			return true;
		}


        // functions to write messages
        public static void TxMsg_SetOutputVoltage(byte bDevAddr, double dVoltage, bool bOutEnabled, bool bClearErrors,
                                                  bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            // The command is the channel code, the write flag and then the arguments at indices
            // 2–5, so the channel's write-argument length must be at least 4.
            byte[] baCmdMessage = new byte[Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.Output_Voltage].bWriteArgsLengthInBytes + 2];
            byte[] baComplarr = new byte[0];
            UInt16 uiDacValue;
            UInt16 uiState = 0;
            byte[] baCompleteTxMsg;

            // State bits: 4 turns the output on, 1 resets errors and 16 stores these settings. For
            // example, enabled, clearing errors and saving gives 4|1|16 = 21 (0x15).
            if (bOutEnabled == true)
                uiState = 4;   // OUT_TURN_ON bit
            else
                uiState = 0;

            if (bClearErrors == true)
                uiState |= 1;   // ERROR_RESET bit

            if (bSaveToEeprom == true)
                uiState |= 16;   // save new settings for OUT_TURN_ON, ERROR_RESET bits

            // The voltage is divided by 10 and truncated: 1234.0 becomes 123, sent as 0x00 0x7B.
            uiDacValue = (UInt16)(dVoltage / 10.0);

            if (bSendOver2ndCOM == false)
            {
                baCmdMessage[0] = Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.Output_Voltage].bChannel_code;            
                baCmdMessage[1] = Protocol_LBC.RW_WRITE;
                baCmdMessage[2] = (byte)(uiDacValue >> 8);
                baCmdMessage[3] = (byte)(uiDacValue & 0xFF);
                baCmdMessage[4] = (byte)(uiState >> 8);
                baCmdMessage[5] = (byte)(uiState & 0xFF);
                // On the first port, a response is requested in the frame, but the frame is queued
                // without reply waiting, so the write thread does not hold the queue for it.
                baCompleteTxMsg = CreateCompleteTxMessage(bDevAddr, baCmdMessage, (byte)Protocol_LBC.REQUEST_RESPONCE.RESPONCE_REQUESTED);
                SendMessage(baCompleteTxMsg, false);
            }
            else
            {
                // The second-port frame is five raw bytes: the channel code, the DAC value MSB and
                // LSB, the low byte of the state, and a CRC8 over the first four. It has no
                // address header, so bDevAddr does not appear in it.
                byte[] baCmdDataWithCrcMessage = new byte[5]; 
                baCmdDataWithCrcMessage[0] = (byte)Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.Output_Voltage].bChannel_code;
                baCmdDataWithCrcMessage[1] = (byte)(uiDacValue >> 8);
                baCmdDataWithCrcMessage[2] = (byte)(uiDacValue & 0xFF);
                baCmdDataWithCrcMessage[3] = (byte)(uiState & 0xFF);
                baCmdDataWithCrcMessage[4] = (byte)Protocol_LBC.CRC8(baCmdDataWithCrcMessage, (UInt16)(baCmdDataWithCrcMessage.Length - 1));
                SendMessage2ndCOM(baCmdDataWithCrcMessage, false);
            }
        }
        /// <summary>
        /// Builds the same payload as TxMsg_SetOutputVoltage on the first port, but marks it
        /// NO_RESPONCE, for example for a broadcast address that must not answer.
        /// </summary>
        public static void TxMsg_SetOutputVoltageGlobal(byte bDevAddr, double dVoltage, bool bOutEnabled,
                                                        bool bClearErrors, bool bSaveToEeprom)
        {
            byte[] baCmdMessage = new byte[Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.Output_Voltage].bWriteArgsLengthInBytes + 2];
            byte[] baCompleteTxMsg;
            byte[] baComplarr = new byte[0];
            UInt16 uiDacValue;
            UInt16 uiState = 0;

            if (bOutEnabled)
                uiState = 4;   // OUT_TURN_ON bit
            else
                uiState = 0;

            if (bClearErrors)
                uiState |= 1;   // ERROR_RESET bit

            if (bSaveToEeprom)
                uiState |= 16;   // save new settings for OUT_TURN_ON, ERROR_RESET bits

            uiDacValue = (UInt16)(dVoltage / 10.0);

            baCmdMessage[0] = Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.Output_Voltage].bChannel_code;            
            baCmdMessage[1] = Protocol_LBC.RW_WRITE;
            baCmdMessage[2] = (byte)(uiDacValue >> 8);
            baCmdMessage[3] = (byte)(uiDacValue & 0xFF);
            baCmdMessage[4] = (byte)(uiState >> 8);
            baCmdMessage[5] = (byte)(uiState & 0xFF);
            baCompleteTxMsg = CreateCompleteTxMessage(bDevAddr, baCmdMessage, (byte)Protocol_LBC.REQUEST_RESPONCE.NO_RESPONCE);
            SendMessage(baCompleteTxMsg, false);
        }


        public static UInt16[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, UInt16 uiData)
        {
            // This array is sized to the channel's write-argument length with no +2, so that
            // length must cover the code, the flag and the two data bytes at indices 0–3.
            byte[] baCmdMessage = new byte[Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.I2C_Debug_READWRITE].bWriteArgsLengthInBytes];
            byte[] baComplarr = new byte[0];
            byte[] baCompleteTxMsg;

            baCmdMessage[0] = Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.I2C_Debug_READWRITE].bChannel_code;
            baCmdMessage[1] = Protocol_LBC.RW_WRITE;
            // The value 0xFFFF is sent as 0x0000; every other value is sent big-endian.
            if (uiData != 0xFFFF)
            {
                baCmdMessage[2] = (byte)(uiData >> 8);
                baCmdMessage[3] = (byte)(uiData & 0xFF);
            }
            else
            {
                baCmdMessage[2] = 0;
                baCmdMessage[3] = 0;
            }
                        
            baCompleteTxMsg = CreateCompleteTxMessage(bReceiverAddress, baCmdMessage, (byte)Protocol_LBC.REQUEST_RESPONCE.RESPONCE_REQUESTED);
            SendMessage(baCompleteTxMsg, WAIT_REPLY);
            // Returns null; any reply arrives later through ReadRxData and
            // SortRxedMessagesByAddress.
            return null;
        }

        /// <summary>
        /// Firmware packet: code, write flag, low byte of uiBootControl, packet number big-endian,
        /// the packet data from index 5, then a CRC8. The CRC lands in the final slot only when the
        /// channel's write-argument length is 5, in both branches.
        /// </summary>
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            byte[] baCmdMessage = null;
            if (baPacketData != null)
                baCmdMessage = new byte[Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.FIRMWARE_UPDATE].bWriteArgsLengthInBytes + baPacketData.Length + 1];
            else
                baCmdMessage = new byte[Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.FIRMWARE_UPDATE].bWriteArgsLengthInBytes + 1];
            byte[] baComplarr = new byte[0];
            byte[] baCompleteTxMsg;

            baCmdMessage[0] = Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.FIRMWARE_UPDATE].bChannel_code;
            baCmdMessage[1] = Protocol_LBC.RW_WRITE;
            baCmdMessage[2] = (byte)uiBootControl;
            baCmdMessage[3] = (byte)(uiPacketNumber >> 8);
            baCmdMessage[4] = (byte)(uiPacketNumber & 0xFF);
            if (baPacketData != null)
            {
                for (int i = 0; i < baPacketData.Length; i++)
                    baCmdMessage[5 + i] = baPacketData[i];
                // The CRC8 covers every byte before it, including the code and the flag.
                // CreateCompleteTxMessage later adds its own additive checksum over the whole
                // frame.
                baCmdMessage[5 + baPacketData.Length] = (byte)Protocol_LBC.CRC8(baCmdMessage, (UInt16)(baCmdMessage.Length - 1));
            }
            else
                baCmdMessage[5] = (byte)Protocol_LBC.CRC8(baCmdMessage, (UInt16)(baCmdMessage.Length - 1));
            
            baCompleteTxMsg = CreateCompleteTxMessage(bReceiverAddress, baCmdMessage, (byte)Protocol_LBC.REQUEST_RESPONCE.RESPONCE_REQUESTED);
            // bWaitReply comes from the caller, so a transfer can stream packets without waiting
            // after each one.
            SendMessage(baCompleteTxMsg, bWaitReply);
            return true;
        }

        public static UInt16[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, UInt16 uiData)
        {
            // Only the code and the read flag are filled in; the remaining read-argument bytes
            // stay zero.
            byte[] baCmdMessage = new byte[Protocol_LBC.saChannels[(int)bChannelID].bReadArgsLengthInBytes + 2];
            byte[] baComplarr = new byte[0];
            byte[] baCompleteTxMsg;

            baCmdMessage[0] = Protocol_LBC.saChannels[(int)bChannelID].bChannel_code;
            baCmdMessage[1] = Protocol_LBC.RW_READ;
            
            baCompleteTxMsg = CreateCompleteTxMessage(bReceiverAddress, baCmdMessage, (byte)Protocol_LBC.REQUEST_RESPONCE.RESPONCE_REQUESTED);
            SendMessage(baCompleteTxMsg, WAIT_REPLY);
            return null;
        }


        public static UInt16[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            // bData must hold at least the channel's write-argument length in bytes, since exactly
            // that many are copied from index 0.
            byte[] baCmdMessage = new byte[Protocol_LBC.saChannels[(int)bChannelID].bWriteArgsLengthInBytes + 2];
            byte[] baComplarr = new byte[0];
            byte[] baCompleteTxMsg;

            baCmdMessage[0] = Protocol_LBC.saChannels[(int)bChannelID].bChannel_code;
            baCmdMessage[1] = Protocol_LBC.RW_WRITE;
            if (Protocol_LBC.saChannels[(int)bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int i = 0; i < Protocol_LBC.saChannels[(int)bChannelID].bWriteArgsLengthInBytes; i++)
                    baCmdMessage[2 + i] = bData[i];
            }
            // bResponseRequest is written into the frame header, but the frame is always queued
            // with WAIT_REPLY. If no reply comes, the write thread holds later frames until the 20
            // ms timeout path releases them.
            baCompleteTxMsg = CreateCompleteTxMessage(bReceiverAddress, baCmdMessage, bResponseRequest);
            SendMessage(baCompleteTxMsg, WAIT_REPLY);
            return null;
        }


        public static UInt16[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, byte[] baEepromData, 
                                                     bool bCustomerOnly)
        {
            // The size uses the write-argument length of the EXT channel whichever channel is
            // chosen below. The layout is code, write flag, two pointer bytes, then the data from
            // index 4.
            byte[] baCmdMessage = new byte[baEepromData.Length + Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.EXT_I2C_EEPROM_READWRITE].bWriteArgsLengthInBytes + 2];
            byte[] baComplarr = new byte[0];
            byte[] baCompleteTxMsg;

            // bCustomerOnly selects the EXT channel code, otherwise the INT channel code. With no
            // data bytes, byte 0 is left at zero.
            if (bCustomerOnly)
            {
                if (baEepromData.Length > 0)
                    baCmdMessage[0] = Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.EXT_I2C_EEPROM_READWRITE].bChannel_code;
            }
            else
            {
                if (baEepromData.Length > 0)
                    baCmdMessage[0] = Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.INT_I2C_EEPROM_READWRITE].bChannel_code;
            }

            baCmdMessage[1] = Protocol_LBC.RW_WRITE;
            baCmdMessage[2] = (byte)(bDataPointer >> 8);
            baCmdMessage[3] = (byte)(bDataPointer & 0xFF);
            for (int i = 0; i < baEepromData.Length; i++)
                baCmdMessage[4 + i] = baEepromData[i];
            baCompleteTxMsg = CreateCompleteTxMessage(bReceiverAddress, baCmdMessage, (byte)Protocol_LBC.REQUEST_RESPONCE.NO_RESPONCE);
            SendMessage(baCompleteTxMsg, WAIT_REPLY);
            return null;
        }
        public static UInt16[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, bool bCustomerOnly)
        {
            // The read request carries a two-byte pointer and, at index 4, only the low byte of
            // uiLength, so lengths over 255 wrap.
            byte[] baCmdMessage = new byte[Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.EXT_I2C_EEPROM_READWRITE].bReadArgsLengthInBytes + 2];
            byte[] baComplarr = new byte[0];
            byte[] baCompleteTxMsg;

            if (bCustomerOnly)
                baCmdMessage[0] = Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.EXT_I2C_EEPROM_READWRITE].bChannel_code;
            else
                baCmdMessage[0] = Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.INT_I2C_EEPROM_READWRITE].bChannel_code;

            baCmdMessage[1] = Protocol_LBC.RW_READ;
            baCmdMessage[2] = (byte)(bDataPointer >> 8);
            baCmdMessage[3] = (byte)(bDataPointer & 0xFF);
            baCmdMessage[4] = (byte)uiLength;

            baCompleteTxMsg = CreateCompleteTxMessage(bReceiverAddress, baCmdMessage, (byte)Protocol_LBC.REQUEST_RESPONCE.RESPONCE_REQUESTED);
            SendMessage(baCompleteTxMsg, WAIT_REPLY);
            return null;
        }

        public static UInt16[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {
            byte[] baCmdMessage = new byte[Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.CALIBRATION_READWRITE].bReadArgsLengthInBytes + 2];
            byte[] baComplarr = new byte[0];
            byte[] baCompleteTxMsg;

            baCmdMessage[0] = Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.CALIBRATION_READWRITE].bChannel_code;
            baCmdMessage[1] = Protocol_LBC.RW_READ;
            // The calibration pointer is one byte at index 2, and no value bytes follow in a read.
            baCmdMessage[2] = bCalibPointer;
            baCompleteTxMsg = CreateCompleteTxMessage(bReceiverAddress, baCmdMessage, (byte)Protocol_LBC.REQUEST_RESPONCE.RESPONCE_REQUESTED);
            SendMessage(baCompleteTxMsg, WAIT_REPLY);
            return null;
        }
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {
            byte[] baCmdMessage = new byte[Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.CALIBRATION_READWRITE].bWriteArgsLengthInBytes + 2];
            byte[] baComplarr = new byte[0];
            byte[] baCompleteTxMsg;

            baCmdMessage[0] = Protocol_LBC.saChannels[(int)Protocol_LBC.CHANNELS.CALIBRATION_READWRITE].bChannel_code;
            baCmdMessage[1] = Protocol_LBC.RW_WRITE;
            baCmdMessage[2] = bCalibPointer;
            // The value is sent big-endian after the pointer: 0x1234 becomes 0x12 0x34.
            baCmdMessage[3] = (byte)(uiData >> 8);
            baCmdMessage[4] = (byte)(uiData & 0xFF);
            // Marked NO_RESPONCE in the frame but queued with WAIT_REPLY, so the write thread
            // pauses until a reply or the timeout.
            baCompleteTxMsg = CreateCompleteTxMessage(bReceiverAddress, baCmdMessage, (byte)Protocol_LBC.REQUEST_RESPONCE.NO_RESPONCE);
            SendMessage(baCompleteTxMsg, WAIT_REPLY);
            return true;
        }

        /// <summary>
        /// Byte 1 is the frame length and byte 7 the control status. The value is big-endian at
        /// bytes 8 and 9; for example, 0x01 0x2C gives 300. Frames with length 10 or less return
        /// 0xFFFF.
        /// </summary>
        public static UInt16 RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {  
            bCtrlStatus = baRxMsgData[7];
            if (baRxMsgData[1] > 10)
                return (UInt16)((baRxMsgData[9] & 0xFF) + (((UInt16)baRxMsgData[8]) << 8));
            else
                return 0xFFFF;
        }



        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            string sFW;
            // Six bytes from index 8 are printed as at least two decimal digits each. For example,
            // 1,2,3,4,5,6 gives "01.02.03-04.05.06", and a byte of 100 or more prints three
            // digits.
            sFW = (baRxMsgData[8] & 0xFF).ToString("00") + "." +
                  (baRxMsgData[9] & 0xFF).ToString("00") + "." +
                  (baRxMsgData[10] & 0xFF).ToString("00") + "-" +
                  (baRxMsgData[11] & 0xFF).ToString("00") + "." +
                  (baRxMsgData[12] & 0xFF).ToString("00") + "." +
                  (baRxMsgData[13] & 0xFF).ToString("00");
            // Byte 7 carries the control status in every reply decoded here.
            bCtrlStatus = baRxMsgData[7];
            return sFW;
        }

        public static UInt16[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Four big-endian words are read from bytes 8–15; for example, bytes 0x00 0x05 at 8–9
            // give word 0 = 5. The frame must be at least 16 bytes long.
            UInt16[] uiI2CStatus = new UInt16[4];
            bCtrlStatus = baRxMsgData[7];

            uiI2CStatus[0] = (UInt16)((baRxMsgData[9] & 0xFF) + (((UInt16)baRxMsgData[8]) << 8));
            uiI2CStatus[1] = (UInt16)((baRxMsgData[11] & 0xFF) + (((UInt16)baRxMsgData[10]) << 8));
            uiI2CStatus[2] = (UInt16)((baRxMsgData[13] & 0xFF) + (((UInt16)baRxMsgData[12]) << 8));
            uiI2CStatus[3] = (UInt16)((baRxMsgData[15] & 0xFF) + (((UInt16)baRxMsgData[14]) << 8));
            return uiI2CStatus;
        }

        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out UInt16 bEepromAddress)
        {
            byte[] baRetVal = null;

            bCtrlStatus = baRxMsgData[7];
            // Frames shorter than 11 bytes return null with address 0.
            if (baRxMsgData.Length >= 11)
            {
                // The data is everything from index 10 except the final byte: a 20-byte frame
                // yields 9 bytes, taken from indices 10 to 18.
                baRetVal = new byte[baRxMsgData.Length - 8 - 2 - 1];
                bEepromAddress = (UInt16)((baRxMsgData[(int)Protocol_LBC.MSG_RX_OFFSETS.RX_EEPROM_OFFSET_MSB] << 8) + (UInt16)(baRxMsgData[(int)Protocol_LBC.MSG_RX_OFFSETS.RX_EEPROM_OFFSET_LSB] & 0xFF));
                Array.Copy(baRxMsgData, 10, baRetVal, 0, baRetVal.Length);
            }
            else
                bEepromAddress = 0;

            return baRetVal;
        }

        public static UInt16 RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            bCalibrPointer = 0;
            bCtrlStatus = baRxMsgData[7];
            // Byte 8 echoes the calibration pointer. The value sits big-endian at 9–10 only when
            // the length byte exceeds 11; otherwise 0xFFFF is returned.
            bCalibrPointer = (byte)(baRxMsgData[8] & 0xFF);
            if (baRxMsgData[1] > 11)
                return (UInt16)((baRxMsgData[10] & 0xFF) + (((UInt16)baRxMsgData[9]) << 8));
            else
                return 0xFFFF;
        }


        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            int i;
            
            // The ring is full when advancing the head would meet the tail. The message is then
            // dropped and false returned, and the caller learns of it only through that return
            // value.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                return false;
            // The bytes are copied into a new array, so the caller may reuse its buffer after this
            // returns.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
            for (i = 0; i < baTxMessageData.Length; i++)
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;
            
            bTxMessageBufHead++;
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
                bTxMessageBufHead = 0;

            return true;
        }

        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            int i;
            
            // Same full test as SendMessage, applied to the second-port ring.
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
                return false;
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];
            for (i = 0; i < baTxMessageData.Length; i++)
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;
            
            bTxMessageBufHead2ndCOM++;
            if (bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE)
                bTxMessageBufHead2ndCOM = 0;

            return true;
        }

        /// <summary>
        /// Discards every pending first-port message by moving the tail to the head. A frame
        /// already being written still goes out, but the write thread will not move the tail back
        /// over this reset.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            byte[] bTxMessageComp;
            UInt16 uiCRLoc = 0;
            int i;

			// Frame layout: start marker, length, destination, sender, reply request, message
			// type, payload from index 6, and a checksum in the last byte.
			bTxMessageComp = new byte[bTxdata.Length + Protocol_LBC.TX_MSG_OVERHEAD];
            bTxMessageComp[0] = Protocol_LBC.TX_START_MARKER;
			// The length byte is MIN_MESSAGE_LENGTH plus the payload length, cast to a byte, so it
			// wraps if the sum exceeds 255.
			bTxMessageComp[1] = (byte) (Protocol_LBC.MIN_MESSAGE_LENGTH + (byte) bTxdata.Length);
            bTxMessageComp[2] = bReceiverAddr;                                  // to addr
            bTxMessageComp[3] = Protocol_LBC.SenderAddress;                   	// from addr
            bTxMessageComp[4] = bReplyRequest;
            bTxMessageComp[5] = (byte)Protocol_LBC.MSG_TYPE.REQUEST_MESSAGE;

            for (i = 0; i < bTxdata.Length; i++)
                bTxMessageComp[6 + i] = bTxdata[i];

            // calculate checksum
            for (i = 0; i < (bTxMessageComp.Length - 1); i++)
                uiCRLoc += bTxMessageComp[i];
            // The checksum is the low byte of the sum of all preceding bytes: a sum of 0x1A3
            // stores 0xA3. A UInt16 wrap cannot change this, since 65536 is a multiple of 256.
            bTxMessageComp[bTxMessageComp.Length - 1] = (byte)(uiCRLoc & 0xFF);

            return bTxMessageComp;
        }

        public static void SendTxData()
        {
            // The thread starts with no reply pending, so the first queued frame can go out at
            // once.
            bRxEnable = false;

            // Comparing against writeThread ends this loop once a newer write thread replaces it.
            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {
                // On timeout the pending reply is given up and the next frame may be sent.
                if ((bMsgReplyTimeOuted == true) && (bRxEnable == true))
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }

                // Frames go out only when no reply is awaited and the timer is idle. The loop
                // spins without sleeping in the meantime.
                if ((bRxEnable == false) && (tmrMsgReplyTimeOut.IsEnabled == false))
                {
                    // The tail is read once so that the write, the log entry and the advance all
                    // refer to the same slot even if ResetTxBuffer runs meanwhile.
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        if (saTxMessageBuf[bSentTail].bWaitReply == true)
                        {
                            // The timer is started before writing, so even an immediate reply
                            // finds it running and can stop it. For example, 20 ms at a 10 ms
                            // interval gives a limit of 2 ticks.
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 20);
                            bRxEnable = true;
                        }
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                        ((Utility)DeviceManager.DevList[(int)deviceList.DevUtils]).AddMessage(false, 
                                                            (byte)(saTxMessageBuf[bSentTail].baTxMessage[(int)Protocol_LBC.MSG_TX_OFFSETS.TX_RX_ADDR_OFFSET] & 0x7F),
                                                            saTxMessageBuf[bSentTail].baTxMessage);
                        lock (oTxTailLock)
                        {
                            // The tail advances only if no reset moved it during the write;
                            // otherwise the reset position is kept.
                            if (bTxMessageBufTail == bSentTail)
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                        }
                    }

                    // The second-port ring is drained one frame per pass, without reply waiting or
                    // locking.
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);
                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                            bTxMessageBufTail2ndCOM = 0;
                    }
                }
            }
        }

        public static void ReadRxData()
        {
            Protocol_LBC.RxMessage RxMessageTemp;
            byte bRxByte;

            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                // All bytes available in the port FIFO are fed one at a time to the frame parser.
                // A true return means a complete frame has been assembled into RxMessageTemp.
                while (COMport.GetFifoByte(out bRxByte)) 
                    if (Protocol_LBC.RxedMessageFrame(bRxByte, out RxMessageTemp) == true)
                    {
                        // Any complete frame ends the wait and stops the timer, whichever device
                        // sent it; the 500 is ignored on the disable path.
                        bRxEnable = false;
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);
                        // No full check is made here. Each stored frame is routed and consumed
                        // straight away, so in this path head and tail meet again after every
                        // frame.
                        RxMessageBuf[bRxMessageBufHead] = RxMessageTemp;

                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                            bRxMessageBufHead = 0;

                        SortRxedMessagesByAddress();
                    }
                // Sleep(0) yields the rest of the time slice between FIFO polls, so the loop keeps
                // polling without blocking.
                Thread.Sleep(0);
            }
        }

        public static void SortRxedMessagesByAddress()
        {
            byte[] baMsgData = null;
            byte bMsgType = 0;
            byte bMsgIndex;

            // sort posted message by addresss
            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                baMsgData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                // Every routed frame is labelled as a reply, whatever type it carried on the wire.
                bMsgType = (byte)Protocol_LBC.MSG_TYPE.RESPONCE_REPLY;

                for (bMsgIndex = (byte)deviceList.Device_1; bMsgIndex < DeviceManager.DevList.Count; bMsgIndex++)  // skip index 0 - Device_Utilities_LBC
                {
                    // Devices in broadcast or search mode receive every frame; the others receive
                    // only frames whose sender address equals their own bDevAddr.
                    if (((Device_LBC)DeviceManager.DevList[bMsgIndex]).bBroadCastEnabled || ((Device_LBC)DeviceManager.DevList[bMsgIndex]).bSearchEnabled)
                        // run search or monitor all power supplies
                        DeviceManager.DevList[bMsgIndex].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bMsgType, baMsgData);
                    else
                        if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[bMsgIndex].bDevAddr)
                            DeviceManager.DevList[bMsgIndex].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bMsgType, baMsgData);
                }
                ((Utility)DeviceManager.DevList[(int)deviceList.DevUtils]).AddMessage(true, 
                                                    RxMessageBuf[bRxMessageBufTail].bSenderAddress, baMsgData);
                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                    bRxMessageBufTail = 0;
            }
        }
        private static void MsgReplyTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable)
            {
                // The timeout in milliseconds is turned into a tick limit. The tick handler fires
                // once the count exceeds it, so 20 ms at 10 ms gives 2 and expires on the third
                // tick, about 30 ms later.
                uiMsgReplyTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else
            {
                // Disabling only acts when the timer is running, which also clears a pending
                // timeout flag.
                if (!enable && tmrMsgReplyTimeOut.IsEnabled)
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;
                }
            }
        }

        private static void tmrMsgReplyTimeOut_Tick(Object sender, EventArgs e)
        {
            uiMsgReplyTimeOutTickCnt++;
            // The count resets to zero when it expires, and MsgReplyTimeout resets it again on
            // each start.
            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
            }
        }
        private static void tmrSerial_Tick(Object sender, EventArgs e)
        {
        }

        public static bool NoMoreMessagesExpected()
        {
            // True only when no reply is awaited, the timer is idle and the first-port ring is
            // empty; the second-port ring is not checked.
            if ((tmrMsgReplyTimeOut.IsEnabled == false) && (bRxEnable == false) && (bTxMessageBufTail == bTxMessageBufHead))
                return true;
            return false;
        }
    }
}
