/*
 * Builds command frames for test devices, queues them in fixed ring buffers, and runs two
 * background threads that move data over the serial ports. The TxMsg_ methods lay out a channel
 * code, a read or write flag and arguments, and CreateCompleteTxMessage wraps that in a frame for
 * SendMessage. SendTxData drains the primary queue one frame at a time, pausing while a reply is
 * awaited, and sends the second-port queue without waiting. ReadRxData feeds received bytes to the
 * frame parser and hands each complete frame to SortRxedMessagesByAddress, which routes it to the
 * matching devices and the trace list. Two DispatcherTimers with 100 ms ticks end reply waits and
 * reset half-received frames.
 */
using System.Threading;
using System;
using System.IO.Ports;
using System.Windows.Threading;
using System.Windows;
using static JalraRen.Utility;


namespace JalraRen.TestDev
{
    public static class SerialCom_TestDev

    {
        /// <summary>
        /// Replaced each time EnableSerialCom starts the threads; each loop keeps running only
        /// while the current thread is still the one stored here.
        /// </summary>
        public static Thread readThread, writeThread;
        public static byte[] baDeviceAddressList;

        /// <summary>
        /// Size of each ring buffer; one slot always stays empty, so at most 39 entries can be
        /// pending.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;

        /// <summary>
        /// Values for SendMessage's bWaitReply argument.
        /// </summary>
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;


        /// <summary>
        /// Polled by ReadRxData and SendTxData; clearing them makes both loops end on their next
        /// check.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;

        public static bool bReadThreadEnable { get { return _bReadThreadEnable; } set { _bReadThreadEnable = value; } }
        public static bool bWriteThreadEnable { get { return _bWriteThreadEnable; } set { _bWriteThreadEnable = value; } }
        public static bool bSerialComEnabled { get { return _bSerialComEnabled; } set { _bSerialComEnabled = value; } }
        public static winMainWindow winMain { get { return _winMain; } set { _winMain = value; } }

        /// <summary>
        /// Ring of parsed frames, filled at bRxMessageBufHead by ReadRxData and read at
        /// bRxMessageBufTail by SortRxedMessagesByAddress.
        /// </summary>
        public static Protocol_TestDev.RxMessage[] RxMessageBuf = new Protocol_TestDev.RxMessage[RX_MSG_BUF_SIZE];
        public static Protocol_TestDev.TxMessage[] saTxMessageBuf = new Protocol_TestDev.TxMessage[TX_MSG_BUF_SIZE];

        /// <summary>
        /// Head equal to tail means the ring is empty; both wrap at the buffer size.
        /// </summary>
        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;

        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Taken by ResetTxBuffer and by SendTxData when it moves the tail, so the two never move
        /// it at the same time.
        /// </summary>
        private static readonly object oTxTailLock = new object();

        private static winMainWindow _winMain;
        public static bool _bLockThread = true;

        /// <summary>
        /// True while a reply to the last sent frame is awaited; SendTxData sends nothing from the
        /// primary queue until it is false again.
        /// </summary>
        public static bool bRxEnable = false;


        /// <summary>
        /// Arguments for MsgReplyTimeout's enable flag.
        /// </summary>
        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;
        private static bool _bSerialComEnabled = false;

        /// <summary>
        /// Reply wait: uiMsgReplyTimeOut ticks are allowed, the tick handler counts them in
        /// uiMsgReplyTimeOutTickCnt, and bMsgReplyTimeOuted records expiry for SendTxData.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer();
        private static bool bMsgReplyTimeOuted = false;
        private static ushort uiMsgReplyTimeOutTickCnt = 0;
        private static ushort uiMsgReplyTimeOut = 0;
        //--------------------------------------
        public static DispatcherTimer tmrMsgRxTimeout = new DispatcherTimer();
        /// <summary>
        /// State for the inter-byte timeout that resets a partly received frame when the line goes
        /// quiet.
        /// </summary>
        private static bool bMsgRxTimeOuted = false;
        private static ushort uiMsgRxTimeOutTickCnt = 0;
        private static ushort uiMsgRxTimeOut = 0;

        //Second COM PORT
        public static Protocol_TestDev.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TestDev.TxMessage[TX_MSG_BUF_SIZE];

        /// <summary>
        /// Ring indexes for saTxMessageBuf2ndCOM, with the same empty and full rules as the primary
        /// queue.
        /// </summary>
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;

        //     Threads
        public static bool EnableSerialCom(bool bEnable)
        {
            // Starting is done only on a change from disabled to enabled. Asking for the state
            // already in place returns true without doing anything.
            if (bEnable == true && bSerialComEnabled == false)
            {
                // A thread flag still set while bSerialComEnabled is false blocks a restart, and
                // false is returned.
                if ((bReadThreadEnable == false) && (bWriteThreadEnable == false))
                {
                    readThread = new Thread(ReadRxData);
                    writeThread = new Thread(SendTxData);

                    bReadThreadEnable = true;

                    // A newly created thread is Unstarted, not Stopped, so Start is always reached
                    // here.
                    if (readThread.ThreadState != ThreadState.Stopped)
                        readThread.Start();

                    bWriteThreadEnable = true;
                    if (writeThread.ThreadState != ThreadState.Stopped)
                        writeThread.Start();

                    writeThread.Priority = ThreadPriority.Highest;
                    readThread.Priority = ThreadPriority.Highest;

                    bSerialComEnabled = true;

                    // Removing the handler before adding it keeps one registration when enabling
                    // is repeated.
                    tmrMsgRxTimeout.Tick -= new EventHandler(tmrMsgRxTimeout_Tick);
                    tmrMsgRxTimeout.Tick += new EventHandler(tmrMsgRxTimeout_Tick);
                    tmrMsgRxTimeout.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    // Start followed by IsEnabled = false leaves each timer set up but idle.
                    // MsgReplyTimeout and MsgRxTimeout switch them on when needed.
                    tmrMsgRxTimeout.Start();
                    tmrMsgRxTimeout.IsEnabled = false;


                    tmrMsgReplyTimeOut.Tick -= new EventHandler(tmrMsgReplyTimeOut_Tick);
                    tmrMsgReplyTimeOut.Tick += new EventHandler(tmrMsgReplyTimeOut_Tick);
                    tmrMsgReplyTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    tmrMsgReplyTimeOut.Start();
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    return true;
                }
                return false;
            }
            else if (bEnable == false && bSerialComEnabled == true)
            {
                // Only the flags are cleared; the loops see them and exit, and the timers are left
                // as they are.
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;
                return true;
            }
            return true;
        }

        public static void TxMsg_SetOutputVoltage(byte bDevAddr, double dVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            // Control word bits: 0x04 output on, 0x01 clear errors, 0x10 save to EEPROM. The else
            // branch clears bit 2, which is already 0 when starting from zero.
            ushort Ctrl1 = 0;
            if (bOutEnabled == true)
                Ctrl1 |= 0x04;
            else
                Ctrl1 &= 0xFB;

            if (bClearErrors == true)
                Ctrl1 |= 0x01;

            if (bSaveToEeprom == true)
                Ctrl1 |= 0x0010;
            // Scaled by channel 3's unit factor and then truncated to 16 bits. With a factor of
            // 100, 12.5 becomes 1250 = 0x04E2, sent as 0x04 then 0xE2.
            dVoltage *= Protocol_TestDev.saChannels[3].uiUnit;

            if (bSendOver2ndCOM == false)
            {
                byte[] Messages = new byte[0];
                // Indexes 2 to 5 are written, so channel 3's write-argument length must be at
                // least 4.
                byte[] TxData = new byte[Protocol_TestDev.saChannels[3].bWriteArgsLengthInBytes + 2];
                TxData[0] = Protocol_TestDev.saChannels[3].bChannel_code;
                TxData[1] = 0x80;   // Write command;
                TxData[2] = (byte)((ushort)(dVoltage) >> 8);
                TxData[3] = (byte)((ushort)(dVoltage) & 0x00FF);
                TxData[4] = (byte)((ushort)(Ctrl1) >> 8);
                TxData[5] = (byte)((ushort)(Ctrl1) & 0x00FF);

                SendMessage(CreateCompleteTxMessage(bDevAddr, TxData, 1), false);
            }

            else
            {
                // The second port takes a raw 5-byte message with no frame header: code, voltage
                // high, voltage low, low byte of the control word, and a CRC8 byte from
                // Protocol_TestDev.CRC8 given the array and a length of 4.
                byte[] Messages = new byte[5];

                Messages[0] = Protocol_TestDev.saChannels[3].bChannel_code;
                Messages[1] = (byte)((ushort)(dVoltage) >> 8);
                Messages[2] = (byte)((ushort)(dVoltage) & 0x00FF);
                Messages[3] = (byte)((ushort)(Ctrl1) & 0x00FF);
                Messages[4] = (byte)Protocol_TestDev.CRC8(Messages, Messages.Length - 1);

                SendMessage2ndCOM(Messages, NO_REPLY);
            }
        }

        public static ushort[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, ushort uiData)
        {
            // Code and write flag come before the channel's write arguments.
            byte[] TxData = new byte[Protocol_TestDev.saChannels[27].bWriteArgsLengthInBytes + 2];
            byte[] Messages = new byte[0];
            TxData[0] = Protocol_TestDev.saChannels[27].bChannel_code;
            TxData[1] = 0x80;   // Write command;
            // 0xFFFF is sent as 0x0000; any other value goes out big-endian.
            if (uiData != 0xFFFF)
            {
                TxData[2] = (byte)((ushort)(uiData) >> 8);
                TxData[3] = (byte)((ushort)(uiData) & 0x00FF);
            }
            else
            {
                TxData[2] = (byte)((ushort)(0x0000) >> 8);
                TxData[3] = (byte)((ushort)(0x0000) & 0x00FF);
            }

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, TxData, 1), WAIT_REPLY);
            return null;
        }

        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // Layout: code, write flag, boot control low byte, packet number big-endian, packet
            // bytes, then a CRC8 byte over the bytes before it. This is framed again by
            // CreateCompleteTxMessage.
            byte[] TxData = new byte[Protocol_TestDev.saChannels[29].bWriteArgsLengthInBytes + baPacketData.Length + 1];
            byte[] Messages = new byte[0];
            TxData[0] = Protocol_TestDev.saChannels[29].bChannel_code;
            TxData[1] = 0x80;   // Write command;
            TxData[2] = (byte)(uiBootControl);
            TxData[3] = (byte)((ushort)(uiPacketNumber) >> 8);
            TxData[4] = (byte)((ushort)(uiPacketNumber) & 0x00FF);

            for (int i = 0; i < baPacketData.Length; i++)
                TxData[5 + i] = baPacketData[i];

            TxData[5 + baPacketData.Length] = (byte)Protocol_TestDev.CRC8(TxData, TxData.Length - 1);

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, TxData, 1), WAIT_REPLY);

            return true;
        }

        public static ushort[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData)
        {
            // Only the code and read flag (0x00) are set, so any other read-argument bytes go out
            // as zero.
            byte[] TxData = new byte[Protocol_TestDev.saChannels[bChannelID].bReadArgsLengthInBytes + 2];
            byte[] Messages = new byte[0];
            TxData[0] = Protocol_TestDev.saChannels[bChannelID].bChannel_code;
            TxData[1] = (byte)0x00;// Read command;
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, TxData, 1), WAIT_REPLY);
            return null;
        }

        public static ushort[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            // Exactly bWriteArgsLengthInBytes bytes are copied from bData, which must hold at
            // least that many.
            byte[] TxData = new byte[Protocol_TestDev.saChannels[bChannelID].bWriteArgsLengthInBytes + 2];
            byte[] Messages = new byte[0];
            TxData[0] = Protocol_TestDev.saChannels[bChannelID].bChannel_code;
            TxData[1] = 0x80;   // Write command;

            if (Protocol_TestDev.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
                for (int i = 0; i < Protocol_TestDev.saChannels[bChannelID].bWriteArgsLengthInBytes; i++)
                    TxData[(2 + i)] = bData[i];

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, TxData, bResponseRequest), WAIT_REPLY);
            return null;
        }

        public static ushort[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            // Channel 25 is used when bCustomerOnly is set and channel 26 otherwise. With empty
            // data the code byte stays 0.
            byte[] TxData = new byte[baEepromData.Length + Protocol_TestDev.saChannels[25].bWriteArgsLengthInBytes + 2];
            byte[] Messages = new byte[0];

            if (bCustomerOnly == true)
            {
                if (baEepromData.Length != 0)
                    TxData[0] = Protocol_TestDev.saChannels[25].bChannel_code;
            }
            else
            {
                if (baEepromData.Length != 0)
                    TxData[0] = Protocol_TestDev.saChannels[26].bChannel_code;
            }

            TxData[1] = 0x80;   // Write command;
            // Because the pointer is a byte, shifting it right by 8 gives 0, and the low byte
            // carries the whole pointer.
            TxData[2] = (byte)(bDataPointer >> 8);
            TxData[3] = (byte)(bDataPointer & 0x00FF);

            for (int i = 0; i < baEepromData.Length; i++)
                TxData[4 + i] = baEepromData[i];

            // The frame's reply-request flag is 0, but the message is still queued with
            // WAIT_REPLY, so sending pauses until a reply or the timeout.
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, TxData, 0), WAIT_REPLY);
            return null;
        }

        public static ushort[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, bool bCustomerOnly)
        {
            byte[] TxData = new byte[Protocol_TestDev.saChannels[25].bReadArgsLengthInBytes + 2];
            byte[] Messages = new byte[0];

            if (bCustomerOnly == true)
                TxData[0] = Protocol_TestDev.saChannels[25].bChannel_code;
            else
                TxData[0] = Protocol_TestDev.saChannels[26].bChannel_code;

            TxData[1] = 0x00;   // Read command;
            TxData[2] = (byte)(bDataPointer >> 8);
            TxData[3] = (byte)(bDataPointer & 0x00FF);
            // Only the low byte of uiLength is sent, so this channel's read-argument length must
            // be at least 3.
            TxData[4] = (byte)(uiLength);

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, TxData, 1), WAIT_REPLY);
            return null;
        }

        public static ushort[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] TxData = new byte[Protocol_TestDev.saChannels[28].bReadArgsLengthInBytes + 2];
            byte[] Messages = new byte[0];
            TxData[0] = Protocol_TestDev.saChannels[28].bChannel_code;
            TxData[1] = 0x00;// Read command;
            TxData[2] = bCalibPointer;

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, TxData, 1), WAIT_REPLY);
            return null;
        }

        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] TxData = new byte[Protocol_TestDev.saChannels[28].bWriteArgsLengthInBytes + 2];
            byte[] Messages = new byte[0];

            TxData[0] = Protocol_TestDev.saChannels[28].bChannel_code;
            TxData[1] = 0x80;   // Write command;
            TxData[2] = bCalibPointer;

            // Frame is pointer, then value big-endian; for example 0x1234 goes as 0x12, 0x34. It
            // is queued with reply flag 0 and NO_REPLY, and true is returned whatever SendMessage
            // reports.
            TxData[3] = (byte)(uiData >> 8);
            TxData[4] = (byte)(uiData & 0x00FF);

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, TxData, 0), NO_REPLY);
            return true;
        }

        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Byte 7 is the control/status byte. The value is big-endian in bytes 8 and 9; for
            // example 0x01 0x2C gives 300.
            bCtrlStatus = baRxMsgData[7];
            // Byte 1 is the frame length. At 10 or less the checksum follows fewer than two value
            // bytes, and 0xFFFF is returned instead of a value.
            if (baRxMsgData[1] > 10)
                return (ushort)((baRxMsgData[9] & 0xff) + (ushort)(baRxMsgData[8] << 8));
            else
                return 0xFFFF;
        }

        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            string strFW;
            // Six bytes, each shown with two digits. Bytes 1,2,3,4,5,6 give "01.02.03-04.05.06".
            // The frame must have at least 14 bytes.
            strFW = (baRxMsgData[8] & 0xff).ToString("00") + "." +
                    (baRxMsgData[9] & 0xff).ToString("00") + "." +
                    (baRxMsgData[10] & 0xff).ToString("00") + "-" +
                    (baRxMsgData[11] & 0xff).ToString("00") + "." +
                    (baRxMsgData[12] & 0xff).ToString("00") + "." +
                    (baRxMsgData[13] & 0xff).ToString("00");

            bCtrlStatus = baRxMsgData[7];
            return strFW;
        }

        public static ushort[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            ushort[] Return = new ushort[4];
            bCtrlStatus = baRxMsgData[7];

            // Four big-endian words from bytes 8 to 15, so the frame must have at least 16 bytes.
            Return[0] = (ushort)((baRxMsgData[9] & 0xff) + (ushort)(baRxMsgData[8] << 8));
            Return[1] = (ushort)((baRxMsgData[11] & 0xff) + (ushort)(baRxMsgData[10] << 8));
            Return[2] = (ushort)((baRxMsgData[13] & 0xff) + (ushort)(baRxMsgData[12] << 8));
            Return[3] = (ushort)((baRxMsgData[15] & 0xff) + (ushort)(baRxMsgData[14] << 8));
            return Return;
        }

        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out ushort bEepromAddress)
        {
            byte[] Return = null;
            bCtrlStatus = baRxMsgData[7];

            // Bytes 0 to 7 are header and status, 8 and 9 the address, and the last byte is left
            // out. A 16-byte frame yields 5 data bytes, taken from indexes 10 to 14. Shorter
            // frames return null with address 0.
            if (baRxMsgData.Length >= 11)
            {
                Return = new byte[baRxMsgData.Length - 8 - 2 - 1];
                bEepromAddress = (ushort)((baRxMsgData[8] << 8) + (ushort)(baRxMsgData[9] & 0xff));
                Array.Copy(baRxMsgData, 10, Return, 0, Return.Length);
            }
            else
                bEepromAddress = 0;
            return Return;
        }

        public static ushort RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            bCalibrPointer = 0;
            bCtrlStatus = baRxMsgData[7];
            bCalibrPointer = (byte)(baRxMsgData[8] & 0xff);

            // Pointer at byte 8 and value big-endian at bytes 9 and 10, before the checksum. 0xFFFF
            // comes back when the length byte is 11 or less.
            if (baRxMsgData[1] > 11)
                return (ushort)((baRxMsgData[10] & 0xff) + (ushort)(baRxMsgData[9] << 8));
            else
                return 0xFFFF;
        }

        /// <summary>
        /// Queues a copy at head, which wraps at TX_MSG_BUF_SIZE. Head == tail means empty, so a
        /// message that would make them equal is dropped, and SendTxData consumes from tail.
        /// </summary>
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // Full when advancing head would land on tail. With head 39 and tail 0, (39 + 1) % 40
            // = 0, so the call returns false and nothing is queued.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                return false;
            // The bytes are copied into a new array, so the caller can reuse its array after
            // queuing.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];

            for (int i = 0; i < baTxMessageData.Length; i++)
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];

            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;
            bTxMessageBufHead++;

            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
                bTxMessageBufHead = 0;

            return true;
        }
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            // Same ring rules as SendMessage, but for the queue that SendTxData writes to
            // COMport2.
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
                return false;
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];

            for (int i = 0; i < baTxMessageData.Length; i++)
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];

            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;
            bTxMessageBufHead2ndCOM++;

            if (bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE)
                bTxMessageBufHead2ndCOM = 0;

            return true;
        }

        public static void ResetTxBuffer()
        {
            // Pending messages are discarded by making tail equal to head. Any frame already being
            // written still completes.
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            byte[] baCompleteTxMessage = new byte[bTxdata.Length + 6 + 1]; //( 255  | Length | Sender | Recipient | ControlFlags |Number of messages | .... [array of bytes length 1...250] | 2 bytes CRC16 )
            ushort uiCRC16 = 0;
            baCompleteTxMessage[0] = 0xFF; //START_FRAME;
            // The length byte counts the whole frame, from start byte to checksum. Four data bytes
            // give an 11-byte array and a length byte of 11.
            baCompleteTxMessage[1] = (byte)(7 + (byte)bTxdata.Length);
            baCompleteTxMessage[2] = bReceiverAddr;
            baCompleteTxMessage[3] = Protocol_TestDev.SenderAddress;
            baCompleteTxMessage[4] = bReplyRequest;//Control Flags;
            baCompleteTxMessage[5] = 1;//Number of Messages;

            for (int i = 0; i < bTxdata.Length; i++)
                baCompleteTxMessage[6 + i] = bTxdata[i];

            // The final byte is the low eight bits of the plain sum of every earlier byte. Bytes
            // that sum to 0x1A3 produce 0xA3.
            for (int i = 0; i < baCompleteTxMessage.Length - 1; i++)
                uiCRC16 += baCompleteTxMessage[i];

            baCompleteTxMessage[baCompleteTxMessage.Length - 1] = (byte)(uiCRC16 & 0x00FF);
            return baCompleteTxMessage;
        }

        public static void SendTxData()
        {
            bRxEnable = false;
            // A thread left over from an earlier EnableSerialCom call exits here because it no
            // longer matches writeThread.
            while (bWriteThreadEnable && (Thread.CurrentThread == writeThread))
            {
                // A reply wait that the tick handler ended is cleared here so the next frame can
                // go out.
                if (bMsgReplyTimeOuted == true && bRxEnable == true)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }

                if (bRxEnable == false && !tmrMsgReplyTimeOut.IsEnabled)
                {
                    // The tail is read once so that a ResetTxBuffer during the write can be
                    // detected under the lock below.
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        // Every frame arms the reply timer, and the outer check waits for it to be
                        // off. So even frames queued without a reply wait until a received frame
                        // cancels the timer or about 600 ms pass.
                        MsgReplyTimeout(TMR_TIMEOUT_EN, 500);
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                        ((Utility)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & ~0x80), saTxMessageBuf[bSentTail].baTxMessage);
                        if (saTxMessageBuf[bSentTail].bWaitReply)
                        {
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 500);
                            bRxEnable = true;
                        }
                        // A ResetTxBuffer during the write has already moved the tail; it is then
                        // left where the reset put it.
                        lock (oTxTailLock)
                        {
                            if (bTxMessageBufTail == bSentTail)
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                        }
                        // Toggled once per sent frame for activity display.
                        COMport.ComBinding.bComActivity = !COMport.ComBinding.bComActivity;
                    }
                    // The second port's queue sends one message per pass, with no reply wait and
                    // no timer.
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);
                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                            bTxMessageBufTail2ndCOM = 0;
                    }
                    // Pacing after each send attempt; the 2 ms sleep below runs on every pass,
                    // including while a reply is awaited.
                    Thread.Sleep(8);
                }
                Thread.Sleep(2);
            }
        }

        public static void ReadRxData()
        {
            byte bRxByte = 0;
            Protocol_TestDev.RxMessage RxMsg;

            while (bReadThreadEnable && (Thread.CurrentThread == readThread))
            {
                // All waiting bytes are drained before sleeping. Each byte restarts the 200 ms
                // inter-byte timer, so a partial frame is dropped after about 300 ms of silence.
                while (COMport.GetFifoByte(out bRxByte))
                {

                    MsgRxTimeout(true, 200);
                    if (Protocol_TestDev.RxedMessageFrame(bRxByte, out RxMsg))
                    {
                        // Any complete frame ends the reply wait and cancels its timer, so
                        // SendTxData may send the next queued frame.
                        bRxEnable = false;    //Stops transmission
                        MsgReplyTimeout(false, 500); //Cancels response Timeout

                        // Stored without a full check. In this file SortRxedMessagesByAddress runs
                        // right after each store and consumes it, so the tail keeps pace.
                        RxMessageBuf[bRxMessageBufHead] = RxMsg;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                            bRxMessageBufHead = 0;

                        MsgRxTimeout(false, 200); //Cancels Timeout

                        SortRxedMessagesByAddress();         // Process the Rx messages
                    }
                }

                Thread.Sleep(1);

            }
        }

        public static void SortRxedMessagesByAddress()
        {
            byte ChannelPointer = 0;
            byte[] TheBytes = null;

            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                // Only the frame at the tail is processed per call.
                TheBytes = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                ChannelPointer = 1;

                // Index 0 is skipped because it is the Utility trace list. Every later entry is
                // cast to Device_TestDev, so it must be one. A frame goes to each non-broadcast
                // device whose address equals the sender, with channel pointer 1.
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    if (((Device_TestDev)DeviceManager.DevList[i]).bBroadCastEnabled == false)
                        if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr)
                            DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, ChannelPointer, TheBytes);
                }

                // Shows RX convers on tracing list
                ((Utility)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, TheBytes);

                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                    bRxMessageBufTail = 0;
            }
        }

        private static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable == true)
            {   //calculate how many ticks are in the timeout
                // Timeout in ms divided by the 100 ms tick interval: 500 gives 5 ticks. Enabling
                // again restarts the count.
                uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;

                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else if (enable == false && tmrMsgReplyTimeOut.IsEnabled == true)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                bMsgReplyTimeOuted = false;
            }
        }

        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {
            uiMsgReplyTimeOutTickCnt++;
            // The count must go past the limit, so 5 ticks expire on the sixth tick, about 600 ms
            // after arming.
            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
                // Clearing the wait lets SendTxData continue. Reinitialising the FIFO drops any
                // late bytes of the reply that never completed.
                bRxEnable = false;
                COMport.InitFifo();
                return;
            }
        }

        private static void MsgRxTimeout(bool enable, ushort uiTimeOut1Ms)
        {

            if (enable == true)
            {   //calculate how many ticks are in the timeout
                // 200 ms over 100 ms ticks gives 2, so expiry comes on the third tick without a
                // new byte, about 300 ms.
                uiMsgRxTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgRxTimeout.Interval.Milliseconds));
                bMsgRxTimeOuted = false;
                uiMsgRxTimeOutTickCnt = 0;
                tmrMsgRxTimeout.IsEnabled = true;
            }
            else if (enable == false && tmrMsgRxTimeout.IsEnabled == true)
            {
                tmrMsgRxTimeout.IsEnabled = false;
                bMsgRxTimeOuted = false;
            }
        }

        private static void tmrMsgRxTimeout_Tick(object sender, EventArgs e)
        {
            uiMsgRxTimeOutTickCnt++;
            // The frame parser is reset on expiry, so bytes left over from a stalled frame are not
            // joined to the next one.
            if (uiMsgRxTimeOutTickCnt > uiMsgRxTimeOut)
            {
                tmrMsgRxTimeout.IsEnabled = false;
                uiMsgRxTimeOutTickCnt = 0;
                bMsgRxTimeOuted = true;
                Protocol_TestDev.ResetRxedMessageFrame();
            }
        }
    }
}
