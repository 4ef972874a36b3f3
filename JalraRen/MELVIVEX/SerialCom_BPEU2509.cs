/*
 * Queues outgoing frames for a serial device bus and dispatches incoming ones, using two
 * background threads and two dispatcher timers. The TxMsg_ methods build a payload, wrap it with
 * CreateCompleteTxMessage into a frame with a checksum, and enqueue it through SendMessage.
 * SendTxData drains that ring buffer, and a second one for another port, onto the COM ports, and
 * holds back the next frame while a reply is awaited. ReadRxData feeds received bytes to the
 * protocol parser, stores each complete frame in the rx ring and hands it to matching devices
 * through SortRxedMessagesByAddress, while the RxMsg_ methods decode fields from a received
 * frame's bytes. EnableSerialCom must run first, since it starts the threads and sets the timer
 * intervals that the timeout helpers divide by.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using JalraRen.MELVIVEX;

namespace JalraRen.MELVIVEX
{
    public static class SerialCom_BPEU2509
    {
        /// <summary>
        /// Worker threads created by EnableSerialCom. Each loop keeps running only while it is the
        /// thread stored here, so replacing them on a later enable makes any older loop exit.
        /// </summary>
        public static Thread readThread, writeThread;

        public static byte[] baDeviceAddressList;
        /// <summary>
        /// Loop flags checked by ReadRxData and SendTxData on every pass. Clearing them lets each
        /// thread return after its current sleep.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;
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
        //
        public static Protocol_BPEU2509.RxMessage[] RxMessageBuf = new Protocol_BPEU2509.RxMessage[40];
        public const byte RX_MSG_BUF_SIZE					= 40;

        public static Protocol_BPEU2509.TxMessage[] saTxMessageBuf = new Protocol_BPEU2509.TxMessage[40];
        public const byte TX_MSG_BUF_SIZE					= 40;

        /// <summary>
        /// Ring indices: head is the next slot to write and tail the next to consume, so head ==
        /// tail means empty. The tx producers treat head + 1 == tail as full, so at most 39 of the
        /// 40 slots hold pending frames.
        /// </summary>
        public static byte bRxMessageBufTail = 0, bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0, bTxMessageBufHead = 0;
        /// <summary>
        /// Guards moves of the tx tail between ResetTxBuffer and the writer thread.
        /// </summary>
        private static readonly object oTxTailLock = new object();

        /// <summary>
        /// Queue for the second COM port. SendTxData drains it one frame per pass and does no reply
        /// handling for it.
        /// </summary>
        public static Protocol_BPEU2509.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_BPEU2509.TxMessage[40];
        public static byte bTxMessageBufTail2ndCOM = 0, bTxMessageBufHead2ndCOM = 0;

        public static bool _bLockThread = true;
        /// <summary>
        /// True while a sent frame is waiting for its reply. SendTxData sends nothing more on the
        /// first port until ReadRxData or the reply timeout clears it.
        /// </summary>
        public static bool bRxEnable = false;

        /// <summary>
        /// Both timers tick every 100 ms once EnableSerialCom has set them up. The counters below
        /// turn a millisecond timeout into a tick count.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer();
        public static DispatcherTimer tmrMsgRxTimeout = new DispatcherTimer();
        private static bool bMsgReplyTimeOuted = false, bMsgRxTimeOuted = false;
        private static ushort uiMsgReplyTimeOutTickCnt = 0, uiMsgReplyTimeOut = 0;
        private static ushort uiMsgRxTimeOutTickCnt = 0, uiMsgRxTimeOut = 0;

        public const bool WAIT_REPLY		= true;
		public const bool NO_REPLY			= false;
		private	const bool TMR_TIMEOUT_EN	= true;
		private const bool TMR_TIMEOUT_DIS	= false;

        /// <summary>
        /// Enabling from the disabled state starts both worker threads and prepares the timers. It
        /// returns false only if either thread flag is still set. Disabling clears the flags and
        /// returns at once without waiting for the threads to end. A call that does not change the
        /// state returns true.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            if (bEnable && !bSerialComEnabled)
            {
                if (!bReadThreadEnable && !bWriteThreadEnable)
                {
                    readThread = new Thread(ReadRxData);
                    writeThread = new Thread(SendTxData);
                    bReadThreadEnable = true;
                    if (readThread.ThreadState != ThreadState.Stopped)
                        readThread.Start();
                    bWriteThreadEnable = true;
                    if (writeThread.ThreadState != ThreadState.Stopped)
                        writeThread.Start();
                    writeThread.Priority = ThreadPriority.Highest;
                    readThread.Priority = ThreadPriority.Highest;
                    bSerialComEnabled = true;

                    // Removing the handler before adding it keeps a re-enable from subscribing it
                    // twice, which would make the tick counter advance twice per interval.
                    tmrMsgRxTimeout.Tick -= tmrMsgRxTimeout_Tick;
                    tmrMsgRxTimeout.Tick += tmrMsgRxTimeout_Tick;
                    tmrMsgRxTimeout.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    // Calling Start and then setting IsEnabled to false leaves the timer
                    // configured but stopped until MsgRxTimeout turns it on.
                    tmrMsgRxTimeout.Start();
                    tmrMsgRxTimeout.IsEnabled = false;

                    tmrMsgReplyTimeOut.Tick -= tmrMsgReplyTimeOut_Tick;
                    tmrMsgReplyTimeOut.Tick += tmrMsgReplyTimeOut_Tick;
                    tmrMsgReplyTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    tmrMsgReplyTimeOut.Start();
                    tmrMsgReplyTimeOut.IsEnabled = false;

                    return true;
                }
                else
                {
                    return false;
                }
            }               
            else if (!bEnable && bSerialComEnabled)
            {
                // The threads are not joined. Each one sees the cleared flag on its next loop
                // check and returns.
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;
                return true;
            }
            else
                return true;
        }


        static winMainWindow _winMain;
        public static winMainWindow winMain
        {
            get { return _winMain;  }
            set { _winMain = value;  }
        }
        public static bool bSerialComEnabled
        {
            get { return _bSerialComEnabled; }
            set { _bSerialComEnabled = value; }
        }
        static bool _bSerialComEnabled = false;
        /// <summary>
        /// Duties above 100 are dropped without sending. Byte 2 holds the duty in its low seven
        /// bits and the direction in bit 7, so 50 reversed gives 0x32 | 0x80 = 0xB2. Byte 3 is the
        /// enable flag. The frame asks for no reply and is queued as NO_REPLY, so the writer does
        /// not wait after it.
        /// </summary>
        public static void TxMsg_SetPwmDuty(byte bDevAddr, ushort uiDuty, bool bReverseDirection, bool bEnable)
        {
            byte[] baTxMsg = new byte[0];
            byte[] baData = new byte[0];

            if (uiDuty > 100) return;
            baData = new byte[Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_PWM_DUTY]
                .bWriteArgsLengthInBytes + 2];

            baData[0] = Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_PWM_DUTY].bChannel_code;
            // Write payloads put 0x80 in byte 1 after the channel code, and read payloads put 0x00
            // there.
            baData[1] = 0x80;
            baData[2] = (byte)((uiDuty & 0x7F) | Convert.ToByte(bReverseDirection) << 7);
            baData[3] = Convert.ToByte(bEnable);

            baTxMsg = CreateCompleteTxMessage(bDevAddr, baData, 0);
            SendMessage(baTxMsg, NO_REPLY);
           
        }

        /// <summary>
        /// Sends bDebugWord on the second write-config channel after a fixed 0xA5 byte. No reply is
        /// requested and none is awaited.
        /// </summary>
        public static void TxMsg_SetDebugWord(byte bDevAddr, byte bDebugWord)
        {
            byte[] baTxMsg = new byte[0];
            byte[] baData = new byte[0];
            baData = new byte[Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_CONFIG_WORD_WR2]
                .bWriteArgsLengthInBytes + 2];

            baData[0] = Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_CONFIG_WORD_WR2].bChannel_code;
            baData[1] = 0x80;
            baData[2] = 0xA5;
            baData[3] = bDebugWord;

            baTxMsg = CreateCompleteTxMessage(bDevAddr, baData, 0);
            SendMessage(baTxMsg, NO_REPLY);
        }

        public static void TxMsg_SetOutputVoltage(byte bDevAddr, ushort uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            ushort uiVout;
            if (bOutEnabled)
                uiVout = 4;
            else
                uiVout = 0;
            if (bClearErrors)
                uiVout |= 1;
            if (bSaveToEeprom)
                uiVout |= 16;
            
        }

        /// <summary>
        /// Sends a 16-bit value big-endian on the debug word channel and waits for the reply, so
        /// 0x1234 goes out as 0x12, 0x34. A value of 0xFFFF is sent as two zero bytes instead. The
        /// decoded reply arrives through ReadRxData rather than through the return value.
        /// </summary>
        public static ushort[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, ushort uiData)
        {
            byte[] baData = new byte[Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_DEBUG_WORD].bWriteArgsLengthInBytes + 2];
            byte[] baTxMsg = new byte[0];

            // copy the first argument byte
            baData[0] = Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_DEBUG_WORD].bChannel_code;
            baData[1] = 0x80;
            // copy the second argument byte
            if (uiData != 0xFFFF)
            {
                baData[2] = (byte)(uiData >> 8);
                baData[3] = (byte)(uiData & 0xFF);
            }
            else
            {
                baData[2] = 0;
                baData[3] = 0;
            }
            // create the complete message including CRC byte
            baTxMsg  = CreateCompleteTxMessage(bReceiverAddress, baData, 1);
            SendMessage(baTxMsg, WAIT_REPLY);
            return null;
        }

        /// <summary>
        /// Payload layout: channel code, 0x80, the low byte of uiBootControl, the packet number
        /// big-endian, the packet bytes, then a CRC8 over everything before it. For example, packet
        /// number 0x0102 with data d0, d1 gives code, 0x80, ctrl, 0x01, 0x02, d0, d1, crc. The
        /// frame requests a reply and is queued as WAIT_REPLY.
        /// </summary>
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, bool bWaitReply) 
        {
            byte[] baData = new byte[Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_BOOTLOADER].bWriteArgsLengthInBytes + baPacketData.Length + 1];
            byte[] baTxMsg = new byte[0];

            // copy the first argument byte
            baData[0] = Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_BOOTLOADER].bChannel_code;
            baData[1] = 0x80;

            // copy the rest of arguments
            baData[2] = (byte)uiBootControl;
            baData[3] = (byte)(uiPacketNumber >> 8);
            baData[4] = (byte)(uiPacketNumber & 0xFF);
            // copy the third argument byte
            for (int i = 0; i < baPacketData.Length; i++)
            {
                baData[5 + i] = baPacketData[i];
            }

            // This inner CRC8 is separate from the additive checksum that CreateCompleteTxMessage
            // appends to the whole frame.
            baData[5 + baPacketData.Length] = (byte)Protocol_BPEU2509.CRC8(baData, baData.Length - 1);
            

            // create the complete message including CRC byte
            baTxMsg = CreateCompleteTxMessage(bReceiverAddress, baData, 1);
			SendMessage(baTxMsg, WAIT_REPLY);


            return true;
        }

        /// <summary>
        /// bChannelID indexes saChannels directly, so it must be a valid index. The payload carries
        /// only the channel code and the read marker, and the remaining read-argument bytes stay
        /// zero. The reply-request byte is 1 and the frame is queued as waiting, so the writer
        /// holds further frames until the answer arrives or the timeout fires.
        /// </summary>
        public static ushort[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData)
        {
            byte[] baData = new byte[Protocol_BPEU2509.saChannels[(int)bChannelID].bReadArgsLengthInBytes + 2];
            byte[] baTxMsg = new byte[0];

            // copy the first argument byte
            baData[0] = Protocol_BPEU2509.saChannels[(int)bChannelID].bChannel_code;
            baData[1] = 0x00;

            // create the complete message including CRC byte
            baTxMsg = CreateCompleteTxMessage(bReceiverAddress, baData, 1);

            // send prepared message
            SendMessage(baTxMsg, WAIT_REPLY);    

            return null;
        }

        /// <summary>
        /// Copies exactly the channel's write-argument length from bData, so bData must be at least
        /// that long, and any extra bytes are ignored. The frame's reply-request byte comes from
        /// bResponseRequest, while the queue entry is marked WAIT_REPLY whatever that value is.
        /// </summary>
        public static ushort[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            byte[] baData = new byte[Protocol_BPEU2509.saChannels[(int)bChannelID].bWriteArgsLengthInBytes + 2];
            byte[] baTxMsg = new byte[0];

            // copy the first argument byte
            baData[0] = Protocol_BPEU2509.saChannels[(int)bChannelID].bChannel_code;
            baData[1] = 0x80;

            // copy the rest of arguments
            if (Protocol_BPEU2509.saChannels[(int)bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int x = 0; x < Protocol_BPEU2509.saChannels[(int)bChannelID].bWriteArgsLengthInBytes; x++)
                {
                    baData[2 + x] = bData[x];
                }
            }

            // create the complete message including CRC byte
            baTxMsg = CreateCompleteTxMessage(bReceiverAddress, baData, bResponseRequest);
            SendMessage(baTxMsg, WAIT_REPLY);
            
            return null;
        }


        /// <summary>
        /// Payload: channel code for the customer or non-customer area, 0x80, two pointer bytes,
        /// then the data bytes starting at index 4. The array adds the channel's write-argument
        /// length plus 2 to the data length. The frame's reply-request byte is 0, but it is queued
        /// as WAIT_REPLY.
        /// </summary>
        public static ushort[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength,
            byte[] baEepromData, bool bCustomerOnly)
        {
            byte[] baData = new byte[baEepromData.Length + Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_EEPROM_CUST]
                .bWriteArgsLengthInBytes + 2];

            byte[] baTxMsg = new byte[0];

            // copy the first argument byte
            if (bCustomerOnly)
            {
                if (baEepromData.Length != 0)
                {
                    baData[0] = Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_EEPROM_CUST].bChannel_code;
                }
            }
            else
            {
                if (baEepromData.Length != 0)
                {
                    baData[0] = Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_EEPROM_N_CUST].bChannel_code;
                }
            }
            baData[1] = 0x80;
            baData[2] = (byte)(bDataPointer >> 8);
            baData[3] = (byte)(bDataPointer & 0xFF);


            // copy the third argument byte
            for (int i = 0; i < baEepromData.Length; i++)
            {
                baData[4 + i] = baEepromData[i];
            }

            // create the complete message including CRC byte
            baTxMsg = CreateCompleteTxMessage(bReceiverAddress, baData, 0);
			SendMessage(baTxMsg, WAIT_REPLY);
           
            return null;
        }

        /// <summary>
        /// Requests uiLength bytes at the pointer from the customer or non-customer area. Only the
        /// low byte of uiLength is sent, so 300 goes out as 44.
        /// </summary>
        public static ushort[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, bool bCustomerOnly)
        {
            byte[] baData = new byte[Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_EEPROM_CUST]
                .bReadArgsLengthInBytes + 2];
            byte[] baTxMsg = new byte[0];

            // copy the first argument byte
            if (bCustomerOnly)
            {
                baData[0] = Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_EEPROM_CUST].bChannel_code;
            }
            else
            {
                baData[0] = Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_EEPROM_N_CUST].bChannel_code;
            }
            baData[1] = 0x00;
            baData[2] = (byte)(bDataPointer >> 8);
            baData[3] = (byte)(bDataPointer & 0xFF);
            baData[4] = (byte)uiLength;

            
            
            // create the complete message including CRC byte
            baTxMsg = CreateCompleteTxMessage(bReceiverAddress, baData, 1);
			SendMessage(baTxMsg, WAIT_REPLY);
            return null;
        }

        /// <summary>
        /// Requests the calibration value at bCalibPointer, placed in byte 2, and waits for the
        /// reply, which arrives through ReadRxData.
        /// </summary>
        public static ushort[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] baData = new byte[Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_EEPROM_CAL]
                .bReadArgsLengthInBytes + 2];
            byte[] baTxMsg = new byte[0];

            // copy the first argument byte
            baData[0] = Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_EEPROM_CAL].bChannel_code;
            baData[1] = 0x00;
            baData[2] = (byte)bCalibPointer;

            // create the complete message including CRC byte
            baTxMsg = CreateCompleteTxMessage(bReceiverAddress, baData, 1);
			SendMessage(baTxMsg, WAIT_REPLY);
            return null;
        }

        /// <summary>
        /// Writes uiData big-endian at bCalibPointer, so 0x01F4 (500) goes out as 0x01, 0xF4. No
        /// reply is requested and none is awaited.
        /// </summary>
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] baData = new byte[Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_EEPROM_CAL]
                .bWriteArgsLengthInBytes + 2];
            byte[] baTxMsg = new byte[0];

            // copy the first argument byte
            baData[0] = Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_EEPROM_CAL].bChannel_code;
            baData[1] = 0x80;
            baData[2] = (byte)bCalibPointer;
            baData[3] = (byte)(uiData >> 8);
            baData[4] = (byte)(uiData & 0xFF);

            // create the complete message including CRC byte
            baTxMsg = CreateCompleteTxMessage(bReceiverAddress, baData, 0);
			SendMessage(baTxMsg, NO_REPLY);
            return true;
        }

        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Byte 7 of a received frame is read as the control status in every RxMsg_ decoder
            // here.
            bCtrlStatus = baRxMsgData[7];

            // Byte 1 is the frame length. A length above 10 means the two value bytes come
            // before the checksum.
            if (baRxMsgData[1] > 10)
            {
                // process received data bytes
                ushort uiData = (ushort)(((ushort)((ushort)baRxMsgData[9] & 0x00FF)) |
                    (ushort)(baRxMsgData[8] << 8));
                // The value is big-endian, so bytes 0x03, 0xE8 give 1000.
                return uiData;
            }
            else
            {
                return 0xFFFF;
            }
        }

        /// <summary>
        /// Builds three version groups from bytes 8-10, 11-13 and 14-16. Each group is written as
        /// two-digit fields joined by dots, and the groups are joined by '-', so bytes 1, 2, 3 give
        /// "01.02.03". A group whose first two bytes are 0x2C, 0xAA (0x04, 0xAA for the third
        /// group) becomes "NA" instead. The &amp; 0x00FF masks leave each byte's value unchanged.
        /// </summary>
        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            string UTC_VersionString;

            if (((baRxMsgData[8] & 0x00FF) == 0x2C) && ((baRxMsgData[9] & 0x00FF) == 0xAA))
            {
                UTC_VersionString = "NA-";
            }
            else
            {
                UTC_VersionString = (baRxMsgData[8] & 0x00FF).ToString("00") + "." +
                    (baRxMsgData[9] & 0x00FF).ToString("00") + "." + (baRxMsgData[10] & 0x00FF).ToString("00") + "-";
            }

            if (((baRxMsgData[11] & 0x00FF) == 0x2C) && ((baRxMsgData[12] & 0x00FF) == 0xAA))
            {
                UTC_VersionString += "NA-";
            }
            else
            {
                UTC_VersionString += (baRxMsgData[11] & 0x00FF).ToString("00") + "." + (baRxMsgData[12] & 0x00FF).ToString("00")
                    + "." + (baRxMsgData[13] & 0x00FF).ToString("00") + "-";
            }

            if (((baRxMsgData[14] & 0x00FF) == 0x04) && ((baRxMsgData[15] & 0x00FF) == 0xAA))
            {
                UTC_VersionString += "NA";
            }
            else
            {
                UTC_VersionString += (baRxMsgData[14] & 0x00FF).ToString("00") + "." + (baRxMsgData[15] & 0x00FF).ToString("00")
                    + "." + (baRxMsgData[16] & 0x00FF).ToString("00");
            }

            bCtrlStatus = baRxMsgData[7];
            return UTC_VersionString;
        }

        /// <summary>
        /// Decodes four big-endian words from bytes 8 to 15. The frame must be at least 16 bytes
        /// long or the indexing throws.
        /// </summary>
        public static ushort[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {

            ushort[] uiaValue = new ushort[4];

            bCtrlStatus = baRxMsgData[7];

            // process received data bytes
            uiaValue[0] = (ushort)(((ushort)((ushort)baRxMsgData[9] & 0x00FF)) | (ushort)(baRxMsgData[8] << 8));
            uiaValue[1] = (ushort)(((ushort)((ushort)baRxMsgData[11] & 0x00FF)) | (ushort)(baRxMsgData[10] << 8));
            uiaValue[2] = (ushort)(((ushort)((ushort)baRxMsgData[13] & 0x00FF)) | (ushort)(baRxMsgData[12] << 8));
            uiaValue[3] = (ushort)(((ushort)((ushort)baRxMsgData[15] & 0x00FF)) | (ushort)(baRxMsgData[14] << 8));

            return uiaValue;
        }

        /// <summary>
        /// For frames of 11 bytes or more, reads the address big-endian from bytes 8 and 9 and
        /// copies Length - 11 bytes starting at index 10, which leaves out the final byte. For
        /// example, a 15-byte frame yields bytes 10 to 13. An 11-byte frame yields an empty array,
        /// and a shorter one returns null with address 0.
        /// </summary>
        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out ushort bEepromAddress)
        {
            byte[] baData = null;
            bCtrlStatus = baRxMsgData[7];

            if (baRxMsgData.Length >= 7 + 4)            
            {
                baData = new byte[baRxMsgData.Length - 7 - 3 - 1]; 
                bEepromAddress = (ushort)((baRxMsgData[8] << 8) + (ushort)(baRxMsgData[9] & 0x00FF)); 
                // copy the received data bytes
                Array.Copy(baRxMsgData, 10, baData, 0, baData.Length);
            }
            else
            {
                bEepromAddress = 0;
            }
            return baData;
        }

        /// <summary>
        /// Returns the big-endian value in bytes 9 and 10 when the length byte exceeds 11, and
        /// 0xFFFF otherwise. The pointer taken from byte 8 is returned in both cases.
        /// </summary>
        public static ushort RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            ushort uiData = 0;
            bCalibrPointer = 0;
            bCtrlStatus = baRxMsgData[7];
            bCalibrPointer = (byte)(baRxMsgData[8] & 0x00FF);
            if (baRxMsgData[1] > 11)     
            {
                // process received data bytes
                uiData = (ushort)(((ushort)((ushort)baRxMsgData[10] & 0x00FF)) | (ushort)(baRxMsgData[9] << 8));
                return uiData;
            }
            else
            {
                return 0xFFFF;
            }
        }

        /// <summary>
        /// Copies as many bytes as the read-only config channel's read-argument length, starting at
        /// index 8 right after the status byte.
        /// </summary>
        public static byte[] RxMsg_ReadConfigWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            byte[] uiData = new byte[Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_CONFIG_WORD_RO]
                .bReadArgsLengthInBytes];
            bCtrlStatus = baRxMsgData[7];

            // process received data bytes
            for (int i = 0; i < Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_CONFIG_WORD_RO].bReadArgsLengthInBytes; i++)
            {
                uiData[i] = (byte)baRxMsgData[7 + 1 + i];
            }
            
            return uiData;
        }

        /// <summary>
        /// Same copy as RxMsg_ReadConfigWordValue, but the length comes from the second read-only
        /// config channel.
        /// </summary>
        public static byte[] RxMsg_ReadConfigWord2Value(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            byte[] uiData = new byte[Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_CONFIG_WORD_RO2]
                .bReadArgsLengthInBytes];
            bCtrlStatus = baRxMsgData[7];

            // process received data bytes
            for (int i = 0; i < Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eArgNames.ARG_CONFIG_WORD_RO2].bReadArgsLengthInBytes; i++)
            {
                uiData[i] = (byte)baRxMsgData[7 + 1 + i];
            }

            return uiData;
        }

        /// <summary>
        /// Returns false without queuing when the ring is full, that is, when advancing head would
        /// reach tail. The bytes are copied into a new array, so the caller may reuse its buffer.
        /// Head moves only after the slot is filled, because the writer treats head != tail as a
        /// ready frame.
        /// </summary>
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
            {
                return false;
            }
            // copy the bytes to tx buffer
            saTxMessageBuf[bTxMessageBufHead].baTxMessage  = new byte[baTxMessageData.Length];
            
            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            }

            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;

            // increase the head
            bTxMessageBufHead++;
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead = 0;
            }

            return true;
        }

        /// <summary>
        /// Same queueing rules as SendMessage, applied to the second port's ring. The bWaitReply
        /// flag is stored, but SendTxData does not read it for this ring.
        /// </summary>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
            {
                return false;
            }
            // copy the bytes to tx buffer
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];

            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];
            }

            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;
            // increase the head
            bTxMessageBufHead2ndCOM++;
            if (bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead2ndCOM = 0;
            }
            return true;
        }

        /// <summary>
        /// Drops every pending tx frame by moving tail up to head under the lock. A frame the
        /// writer is sending at that moment still goes out, and the writer then leaves the tail
        /// where this method put it.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        /// <summary>
        /// Frame layout: 0xFF, total length, receiver, sender, reply request, priority 0x01, the
        /// payload, then a checksum equal to the low byte of the sum of all previous bytes. For a
        /// 4-byte payload the frame is 11 bytes and byte 1 is 11. The sum is kept in a ushort and
        /// only its low byte is used, so wrapping past 65535 does not change the checksum.
        /// </summary>
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            byte[] baTxDataFrame = new byte[bTxdata.Length + 6 + 1];
            ushort i = 0;
            baTxDataFrame[0] = 0xFF;
            baTxDataFrame[1] = (byte)(7 + (byte)bTxdata.Length);
            baTxDataFrame[2] = bReceiverAddr;
            baTxDataFrame[3] = Protocol_BPEU2509.SenderAddress;
            baTxDataFrame[4] = bReplyRequest;
            baTxDataFrame[5] = 0x01;      // Message priority
            for (int x = 0; x < bTxdata.Length; x++)
            {
                baTxDataFrame[6 + x] = bTxdata[x];
            }
            for (int x = 0; x < baTxDataFrame.Length - 1; x++)
            {
                i += baTxDataFrame[x];
            }

            baTxDataFrame[baTxDataFrame.Length - 1] = (byte)(i & 0xFF);

            return baTxDataFrame;
        }

        /// <summary>
        /// Writes the messages to the COM port 
        /// Message is taken from the tx buffer
        /// </summary>
        public static void SendTxData()
        {
            // Starts with no reply pending so that the first queued frame can go out.
            bRxEnable = false;

            // The loop ends when the flag is cleared or when EnableSerialCom has replaced
            // writeThread with a newer thread.
            while (bWriteThreadEnable && Thread.CurrentThread == writeThread)
            {
                // if msg response takes too long, clear rx flag
                // so the program will not get stuck
                if (bMsgReplyTimeOuted && bRxEnable)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }

                // A frame is sent only when no reply is pending and the reply timer is stopped, so
                // frames that wait for replies go out one at a time.
                if (!bRxEnable && !tmrMsgReplyTimeOut.IsEnabled) 
                {
                    // Works on a snapshot of the tail, so a ResetTxBuffer that runs during the
                    // send can be detected before the tail is advanced.
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        if (saTxMessageBuf[bSentTail].bWaitReply)
                        {
                            // 20 ms divided by the 100 ms interval gives a limit of 0 ticks, so
                            // the timeout fires on the first tick, about 100 ms after the send.
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 20);
                            bRxEnable = true;
                        }

                        // send the packet over COM port
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length,
                            saTxMessageBuf[bSentTail].baTxMessage);

                        // Log the Tx message
                        ((Utility)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 127),
                            saTxMessageBuf[bSentTail].baTxMessage); 

                        // The tail moves on only if ResetTxBuffer has not moved it meanwhile.
                        lock (oTxTailLock)
                        {
                            if (bTxMessageBufTail == bSentTail)
                            {
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                            }
                        }

                        // Toggles an activity flag for every frame sent on the first port.
                        COMport.ComBinding.bComActivity = !COMport.ComBinding.bComActivity; 
                    }

                    // write bytes to the second COM port if there are any
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length,
                            saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);
                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                        {
                            bTxMessageBufTail2ndCOM = 0;
                        }
                    }
                    // After a sending pass the loop sleeps 8 ms plus the 2 ms below. While a reply
                    // is pending it only polls every 2 ms.
                    Thread.Sleep(8);
                }
                Thread.Sleep(2);
            }
        }



        /// <summary>
        /// Read the bytes from the queue
        /// and parses the message
        /// </summary>
        public static void ReadRxData()
        {
            byte bData = 0;

            // Same exit rules as SendTxData: the flag is cleared or the thread has been replaced.
            while (bReadThreadEnable && Thread.CurrentThread == readThread)
            {
                // Drains every byte currently in the FIFO before sleeping for 1 ms.
                while (COMport.GetFifoByte(out bData))
                {
                   
                    // Each byte restarts the 200 ms frame timeout, which is a limit of 2 ticks, so
                    // it fires on the third tick, about 300 ms later. The tick handler then resets
                    // the parser and drops the partial frame.
                    MsgRxTimeout(TMR_TIMEOUT_EN, 200);
                    Protocol_BPEU2509.RxMessage rxMessage;
                    if (Protocol_BPEU2509.RxedMessageFrame(bData, out rxMessage))
                    {
                        // A complete frame ends any pending wait, so SendTxData may send the next
                        // frame. The 500 passed here is ignored when disabling.
                        bRxEnable = false;
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);

                        // Each stored frame is dispatched right afterwards by
                        // SortRxedMessagesByAddress, which takes one entry per call.
                        RxMessageBuf[bRxMessageBufHead] = rxMessage;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                            bRxMessageBufHead = 0;
                        MsgRxTimeout(TMR_TIMEOUT_DIS, 200);

                        SortRxedMessagesByAddress();
                    }
                
                }
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Takes the oldest rx entry and hands it to each device, from index 1 on, whose address
        /// equals the sender and that does not have broadcast enabled. It then logs the entry
        /// through the Utility at index 0 and advances the tail. Index 0 is the logger and is never
        /// matched. Does nothing when the ring is empty.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte bReplyRequest = 0;
            byte[] baRxMessage = null;

            // There are still messages to sort
            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                baRxMessage = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                // Every dispatched frame is given a reply-request value of 1.
                bReplyRequest = 1;  //ADD_MSG_REPLY_REQUEST
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    if (((Device_BPEU2509)DeviceManager.DevList[i]).bBroadCastEnabled)
                        continue;
                    if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr)
                    {
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress,
                            bReplyRequest, baRxMessage);             
                    }
                }
                //Log the RX message
                ((Utility)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, 
                    baRxMessage);
                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                    bRxMessageBufTail = 0;
            }
        }

         //*****************************************************************
        private static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            // Enabling turns milliseconds into a tick limit by integer division by the timer
            // interval, so 500 ms gives 5 and anything below 100 gives 0. The interval must
            // already be set by EnableSerialCom because it is the divisor. The counter and the
            // timed-out flag restart. Disabling clears the flag only if the timer was running.
            if (enable)
            {
                uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else if (!enable)
            {
                if (tmrMsgReplyTimeOut.IsEnabled)
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;
                }
            }
        }

        /// <summary>
        /// Runs on the dispatcher of the thread that created the timers, every 100 ms while
        /// enabled. Once the count exceeds the limit it stops the timer, marks the reply as timed
        /// out, clears bRxEnable so the writer can move on, and reinitialises the COM FIFO through
        /// InitFifo.
        /// </summary>
        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {
            uiMsgReplyTimeOutTickCnt++;
            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
                bRxEnable = false;
                COMport.InitFifo();
            }
        }

        //*****************************************************************
        private static void MsgRxTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            // Same conversion as MsgReplyTimeout: 200 ms divided by the 100 ms interval gives a
            // limit of 2.
            if (enable)
            {
                uiMsgRxTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgRxTimeout.Interval.Milliseconds));
                bMsgRxTimeOuted = false;
                uiMsgRxTimeOutTickCnt = 0;
                tmrMsgRxTimeout.IsEnabled = true;
            }
            else if (!enable)
            {
                if (tmrMsgRxTimeout.IsEnabled)
                {
                    tmrMsgRxTimeout.IsEnabled = false;
                    bMsgRxTimeOuted = false;
                }
            }
        }

        /// <summary>
        /// After more ticks than the limit with no new byte, resets the protocol frame parser so
        /// that the next byte starts a new frame.
        /// </summary>
        private static void tmrMsgRxTimeout_Tick(object sender, EventArgs e)
        {
            uiMsgRxTimeOutTickCnt++;
            if (uiMsgRxTimeOutTickCnt > uiMsgRxTimeOut)
            {
                tmrMsgRxTimeout.IsEnabled = false;
                uiMsgRxTimeOutTickCnt = 0;
                bMsgRxTimeOuted = true;
                Protocol_BPEU2509.ResetRxedMessageFrame();
            }
        }
    }
}
