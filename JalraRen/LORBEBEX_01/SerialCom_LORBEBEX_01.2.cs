/*
 * Serial link to LORBEBEX_01 devices. Request frames are built here and queued in a ring buffer,
 * and a write thread sends them one at a time. A read thread assembles incoming bytes into frames
 * and hands each one to the devices whose address matches the sender. The TxMsg_ methods build a
 * channel payload, wrap it with CreateCompleteTxMessage and queue it with SendMessage. The RxMsg_
 * methods decode frames the caller passes in. The two threads share the bRxEnable flag and the
 * queue indexes, and two DispatcherTimers end a reply wait or a half-received frame.
 * EnableSerialCom(true) must run before anything queued is sent.
 */
using System;
using System.Windows;
using System.Threading;
using System.Windows.Threading;

namespace JalraRen.LORBEBEX_01
{
    /// <summary>
    /// All members are static, so every caller shares one set of queues, threads and timers.
    /// </summary>
    public static class SerialCom_LORBEBEX_01
    {
        #region Members

        /// <summary>
        /// Both threads are created in EnableSerialCom. Each loop also checks that it is still the
        /// thread stored here, so replacing the reference makes an older thread leave its loop.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;
        /// <summary>
        /// The two threads read these loop flags on every pass, so clearing them ends the loops
        /// after the current sleep.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;

        public static byte[] baDeviceAddressList;

        /// <summary>
        /// Rx ring buffer. ReadRxData writes at the head and SortRxedMessagesByAddress reads at the
        /// tail; equal indexes mean it is empty.
        /// </summary>
        public static Protocol_LORBEBEX_01.RxMessage[] RxMessageBuf = new Protocol_LORBEBEX_01.RxMessage[RX_MSG_BUF_SIZE];

        /// <summary>
        /// Tx ring buffer. One slot always stays empty to tell full from empty, so at most 39
        /// frames can wait at once.
        /// </summary>
        public static Protocol_LORBEBEX_01.TxMessage[] saTxMessageBuf = new Protocol_LORBEBEX_01.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Guards the Tx tail between ResetTxBuffer and the write thread's advance after a send.
        /// </summary>
        private static readonly object oTxTailLock = new object();

        /// <summary>
        /// Queue for the second port, with the same full and empty rules as the first. Entries
        /// carry no parity setting.
        /// </summary>
        public static Protocol_LORBEBEX_01.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_LORBEBEX_01.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;

        public static bool _bLockThread = true;
        /// <summary>
        /// The buffer indexes are bytes, so these sizes must stay at 255 or below.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;
        /// <summary>
        /// True while the write thread waits for a reply. No further frame goes out on the first
        /// port until the read thread or the reply timeout clears it.
        /// </summary>
        public static bool bRxEnable = false;
        
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;
        public const bool PARITY = true;
        public const bool NO_PARITY = false;
        
        /// <summary>
        /// These DispatcherTimers belong to the dispatcher of the thread that first touches this
        /// class. Their Tick handlers run there, not on the worker threads.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer();
        public static DispatcherTimer tmrMsgRxTimeout = new DispatcherTimer();
        private static bool bMsgReplyTimeOuted = false;
        /// <summary>
        /// Counts 100 ms ticks since the reply wait started; uiMsgReplyTimeOut is the limit in
        /// ticks.
        /// </summary>
        private static ushort uiMsgReplyTimeOutTickCnt = 0;
        private static ushort uiMsgReplyTimeOut = 0;
        private static bool bMsgRxTimeOuted = false;
        /// <summary>
        /// Same pair for the gap between received bytes.
        /// </summary>
        private static ushort uiMsgRxTimeOutTickCnt = 0;
        private static ushort uiMsgRxTimeOut = 0;
        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;
        private static bool _bSerialComEnabled = false;
        private static winMainWindow _winMain;

        public static bool bReadThreadEnable
        {
            get { return _bReadThreadEnable; }
            set{ _bReadThreadEnable = value;}
        } 

        public static bool bWriteThreadEnable
        {
            get { return _bWriteThreadEnable; }
            set { _bWriteThreadEnable = value; }
        }

        public static bool bSerialComEnabled
        {
            get { return _bSerialComEnabled; }
            set  { _bSerialComEnabled = value;}
        }

        public static winMainWindow winMain
        {
            get { return _winMain; }
            set { _winMain = value; }
        }
        #endregion

        #region Interface Function

        /// <summary>
        /// Returns false only when enabling while a thread flag is already set and
        /// bSerialComEnabled is clear. Enabling twice, or disabling when already disabled, changes
        /// nothing and returns true.
        /// </summary>
        public static bool EnableSerialCom(Boolean bEnable)
        {
            if (bEnable && !bSerialComEnabled)
            {
                if (!bReadThreadEnable && !bWriteThreadEnable)
                {
                    readThread = new Thread(new ThreadStart(ReadRxData));
                    writeThread = new Thread(new ThreadStart(SendTxData));

                    bReadThreadEnable = true;
                    // A newly built thread is Unstarted, so this check passes and Start runs.
                    if (readThread.ThreadState != ThreadState.Stopped)
                        readThread.Start();

                    bWriteThreadEnable = true;
                    if (writeThread.ThreadState != ThreadState.Stopped)
                        writeThread.Start();

                    writeThread.Priority = ThreadPriority.Highest;
                    readThread.Priority = ThreadPriority.Highest;

                    bSerialComEnabled = true;

                    // Timer use for message reply and message arrive wait servive.
                    tmrMsgRxTimeout.Tick -= new EventHandler(tmrMsgRxTimeout_Tick);
                    // Removing the handler before adding it stops repeated enables from attaching
                    // it twice.
                    tmrMsgRxTimeout.Tick += new EventHandler(tmrMsgRxTimeout_Tick);
                    // The 100 ms interval is the unit the timeout helpers divide by, so 500 ms
                    // becomes 5 ticks.
                    tmrMsgRxTimeout.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    tmrMsgRxTimeout.Start();
                    // Start followed by IsEnabled = false leaves the timer set up but idle until
                    // MsgRxTimeout or MsgReplyTimeout turns it on.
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
            else if (!bEnable && bSerialComEnabled)
            {
                // Disabling only clears the flags. The threads leave on their next check, while
                // the timers and any queued frames stay as they are.
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;
                return true;
            }
            return true;

        }
        #endregion

        #region BOOT LODER MESSAGES

        /// <summary>
        /// Payload layout: channel code, write operation, the low byte of uiBootControl, the packet
        /// number high then low, the packet bytes, then a CRC8. The CRC is written at 5 + packet
        /// length, which is the last slot only when the BOOT write-argument length is 5. For
        /// example, 64 packet bytes give a 70-byte buffer with the CRC at index 69.
        /// </summary>
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            byte[] baBuf = new byte[Protocol_LORBEBEX_01.saChannels[(int)Protocol_LORBEBEX_01.Channel_ids.BOOT].bWriteArgsLengthInBytes + baPacketData.Length + 1];
            byte[] baDeviceMsg = new byte[0];

            baBuf[0] = Protocol_LORBEBEX_01.saChannels[(int)Protocol_LORBEBEX_01.Channel_ids.BOOT].bChannel_code;
            baBuf[1] = Protocol_LORBEBEX_01.WRITE_CHANNEL;

            baBuf[2] = (byte)uiBootControl;
            baBuf[3] = (byte)(uiPacketNumber >> 8);//packet number h
            baBuf[4] = (byte)(uiPacketNumber);     //packet number l
            for (int i = 0; i < baPacketData.Length; i++)
            {
                baBuf[5 + i] = (byte)(baPacketData[i]);
            }
            // CRC8 gets the buffer and a count one short of its length, so the CRC slot itself is
            // left out.
            baBuf[(5 + baPacketData.Length)] = (byte)Protocol_LORBEBEX_01.CRC8(baBuf, baBuf.Length - 1);

            baDeviceMsg = CreateCompleteTxMessage(bReceiverAddress, baBuf, Protocol_LORBEBEX_01.INSTANT_RESPOND);

            // Queued with WAIT_REPLY, so the write thread holds later frames until a reply arrives
            // or the 500 ms wait ends.
            SendMessage(baDeviceMsg, WAIT_REPLY, NO_PARITY);

            return true;
        }

        /// <summary>
        /// The buffer holds the two header bytes plus the channel's write-argument length.
        /// baPacketData must not be longer than that length, or the copy runs past the end of the
        /// array.
        /// </summary>
        public static bool TxMsg_WriteBootloaderPowerModule(byte bReceiverAddress, byte[] baPacketData, bool bWaitReply)
        {
            int iCnt = 0;
            byte[] baBuf = new byte[Protocol_LORBEBEX_01.saChannels[(int)Protocol_LORBEBEX_01.Channel_ids.BOOT_POWER_MODULE].bWriteArgsLengthInBytes + 2/*channel code + command*/];
            byte[] baDeviceMsg = new byte[0];

            // Channel code
            baBuf[iCnt++] = Protocol_LORBEBEX_01.saChannels[(int)Protocol_LORBEBEX_01.Channel_ids.BOOT_POWER_MODULE].bChannel_code;
            baBuf[iCnt++] = Protocol_LORBEBEX_01.WRITE_CHANNEL;
            for (int i = 0; i < baPacketData.Length; i++)
            {
                baBuf[iCnt++] = (byte)(baPacketData[i]);
            }

            // Convert.ToByte turns the flag into 1 or 0, which becomes the reply-request byte of
            // the frame.
            baDeviceMsg = CreateCompleteTxMessage(bReceiverAddress, baBuf, Convert.ToByte(bWaitReply));

            SendMessage(baDeviceMsg, bWaitReply, NO_PARITY);

            return true;
        }
        #endregion

        #region DEVICE MAINTENANCE MESSAGES

        /// <summary>
        /// bChannelID indexes saChannels directly. The read-argument bytes stay zero and the method
        /// returns null; the device's answer arrives later through ReadRxData and
        /// SortRxedMessagesByAddress.
        /// </summary>
        public static UInt16[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, UInt16 uiData)
        {
            byte[] baBuf = new byte[Protocol_LORBEBEX_01.saChannels[bChannelID].bReadArgsLengthInBytes + 2];
            byte[] baDeviceMsg = new byte[0];

            // Channel code
            baBuf[0] = Protocol_LORBEBEX_01.saChannels[bChannelID].bChannel_code;
            baBuf[1] = Protocol_LORBEBEX_01.READ_CHANNEL;

            // Channel arguments
            // ...none

            // Create full message with sender and receiver addresses, and length
            baDeviceMsg = CreateCompleteTxMessage(bReceiverAddress, baBuf, Protocol_LORBEBEX_01.INSTANT_RESPOND);

            SendMessage(baDeviceMsg, WAIT_REPLY, NO_PARITY);

            return null;
        }

        /// <summary>
        /// Copies exactly bWriteArgsLengthInBytes bytes from bData, so bData must hold at least
        /// that many. The frame is queued with WAIT_REPLY whatever bResponseRequest says.
        /// </summary>
        public static UInt16[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            byte[] baBuf = new byte[Protocol_LORBEBEX_01.saChannels[bChannelID].bWriteArgsLengthInBytes + 2];
            byte[] baDeviceMsg = new byte[0];

            // Channel code
            baBuf[0] = Protocol_LORBEBEX_01.saChannels[bChannelID].bChannel_code;
            baBuf[1] = Protocol_LORBEBEX_01.WRITE_CHANNEL;

            // Channel arguments
            if (Protocol_LORBEBEX_01.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int i = 0; i < Protocol_LORBEBEX_01.saChannels[bChannelID].bWriteArgsLengthInBytes; i++)
                {
                    baBuf[2 + i] = (byte)(bData[i]);
                }
            }

            // Create full message with sender and receiver addresses, and length
            baDeviceMsg = CreateCompleteTxMessage(bReceiverAddress, baBuf, bResponseRequest);

            SendMessage(baDeviceMsg, WAIT_REPLY, NO_PARITY);

            return null;
        }

        public static UInt16[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            return null;

        }

        public static UInt16[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, bool bCustomerOnly)
        {
            return null;

        }

        /// <summary>
        /// Reads the CAL_VOUT channel with the calibration pointer in the first argument byte, so
        /// that channel's read-argument length must be at least 1.
        /// </summary>
        public static UInt16[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer)
        {
            byte[] baBuf = new byte[Protocol_LORBEBEX_01.saChannels[(int)Protocol_LORBEBEX_01.Channel_ids.CAL_VOUT].bReadArgsLengthInBytes + 2];
            byte[] baDeviceMsg = new byte[0];

            baBuf[0] = Protocol_LORBEBEX_01.saChannels[(int)Protocol_LORBEBEX_01.Channel_ids.CAL_VOUT].bChannel_code;
            baBuf[1] = Protocol_LORBEBEX_01.READ_CHANNEL;
            baBuf[2] = bCalibPointer;

            baDeviceMsg = CreateCompleteTxMessage(bReceiverAddress, baBuf, Protocol_LORBEBEX_01.INSTANT_RESPOND);
            SendMessage(baDeviceMsg, WAIT_REPLY, NO_PARITY);

            return null;
        }

        /// <summary>
        /// Builds an argument-free read of saChannels entry 7 and queues it with a reply wait.
        /// </summary>
        public static UInt16[] TxMsg_ReadCalVoutAndDateData(byte bReceiverAddress, byte bCalibPointer)
        {
            byte[] baBuf = new byte[Protocol_LORBEBEX_01.saChannels[7].bReadArgsLengthInBytes + 2];
            byte[] baDeviceMsg = new byte[0];

            baBuf[0] = Protocol_LORBEBEX_01.saChannels[7].bChannel_code;
            baBuf[1] = Protocol_LORBEBEX_01.READ_CHANNEL;

            baDeviceMsg = CreateCompleteTxMessage(bReceiverAddress, baBuf, Protocol_LORBEBEX_01.INSTANT_RESPOND);
            SendMessage(baDeviceMsg, WAIT_REPLY, NO_PARITY);

            return null;
        }

        /// <summary>
        /// Reads fixed positions of the whole received frame, so uiData must be at least 18 bytes
        /// long. Bytes 8 to 13 form three big-endian values divided by 20; for example 0x01,0x2C is
        /// 300, giving 15.0. Bytes 14, 15 and 17 are copied as they are, and byte 16 is not read.
        /// </summary>
        public static double[] RxMsg_ReadCalVoutAndDateData(Byte[] uiData)
        {
            byte[] baBuf = uiData;
            double[] dData = new double[6];

            dData[0] = ((double)(baBuf[8] << 8) + baBuf[9]) / 20;
            dData[1] = ((double)(baBuf[10] << 8) + baBuf[11]) / 20;
            dData[2] = ((double)(baBuf[12] << 8) + baBuf[13]) / 20;

            dData[3] = (baBuf[14]);
            dData[4] = (baBuf[15]);
            dData[5] = (baBuf[17]);

            return dData;
        }

        /// <summary>
        /// Payload is the pointer followed by uiData high then low. It is sent with NO_RESPOND and
        /// NO_REPLY, so the write thread moves straight on to the next frame.
        /// </summary>
        public static bool TxMsg_WriteCalVoutAndDateData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {
            byte[] baBuf = new byte[Protocol_LORBEBEX_01.saChannels[(int)Protocol_LORBEBEX_01.Channel_ids.CAL_VOUT].bWriteArgsLengthInBytes + 2];
            byte[] baDeviceMsg = new byte[0];
            baBuf[0] = Protocol_LORBEBEX_01.saChannels[(int)Protocol_LORBEBEX_01.Channel_ids.CAL_VOUT].bChannel_code;
            baBuf[1] = Protocol_LORBEBEX_01.WRITE_CHANNEL;
            baBuf[2] = bCalibPointer;
            baBuf[3] = (byte)(uiData >> 8);
            baBuf[4] = (byte)(uiData & 0xFF);
            
            baDeviceMsg = CreateCompleteTxMessage(bReceiverAddress, baBuf, Protocol_LORBEBEX_01.NO_RESPOND);
            SendMessage(baDeviceMsg, NO_REPLY, NO_PARITY);

            return true;
        }

        public static UInt16[] TxMsg_ReadCountersToggleRelaysData(byte bReceiverAddress, byte bCalibPointer)
        {
            byte[] baBuf = new byte[Protocol_LORBEBEX_01.saChannels[(int)Protocol_LORBEBEX_01.Channel_ids.COUNTERS_TOGGLE_RELAYS].bReadArgsLengthInBytes + 2];
            byte[] baDeviceMsg = new byte[0];

            baBuf[0] = Protocol_LORBEBEX_01.saChannels[(int)Protocol_LORBEBEX_01.Channel_ids.COUNTERS_TOGGLE_RELAYS].bChannel_code;
            baBuf[1] = Protocol_LORBEBEX_01.READ_CHANNEL;

            baDeviceMsg = CreateCompleteTxMessage(bReceiverAddress, baBuf, Protocol_LORBEBEX_01.INSTANT_RESPOND);
            SendMessage(baDeviceMsg, WAIT_REPLY, NO_PARITY);

            return null;
        }

        /// <summary>
        /// Decodes six 24-bit big-endian counters from frame bytes 8 to 25, so uiData must be at
        /// least 26 bytes long. For example 0x00,0x01,0x00 gives 256.
        /// </summary>
        public static UInt32[] RxMsg_ReadCountersToggleRelaysData(Byte[] uiData)
        {
            byte[] baBuf = uiData;
            uint[] dData = new uint[6];

            dData[0] = (uint)(baBuf[8] << 16) + (uint)(baBuf[9] << 8) + (uint)(baBuf[10]);
            dData[1] = (uint)(baBuf[11] << 16) + (uint)(baBuf[12] << 8) + (uint)(baBuf[13]);
            dData[2] = (uint)(baBuf[14] << 16) + (uint)(baBuf[15] << 8) + (uint)(baBuf[16]);
            dData[3] = (uint)(baBuf[17] << 16) + (uint)(baBuf[18] << 8) + (uint)(baBuf[19]);
            dData[4] = (uint)(baBuf[20] << 16) + (uint)(baBuf[21] << 8) + (uint)(baBuf[22]);
            dData[5] = (uint)(baBuf[23] << 16) + (uint)(baBuf[24] << 8) + (uint)(baBuf[25]);

            return dData;
        }

        /// <summary>
        /// Scales the value by 20, the inverse of the division in RxMsg_ReadCalVoutAndDateData. The
        /// cast drops the fraction, so 12.34 becomes 246.8 and is sent as 246. Values outside 0 to
        /// 3276.75 do not fit the ushort.
        /// </summary>
        public static bool TxMsg_WriteCalibrationVoltages(byte bReceiverAddress, byte bCalibPointer, Double uiData)
        {
            byte[] baBuf = new byte[Protocol_LORBEBEX_01.saChannels[(int)Protocol_LORBEBEX_01.Channel_ids.CAL_VOUT].bWriteArgsLengthInBytes + 2];
            byte[] baDeviceMsg = new byte[0];
            ushort voltages = (ushort)(uiData * 20);
            baBuf[0] = Protocol_LORBEBEX_01.saChannels[(int)Protocol_LORBEBEX_01.Channel_ids.CAL_VOUT].bChannel_code;
            baBuf[1] = Protocol_LORBEBEX_01.WRITE_CHANNEL;
            baBuf[2] = bCalibPointer;
            baBuf[3] = (byte)(voltages >> 8);
            baBuf[4] = (byte)(voltages & 0xFF);
            
            baDeviceMsg = CreateCompleteTxMessage(bReceiverAddress, baBuf, Protocol_LORBEBEX_01.NO_RESPOND);
            SendMessage(baDeviceMsg, NO_REPLY, NO_PARITY);

            return true;
        }

        
        /// <summary>
        /// Same frame as TxMsg_WriteCalVoutAndDateData, with uiData sent as it is.
        /// </summary>
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {
            byte[] baBuf = new byte[Protocol_LORBEBEX_01.saChannels[(int)Protocol_LORBEBEX_01.Channel_ids.CAL_VOUT].bWriteArgsLengthInBytes + 2];
            byte[] baDeviceMsg = new byte[0];

            baBuf[0] = Protocol_LORBEBEX_01.saChannels[(int)Protocol_LORBEBEX_01.Channel_ids.CAL_VOUT].bChannel_code;
            baBuf[1] = Protocol_LORBEBEX_01.WRITE_CHANNEL;
            baBuf[2] = bCalibPointer;
            baBuf[3] = (byte)(uiData >> 8);
            baBuf[4] = (byte)(uiData & 0xFF);

            baDeviceMsg = CreateCompleteTxMessage(bReceiverAddress, baBuf, Protocol_LORBEBEX_01.NO_RESPOND);
            SendMessage(baDeviceMsg, NO_REPLY, NO_PARITY);

            return true;
        }

        /// <summary>
        /// Builds a fixed 17-byte frame by hand instead of through CreateCompleteTxMessage. Only
        /// the receiver address varies; a one-byte checksum and a fixed closing byte end the frame.
        /// </summary>
        public static bool TxMsg_JumpToTelroTo(byte bReceiverAddress)
        {
            ushort temp = 0; // for  check sum
            byte[] baDeviceMsg = new byte[17];
            int i3 = 0;
            baDeviceMsg[i3++] = 0x68;
            baDeviceMsg[i3++] = 0x0B;
            baDeviceMsg[i3++] = 0x0b;
            baDeviceMsg[i3++] = 0x68;
            baDeviceMsg[i3++] = bReceiverAddress;
            baDeviceMsg[i3++] = 0x01;
            baDeviceMsg[i3++] = 0x5D;
            baDeviceMsg[i3++] = 0x00;
            baDeviceMsg[i3++] = 0x00;
            baDeviceMsg[i3++] = 0x00;
            baDeviceMsg[i3++] = 0x00;
            baDeviceMsg[i3++] = 0x62;   //b
            baDeviceMsg[i3++] = 0x65;   //e 
            baDeviceMsg[i3++] = 0x6c;   //l
            baDeviceMsg[i3++] = 0x5C;
            // The checksum is the low byte of the sum of the 11 bytes at indexes 4 to 14, which is
            // every byte from the receiver address up to the checksum slot.
            for (int i = 0; i < 11; i++)
            {
                temp += baDeviceMsg[i + 4];
            }
            baDeviceMsg[i3++] = (byte)temp;
            baDeviceMsg[i3++] = 0x16;
            // This is the queue's parity-enabled frame, so the write thread calls SetParity(true)
            // before writing it.
            SendMessage(baDeviceMsg, NO_REPLY, PARITY);

            return true;
        }

        #endregion

        #region RECEIVED MESSAGES

        /// <summary>
        /// Returns DATA_0 as the high byte and DATA_1 as the low byte, so 0x12,0x34 gives 0x1234.
        /// Frames whose length byte is 9 or less return 0xFFFF instead. bCtrlStatus always receives
        /// the CHANNEL_ADDR byte.
        /// </summary>
        public static UInt16 RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {

            bCtrlStatus = baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_ADDR];
            if (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.MSG_LENGTH] > 9)
            {
                UInt16 uiData = (UInt16)((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_1] & 0xFF) + (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_0] << 8));
                return uiData;
            }
            else
                return 0xFFFF;
        }

        /// <summary>
        /// Produces text such as "01.02.03-04.05" from data bytes 0 to 4, each printed as two
        /// decimal digits. The byte pair 0x2C,0xAA in DATA_0 and DATA_1 replaces the first part
        /// with "NA-", and 0x04,0xAA in DATA_3 and DATA_4 replaces the second with "NA".
        /// </summary>
        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            string sFwRev;
            if ((((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_0]) & 0xFF) == 0x2C) && ((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_1] & 0xFF) == 0xAA))
            {
                sFwRev = "NA-";
            }
            else
            {
                sFwRev = (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_0] & 0xFF).ToString("00") + "." +
                    (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_1] & 0xFF).ToString("00") +
                    "." + (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_2] & 0xFF).ToString("00") + "-";
            }

            if ((((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_3]) & 0xFF) == 0x04) && ((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_4]) & 0xFF) == 0xAA)
            {
                sFwRev += "NA";
            }
            else
            {
                sFwRev += (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_3] & 0xFF).ToString("00") + "." +
                        (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_4] & 0xFF).ToString("00");
            }
                        
            bCtrlStatus = baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_ADDR];
            
            return sFwRev;
        }

        /// <summary>
        /// Applies the RxMsg_SendFwValue format to three groups starting at data bytes 0, 6 and 12.
        /// Bytes 5 and 11 are not read.
        /// </summary>
        public static string[] RxMsg_SendFwModuleValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            string[] sFwRevModules = new string[3];
            if ((((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_0]) & 0xFF) == 0x2C) && ((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_1] & 0xFF) == 0xAA))
            {
                sFwRevModules[0] = "NA-";
            }
            else
            {
                sFwRevModules[0] = (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_0] & 0xFF).ToString("00") + "." +
                    (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_1] & 0xFF).ToString("00") +
                    "." + (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_2] & 0xFF).ToString("00") + "-";
            }

            if ((((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_3]) & 0xFF) == 0x04) && ((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_4]) & 0xFF) == 0xAA)
            {
                sFwRevModules[0] += "NA";
            }
            else
            {
                sFwRevModules[0] += (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_3] & 0xFF).ToString("00") + "." +
                        (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_4] & 0xFF).ToString("00");
            }
            if ((((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_6]) & 0xFF) == 0x2C) && ((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_7] & 0xFF) == 0xAA))
            {
                sFwRevModules[1] = "NA-";
            }
            else
            {
                sFwRevModules[1] = (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_6] & 0xFF).ToString("00") + "." +
                    (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_7] & 0xFF).ToString("00") +
                    "." + (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_8] & 0xFF).ToString("00") + "-";
            }

            if ((((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_9]) & 0xFF) == 0x04) && ((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_10]) & 0xFF) == 0xAA)
            {
                sFwRevModules[1] += "NA";
            }
            else
            {
                sFwRevModules[1] += (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_9] & 0xFF).ToString("00") + "." +
                        (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_10] & 0xFF).ToString("00");
            }
            if ((((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_12]) & 0xFF) == 0x2C) && ((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_13] & 0xFF) == 0xAA))
            {
                sFwRevModules[2] = "NA-";
            }
            else
            {
                sFwRevModules[2] = (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_12] & 0xFF).ToString("00") + "." +
                    (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_13] & 0xFF).ToString("00") +
                    "." + (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_14] & 0xFF).ToString("00") + "-";
            }

            if ((((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_15]) & 0xFF) == 0x04) && ((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_16]) & 0xFF) == 0xAA)
            {
                sFwRevModules[2] += "NA";
            }
            else
            {
                sFwRevModules[2] += (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_15] & 0xFF).ToString("00") + "." +
                        (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_16] & 0xFF).ToString("00");
            }                        

            bCtrlStatus = baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_ADDR];

            return sFwRevModules;
        }

        /// <summary>
        /// Turns bResponseLengthInBytes bytes from DATA_0 onward into characters, each with the
        /// same code as its byte. The frame must be at least that long past DATA_0.
        /// </summary>
        public static string RxMsg_ReadSerialNumber(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            string sSerialNum = "";
            bCtrlStatus = baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_ADDR];

            for (int i = 0; i < Protocol_LORBEBEX_01.saChannels[(int)Protocol_LORBEBEX_01.Channel_ids.SERIAL_NUMBER].bResponseLengthInBytes; i++)
            {
                sSerialNum += Convert.ToChar(baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_0 + i]).ToString();
            }

            return sSerialNum;
        }

        /// <summary>
        /// Four big-endian words taken from data bytes 0 to 7 in pairs, high byte first.
        /// </summary>
        public static UInt16[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            UInt16[] uiData = new UInt16[4];
            bCtrlStatus = baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_ADDR];

            uiData[0] = (ushort)((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_1] & 0xFF) + (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_0] << 8));
            uiData[1] = (ushort)((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_3] & 0xFF) + (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_2] << 8));
            uiData[2] = (ushort)((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_5] & 0xFF) + (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_4] << 8));
            uiData[3] = (ushort)((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_7] & 0xFF) + (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_6] << 8)); 

            return uiData;

        }

        /// <summary>
        /// Frames shorter than 11 bytes return null with address 0. Otherwise the address comes
        /// from frame bytes 8 and 9, high first. The data runs from DATA_2 and leaves out the two
        /// address bytes and the trailing checksum, so its length is the frame length minus DATA_0
        /// minus 3.
        /// </summary>
        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out UInt16 bEepromAddress)
        {
            Byte[] EepromData = null;
            bCtrlStatus = baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_ADDR];
            if (baRxMsgData.Length >= 11)
            {
                EepromData = new byte[baRxMsgData.Length - (int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_0 - 2 /*EEPROM_address*/ - 1/*chk_sum*/];

                bEepromAddress = (UInt16)((baRxMsgData[8] << 8) + (baRxMsgData[9] & 0xFF));
                Array.Copy(baRxMsgData, (int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_2, EepromData, 0, EepromData.Length);

            }
            else
            {
                bEepromAddress = 0;
            }

            return EepromData;
        }

        /// <summary>
        /// The pointer always comes from DATA_0. When the length byte is above 9, two big-endian
        /// words come from data bytes 1 to 4; otherwise both words are set to 0xFFFF.
        /// </summary>
        public static UInt16[] RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            bCalibrPointer = 0;
            UInt16[] uiData = new UInt16[2];
            bCtrlStatus = baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_ADDR];
            bCalibrPointer = (byte)(baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_0] & 0xFF);

            if (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.MSG_LENGTH] > 9)
            {
                uiData[0] = (UInt16)((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_2] & 0xFF) + (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_1] << 8));
                uiData[1] = (UInt16)((baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_4] & 0xFF) + (baRxMsgData[(int)Protocol_LORBEBEX_01.RxdFrameIndex.CHANNEL_DATA_3] << 8));
            }
            else
            {
                uiData[0] = 0xFFFF;
                uiData[1] = 0xFFFF;
            }

            return uiData;
        }

        #endregion

        #region Ruoutine

        /// <summary>
        /// SendMessage
        ///     PC=>MCU Communication.
        ///     Queues a complete Tx frame, which is then sent by the write thread.
        /// </summary>
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply, bool bParity)
        {
            // Full when advancing the head would reach the tail. For example, head 39 and tail 0
            // give (39+1)%40 = 0, so the frame is dropped and false is returned. The head is only
            // ever written here.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                return false;

            // Add received data into message data buffer
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];

            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            }

            // The write thread reads these per-frame flags to decide parity and whether to wait
            // for a reply.
            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;
            saTxMessageBuf[bTxMessageBufHead].bParity = bParity;

            // The head moves only after the slot is filled; the write thread treats head != tail
            // as a frame ready to send.
            bTxMessageBufHead++;
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead = 0;
            }

            return true;
        }

        /// <summary>
        /// Sendmessage2ndCOM  
        ///     Queues a Tx frame for the second COM port.
        /// </summary>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            // Same ring rules as SendMessage, with this port's own indexes.
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
                return false;
            // Add received data into message data buffer
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];

            for (int i = 0; i < baTxMessageData.Length; i++)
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
        /// Drops every queued frame by moving the tail to the head. The lock pairs with the write
        /// thread's advance, so a frame already being sent does not move the tail past the new
        /// position.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        /// <summary>
        /// Frame layout: sync byte, length byte, receiver address, sender address, reply request,
        /// RST_SERIALPROTOCOL, the payload from MSG_DATA_OFFSET, then a checksum byte. The length
        /// byte is 7 plus the payload length, so a 2-byte read payload gives 9.
        /// </summary>
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            byte[] baMessage = new byte[bTxdata.Length + (int)Protocol_LORBEBEX_01.DeviceMessageBytes.MSG_DATA_OFFSET + 1];
            ushort uiChecsum = 0;

            baMessage[0] = Protocol_LORBEBEX_01.SYNCHRONIZE_WORD;
            // The byte cast wraps for payloads longer than 248 bytes.
            baMessage[1] = (byte)(7 + (byte)(bTxdata.Length));
            baMessage[2] = bReceiverAddr;
            baMessage[3] = Protocol_LORBEBEX_01.SenderAddress;  //sender address
            baMessage[4] = bReplyRequest;
            baMessage[5] = Protocol_LORBEBEX_01.RST_SERIALPROTOCOL;
            for (int i = 0; i < bTxdata.Length; i++)
            {
                baMessage[(int)Protocol_LORBEBEX_01.DeviceMessageBytes.MSG_DATA_OFFSET + i] = bTxdata[i];
            }

            // Calculating checksum over all bytes but the last.
            for (int i = 0; i < baMessage.Length - 1; i++)
                uiChecsum += baMessage[i];

            // Only the low byte is kept, so the checksum is the byte sum modulo 256. A ushort
            // overflow does not change that low byte.
            baMessage[baMessage.Length - 1] = (byte)(uiChecsum & 0xFF);

            return baMessage;

        }

        /// <summary>
        /// TxMessage
        /// </summary>
        public static void SendTxData()
        {
            // Runs as a one-frame-at-a-time sender. It sends a frame, waits while bRxEnable is
            // true, and resumes when the read thread or the reply timer clears it.
            bRxEnable = false;
            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {
                // When the Timeout message wait service have a timeup, system will wait one time frame.
                if (bMsgReplyTimeOuted && bRxEnable) // wait received timeout
                {
                    // Clears a timeout that was flagged while bRxEnable was still set, so the next
                    // frame can go out.
                    bRxEnable = false; // Fix variable read deadlock.
                    bMsgReplyTimeOuted = false;
                }

                // Sends only when no reply is awaited and the reply timer has stopped. The second
                // port is served in the same pass, so it also pauses during a wait.
                if (bRxEnable == false && !tmrMsgReplyTimeOut.IsEnabled) 
                {
                    // A copy of the tail is taken so the locked step below can tell whether
                    // ResetTxBuffer moved the tail during the send.
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        COMport.SetParity(saTxMessageBuf[bSentTail].bParity);
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                        ((Utility)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[(int)Protocol_LORBEBEX_01.DeviceMessageBytes.RECEIVER_ADDR] & 0x7F), saTxMessageBuf[bSentTail].baTxMessage);
                        if (saTxMessageBuf[bSentTail].bWaitReply)
                        {
                            // The timer starts before bRxEnable is set. With 100 ms ticks, 500 ms
                            // is 5 ticks, and the wait ends on the sixth tick, about 600 ms later.
                            MsgReplyTimeout(true, 500);
                            bRxEnable = true; // switch to RX thread
                        }

                        // Move buffer pointer to next Tx message, unless ResetTxBuffer moved it meanwhile
                        lock (oTxTailLock)
                        {
                            // The tail advances only if nobody reset it meanwhile; after a reset
                            // the new tail is kept.
                            if (bTxMessageBufTail == bSentTail)
                            {
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                            }
                        }

                        // Flips on every frame sent on the first port.
                        COMport.ComBinding.bComActivity = !COMport.ComBinding.bComActivity;
                    }

                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        // Second-port frames are written without a reply wait or a parity change.
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);

                        // Move buffer pointer to next Tx message
                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                        {
                            bTxMessageBufTail2ndCOM = 0;
                        }
                    }

                    // About 8 ms between send passes, plus the 2 ms below on every loop.
                    Thread.Sleep(8);
                }

                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Received message
        ///     MCU=>PC Communication.
        ///     Received a frame by {COM port read thread} and sort the message to the device it belongs to.
        /// </summary>
        public static void ReadRxData()
        {
            // Drains the port's byte FIFO one byte at a time and passes each byte to the
            // protocol's frame assembler.
            byte bRxByte = 0x00;

            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                while (COMport.GetFifoByte(out bRxByte))
                {
                    // Each byte restarts the 200 ms gap timer. If bytes stop arriving, its Tick
                    // discards the half-built frame.
                    MsgRxTimeout(TMR_TIMEOUT_EN, 200);

                    Protocol_LORBEBEX_01.RxMessage rxOneMessage;
                    // Returns true once a whole frame has been assembled into rxOneMessage.
                    if (Protocol_LORBEBEX_01.RxedMessageFrame(bRxByte, out rxOneMessage))
                    {
                        // A finished frame ends the reply wait and stops the reply timer, which
                        // lets the write thread send its next frame.
                        bRxEnable = false;
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);

                        // Every frame stored here is consumed by the SortRxedMessagesByAddress
                        // call a few lines below, so the head and tail stay in step.
                        RxMessageBuf[bRxMessageBufHead] = rxOneMessage;

                        // Move buffer pointer to next Rx message
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                            bRxMessageBufHead = 0;

                        MsgRxTimeout(TMR_TIMEOUT_DIS, 200);
                        
                        SortRxedMessagesByAddress();
                    }
                }
                
                // Polls the FIFO every millisecond when it is empty.
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// SortRxedMessagesByAddress
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            // Handles one queued frame per call. Each device whose address equals the sender gets
            // it, then it goes to the log and the tail advances.
            byte bAddr;
            byte[] baRxedData = null;


            if (bRxMessageBufHead != bRxMessageBufTail)  // checkout message table
            {                
                baRxedData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;

                // AddRxedEvent always receives 1 as its second argument.
                bAddr = 1;

                // Check all enabled devices in the deviceList for the received address
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    if (((Device_LORBEBEX_01)DeviceManager.DevList[i]).bBroadCastEnabled == true)
                        continue;
                    
                    if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr)
                    {
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bAddr, baRxedData);
                    }
                }

                // Place copy of message data in ASCII format in MessageLog/MessageNavigator            
                ((Utility)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, baRxedData);

                // Move buffer pointer to next Rx message
                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                    bRxMessageBufTail = 0;
            }
        }

        #endregion

        #region Timer Management

        /// <summary>
        /// Converts milliseconds to ticks with integer division, so 500 at 100 ms gives 5.
        /// Interval.Milliseconds is only the milliseconds part, so the interval must stay below one
        /// second and not be a whole number of seconds, or the division is wrong or by zero.
        /// Disabling clears the timeout flag only if the timer was running.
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
        /// Runs on the dispatcher thread. When the count passes the limit, it stops the timer,
        /// flags the timeout, ends the reply wait and reinitialises the port FIFO, dropping any
        /// bytes already received.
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
                
                // When detected a timeout, received variable will initial.
                COMport.InitFifo();           
            }
        }

        /// <summary>
        /// Same conversion as MsgReplyTimeout: 200 ms gives 2 ticks. Each new byte resets the
        /// count, so the timer fires on the third 100 ms tick after the last byte.
        /// </summary>
        private static void MsgRxTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable == true)
            {
                uiMsgRxTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgRxTimeout.Interval.Milliseconds));
                bMsgRxTimeOuted = false;
                uiMsgRxTimeOutTickCnt = 0;
                tmrMsgRxTimeout.IsEnabled = true;
            }
            else if (enable == false)
            {
                if (tmrMsgRxTimeout.IsEnabled == true)
                {
                    tmrMsgRxTimeout.IsEnabled = false;
                    bMsgRxTimeOuted = false;
                }
            }
        }

        /// <summary>
        /// On expiry the protocol's frame assembler is reset, so the next byte starts a new frame.
        /// </summary>
        private static void tmrMsgRxTimeout_Tick(object sender, EventArgs e)
        {
            uiMsgRxTimeOutTickCnt++;
            if (uiMsgRxTimeOutTickCnt > uiMsgRxTimeOut)
            {
                tmrMsgRxTimeout.IsEnabled = false;
                uiMsgRxTimeOutTickCnt = 0;
                bMsgRxTimeOuted = true;
                Protocol_LORBEBEX_01.ResetRxedMessageFrame();
            }
        }
        #endregion

    }
}
