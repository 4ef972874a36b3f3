/*
 * Runs serial messaging with pulse-load devices. Callers build payloads with the TxMsg_ methods,
 * which wrap them in a framed, checksummed packet and queue them in a 40-slot ring. A dedicated
 * write thread sends these one at a time over COMport, and after any message that expects a reply
 * it pauses until a reply frame arrives or a short DispatcherTimer timeout expires. A second queue
 * is written to COMport2 with no reply wait. A read thread turns incoming bytes into frames
 * through Protocol_PULSE_LOAD, ends the reply wait and hands each frame to matching devices in
 * DeviceManager.DevList, while traffic in both directions is logged to the Utility entry at index
 * 0. EnableSerialCom must be called to start both threads, and the RxMsg_ methods decode fields
 * from received frame bytes.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace JalraRen.PULSE_LOAD
{
    public static class SerialCom_PULSE_LOAD
    {
        /// <summary>
        /// Besides holding the threads, these references decide ownership: each loop runs only
        /// while its thread is the one stored here, so replacing a reference makes the older thread
        /// leave its loop.
        /// </summary>
        public static System.Threading.Thread readThread;
        public static System.Threading.Thread writeThread;

        /// <summary>
        /// Cleared to stop the threads; each loop checks its flag once per pass, so a thread exits
        /// after finishing its current pass rather than at once.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;
        public static bool bReadThreadEnable { get => _bReadThreadEnable;  set => _bReadThreadEnable = value; }
        public static bool bWriteThreadEnable { get => _bWriteThreadEnable;  set =>_bWriteThreadEnable = value; }

        public static byte[] baDeviceAddressList;
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;

        /// <summary>
        /// Every ring here is empty when head equals tail and wraps at 40. The transmit queues
        /// refuse a message when full; the receive ring does not check for room.
        /// </summary>
        public static Protocol_PULSE_LOAD.RxMessage[] RxMessageBuf = new Protocol_PULSE_LOAD.RxMessage[RX_MSG_BUF_SIZE];
        public static Protocol_PULSE_LOAD.TxMessage[] saTxMessageBuf = new Protocol_PULSE_LOAD.TxMessage[TX_MSG_BUF_SIZE];
        /// <summary>
        /// Head is where the next entry is written and tail the next one read. The read thread
        /// moves both Rx indexes; callers move the primary Tx head, and the write thread and
        /// ResetTxBuffer move its tail.
        /// </summary>
        public static byte bRxMessageBufTail = 0, bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0, bTxMessageBufHead = 0;
        /// <summary>
        /// Guards only the primary Tx tail, so ResetTxBuffer and the write thread's advance of that
        /// tail cannot interleave.
        /// </summary>
        private static readonly object oTxTailLock = new object();

        public static Protocol_PULSE_LOAD.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_PULSE_LOAD.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bTxMessageBufTail2ndCOM = 0, bTxMessageBufHead2ndCOM = 0;

        static winMainWindow _winMain;
        public static winMainWindow winMain { get => _winMain; set => _winMain = value; }

        /// <summary>
        /// Reports idle when no reply timeout is running, no reply is awaited and the primary Tx
        /// queue is empty; the COMport2 queue is not considered, so messages may still be pending
        /// there.
        /// </summary>
        public static bool NoMoreMessagesExpected()
        {
            if ((tmrMsgReplyTimeOut.IsEnabled == false) && (bRxEnable == false) && (bTxMessageBufTail == bTxMessageBufHead))
            {
                return true;
            }
            else
                return false;
        }

        public static bool _bLockThread = true;
        /// <summary>
        /// True from just before a reply-expecting message is written until a frame is received or
        /// the write thread notices the timeout; while true the write thread sends nothing.
        /// </summary>
        public static bool bRxEnable = false;

        /// <summary>
        /// Ticks every 10 ms on the application dispatcher, so its handler runs on that thread and
        /// not on the serial threads. Because it is built in a static initializer,
        /// Application.Current must exist when this class is first used, or the type initializer
        /// fails.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 10), System.Windows.Threading.DispatcherPriority.Normal, new EventHandler(tmrMsgReplyTimeOut_Tick), Application.Current.Dispatcher);
        public static DispatcherTimer tmrSerial = new DispatcherTimer();
        private static bool bMsgReplyTimeOuted = false;
        /// <summary>
        /// Counts ticks since the timeout started; uiMsgReplyTimeOut below is the limit in ticks,
        /// not milliseconds.
        /// </summary>
        private static ushort uiMsgReplyTimeOutTickCnt = 0;
        private static ushort uiMsgReplyTimeOut = 0;

        private static bool _bSerialComEnabled = false;
        public static bool bSerialComEnabled {get =>_bSerialComEnabled; set=>_bSerialComEnabled = value; }

        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;
        /// <summary>
        /// Passed to SendMessage: WAIT_REPLY makes the write thread hold back later messages until
        /// a reply or timeout, while NO_REPLY lets the next one go after the write thread's short
        /// sleeps.
        /// </summary>
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;
        public static bool EnableSerialCom(bool bEnable)
        {
            if (bEnable && !bSerialComEnabled)
            {
                // A new thread is Unstarted, not Stopped, so both Start calls always run here; a
                // second enable in a row is ignored by the bSerialComEnabled check.
                readThread = new System.Threading.Thread(ReadRxData);
                writeThread = new System.Threading.Thread(SendTxData);
                bReadThreadEnable = true;
                if (readThread.ThreadState != System.Threading.ThreadState.Stopped)
                    readThread.Start();
                bWriteThreadEnable = true;
                if (writeThread.ThreadState != System.Threading.ThreadState.Stopped)
                    writeThread.Start();

                // Priority is set after Start, so the threads may run at normal priority for a
                // moment.
                writeThread.Priority = ThreadPriority.Highest;
                readThread.Priority = ThreadPriority.Highest;
                bSerialComEnabled = true;
                return true;
            }
            else if (!bEnable && bSerialComEnabled)
            {
                // Only the flags are cleared and the threads are not joined, so one may still
                // finish a send or a read after this returns.
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;
                return true;
            }
            return true;
        }


        //LOAD SPECIFIC FUNCTIONS
        public static void TxMsg_SetOutputVoltage(byte bDevAddr, ushort uiVoltage,
                                                  bool bOutEnabled, bool bClearErrors,
                                                  bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            // Bits set below: 0x04 output on, 0x01 clear errors, 0x10 save to EEPROM. For example,
            // output on with errors cleared gives 0x05.
            ushort uiControlWord;

            if (bOutEnabled == true)
                uiControlWord = 0x04;
            else
                uiControlWord = 0x00;

            if (bClearErrors == true)
                uiControlWord |= 0x01;

            if (bSaveToEeprom == true)
                uiControlWord |= 0x10;

            if (!bSendOver2ndCOM)
            {
                byte[] baTxData = new byte[0];
                // Six bytes are written, so channel 0's write argument length must be at least 4.
                // Voltage and control word go big-endian, e.g. 1200 (0x04B0) becomes 0x04, 0xB0.
                byte[] baSendData = new byte[Protocol_PULSE_LOAD.saChannels[0].bWriteArgsLengthInBytes + 2];
                baSendData[0] = Protocol_PULSE_LOAD.saChannels[0].bChannel_code;
                // 0x80 is the marker used by the write requests here; the read request puts 0x00
                // in this byte.
                baSendData[1] = 0x80;
                baSendData[2] = (byte)(uiVoltage >> 8);
                baSendData[3] = (byte)uiVoltage;
                baSendData[4] = (byte)(uiControlWord >> 8);
                baSendData[5] = (byte)uiControlWord;
                SendMessage(CreateCompleteTxMessage(bDevAddr, baSendData, 0x01),
                            NO_REPLY);
            }
            else
            {
                // The COMport2 packet has no frame header: channel code, voltage big-endian, the
                // control word's low byte, then a byte from Protocol_PULSE_LOAD.CRC8 called with a
                // count of 4. Every bit set above lies in that low byte, so none is dropped.
                byte[] baSendData = new byte[5];
                baSendData[0] = Protocol_PULSE_LOAD.saChannels[0].bChannel_code;
                baSendData[1] = (byte)(uiVoltage >> 8);
                baSendData[2] = (byte)uiVoltage;
                baSendData[3] = (byte)(uiControlWord);
                baSendData[4] = (byte)Protocol_PULSE_LOAD.CRC8(baSendData, baSendData.Length - 1);
                // No framing or reply wait; the write thread sends it unchanged on a later pass.
                SendMessage2ndCOM(baSendData, NO_REPLY);
            }
        }


        public static ushort[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, ushort uiData)
        {
            return null;
        }

        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl,
                                                 ushort uiPacketNumber, byte[] baPacketData,
                                                 bool bWaitReply)
        {
            return true;
        }

        public static ushort[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID,
                                                     ushort uiData)
        {
            //This function doesnt care about received data in the same cycle this message is sent
            //all replies are processed by receiving thread, and sent into specific device via queue

            byte[] baSendData = new byte[Protocol_PULSE_LOAD.saChannels[bChannelID].bReadArgsLengthInBytes + 2];
            byte[] baTxData = new byte[0];
            // Byte 1 is 0x00 here, the read marker, and the remaining read-argument bytes stay
            // zero.
            baSendData[0] = Protocol_PULSE_LOAD.saChannels[bChannelID].bChannel_code;
            baSendData[1] = 0x00;
            // Queued with WAIT_REPLY, so the write thread sends nothing else on COMport until a
            // frame arrives or about 30 ms pass.
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baSendData, 0x01),
                        WAIT_REPLY);
            return null;
        }

        public static ushort[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID,
                                                      byte[] bData, byte bResponseRequest)
        {
            // bData must hold at least the channel's write argument length; that many bytes are
            // copied after the channel code and the 0x80 marker. bResponseRequest only fills the
            // frame's reply-request byte, since the queue entry always waits for a reply.
            byte[] baSendData = new byte[Protocol_PULSE_LOAD.saChannels[bChannelID].bWriteArgsLengthInBytes + 2];
            byte[] baTxData = new byte[0];
            baSendData[0] = Protocol_PULSE_LOAD.saChannels[bChannelID].bChannel_code;
            baSendData[1] = 0x80;
            if (Protocol_PULSE_LOAD.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int i = 0; i < Protocol_PULSE_LOAD.saChannels[bChannelID].bWriteArgsLengthInBytes; i++)
                {
                    baSendData[2 + i] = bData[i];
                }
            }
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baSendData, bResponseRequest), WAIT_REPLY);
            return null;
        }


        public static ushort[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer,
                                                     ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            return null;
        }
        public static ushort[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer,
                                                    ushort uiLength, bool bCustomerOnly)
        {
            return null;
        }

        public static ushort[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer,
                                                         ushort uiData)
        {
            return null;
        }

        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer,
                                                      ushort uiData)
        {
            return true;
        }

        public static bool TxMsg_WriteSuControlData(byte bReceiverAddress, uint uiFrequency,
                                                    byte uiDutyCycle, ushort uiOutputPins)
        {
            // Bytes 2 to 7 are written into a buffer four bytes longer than usual, so channel 4's
            // write argument length must be at least 2. Frequency is packed as 24 bits big-endian
            // with its top byte dropped, e.g. 1000 = 0x0003E8 gives 0x00, 0x03, 0xE8. Duty cycle
            // goes to byte 5 and output pins big-endian to bytes 6 and 7.
            byte[] baSendData = new byte[Protocol_PULSE_LOAD.saChannels[4].bWriteArgsLengthInBytes + 2 + 4];
            byte[] baTxData = new byte[0];
            baSendData[0] = Protocol_PULSE_LOAD.saChannels[4].bChannel_code;
            baSendData[1] = 0x80;
            baSendData[4] = (byte)(uiFrequency & 0xFF);
            baSendData[3] = (byte)((uiFrequency >> 8) & 0xFF);
            baSendData[2] = (byte)((uiFrequency >> 16) & 0xFF);
            baSendData[5] = (byte)(uiDutyCycle & 0xFF);
            baSendData[7] = (byte)(uiOutputPins & 0xFF);
            baSendData[6] = (byte)((uiOutputPins >> 8) & 0xFF);
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baSendData, 0x01),
                        WAIT_REPLY);
            return true;
        }



        //RECEIVE MESSAGES FUNCTIONS



        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            ushort uiReadVolts = 0;
            // Byte 7 is the status byte. If byte 1 is 10 or less the result is 0xFFFF; otherwise
            // bytes 8 and 9 form the value big-endian, e.g. 0x12, 0x34 give 0x1234 = 4660.
            bCtrlStatus = baRxMsgData[7];
            if (baRxMsgData[1] > 10)
            {
                uiReadVolts = (ushort)(((ushort)(baRxMsgData[9] & 0xFF)) + (ushort)(baRxMsgData[8] << 8));
                return uiReadVolts;
            }
            else
                return 0xFFFF;
        }
        public static ushort RxMsg_SendChanelValue_n(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            ushort uiReadVolts = 0;
            bCtrlStatus = baRxMsgData[7];
            // For example, bytes 0x34, 0x12 give 0x1234.
            if (baRxMsgData[1] > 10)
            {
                // Here byte 9 is the high byte and byte 8 the low byte of the value.
                uiReadVolts = (ushort)(((ushort)(baRxMsgData[8] & 0xFF)) + (ushort)(baRxMsgData[9] << 8));
                return uiReadVolts;
            }
            else
                return 0xFFFF;
        }

        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            string sFirmware;
            // Bytes 8 to 13 are each printed with at least two digits as AA.BB.CC-DD.EE.FF, so
            // bytes 1 to 6 give 01.02.03-04.05.06. There is no length check, so the frame must
            // have at least 14 bytes.
            sFirmware = ((ushort)(baRxMsgData[8] & 0xFF)).ToString("00") + "." +
                         ((ushort)(baRxMsgData[9] & 0xFF)).ToString("00") + "." +
                         ((ushort)(baRxMsgData[10] & 0xFF)).ToString("00") + "-" +
                         ((ushort)(baRxMsgData[11] & 0xFF)).ToString("00") + "." +
                         ((ushort)(baRxMsgData[12] & 0xFF)).ToString("00") + "." +
                         ((ushort)(baRxMsgData[13] & 0xFF)).ToString("00");
            bCtrlStatus = baRxMsgData[7];
            return sFirmware;
        }

        public static ushort[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Four big-endian words from bytes 8 to 15; the frame must be at least 16 bytes long.
            ushort[] uiaReadVol = new ushort[4];

            bCtrlStatus = baRxMsgData[7];
            uiaReadVol[0] = (ushort)(((ushort)(baRxMsgData[9] & 0xFF)) + (ushort)(baRxMsgData[8] << 8));
            uiaReadVol[1] = (ushort)(((ushort)(baRxMsgData[11] & 0xFF)) + (ushort)(baRxMsgData[10] << 8));
            uiaReadVol[2] = (ushort)(((ushort)(baRxMsgData[13] & 0xFF)) + (ushort)(baRxMsgData[12] << 8));
            uiaReadVol[3] = (ushort)(((ushort)(baRxMsgData[15] & 0xFF)) + (ushort)(baRxMsgData[14] << 8));
            return uiaReadVol;
        }


        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out ushort bEepromAddress)
        {
            byte[] baReadData = null;
            bCtrlStatus = baRxMsgData[7];
            // Frames shorter than 11 bytes yield null and address 0. Otherwise bytes 8 and 9 are
            // the address big-endian, and data runs from byte 10 up to, but not including, the
            // last byte. A 16-byte frame gives 5 data bytes at indices 10 to 14, and an 11-byte
            // frame gives an empty array.
            if (baRxMsgData.Length >= 11)
            {
                baReadData = new byte[baRxMsgData.Length - 8 - 2 - 1];
                bEepromAddress = (ushort)((baRxMsgData[8] << 8) + ((ushort)(baRxMsgData[9] & 0xFF))); ;
                Array.Copy(baRxMsgData, 10, baReadData, 0, baReadData.Length);
            }
            else bEepromAddress = 0;
            return baReadData;
        }

        public static ushort RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus,
                                                       out byte bCalibrPointer)
        {
            bCalibrPointer = 0;
            ushort uiCalibrVolt;
            bCtrlStatus = baRxMsgData[7];
            // Byte 8 is returned as the pointer even when no value follows; the value is bytes 9
            // and 10 big-endian, read only when byte 1 exceeds 11, else 0xFFFF.
            bCalibrPointer = (byte)(baRxMsgData[8] & 0xFF);
            if (baRxMsgData[1] > 11)
            {
                uiCalibrVolt = (ushort)(((ushort)(baRxMsgData[10] & 0xFF)) + (ushort)(baRxMsgData[9] << 8));
                return uiCalibrVolt;
            }
            else return 0xFFFF;
        }




        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // Full when advancing the head would meet the tail, so at most 39 of the 40 slots hold
            // messages; when full, the message is not queued and false is returned.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                return false;
            // The payload is copied into a new array, so the caller may reuse its buffer after
            // this returns.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; ++i)
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];

            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;

            // The head moves only after the slot is filled, since the write thread treats any slot
            // from tail up to head as ready to send.
            bTxMessageBufHead++;
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead = 0;
            }
            return true;
        }

        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            // Same ring rule as SendMessage but without a lock: only the write thread moves the
            // COMport2 tail, and ResetTxBuffer leaves this queue alone.
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
                return false;
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; ++i)
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];

            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;
            bTxMessageBufHead2ndCOM++;

            if (bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead2ndCOM = 0;
            }
            return true;
        }

        /// <summary>
        /// Drops every message still queued for COMport, while a message already being written
        /// still goes out. For example, with tail 5 and head 9 during the send of slot 5, the reset
        /// sets tail to 9; the write thread then sees the moved tail and does not set it to 6,
        /// which would bring back slots 6 to 8.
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
            // Frame layout: 0xFF, total length, receiver, sender, reply request, 0x01, payload,
            // checksum. The six header bytes plus the checksum add 7, so a 6-byte payload gives a
            // 13-byte frame with 13 in byte 1.
            byte[] baTxmessage = new byte[bTxdata.Length + 6 + 1];
            ushort uiCheckSumSend = 0;
            int i;

            baTxmessage[0] = 0xFF;
            baTxmessage[1] = (byte)(7 + (byte)bTxdata.Length);
            baTxmessage[2] = bReceiverAddr;
            baTxmessage[3] = Protocol_PULSE_LOAD.SenderAddress;
            baTxmessage[4] = bReplyRequest;
            baTxmessage[5] = 0x01;

            for (i = 0; i < bTxdata.Length; i++)
            {
                baTxmessage[6 + i] = bTxdata[i];
            }

            // The checksum is the low byte of the sum of every preceding byte, 0xFF start byte
            // included, so a sum of 0x2A3 gives 0xA3. Wrapping of the ushort sum does not change
            // that low byte.
            for (int iCount = 0; iCount < baTxmessage.Length - 1; iCount++)
            {
                uiCheckSumSend = (ushort)(uiCheckSumSend + baTxmessage[iCount]);
            }

            baTxmessage[baTxmessage.Length - 1] = (byte)(uiCheckSumSend & 0xFF);

            return baTxmessage;
        }

        public static void SendTxData()
        {
            // Starts with no reply pending, so a flag left from an earlier run cannot block
            // sending.
            bRxEnable = false;
            while (bWriteThreadEnable && Thread.CurrentThread == writeThread)
            {
                // A timed-out wait is abandoned here, on the write thread's next pass, not in the
                // timer handler; the message that got no reply is not resent.
                if (bMsgReplyTimeOuted == true && bRxEnable == true)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }
                // Sending needs both no reply pending and the timer stopped; the timer stops
                // either when a frame is received or when it expires.
                if (bRxEnable == false && tmrMsgReplyTimeOut.IsEnabled == false)
                {
                    // The tail is read once into a local, so the send and the later advance refer
                    // to the same slot even if ResetTxBuffer moves the tail in between.
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        if (saTxMessageBuf[bSentTail].bWaitReply == true)
                        {
                            // Timeout and bRxEnable are set before writing, so a quick reply,
                            // which makes the read thread clear them, cannot be followed by them
                            // being set again and the queue stalling for the full timeout. With 10
                            // ms ticks, 20 ms gives a limit of 2 ticks, and the timer stops on the
                            // third, about 30 ms.
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 20);
                            bRxEnable = true;
                        }
                        // After writing, the message is logged as sent to the Utility entry at
                        // index 0, with the receiver address from byte 2 masked to 7 bits.
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                        (DeviceManager.DevList[0] as Utility).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] &0x7F),
                                                                      saTxMessageBuf[bSentTail].baTxMessage);
                        // The tail moves on only if ResetTxBuffer has not moved it meanwhile.
                        lock (oTxTailLock)
                        {
                            if (bTxMessageBufTail == bSentTail)
                            {
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                            }
                        }
                    }
                    // At most one COMport2 message goes out per pass, without any reply wait, and
                    // only on passes where the primary side is free to send.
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
                    // Passes that were free to send wait 8 ms plus the 2 ms below, so messages
                    // leave at most about every 10 ms; the 2 ms alone is the polling interval
                    // while a reply is awaited.
                    System.Threading.Thread.Sleep(8);
                }
                System.Threading.Thread.Sleep(2);
            }
        }

        public static void ReadRxData()
        {
            byte bRxByteData = 0;
            Protocol_PULSE_LOAD.RxMessage tempRxMessage;

            while (bReadThreadEnable && Thread.CurrentThread == readThread)
            {
                // Drains every byte currently buffered before sleeping, feeding each one to
                // Protocol_PULSE_LOAD.RxedMessageFrame, which returns true with a message when a
                // frame is complete.
                while (COMport.GetFifoByte(out bRxByteData))
                {
                    if (Protocol_PULSE_LOAD.RxedMessageFrame(bRxByteData, out tempRxMessage))
                    {
                        // Any complete frame ends the reply wait, whoever sent it; when
                        // MsgReplyTimeout is called with false it does not use the 500.
                        bRxEnable = false;
                        MsgReplyTimeout(false, 500);

                        // The frame is stored at the head and dispatched from the tail by
                        // SortRxedMessagesByAddress right after, so in this file each frame leaves
                        // the ring as soon as it enters.
                        RxMessageBuf[bRxMessageBufHead] = tempRxMessage;

                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                            bRxMessageBufHead = 0;
                        SortRxedMessagesByAddress();
                    }
                }
                System.Threading.Thread.Sleep(1);
            }
        }


        public static void SortRxedMessagesByAddress()
        {

            byte bChannel = 0;
            byte[] baRxData = null;

            // Dispatches one frame per call, the oldest one.
            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                baRxData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                bChannel = 0x01;
                // Index 0 is the Utility log and is skipped, and every later entry must be a
                // Device_PULSE_LOAD, since the as casts yield null otherwise. A device in
                // broadcast or search mode gets every frame, any other only frames whose sender
                // equals its bDevAddr; the channel passed is always 0x01.
                for (int i=1; i < DeviceManager.DevList.Count; i++)
                {
                    if ((DeviceManager.DevList[i] as Device_PULSE_LOAD).bBroadCastEnabled ||
                         (DeviceManager.DevList[i] as Device_PULSE_LOAD).bSearchEnabled)
                    {
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress,
                                                               bChannel, baRxData);
                    }
                    else if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr)
                    {
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress,
                                                               bChannel, baRxData);
                    }
                }
                (DeviceManager.DevList[0] as Utility).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress,
                                                              baRxData);
                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                {
                    bRxMessageBufTail = 0;
                }
            }
        }
        private static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable)
            {
                // Converts milliseconds to ticks of the 10 ms interval by integer division: 20
                // gives 2, and 25 would also give 2.
                uiMsgReplyTimeOut = (ushort)((uiTimeOut1Ms) / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else if (!enable)
            {
                // Only a running timer is stopped and its flag cleared; a timeout that has already
                // fired keeps bMsgReplyTimeOuted set until the next enable resets it.
                if (tmrMsgReplyTimeOut.IsEnabled == true)
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;
                }
            }
        }

        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {
            uiMsgReplyTimeOutTickCnt++;
            // The timeout fires on the first tick past the limit: with a limit of 2, ticks 1 and 2
            // pass and tick 3 stops the timer, about 30 ms after it started.
            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
            }
        }

        private static void tmrSerial_Tick(object sender, EventArgs e)
        {
            ;
        }
    }
}
