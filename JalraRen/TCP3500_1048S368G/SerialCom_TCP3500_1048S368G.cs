/*
 * Moves binary command frames between this program and addressed power-supply units over a primary
 * and a second serial port. The TxMsg_ methods pack a payload. CreateCompleteTxMessage wraps it
 * with a command code, a word count, optional byte swapping and a CRC. SendMessage or
 * SendMessage2ndCOM then copies the frame into a 40-slot ring buffer. A write thread drains both
 * queues and holds back further primary sends while a reply is awaited, until a frame arrives or a
 * dispatcher-timer timeout fires. A read thread turns incoming words into frames and hands each
 * one to the matching devices and to the log object at device index 0.
 */
namespace JalraRen.TCP3500_1048S368G
{
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    public static class SerialCom_TCP3500_1048S368G
    {
        /// <summary>
        /// Each thread loop keeps running only while its own thread is the one stored here, so
        /// replacing a reference ends an older loop after its current pass.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;

        public static byte[] baDeviceAddressList;
        /// <summary>
        /// Ring buffer sizes. A queue counts as full when head plus one equals tail modulo 40, so
        /// at most 39 messages can wait.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;
        public static Protocol_TCP3500_1048S368G.RxMessage[] RxMessageBuf = new Protocol_TCP3500_1048S368G.RxMessage[RX_MSG_BUF_SIZE];
        public static Protocol_TCP3500_1048S368G.TxMessage[] saTxMessageBuf = new Protocol_TCP3500_1048S368G.TxMessage[TX_MSG_BUF_SIZE];
        /// <summary>
        /// Head is the slot the next message goes into and tail is the oldest unconsumed one; head
        /// equal to tail means the queue is empty.
        /// </summary>
        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Queue for the second port. Its messages never wait for a reply and are sent one per
        /// write-thread pass, alongside the primary queue.
        /// </summary>
        public static Protocol_TCP3500_1048S368G.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TCP3500_1048S368G.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;
        public static bool _bLockThread = true;
        /// <summary>
        /// Serialises ResetTxBuffer with the write thread's tail advance, so a reset made mid-send
        /// is not overwritten.
        /// </summary>
        private static readonly object oTxTailLock = new object();
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;
        /// <summary>
        /// Set when a message that expects a reply is sent. Cleared when any frame is received or
        /// after the reply timeout. While it is true the write thread sends nothing from either
        /// queue.
        /// </summary>
        public static bool bRxEnable = false;
        /// <summary>
        /// Ticks every 10 ms on the application's dispatcher thread, so timeouts only count while
        /// that dispatcher is processing messages.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 10), DispatcherPriority.Normal, tmrMsgReplyTimeOut_Tick, Application.Current.Dispatcher);        
        public static DispatcherTimer tmrSerial = new DispatcherTimer();
        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;
        /// <summary>
        /// Set by the timer tick on the dispatcher thread and consumed by the write thread, which
        /// then clears bRxEnable.
        /// </summary>
        private static bool bMsgReplyTimeOuted = false;
        /// <summary>
        /// Ticks counted since the timeout started, and the tick limit computed by MsgReplyTimeout.
        /// </summary>
        private static ushort uiMsgReplyTimeOutTickCnt = 0;
        private static ushort uiMsgReplyTimeOut = 0;

        private static winMainWindow _winMain;
        private static bool _bSerialComEnabled = false;

        /// <summary>
        /// Command codes placed in the first frame byte. Each SEND_ code is one above its GET_
        /// code, and SortRxedMessagesByAddress switches on the SEND_ and BLD_REPLY codes.
        /// </summary>
        public const byte CMD_CODE_SET_VOUT = 0x81;
        public const byte CMD_CODE_GET_VOUT = 130;
        public const byte CMD_CODE_GET_CHANNEL_VAL = 0x83;
        public const byte CMD_CODE_SEND_CHANNEL_VAL = 0x84;
        public const byte CMD_CODE_BLD_WRITE = 240;
        public const byte CMD_CODE_BLD_REPLY = 0xf1;
        public const byte CMD_CODE_GET_STATUS_WORD = 0xe0;
        public const byte CMD_CODE_SEND_STATUS_WORD = 0xe1;
        public const byte CMD_CODE_GET_CALIBRATION_DATA = 0xe4;
        public const byte CMD_CODE_SEND_CALIBRATION_DATA = 0xe5;
        public const byte CMD_CODE_GET_EEPROM_DATA_INTERNAL = 0xe8;
        public const byte CMD_CODE_SEND_EEPROM_DATA_INTERNAL = 0xe9;
        public const byte CMD_CODE_GET_EEPROM_DATA_CUSTOMER = 230;
        public const byte CMD_CODE_SEND_EEPROM_DATA_CUSTOMER = 0xe7;

        /// <summary>
        /// Bits of the control word built by TxMsg_SetOutputVoltage. Standby is simply none of the
        /// other bits set.
        /// </summary>
        public const byte GLOBAL_CONTROL_SET_STANDBY = 0;
        public const byte GLOBAL_CONTROL_OUT_ENABLED = 4;
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = 1;
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = 0x10;
        public const ushort CHN_VOUT_UNITS_EXP = 1000;
        public const ushort CHN_VINT_UNITS_EXP = 1000;
        public const ushort CHN_IOUT_UNITS_EXP = 100;

        /// <summary>
        /// Indexed by eCmdID. Each row gives the id, the command code and the fixed payload length
        /// in 16-bit words, which the builders double to size their byte arrays. Rows 5 and 6 share
        /// code 0xf1 with different lengths.
        /// </summary>
        public static sCommand[] saCmds = new sCommand[] { 
        new sCommand(0, 0x81, 2, 0xff, 0xff), new sCommand(1, 130, 2, 0xff, 0xff), new sCommand(2, 0x83, 3, 0xff, 0xff), new sCommand(3, 0x84, 3, 0xff, 0xff), new sCommand(4, 240, 3, 0xff, 0xff), new sCommand(5, 0xf1, 4, 0xff, 0xff), new sCommand(6, 0xf1, 3, 0xff, 0xff), new sCommand(7, 0xe0, 2, 0xff, 0xff), 
        new sCommand(8, 0xe1, 6, 0xff, 0xff), new sCommand(9, 0xe4, 3, 0xff, 0xff), new sCommand(10, 0xe5, 3, 0xff, 0xff), new sCommand(11, 230, 2, 0xff, 0xff), new sCommand(12, 0xe7, 6, 0xff, 0xff), new sCommand(13, 0xe8, 2, 0xff, 0xff), new sCommand(14, 0xe9, 6, 0xff, 0xff)
     };

        public static bool bReadThreadEnable
        {
            get => _bReadThreadEnable;
            set => _bReadThreadEnable = value;
        }

        public static bool bWriteThreadEnable
        {
            get => _bWriteThreadEnable;
            set => _bWriteThreadEnable = value;
        }

        public static bool bSerialComEnabled
        {
            get => _bSerialComEnabled;
            set => _bSerialComEnabled = value;
        }

        public static winMainWindow winMain
        {
            get => _winMain;
            set => _winMain = value;
        }

        /// <summary>
        /// Enabling while already enabled, or disabling while disabled, changes nothing, and every
        /// path returns true. Each enable creates fresh threads. Because the loops compare
        /// themselves with readThread and writeThread, a thread left over from an earlier enable
        /// stops once it has been replaced. Priorities are raised after the threads have started.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            if (bEnable && !bSerialComEnabled)
            {
                readThread = new Thread(ReadRxData);
                writeThread = new Thread(SendTxData);
                bReadThreadEnable = true;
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
                // Disabling clears the flags, which ends both thread loops, and the reply timer.
                bSerialComEnabled = false;
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                tmrMsgReplyTimeOut.IsEnabled = false;
                tmrMsgReplyTimeOut.Stop();
                return true;
            }
            return true;
        }

        /// <summary>
        /// Builds a SET_VOUT frame from a 16-bit control word and the voltage value, then queues it
        /// on the chosen port.
        /// </summary>
        public static void TxMsg_SetOutputVoltage(ushort uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            byte[] bTxdata = new byte[saCmds[0x00].bLengthInWords * 2];
            ushort num;
            byte[] baTxMessage = new byte[0];
            if (bOutEnabled)
            {
                num = 4;
            }
            else
            {
                num = 0;
            }
            if (bClearErrors)
            {
                num = (ushort)(num | 1);
            }
            if (bSaveToEeprom)
            {
                num = (ushort)(num | 0x10);
            }
            // The control word goes first and the voltage second, each high byte first. For
            // example, output enabled with errors cleared and a voltage of 48000 gives 00 05 BB
            // 80.
            bTxdata[0] = (byte)(num >> 8);
            bTxdata[1] = (byte)(num & 0xff);
            bTxdata[2] = (byte)(uiVoltage >> 8);
            bTxdata[3] = (byte)(uiVoltage & 0xff);
            baTxMessage = CreateCompleteTxMessage(saCmds[0x00], bTxdata);
            // Neither queue waits for a reply to this command.
            if (!bSendOver2ndCOM)
            {
                SendMessage(baTxMessage, false);
            }
            else
            {
                SendMessage2ndCOM(baTxMessage, false);
            }
        }

        /// <summary>
        /// Queues a GET_STATUS_WORD frame that waits for a reply. The answer arrives through the
        /// read thread as a device event, not as the return value, which is always null.
        /// </summary>
        public static ushort[] TxMsg_GetStatusWord(byte bReceiverAddress, ushort uiData)
        {
            byte[] bTxdata = new byte[saCmds[7].bLengthInWords * 2];
            // 0xffff means "read only": the address goes out with its top bit clear and zero data.
            // Any other value sets the top bit and sends that value.
            if (uiData != 0xffff)
            {
                bTxdata[0] = (byte)((bReceiverAddress & 0x7f) | 0x80);
                bTxdata[1] = 0;
                bTxdata[2] = (byte)(uiData >> 8);
                bTxdata[3] = (byte)(uiData & 0xff);
            }
            else
            {
                bTxdata[0] = (byte)(bReceiverAddress & 0x7f);
                bTxdata[1] = 0;
                bTxdata[2] = 0;
                bTxdata[3] = 0;
            }

            SendMessage(CreateCompleteTxMessage(saCmds[7], bTxdata), true);
            return null;
        }

        /// <summary>
        /// Queues one bootloader packet: the address with its top bit set, a zero byte, the boot
        /// control word, the packet number, then the packet bytes. Always returns true, even if the
        /// queue was full.
        /// </summary>
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // Six header bytes plus the packet, plus one zero pad byte when the packet length is
            // odd, so the word count comes out whole. For example, a 5-byte packet gives 6 + 5 + 1
            // = 12 bytes, which is 6 words.
            byte[] bTxdata = new byte[(saCmds[4].bLengthInWords * 2) + baPacketData.Length + (baPacketData.Length % 2)];
            bTxdata[bTxdata.Length - 1] = 0;
            bTxdata[0] = (byte)((bReceiverAddress & 0x7f) | 0x80);
            bTxdata[1] = 0;
            bTxdata[2] = (byte)(uiBootControl >> 8);
            bTxdata[3] = (byte)(uiBootControl & 0xff);
            bTxdata[4] = (byte)(uiPacketNumber >> 8);
            bTxdata[5] = (byte)(uiPacketNumber & 0xff);
            for (int i = 0; i < baPacketData.Length; i++)
            {
                bTxdata[i + 6] = baPacketData[i];
            }
            SendMessage(CreateCompleteTxMessage(saCmds[4], bTxdata), bWaitReply);
            return true;
        }

        /// <summary>
        /// Asks for or sends a channel value. The answer comes back as a SEND_CHANNEL_VAL event,
        /// and the method always returns null.
        /// </summary>
        public static ushort[] TxMsg_GetChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData, byte uiRW)
        {
            byte[] bTxdata = new byte[saCmds[2].bLengthInWords * 2];
            // uiRW is ORed in without masking the address, so the caller must supply the address
            // and the read/write bit without overlap. The other builders use 0x80 to mark sending
            // data.
            bTxdata[0] = (byte)(bReceiverAddress | uiRW);
            bTxdata[1] = bChannelID;
            bTxdata[2] = (byte)(uiData >> 8);
            bTxdata[3] = (byte)(uiData & 0xff);
            bTxdata[4] = 0;
            bTxdata[5] = 0;

            SendMessage(CreateCompleteTxMessage(saCmds[2], bTxdata), true);
            return null;
        }

        /// <summary>
        /// Reads or writes customer or internal EEPROM. Customer uses table row 11 and internal
        /// uses row 13, and both wait for a reply. baEepromData must not be null; its length
        /// decides the direction.
        /// </summary>
        public static ushort[] TxMsg_GetEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            byte[] bTxdata;
            if (bCustomerOnly)
            {
                bTxdata = new byte[saCmds[11].bLengthInWords * 2 + baEepromData.Length];
            }
            else
            {
                bTxdata = new byte[saCmds[13].bLengthInWords * 2 + baEepromData.Length];
            }
            // Data present means a write: the top address bit is set and the bytes follow the
            // four-byte header. An empty array sends only the header with the top bit clear.
            if (baEepromData.Length != 0)
            {
                bTxdata[0] = (byte)(((bReceiverAddress & 0x7f) | 0x80));
                bTxdata[1] = bDataPointer;
                bTxdata[2] = (byte)(uiLength >> 8);
                bTxdata[3] = (byte)(uiLength & 0xff);
                for (int i = 0; i < baEepromData.Length; i++)
                {
                    bTxdata[4 + i] = baEepromData[i];
                }
            }
            else
            {
                bTxdata[0] = (byte)(bReceiverAddress & 0x7f);
                bTxdata[1] = bDataPointer;
                bTxdata[2] = (byte)(uiLength >> 8);
                bTxdata[3] = (byte)(uiLength & 0xff);
            }
            if (bCustomerOnly)
            {
                SendMessage(CreateCompleteTxMessage(saCmds[11], bTxdata), bWaitReply: true);
            }
            else
            {
                SendMessage(CreateCompleteTxMessage(saCmds[13], bTxdata), bWaitReply: true);
            }
            return null;
        }
        /// <summary>
        /// Reads or writes one calibration constant chosen by bCalibPointer. bWrite is ORed into
        /// the masked address, and the reply comes back as a SEND_CALIBRATION_DATA event.
        /// </summary>
        public static ushort[] TxMsg_GetCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData, byte bWrite)
        {
            byte[] bTxdata = new byte[saCmds[9].bLengthInWords * 2];
            bTxdata[0] = (byte)((bReceiverAddress & 0x7f) | bWrite);
            bTxdata[1] = bCalibPointer;
            bTxdata[2] = (byte)(uiData >> 8);
            bTxdata[3] = (byte)(uiData & 0xff);
            SendMessage(CreateCompleteTxMessage(saCmds[9], bTxdata), true);
            return null;
        }

        public static byte[] RxMsg_SendStatusWord(byte[] baRxMsgData, out ushort uiStatus)
        {
            // Bytes 0 and 1 form the status. The result is 9 bytes long (6 words times 2, minus
            // 3), and 8 bytes from index 4 are copied in, so the input needs at least 12 bytes and
            // the last result byte stays zero.
            byte[] buffer = new byte[(saCmds[8].bLengthInWords * 2) - 3];
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            Array.Copy(baRxMsgData, 4, buffer, 0, (saCmds[8].bLengthInWords * 2) - 3 - 1);
            return buffer;
        }

        /// <summary>
        /// Bytes 0 and 1 are the status, byte 3 is the channel, and bytes 4 and 5 are the value,
        /// high byte first; for example 01 23 yields 291.
        /// </summary>
        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out ushort uiStatus, out byte bChannel)
        {
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bChannel = baRxMsgData[3];
            return (ushort)((baRxMsgData[4] << 8) + baRxMsgData[5]);
        }

        public static byte[] RxMsg_SendEepromData(byte[] baRxMsgData, out ushort uiStatus, out byte bEepromAddress)
        {
            // The result holds everything from index 6 to the end. For example, a 14-byte input
            // gives 8 data bytes. Inputs shorter than 6 bytes make the length negative and throw.
            byte[] buffer = new byte[(baRxMsgData.Length - 3) - 1 - 2];
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bEepromAddress = baRxMsgData[3];
            Array.Copy(baRxMsgData, 6, buffer, 0, buffer.Length);
            return buffer;
        }

        /// <summary>
        /// Same layout as RxMsg_SendChannelValue: status in bytes 0 and 1, pointer in byte 3, value
        /// in bytes 4 and 5.
        /// </summary>
        public static ushort RxMsg_SendCalibrationData(byte[] baRxMsgData, out ushort uiStatus, out byte bCalibrPointer)
        {
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bCalibrPointer = baRxMsgData[3];
            return (ushort)((baRxMsgData[4] << 8) + baRxMsgData[5]);
        }

        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // The bytes are copied, so the caller's array may be reused after return. Head is
            // written here and tail only by the write thread. A full queue refuses the message.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                return false;
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            }
            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;
            // The head moves only after the slot is filled, because the write thread treats every
            // slot before head as ready to send.
            bTxMessageBufHead = (byte)(bTxMessageBufHead + 1);
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead = 0;
            }
            return true;
        }

        /// <summary>
        /// Works like SendMessage but on the second port's queue. It takes no lock because nothing
        /// here resets that queue's tail.
        /// </summary>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
                return false;
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];
            }
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;
            bTxMessageBufHead2ndCOM = (byte)(bTxMessageBufHead2ndCOM + 1);
            if (bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead2ndCOM = 0;
            }
            return true;
        }

        /// <summary>
        /// Discards every queued primary message by setting tail to head. A message already handed
        /// to the port still goes out, and the write thread's tail check stops it from undoing this
        /// reset.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        /// <summary>
        /// Frame layout: command code, payload length in words, payload, then two CRC bytes, so the
        /// frame is the payload length plus 4. For example, a 4-byte SET_VOUT payload gives 81 02
        /// p0 p1 p2 p3 followed by the CRC.
        /// </summary>
        public static byte[] CreateCompleteTxMessage(sCommand sCmd, byte[] bTxdata)
        {
            byte[] buffer = new byte[(bTxdata.Length + 2) + 2];
            ushort num = 0;
            buffer[0] = sCmd.bCmd_code;
            buffer[1] = (byte)(bTxdata.Length / 2);
            for (int i = 0; i < bTxdata.Length; i++)
            {
                buffer[2 + i] = bTxdata[i];
            }
            // In little-endian mode each byte pair of the header and payload is swapped before the
            // CRC is taken, so 81 02 becomes 02 81. With an odd payload the last byte stays in
            // place.
            if (Protocol_TCP3500_1048S368G.bLittleEndian)
            {
                for (int j = 0; j < ((bTxdata.Length + 2) / 2); j++)
                {
                    byte num4 = buffer[j * 2];
                    buffer[j * 2] = buffer[(j * 2) + 1];
                    buffer[(j * 2) + 1] = num4;
                }
            }
            // The CRC covers the header and the payload as sent. The length is cast to byte, so
            // these must total at most 255 bytes.
            num = Protocol_TCP3500_1048S368G.CRC16(buffer, (byte)(bTxdata.Length + 2));
            // The CRC byte order follows the same endianness flag: low byte first when
            // little-endian, high byte first otherwise.
            if (Protocol_TCP3500_1048S368G.bLittleEndian)
            {
                buffer[buffer.Length - 2] = (byte)(num & 0xff);
                buffer[buffer.Length - 1] = (byte)(num >> 8);
            }
            else
            {
                buffer[buffer.Length - 1] = (byte)(num & 0xff);
                buffer[buffer.Length - 2] = (byte)(num >> 8);
            }
            return buffer;
        }

        public static ushort CalcCRC(byte[] data, byte data_len)
        {
            return 0;
        }

        public static void AddMessageTxBuff()
        {
        }

        /// <summary>
        /// Write-thread loop. It sends at most one primary and one second-port message per pass,
        /// and only when no reply is pending, then sleeps 8 ms plus 2 ms. While a reply is awaited
        /// it polls every 2 ms.
        /// </summary>
        public static void SendTxData()
        {
            while (bWriteThreadEnable && Thread.CurrentThread == writeThread)
            {
                // A timeout that fired while a reply was awaited gives up on that reply, so
                // sending can resume.
                if (bMsgReplyTimeOuted && bRxEnable)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }
                // The timer check matters as well as the flag, because ReadRxData clears bRxEnable
                // while the timer may still be running.
                if (!bRxEnable && !tmrMsgReplyTimeOut.IsEnabled)
                {
                    // The tail is read once, so the same slot is sent, logged and compared against
                    // even if ResetTxBuffer runs meanwhile.
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        // The 20 ms timeout (2 ticks of 10 ms) and the flag are set before
                        // writing, so a fast reply cannot arrive before the wait has begun.
                        if (saTxMessageBuf[bSentTail].bWaitReply)
                        {
                            MsgReplyTimeout(enable: true, 20);
                            bRxEnable = true;
                        }
                        // After the write, the frame is logged to the object at device index 0.
                        // Byte 2 of the frame, masked to 7 bits, is passed as the address; without
                        // byte swapping that is the first payload byte.
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                        ((Utility)DeviceManager.DevList[0]).AddMessage(bIsRxMsg: false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 0x7f), saTxMessageBuf[bSentTail].baTxMessage);
                        // The tail moves on only if ResetTxBuffer has not moved it meanwhile.
                        lock (oTxTailLock)
                        {
                            if (bTxMessageBufTail == bSentTail)
                            {
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                            }
                        }
                    }
                    // The second port gets one message per pass, without waiting for a reply and
                    // without a lock.
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);
                        bTxMessageBufTail2ndCOM = (byte)(bTxMessageBufTail2ndCOM + 1);
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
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
        /// Read-thread loop. It pulls words from the primary port's FIFO and offers each to the
        /// frame parser, first the high-byte-first value and then the other one.
        /// </summary>
        public static void ReadRxData()
        {
            byte data;
            Protocol_TCP3500_1048S368G.RxMessage message;
            byte highByteFirstData;
            while (bReadThreadEnable && Thread.CurrentThread == readThread)
            {
                while (COMport.GetFifoWord(out data, out highByteFirstData))
                {
                    // A completed frame ends the wait for a reply and stops the timeout. The frame
                    // is then queued and dispatched at once. The timeout argument has no effect
                    // when disabling.
                    if (Protocol_TCP3500_1048S368G.RxedMessageFrame(highByteFirstData, out message))
                    {
                        bRxEnable = false;
                        MsgReplyTimeout(enable: false, 500);
                        RxMessageBuf[bRxMessageBufHead] = message;
                        bRxMessageBufHead = (byte)(bRxMessageBufHead + 1);
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                        {
                            bRxMessageBufHead = 0;
                        }
                        SortRxedMessagesByAddress();
                        // Leaving the inner loop after a frame means any remaining FIFO words are
                        // read on the next pass, after the 1 ms sleep and the enable check.
                        break;
                    }
                    else if (Protocol_TCP3500_1048S368G.RxedMessageFrame(data, out message))
                    {
                        bRxEnable = false;
                        MsgReplyTimeout(enable: false, 20);
                        RxMessageBuf[bRxMessageBufHead] = message;
                        bRxMessageBufHead = (byte)(bRxMessageBufHead + 1);
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                        {
                            bRxMessageBufHead = 0;
                        }
                        SortRxedMessagesByAddress();
                        break;
                    }
                }
                Thread.Sleep(1);
            }
        }
        /// <summary>
        /// Dispatches the oldest queued received frame, if any, to the devices and the log, then
        /// advances the tail. ReadRxData calls it once per stored frame.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte num = 0;
            byte[] baData = null;
            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                // Each reply code maps to a device event. The internal and customer EEPROM replies
                // share one event. Other codes dispatch event 0 with null data.
                switch (RxMessageBuf[bRxMessageBufTail].bCmd_code)
                {
                    case CMD_CODE_SEND_STATUS_WORD:
                        num = (byte)Device_TCP3500_1048S368G.eRxMsgEvents.eEvtSendStatusWord;
                        baData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        break;
                    case CMD_CODE_SEND_CHANNEL_VAL:
                        num = (byte)Device_TCP3500_1048S368G.eRxMsgEvents.eEvtSendChannelVal;
                        baData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        break;
                    case CMD_CODE_BLD_REPLY:
                        baData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        num = (byte)Device_TCP3500_1048S368G.eRxMsgEvents.eEvtBldReply;
                        break;
                    case CMD_CODE_SEND_EEPROM_DATA_INTERNAL:
                        baData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        num = (byte)Device_TCP3500_1048S368G.eRxMsgEvents.eEvtSendEepromData;
                        break;
                    case CMD_CODE_SEND_EEPROM_DATA_CUSTOMER:
                        baData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        num = (byte)Device_TCP3500_1048S368G.eRxMsgEvents.eEvtSendEepromData;
                        break;
                    case CMD_CODE_SEND_CALIBRATION_DATA:
                        baData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        num = (byte)Device_TCP3500_1048S368G.eRxMsgEvents.eEvtSendCalibrationData;
                        break;
                }
                // Index 0 holds the log object, so devices start at 1. Every later entry must be a
                // Device_TCP3500_1048S368G, or the cast throws.
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    Device_TCP3500_1048S368G device = (Device_TCP3500_1048S368G)DeviceManager.DevList[i];
                    // Devices that are broadcasting or searching receive every frame; the others
                    // only receive frames whose address equals their own.
                    if (device.bBroadCastEnabled || device.bSearchEnabled)
                    {
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bReceiverAddress, num, baData);
                    }
                    else if (RxMessageBuf[bRxMessageBufTail].bReceiverAddress == DeviceManager.DevList[i].bDevAddr)
                    {
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bReceiverAddress, num, baData);
                    }
                }
                ((Utility)DeviceManager.DevList[0]).AddMessage(bIsRxMsg: true, RxMessageBuf[bRxMessageBufTail].bReceiverAddress, baData);
                // The tail moves on only after every device and the log have been given the frame.
                bRxMessageBufTail = (byte)(bRxMessageBufTail + 1);
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                {
                    bRxMessageBufTail = 0;
                }
            }
        }

        /// <summary>
        /// Starts or stops the reply timeout. Starting resets the tick count and the expired flag,
        /// and converts milliseconds to 10 ms ticks.
        /// </summary>
        private static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable)
            {
                // Integer division by the 10 ms interval: 20 gives 2 ticks, and 25 would also give
                // 2.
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

        /// <summary>
        /// Runs on the dispatcher thread. The timeout fires on the first tick after the limit is
        /// passed, so a 2-tick limit expires on the third tick, about 30 ms after starting.
        /// </summary>
        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {
            uiMsgReplyTimeOutTickCnt = (ushort)(uiMsgReplyTimeOutTickCnt + 1);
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
        /// True only when no timeout is running, no reply is awaited and the primary queue is
        /// empty. The second-port queue is not checked.
        /// </summary>
        public static bool NoMoreMessagesExpected()
        {
            if (tmrMsgReplyTimeOut.IsEnabled)
            {
                return false;
            }
            if (bRxEnable)
            {
                return false;
            }
            if (bTxMessageBufTail != bTxMessageBufHead)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Member values 0 to 14 match both the saCmds indexes and their ids. CMDID_TOTAL_CMD_COUNT
        /// equals the table's 15 entries.
        /// </summary>
        public enum eCmdID
        {
            CMDID_SET_VOUT,
            CMDID_GET_VOUT,
            CMDID_GET_CHANNEL_VAL,
            CMDID_SEND_CHANNEL_VAL,
            CMDID_BLD_WRITE,
            CMDID_BLD_REPLY_STATUS,
            CMDID_BLD_REPLY_PACKET,
            CMDID_GET_STATUS_WORD,
            CMDID_SEND_STATUS_WORD,
            CMDID_GET_CALIBRATION_DATA,
            CMDID_SEND_CALIBRATION_DATA,
            CMDID_GET_EEPROM_DATA_CUSTOMER,
            CMDID_SEND_EEPROM_DATA_CUSTOMER,
            CMDID_GET_EEPROM_DATA_INTERNAL,
            CMDID_SEND_EEPROM_DATA_INTERNAL,
            CMDID_TOTAL_CMD_COUNT
        }
        /// <summary>
        /// One command table row. bLengthInWords is the fixed payload part; the bootloader and
        /// EEPROM builders append variable data beyond it.
        /// </summary>
        public struct sCommand
        {
            public byte bCmd_id;
            public byte bCmd_code;
            public byte bLengthInWords;
            public byte bBitRW;
            public ushort bChannel;
            public sCommand(byte _bCmd_id, byte _bCmd_code, byte _bLengthInWords, byte _bBitRW, ushort _bChannel)
            {
                this.bCmd_code = _bCmd_code;
                this.bLengthInWords = _bLengthInWords;
                this.bBitRW = _bBitRW;
                this.bChannel = _bChannel;
                this.bCmd_id = _bCmd_id;
            }
        }
        /// <summary>
        /// Values follow declaration order from 0 to 34. The reserved names carrying hex suffixes
        /// match their positions, for example CHNID_RSVD_0x0C is 12.
        /// </summary>
        public enum eChannelID
        {
            CHNID_RSVD0,
            CHNID_VOUT,
            CHNID_IOUT,
            CHNID_POUT,
            CHNID_VREF,
            CHNID_VIN_L1,
            CHNID_VIN_L2,
            CHNID_VIN_L3,
            CHNID_FREQ_L1,
            CHNID_FREQ_L2,
            CHNID_FREQ_L3,
            CHNID_VINT,
            CHNID_RSVD_0x0C,
            CHNID_RSVD_0x0D,
            CHNID_RSVD_0x0E,
            CHNID_RSVD_0x0F,
            CHNID_ERROR_INDICATOR1,
            CHNID_ERROR_INDICATOR2,
            CHNID_WARNING_INDICATOR,
            CHNID_PSU_ADDRESS_ASSIGNMENT,
            CHNID_PSU_ADDRESS_RESET,
            CHNID_FW_REV,
            CHNID_PSU_CONTROL,
            CHNID_RSVD_0x17,
            CHNID_RSVD_0x18,
            CHNID_RSVD_0x19,
            CHNID_RSVD_0x1A,
            CHNID_RSVD_0x1B,
            CHNID_RSVD_0x1C,
            CHNID_RSVD_0x1D,
            CHNID_RSVD_0x1E,
            CHNID_RSVD_TEST,
            CHNID_TEMP_SENSOR0_AMBIENT,
            CHNID_TEMP_SENSOR1_PRIMARY,
            CHNID_TEMP_SENSOR2_SECONDARY
        }

        /// <summary>
        /// Constants 0 to 16 are followed by CALIBID_COUNT at 17. CALIBID_WRITE_TO_EEPROM is set
        /// apart at 0xff.
        /// </summary>
        public enum eCalibConstID
        {
            CALIBID_GAIN_L1,
            CALIBID_GAIN_L2,
            CALIBID_GAIN_L3,
            CALIBID_PRIM_CURR_LIMIT,
            CALIBID_GAIN_VOUT_SET_1,
            CALIBID_OFFSET_VOUT_SET_1,
            CALIBID_GAIN_VINT,
            CALIBID_OFFSET_VINT,
            CALIBID_GAIN_VOUT,
            CALIBID_OFFSET_VOUT,
            CALIBID_GAIN_IOUT,
            CALIBID_OFFSET_IOUT,
            CALIBID_IOUT_PWM,
            CALIBID_VOUT_PWM,
            CALIBID_GAIN_VOUT_SET_2,
            CALIBID_OFFSET_VOUT_SET_2,
            CALIBID_CRC,
            CALIBID_COUNT,
            CALIBID_WRITE_TO_EEPROM = 0xff
        }
        /// <summary>
        /// Members run from 0 to 15, so each fits a bit index of a 16-bit word.
        /// </summary>
        public enum ePSControlWord
        {
            PSCTRL_STANDBY,
            PSCTRL_INHIBIT,
            PSCTRL_2PHASE_OP,
            PSCTRL_3PHASE_OP,
            PSCTRL_OVP_EN,
            PSCTRL_NA5,
            PSCTRL_NA6,
            PSCTRL_NA7,
            PSCTRL_NA8,
            PSCTRL_NA9,
            PSCTRL_NA10,
            PSCTRL_NA11,
            PSCTRL_NA12,
            PSCTRL_NA13,
            PSCTRL_NA14,
            PSCTRL_SAVE
        }
        /// <summary>
        /// Like ePSControlWord, the sixteen members run from 0 to 15.
        /// </summary>
        public enum ePSStatusWord
        {
            PSSTS_ERROR,
            PSSTS_WARNING,
            PSSTS_ENABLE,
            PSSTS_INHIBIT_HW,
            PSSTS_PRESENT,
            PSSTS_INHIBIT_SW,
            PSSTS_STANDBY,
            PSSTS_2PHASE,
            PSSTS_NA8,
            PSSTS_NA9,
            PSSTS_NA10,
            PSSTS_NA11,
            PSSTS_NA12,
            PSSTS_NA13,
            PSSTS_NA14,
            PSSTS_STATUSID
        }
    }
}
