/*
 * Queues command frames for the devices and sends them on a write thread over COMport, pausing
 * after each frame until a reply arrives or a timeout ends the wait. A second queue sends raw
 * packets over COMport2 in the same loop, without waiting for replies. A read thread feeds bytes
 * from the COMport FIFO to the protocol frame parser. Each completed frame is stored in a receive
 * ring and at once handed to matching devices and to the message log held at
 * DeviceManager.DevList[0]. Two DispatcherTimers ticking every 100 ms carry the reply timeout and
 * the inter-byte receive timeout. EnableSerialCom must run first, since it creates the threads and
 * attaches the timer handlers.
 */
using System;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;

namespace JalraRen.TXP3500_1048G
{
    public static class SerialCom_TXP3500_1048G
    {
        /// <summary>
        /// Each thread loop keeps running only while it is still the thread stored here, so an
        /// older thread exits once EnableSerialCom replaces it.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;

        public static byte[] baDeviceAddressList;

        /// <summary>
        /// Both rings keep one slot empty to tell full from empty, so each holds at most 39
        /// messages.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;

        /// <summary>
        /// Receive ring: ReadRxData writes at the head and SortRxedMessagesByAddress reads at the
        /// tail.
        /// </summary>
        public static Protocol_TXP3500_1048G.RxMessage[] RxMessageBuf = new Protocol_TXP3500_1048G.RxMessage[RX_MSG_BUF_SIZE];
        /// <summary>
        /// Main transmit ring: SendMessage fills it at the head, and SendTxData sends from the tail
        /// and then advances it.
        /// </summary>
        public static Protocol_TXP3500_1048G.TxMessage[] saTxMessageBuf = new Protocol_TXP3500_1048G.TxMessage[TX_MSG_BUF_SIZE];

        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Guards only the transmit tail, which both ResetTxBuffer and the write thread move.
        /// </summary>
        private static readonly object oTxTailLock = new object();

        /// <summary>
        /// Second-port ring, filled by SendMessage2ndCOM and drained one packet per write-loop
        /// pass.
        /// </summary>
        public static Protocol_TXP3500_1048G.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TXP3500_1048G.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;

        public static bool _bLockThread = true;
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;

        /// <summary>
        /// True while the write thread waits for a reply to a frame queued with bWaitReply; no new
        /// frame is sent while it is set.
        /// </summary>
        public static bool bRxEnable = false;

        // used to calculate MessageReplyTimeout
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer();
        private static bool bMsgReplyTimeOuted = false;
        private static UInt16 uiMsgReplyTimeOutTickCnt = 0;
        private static UInt16 uiMsgReplyTimeOut = 0;

        public static DispatcherTimer tmrMsgRxTimeout = new DispatcherTimer();
        private static bool bMsgRxTimeOuted = false;
        private static UInt16 uiMsgRxTimeOutTickCnt = 0;
        private static UInt16 uiMsgRxTimeOut = 0;

        private static bool _bSerialComEnabled = false;

        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;

        private static winMainWindow _winMain;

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
        /// Enabling creates and starts both threads and attaches the timer handlers. It returns
        /// false if the thread flags are still set. Disabling only clears the flags, and the loops
        /// see this and exit. Any other call, such as enabling twice, returns true and changes
        /// nothing.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            if (bEnable && !bSerialComEnabled)
            {
                if (!bReadThreadEnable && !bWriteThreadEnable)  // Start Read Thread only when it's stopped by SecCom_Close manually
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

                    // below we need to set Message Timeout GPtimer initialization, for replyTmr
                    tmrMsgRxTimeout.Tick -= tmrMsgRxTimeout_Tick;
                    tmrMsgRxTimeout.Tick += tmrMsgRxTimeout_Tick;
                    tmrMsgRxTimeout.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    tmrMsgRxTimeout.Start();
                    // Setting IsEnabled to false stops the timer again, so it stays idle with its
                    // interval set until MsgRxTimeout turns it on.
                    tmrMsgRxTimeout.IsEnabled = false;

                    tmrMsgReplyTimeOut.Tick -= tmrMsgReplyTimeOut_Tick;
                    tmrMsgReplyTimeOut.Tick += tmrMsgReplyTimeOut_Tick;
                    tmrMsgReplyTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    tmrMsgReplyTimeOut.Start();
                    // Also left stopped here; MsgReplyTimeout starts it when a frame is sent.
                    tmrMsgReplyTimeOut.IsEnabled = false;

                    return true;
                }
                else
                {
                    return false;
                }
            }

            // The threads are not joined; each leaves its loop on its next flag check.
            if (!bEnable && bSerialComEnabled)
            {
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;
                return true;
            }

            return true;
        }

        #region TX_MSG_COMMANDS

        /// <summary>
        /// Control word bits: 0x04 enables the output, 0x01 clears errors and 0x10 saves to EEPROM.
        /// For example, all three set gives 0x15.
        /// </summary>
        public static void TxMsg_SetOutputVoltage(byte bDevAddr, UInt16 uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            UInt16 uiControl;
            if (bOutEnabled)
            {
                uiControl = 0x04;
            }
            else
            {
                uiControl = 0;
            }
            if (bClearErrors)
            {
                uiControl += (0x01);
            }
            if (bSaveToEeprom)
            {
                uiControl += 0x10;
            }
            if (!bSendOver2ndCOM)
            {
                // Main-port payload: channel code, write flag 0x80, voltage high and low byte,
                // then the two control bytes. It is framed and queued without waiting for a reply.
                byte[] baData = new byte[Protocol_TXP3500_1048G.saChannels[3].bWriteArgsLengthInBytes + 2];

                baData[0] = Protocol_TXP3500_1048G.saChannels[3].bChannel_code;
                baData[1] = 0x80;
                baData[2] = (byte)(uiVoltage >> 8);
                baData[3] = (byte)(uiVoltage & 255);
                baData[4] = (byte)(uiControl >> 8);
                baData[5] = (byte)(uiControl & 255);

                SendMessage(CreateCompleteTxMessage(bDevAddr, baData, 1), false);
            }
            else
            {
                // The second port takes a bare 5-byte packet with no outer frame. It carries only
                // the low control byte, and the last byte is Protocol_TXP3500_1048G.CRC8 called
                // with this array and a length of 4.
                byte[] baData = new byte[5];
                baData[0] = Protocol_TXP3500_1048G.saChannels[3].bChannel_code;
                baData[1] = (byte)(uiVoltage >> 8);
                baData[2] = (byte)(uiVoltage & 255);
                baData[3] = (byte)(uiControl & 255);
                baData[4] = (byte)Protocol_TXP3500_1048G.CRC8(baData, baData.Length - 1);
                SendMessage2ndCOM(baData, false);
            }
        }

        public static UInt16[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, UInt16 uiData)
        {
            // Code and write flag come before the channel's write arguments, as in the other builders.
            byte[] caTxData = new byte[Protocol_TXP3500_1048G.saChannels[0x1B].bWriteArgsLengthInBytes + 2];
            caTxData[0] = Protocol_TXP3500_1048G.saChannels[0x1B].bChannel_code;
            caTxData[1] = 0x80;
            // 65535 is sent as a zero word instead of its own value.
            if (uiData != 65535)
            {
                caTxData[2] = (byte)(uiData >> 8);
                caTxData[3] = (byte)(uiData & 255);
            }
            else
            {
                caTxData[2] = 0;
                caTxData[3] = 0;
            }
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, caTxData, 1), true);
            // The reply is not returned here; it arrives later through the read thread and the
            // device's received events.
            return null;
        }

        /// <summary>
        /// Payload: channel code, write flag, boot control low byte, packet number high then low
        /// byte, and the packet bytes from index 5. CRC8 over all earlier bytes goes right after
        /// the packet.
        /// </summary>
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            byte[] caTxData = new byte[Protocol_TXP3500_1048G.saChannels[29].bWriteArgsLengthInBytes + baPacketData.Length + 1];

            caTxData[0] = Protocol_TXP3500_1048G.saChannels[29].bChannel_code;
            caTxData[1] = 0x80;
            caTxData[2] = (byte)uiBootControl;
            caTxData[3] = (byte)(uiPacketNumber >> 8);
            caTxData[4] = (byte)(uiPacketNumber & 255);
            for (int i = 0; i < baPacketData.Length; i++)
            {
                caTxData[5 + i] = baPacketData[i];
            }

            caTxData[5 + baPacketData.Length] = (byte)Protocol_TXP3500_1048G.CRC8(caTxData, caTxData.Length - 1);
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, caTxData, 1), true);
            return true;
        }

        /// <summary>
        /// Only the channel code and read flag 0x00 are set; the read-argument bytes after them
        /// stay zero.
        /// </summary>
        public static UInt16[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, UInt16 uiData)
        {
            byte[] caTxData = new byte[(Protocol_TXP3500_1048G.saChannels[bChannelID].bReadArgsLengthInBytes + 2)];
            caTxData[0] = Protocol_TXP3500_1048G.saChannels[bChannelID].bChannel_code;
            caTxData[1] = 0x00;
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, caTxData, 1), true);
            return null;
        }

        /// <summary>
        /// bData must hold at least the channel's write-argument length, because that many bytes
        /// are copied from it. bResponseRequest becomes header byte 4 of the frame.
        /// </summary>
        public static UInt16[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            byte[] caTxData = new byte[(Protocol_TXP3500_1048G.saChannels[bChannelID].bWriteArgsLengthInBytes + 2)];
            caTxData[0] = Protocol_TXP3500_1048G.saChannels[bChannelID].bChannel_code;
            caTxData[1] = 0x80;
            if (Protocol_TXP3500_1048G.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int i = 0; i < Protocol_TXP3500_1048G.saChannels[bChannelID].bWriteArgsLengthInBytes; i++)
                {
                    caTxData[2 + i] = bData[i];
                }
            }

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, caTxData, bResponseRequest), true);
            return null;
        }

        /// <summary>
        /// Channel 25's code is used when bCustomerOnly is set and 26's otherwise, but only if data
        /// is present; with empty data, byte 0 stays zero. The data bytes start at index 4 and the
        /// frame asks for no reply.
        /// </summary>
        public static UInt16[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            byte[] caTxData = new byte[baEepromData.Length + Protocol_TXP3500_1048G.saChannels[25].bWriteArgsLengthInBytes + 2];
            if (bCustomerOnly)
            {
                if (baEepromData.Length != 0)
                {
                    caTxData[0] = Protocol_TXP3500_1048G.saChannels[25].bChannel_code;
                }
            }
            else if (baEepromData.Length != 0)
            {
                caTxData[0] = Protocol_TXP3500_1048G.saChannels[26].bChannel_code;
            }
            caTxData[1] = 0x80;
            caTxData[2] = (byte)(bDataPointer >> 8);
            caTxData[3] = (byte)(bDataPointer & 255);
            for (int i = 0; i < baEepromData.Length; i++)
            {
                caTxData[4 + i] = baEepromData[i];
            }
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, caTxData, 0), true);
            return null;
        }

        /// <summary>
        /// The pointer goes in bytes 2 and 3, and only the low byte of uiLength is sent.
        /// </summary>
        public static UInt16[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, bool bCustomerOnly)
        {
            byte[] caTxData = new byte[Protocol_TXP3500_1048G.saChannels[25].bReadArgsLengthInBytes + 2];
            if (bCustomerOnly)
            {
                caTxData[0] = Protocol_TXP3500_1048G.saChannels[25].bChannel_code;
            }
            else
            {
                caTxData[0] = Protocol_TXP3500_1048G.saChannels[26].bChannel_code;
            }


            caTxData[1] = 0x00;
            caTxData[2] = (byte)(bDataPointer >> 8);
            caTxData[3] = (byte)(bDataPointer & 255);
            caTxData[4] = (byte)uiLength;
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, caTxData, 1), true);
            return null;
        }

        /// <summary>
        /// A read request whose only argument is the calibration pointer in byte 2.
        /// </summary>
        public static UInt16[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {
            byte[] caTxData = new byte[(Protocol_TXP3500_1048G.saChannels[28].bReadArgsLengthInBytes + 2)];
            caTxData[0] = Protocol_TXP3500_1048G.saChannels[28].bChannel_code;
            caTxData[1] = 0x00;
            caTxData[2] = bCalibPointer;
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, caTxData, 1), true);
            return null;
        }

        /// <summary>
        /// Writes the pointer and then the value high byte first. It is queued without waiting and
        /// with reply request 0, so the write thread moves on once the reply timer runs out.
        /// </summary>
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {
            byte[] caTxData = new byte[(Protocol_TXP3500_1048G.saChannels[28].bWriteArgsLengthInBytes + 2)];
            caTxData[0] = Protocol_TXP3500_1048G.saChannels[28].bChannel_code;
            caTxData[1] = 0x80;
            caTxData[2] = bCalibPointer;
            caTxData[3] = (byte)(uiData >> 8);
            caTxData[4] = (byte)(uiData & 255);
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, caTxData, 0), false);  //NO_REPLY = false
            return true;
        }
        #endregion TX_MSG_COMMANDS

        #region RX_MSG_METHOD
        /// <summary>
        /// Byte 7 holds the status in every reader below, and values are read high byte first.
        /// </summary>
        public static UInt16 RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            bCtrlStatus = baRxMsgData[7];
            // Byte 1 is the frame length. Above 10, the value bytes 8 and 9 come before the
            // checksum. 65535 marks a short frame. Example: 0x01, 0x2C gives 300.
            if (baRxMsgData[1] > 10)
            {
                return (UInt16)(((UInt16)(baRxMsgData[9] & 255) + (UInt16)(baRxMsgData[8] << 8)));
            }
            return 65535;
        }

        /// <summary>
        /// Bytes 8 to 13 each print as two digits in the form "AA.BB.CC-DD.EE.FF", so bytes 1, 2,
        /// 3, 4, 5, 6 give "01.02.03-04.05.06".
        /// </summary>
        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            string fws = (((((((baRxMsgData[8] & 255).ToString("00") + ".") + (baRxMsgData[9] & 255).ToString("00")) + ".") + (baRxMsgData[10] & 255).ToString("00")) + "-") + (baRxMsgData[11] & 255).ToString("00") + ".") + ((baRxMsgData[12] & 255).ToString("00") + ".") + ((baRxMsgData[13] & 255).ToString("00"));
            bCtrlStatus = baRxMsgData[7];
            return fws;
        }

        /// <summary>
        /// Reads four high-byte-first words from bytes 8 to 15; the frame must be at least 16 bytes
        /// long, or indexing throws.
        /// </summary>
        public static UInt16[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            UInt16[] uiResultData = new UInt16[4];
            bCtrlStatus = baRxMsgData[7];
            uiResultData[0] = (UInt16)(((UInt16)(baRxMsgData[9] & 255) + (UInt16)(baRxMsgData[8] << 8)));
            uiResultData[1] = (UInt16)(((UInt16)(baRxMsgData[11] & 255) + (UInt16)(baRxMsgData[10] << 8)));
            uiResultData[2] = (UInt16)(((UInt16)(baRxMsgData[13] & 255) + (UInt16)(baRxMsgData[12] << 8)));
            uiResultData[3] = (UInt16)(((UInt16)(baRxMsgData[15] & 255) + (UInt16)(baRxMsgData[14] << 8)));
            return uiResultData;
        }

        /// <summary>
        /// The address is in bytes 8 and 9, and data runs from index 10 up to, but not including,
        /// the final byte. A 15-byte frame gives 4 bytes from indices 10 to 13, an 11-byte frame
        /// gives an empty array, and anything shorter gives null with address 0.
        /// </summary>
        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out UInt16 bEepromAddress)
        {
            byte[] bResultData = null;
            bCtrlStatus = baRxMsgData[7];
            if (baRxMsgData.Length >= 11)
            {
                bResultData = new byte[baRxMsgData.Length - 8 - 2 - 1];
                bEepromAddress = Convert.ToUInt16((Convert.ToUInt16(baRxMsgData[8]) << 8) + Convert.ToUInt16(baRxMsgData[9]));
                Array.Copy(baRxMsgData, 10, bResultData, 0, bResultData.Length);
                return bResultData;
            }
            bEepromAddress = 0;
            return bResultData;
        }

        /// <summary>
        /// The pointer in byte 8 is always returned. The value in bytes 9 and 10 is used only when
        /// length byte 1 exceeds 11; otherwise 65535 is returned.
        /// </summary>
        public static UInt16 RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            bCalibrPointer = 0;
            bCtrlStatus = baRxMsgData[7];
            bCalibrPointer = (byte)(baRxMsgData[8] & 255);
            if (baRxMsgData[1] > 11)
            {
                return (UInt16)(((UInt16)(baRxMsgData[10] & 255) + (UInt16)(baRxMsgData[9] << 8)));
            }
            return 65535;
        }
        #endregion RX_MSG_METHOD

        /// <summary>
        /// Copies the caller's bytes into the slot, so the caller may reuse its array. Head equal
        /// to tail reads as empty; a full queue refuses the message.
        /// </summary>
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // Example: with head 39 and tail 0, (39 + 1) % 40 equals 0, the tail, so the message
            // is refused.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
            {
                return false;
            }
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < (int)baTxMessageData.Length; i++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            }
            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;
            bTxMessageBufHead++;
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead = 0;
            }
            return true;
        }

        /// <summary>
        /// Same ring rules as SendMessage, for the second port's queue.
        /// </summary>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
            {
                return false;
            }
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < (int)baTxMessageData.Length; i++)
            {
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];
            }
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;
            bTxMessageBufHead2ndCOM++;
            if (bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead2ndCOM = 0;
            }
            return true;
        }

        /// <summary>
        /// Drops every pending main-port message at once by making the tail equal the head. A frame
        /// already being written still goes out.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }


        /// <summary>
        /// Frame: 0xFF, total length, receiver, sender, reply request, 1, the payload, then a sum
        /// byte. For a 6-byte payload, byte 1 is 13 and the frame is 13 bytes. The sum byte is the
        /// low byte of all earlier bytes added together, so a sum of 0x0234 gives 0x34.
        /// </summary>
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            byte[] baTxMessage = new byte[(bTxdata.Length + 6) + 1];
            UInt16 i = 0;
            baTxMessage[0] = 0xFF;
            baTxMessage[1] = (byte)(7 + ((byte)bTxdata.Length));
            baTxMessage[2] = bReceiverAddr;
            baTxMessage[3] = Protocol_TXP3500_1048G.SenderAddress;
            baTxMessage[4] = bReplyRequest;
            baTxMessage[5] = 1;
            for (int i1 = 0; i1 < bTxdata.Length; i1++)
            {
                baTxMessage[6 + i1] = bTxdata[i1];
            }
            for (int j1 = 0; j1 < (baTxMessage.Length - 1); j1++)
            {
                i += baTxMessage[j1];
            }
            baTxMessage[baTxMessage.Length - 1] = (byte)(i & 255);
            return baTxMessage;
        }

        // this thread sends data on the COM 1 port
        public static void SendTxData()
        {
            // Clearing this at start keeps a wait left over from a previous thread from stopping
            // the first send.
            bRxEnable = false;
            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {
                // A reply timeout ends the wait so the next frame can go out.
                if (bMsgReplyTimeOuted && bRxEnable)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }
                // The reply timer also runs after frames that expect no reply, so sends are spaced
                // until it expires or a frame is received.
                if (!bRxEnable && !tmrMsgReplyTimeOut.IsEnabled)
                {
                    // The tail is copied so a ResetTxBuffer during the write can be detected
                    // below.
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        // 500 ms over a 100 ms interval gives a limit of 5, and the tick handler
                        // fires on the 6th tick, about 600 ms later.
                        MsgReplyTimeout(true,500);   //timeout 500 msec
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                        ((Utility)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 0x7F) , saTxMessageBuf[bSentTail].baTxMessage);
                        if (saTxMessageBuf[bSentTail].bWaitReply)
                        {
                            MsgReplyTimeout(true, 500);          //timeout 500 msec
                            bRxEnable = true;
                        }
                        // The tail moves on only if ResetTxBuffer has not moved it meanwhile.
                        lock (oTxTailLock)
                        {
                            if (bTxMessageBufTail == bSentTail)
                            {
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                            }
                        }
                        COMport.ComBinding.bComActivity = !COMport.ComBinding.bComActivity;
                    }
                    // The second port sends at most one packet per pass, and only while the main
                    // port is free to send.
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);
                        bTxMessageBufTail2ndCOM++;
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

        #region Read_Thread
        public static void ReadRxData()
        {
            byte bFifoReadByte_r = 0;
            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                // Drains every byte the FIFO holds before sleeping for 1 ms.
                while (COMport.GetFifoByte(out bFifoReadByte_r))
                {
                    // Each byte restarts the receive timer, so a gap of about 300 ms (200 ms gives
                    // a limit of 2, firing on the 3rd tick) makes the parser drop a partial frame.
                    MsgRxTimeout(true, 200);
                    Protocol_TXP3500_1048G.RxMessage saNewRxedMessage;
                    // The parser returns true only when this byte completes a frame, and then it
                    // hands the frame out through saNewRxedMessage.
                    if (Protocol_TXP3500_1048G.RxedMessageFrame(bFifoReadByte_r, out saNewRxedMessage))
                    {
                        // A complete frame ends any reply wait and stops the reply timer, which
                        // lets the write thread send the next frame.
                        bRxEnable = false;
                        MsgReplyTimeout(false,500);
                        RxMessageBuf[bRxMessageBufHead] = saNewRxedMessage;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                        {
                            bRxMessageBufHead = 0;
                        }
                        MsgRxTimeout(false, 200);
                        // Dispatching right after each store keeps the ring close to empty, since
                        // each call takes one message.
                        SortRxedMessagesByAddress();
                    }
                }
                Thread.Sleep(TimeSpan.FromMilliseconds(1));
            }
        }

        /// <summary>
        /// Handles at most one message, the one at the tail. DevList[0] is treated as the Utility
        /// log and skipped, and every other entry is cast to Device_TXP3500_1048G.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte DeviceIndex = 0;
            byte[] RxdMsgData = null;
            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                RxdMsgData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                DeviceIndex = 1;
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    // Devices with broadcast enabled get no events here, even when their address
                    // matches.
                    if (((Device_TXP3500_1048G)DeviceManager.DevList[i]).bBroadCastEnabled != true)
                    {
                        if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr)
                        {
                            // Every non-broadcast device whose address equals the sender gets the
                            // event, and DeviceIndex is always 1.
                            DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, DeviceIndex, RxdMsgData);
                        }
                    }
                }
                ((Utility)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, RxdMsgData);
                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                {
                    bRxMessageBufTail = 0;
                }
            }
        }

        private static void MsgReplyTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable)
            {
                // The limit is the timeout divided by the timer's Milliseconds component, so 500
                // ms at a 100 ms interval gives 5 ticks.
                uiMsgReplyTimeOut = (UInt16)(uiTimeOut1Ms / (Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds)));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else
            {
                // Stopping clears the timed-out flag only if the timer was running, so a timeout
                // that already fired stays set for the write thread.
                if ((!enable) && (tmrMsgReplyTimeOut.IsEnabled ))
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;
                }
            }
        }

        // this is the global Timer, no Device ID available
        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {
            // Besides ending the wait, a timeout calls COMport.InitFifo on the main port.
            if (++uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
                bRxEnable = false;
                COMport.InitFifo();
            }
        }

        private static void MsgRxTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable)
            {
                // Same tick arithmetic as MsgReplyTimeout, so 200 ms gives a limit of 2.
                uiMsgRxTimeOut = (UInt16)(uiTimeOut1Ms / (Convert.ToUInt16(tmrMsgRxTimeout.Interval.Milliseconds)));
                bMsgRxTimeOuted = false;
                uiMsgRxTimeOutTickCnt = 0;
                tmrMsgRxTimeout.IsEnabled = true;
            }
            else
            {
                if ((!enable) && (tmrMsgRxTimeout.IsEnabled))
                {
                    tmrMsgRxTimeout.IsEnabled = false;
                    bMsgRxTimeOuted = false;
                }
            }
        }


        private static void tmrMsgRxTimeout_Tick(object sender, EventArgs e)
        {
            // When the limit is passed, the frame parser is reset so the next byte starts a new
            // frame.
            if (++uiMsgRxTimeOutTickCnt > uiMsgRxTimeOut)
            {
                tmrMsgRxTimeout.IsEnabled = false;
                uiMsgRxTimeOutTickCnt = 0;
                bMsgRxTimeOuted = true;
                Protocol_TXP3500_1048G.ResetRxedMessageFrame();
            }
        }


        #endregion Read_Thread
    }
}
