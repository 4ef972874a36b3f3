/*
 * Queues framed messages for a serial link, sends them from a background write thread, and
 * collects replies on a background read thread that passes each complete frame to the devices
 * whose address matches its sender. The TxMsg_ methods build a payload (channel code from
 * Protocol_LORBEBEX_01.saChannels, a 0x00 read or 0x80 write flag, then arguments),
 * CreateCompleteTxMessage wraps it with a header and checksum, and SendMessage copies it into a
 * 40-slot ring. SendTxData sends one queued message at a time, and holds the next one while a
 * reply is awaited until a frame arrives or the reply timer expires. EnableSerialCom must run
 * first, since it starts both threads and sets up the two 100 ms DispatcherTimers. The RxMsg_
 * methods decode reply frames by fixed byte offsets.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using GardeRex_Devices;
namespace JalraRen.LORBEBEX_01
{
    /// <summary>
    /// Summary description for SerialCom.
    /// </summary>
    public static class SerialCom_LORBEBEX_01
    {
        /// <summary>
        /// Worker threads created by EnableSerialCom, kept so a later enable can Join them before
        /// starting new ones.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;
        /// <summary>
        /// Loop conditions of ReadRxData and SendTxData; clearing them makes each loop exit at its
        /// next check.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;
        public static byte[] baDeviceAddressList;
        /// <summary>
        /// Receive ring: ReadRxData writes at the head and SortRxedMessagesByAddress reads at the
        /// tail, both wrapping at RX_MSG_BUF_SIZE.
        /// </summary>
        public static Protocol_LORBEBEX_01.RxMessage[] RxMessageBuf = new Protocol_LORBEBEX_01.RxMessage[RX_MSG_BUF_SIZE];
        public static Protocol_LORBEBEX_01.TxMessage[] saTxMessageBuf = new Protocol_LORBEBEX_01.TxMessage[TX_MSG_BUF_SIZE];
        /// <summary>
        /// Byte indices into the two rings; head equal to tail means the ring is empty.
        /// </summary>
        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Serialises changes to bTxMessageBufTail between ResetTxBuffer and the write thread, so a
        /// reset during a send is not undone.
        /// </summary>
        private static readonly object oTxTailLock = new object();
        /// <summary>
        /// Ring for COMport2, filled by SendMessage2ndCOM and drained by the same write loop
        /// without reply waiting or parity setting.
        /// </summary>
        public static Protocol_LORBEBEX_01.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_LORBEBEX_01.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;
        public static bool _bLockThread = true;
        public static bool bReadThreadEnable { get { return _bReadThreadEnable; } set { _bReadThreadEnable = value; } }
        public static bool bWriteThreadEnable { get { return _bWriteThreadEnable; } set { _bWriteThreadEnable = value; } }
        /// <summary>
        /// Ring capacities; one slot stays free to tell full from empty, so 39 entries fit.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;
        /// <summary>
        /// Named values for the bWaitReply and bParity arguments of SendMessage.
        /// </summary>
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;
        public const bool PARITY = true;
        public const bool NO_PARITY = false;
        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;
        /// <summary>
        /// True while a reply is awaited: set by SendTxData after a waiting send, cleared by
        /// ReadRxData on a complete frame and by the reply timeout tick.
        /// </summary>
        public static bool bRxEnable = false;
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer();       // This timeOut is activated Tx->Rx for device repliy message waiting.
        public static DispatcherTimer tmrMsgRxTimeout = new DispatcherTimer();          // This timeOut is activated when Rx First Element Received, if timeout occured Rx channel re-enabled.
        /// <summary>
        /// Reply timeout state: the expiry flag, ticks counted so far, and the limit in 100 ms
        /// ticks set by MsgReplyTimeout.
        /// </summary>
        private static bool bMsgReplyTimeOuted = false;
        private static ushort uiMsgReplyTimeOutTickCnt = 0;
        private static ushort uiMsgReplyTimeOut = 0;
        /// <summary>
        /// Same trio for the receive-burst timer driven by MsgRxTimeout.
        /// </summary>
        private static bool bMsgRxTimeOuted = false;
        private static ushort uiMsgRxTimeOutTickCnt = 0;
        private static ushort uiMsgRxTimeOut = 0;
        private static bool _bSerialComEnabled = false;
        private static winMainWindow _winMain;

        /// <summary>
        /// bSerialComEnabled
        /// </summary>
        public static bool bSerialComEnabled { get { return _bSerialComEnabled; } set { _bSerialComEnabled = value; } }
        public static winMainWindow winMain { get { return _winMain; } set { _winMain = value; } }
        /// <summary>
        /// Starts or stops the worker threads. Enabling does nothing new and returns true when
        /// already enabled, and returns false if a thread flag is still set while the service is
        /// marked disabled. Disabling only clears the flags and returns true, also when nothing was
        /// running.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            if (bEnable == true)
            {
                if (_bSerialComEnabled == false)
                {
                    if ((bReadThreadEnable == false) && (bWriteThreadEnable == false))
                    {
                        // Waits for threads left from an earlier disable to leave their loops, so
                        // two read or write loops never run on the same rings.
                        if (readThread != null)
                            readThread.Join();
                        if (writeThread != null)
                            writeThread.Join();
                        readThread = new Thread(new ThreadStart(ReadRxData));
                        writeThread = new Thread(new ThreadStart(SendTxData));
                        // The flag is set before Start so the new loop sees a true condition on
                        // its first check.
                        bReadThreadEnable = true;
                        // A freshly created thread is Unstarted, so this check passes and Start
                        // runs.
                        if (readThread.ThreadState != ThreadState.Stopped)
                            readThread.Start();
                        bWriteThreadEnable = true;
                        if (writeThread.ThreadState != ThreadState.Stopped)
                            writeThread.Start();
                        writeThread.Priority = ThreadPriority.Highest;
                        readThread.Priority = ThreadPriority.Highest;
                        bSerialComEnabled = true;
                        // Removing before adding keeps the handler attached once however often the
                        // service is re-enabled; removing an unattached handler does nothing.
                        tmrMsgRxTimeout.Tick -= new System.EventHandler(tmrMsgRxTimeout_Tick);
                        tmrMsgRxTimeout.Tick += new System.EventHandler(tmrMsgRxTimeout_Tick);
                        // MsgRxTimeout and MsgReplyTimeout divide their millisecond timeouts by
                        // this 100 ms interval to get a tick count.
                        tmrMsgRxTimeout.Interval = new TimeSpan(0, 0, 0, 0, 100);
                        // Start then IsEnabled = false leaves the timer set up but idle until
                        // MsgRxTimeout enables it.
                        tmrMsgRxTimeout.Start();
                        tmrMsgRxTimeout.IsEnabled = false;
                        tmrMsgReplyTimeOut.Tick -= new System.EventHandler(tmrMsgReplyTimeOut_Tick);
                        tmrMsgReplyTimeOut.Tick += new System.EventHandler(tmrMsgReplyTimeOut_Tick);
                        tmrMsgReplyTimeOut.Interval = new TimeSpan(0, 0, 0, 0,100);
                        tmrMsgReplyTimeOut.Start();
                        tmrMsgReplyTimeOut.IsEnabled = false;
                        return true;
                    }
                    return false;
                }
            }
            else
            {
                if (bSerialComEnabled == true)
                {
                    // The threads leave their loops at their next check of these flags. Enabling
                    // again waits for them to end.
                    bReadThreadEnable = false;
                    bWriteThreadEnable = false;
                    bSerialComEnabled = false;
                    return true;
                }
            }
            return true;
        }
        /// <summary>
        /// TxMsg_WriteBootloader
        /// </summary>
        /// <param name="bReceiverAddress"></param>
        /// <param name="uiBootControl"></param>
        /// <param name="uiPacketNumber"></param>
        /// <param name="baPacketData"></param>
        /// <param name="bWaitReply"></param>
        /// <returns></returns>
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // Payload layout: channel code of channel 14, 0x80, low byte of uiBootControl, packet
            // number high then low byte, packet bytes, then one CRC8 byte. The fixed fields take
            // five bytes, so the CRC lands in the last slot only when the channel's write-argument
            // length is 5.
            int iTxIndex = 0;
            byte[] baTxMessageData = new byte[Protocol_LORBEBEX_01.saChannels[14].bWriteArgsLengthInBytes + baPacketData.Length + 1];
            baTxMessageData[iTxIndex++] = Protocol_LORBEBEX_01.saChannels[14].bChannel_code;
            baTxMessageData[iTxIndex++] = 0x80;
            baTxMessageData[iTxIndex++] = (byte)(uiBootControl);
            baTxMessageData[iTxIndex++] = (byte)(uiPacketNumber >> 8);
            baTxMessageData[iTxIndex++] = (byte)(uiPacketNumber);
            for (int i = 0; i < baPacketData.Length; i++)
            {
                baTxMessageData[iTxIndex++] = (byte)(baPacketData[i]);
            }
            // The CRC8 covers every byte but the last slot. The frame always asks for a reply and
            // is queued to wait for one.
            baTxMessageData[iTxIndex++] = (byte)(Protocol_LORBEBEX_01.CRC8(baTxMessageData, baTxMessageData.Length - 1)); byte bReplyRequest = 1;
            byte[] uData = CreateCompleteTxMessage(bReceiverAddress, baTxMessageData, bReplyRequest);
            SendMessage(uData, true, false);
            return true;
        }
        /// <summary>
        /// TxMsg_WriteBootloaderPowerModule
        /// </summary>
        /// <param name="bReceiverAddress"></param>
        /// <param name="baPacketData"></param>
        /// <param name="bWaitReply"></param>
        /// <returns></returns>
        public static bool TxMsg_WriteBootloaderPowerModule(byte bReceiverAddress, byte[] baPacketData, bool bWaitReply)
        {
            int iTxIndex = 0;
            // No CRC here: the array is the channel 15 write-argument length plus two header
            // bytes, so baPacketData may hold at most that many bytes and any shortfall stays
            // zero.
            byte[] baTxMessageData = new byte[Protocol_LORBEBEX_01.saChannels[15].bWriteArgsLengthInBytes + 2];
            baTxMessageData[iTxIndex++] = Protocol_LORBEBEX_01.saChannels[15].bChannel_code;
            baTxMessageData[iTxIndex++] = 0x80;
            for (int i = 0; i < baPacketData.Length; i++)
            {
                baTxMessageData[iTxIndex++] = (byte)(baPacketData[i]);
            }
            // Convert.ToByte(true) is 1, so bWaitReply sets both the reply-request byte in the
            // frame and whether the write thread waits.
            byte[] uData = CreateCompleteTxMessage(bReceiverAddress, baTxMessageData, Convert.ToByte(bWaitReply));
            SendMessage(uData, bWaitReply, false);
            return true;
        }

        /// <summary>
        /// TxMsg_ReadChnannelVal
        /// </summary>
        /// <param name="bReceiverAddress"></param>
        /// <param name="bChannelID"></param>
        /// <param name="uiData"></param>
        /// <returns></returns>
        public static ushort[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData)
        {
            // Read request: channel code, then 0x00 as the read flag; the read-argument bytes stay
            // zero. The result always comes back as null because the reply arrives later through
            // ReadRxData and SortRxedMessagesByAddress.
            byte[] baTxMessage = new byte[Protocol_LORBEBEX_01.saChannels[bChannelID].bReadArgsLengthInBytes + 2];
            baTxMessage[0] = Protocol_LORBEBEX_01.saChannels[bChannelID].bChannel_code;
            baTxMessage[1] = 0x00;
            byte bReplyRequest = 1;          // Reply Request should be 1
            byte[] uData = CreateCompleteTxMessage(bReceiverAddress, baTxMessage, bReplyRequest);
            SendMessage(uData, true, false);
            return null;
        }
        /// <summary>
        /// TxMsg_WriteChnannelVal
        /// </summary>
        /// <param name="bReceiverAddress"></param>
        /// <param name="bChannelID"></param>
        /// <param name="bData"></param>
        /// <param name="bResponseRequest"></param>
        /// <returns></returns>
        public static ushort[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            // Copies exactly the channel's write-argument length from bData, so bData must be at
            // least that long.
            byte[] baTxMessage = new byte[Protocol_LORBEBEX_01.saChannels[bChannelID].bWriteArgsLengthInBytes + 2];
            baTxMessage[0] = Protocol_LORBEBEX_01.saChannels[bChannelID].bChannel_code;
            baTxMessage[1] = 0x80;
            if ((Protocol_LORBEBEX_01.saChannels[bChannelID].bWriteArgsLengthInBytes) > 0) {
                for (int i = 0; i < (Protocol_LORBEBEX_01.saChannels[bChannelID].bWriteArgsLengthInBytes); i++)
                {
                    baTxMessage[2 + i] = (byte)(bData[i]);
                }
            }
            byte[] uData = CreateCompleteTxMessage(bReceiverAddress, baTxMessage, bResponseRequest);
            // The queued entry always waits for a reply, whatever bResponseRequest puts in the
            // frame.
            SendMessage(uData, true, false);
            return null;
        }
        /// <summary>
        /// TxMsg_WriteEepromData
        /// </summary>
        /// <param name="bReceiverAddress"></param>
        /// <param name="bDataPointer"></param>
        /// <param name="uiLength"></param>
        /// <param name="baEepromData"></param>
        /// <param name="bCustomerOnly"></param>
        /// <returns></returns>
        public static ushort[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            return null;
        }
        /// <summary>
        /// TxMsg_ReadEepromData
        /// </summary>
        /// <param name="bReceiverAddress"></param>
        /// <param name="bDataPointer"></param>
        /// <param name="uiLength"></param>
        /// <param name="bCustomerOnly"></param>
        /// <returns></returns>
        public static ushort[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, bool bCustomerOnly)
        {
            return null;
        }
        /// <summary>
        /// TxMsg_ReadCalibrationData
        /// </summary>
        /// <param name="bReceiverAddress"></param>
        /// <param name="bCalibPointer"></param>
        /// <returns></returns>
        public static ushort[]  TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer)
        {
            // Calibration read on channel 13 with the pointer in the first argument byte, so that
            // channel needs a read-argument length of at least 1.
            byte[] baTxMessage = new byte[Protocol_LORBEBEX_01.saChannels[13].bReadArgsLengthInBytes + 2];
            baTxMessage[0] = Protocol_LORBEBEX_01.saChannels[13].bChannel_code;
            baTxMessage[1] = 0x00;
            baTxMessage[2] = (byte)(bCalibPointer);
            byte bReplyRequest = 1;
            byte[] uData = CreateCompleteTxMessage(bReceiverAddress, baTxMessage, bReplyRequest);
            SendMessage(uData, true, false);
            return null;
        }
        /// <summary>
        /// TxMsg_ReadCalVoutAndDateData
        /// </summary>
        /// <param name="bReceiverAddress"></param>
        /// <param name="bCalibPointer"></param>
        /// <returns></returns>
        public static ushort[] TxMsg_ReadCalVoutAndDateData(byte bReceiverAddress, byte bCalibPointer)
        {
            byte[] baTxMessage = new byte[Protocol_LORBEBEX_01.saChannels[7].bReadArgsLengthInBytes + 2];
            baTxMessage[0] = Protocol_LORBEBEX_01.saChannels[7].bChannel_code;
            baTxMessage[1] = 0x00;
            byte bReplyRequest = 1;
            byte[] uData = CreateCompleteTxMessage(bReceiverAddress, baTxMessage, bReplyRequest);
            SendMessage(uData, true, false);
            return null;
        }
        /// <summary>
        /// Decodes three big-endian 16-bit values at bytes 8-9, 10-11 and 12-13 divided by 20, then
        /// raw bytes 14, 15 and 17; byte 16 is skipped. Example: bytes 0x01, 0x2C give 300 and
        /// 15.0.
        /// </summary>
        public static double[] RxMsg_ReadCalVoutAndDateData(byte[] uiData)
        {
            double[] uiRetArray = new double[6];
            byte[] uiRxMonitorArgMsgBuf = uiData;
            uiRetArray[0] = (((uiRxMonitorArgMsgBuf[8] << 8) + (uiRxMonitorArgMsgBuf[9] & 0xFF)) /20.0);
            uiRetArray[1] = (((uiRxMonitorArgMsgBuf[10] << 8) + (uiRxMonitorArgMsgBuf[11] & 0xFF)) /20.0);
            uiRetArray[2] = (((uiRxMonitorArgMsgBuf[12] << 8) + (uiRxMonitorArgMsgBuf[13] & 0xFF)) /20.0);
            uiRetArray[3] = ((uiRxMonitorArgMsgBuf[14] & 0xFF));
            uiRetArray[4] = ((uiRxMonitorArgMsgBuf[15] & 0xFF));
            uiRetArray[5] = ((uiRxMonitorArgMsgBuf[17] & 0xFF));
            return (uiRetArray);
    }
/// <summary>
/// TxMsg_WriteCalVoutAndDateData
/// </summary>
/// <param name="bReceiverAddress"></param>
/// <param name="bCalibPointer"></param>
/// <param name="uiData"></param>
/// <returns></returns>
    public static bool TxMsg_WriteCalVoutAndDateData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            // Channel 13 write: pointer, then the 16-bit value high byte first; no reply is
            // requested or waited for.
            byte[] baTxMessage = new byte[Protocol_LORBEBEX_01.saChannels[13].bWriteArgsLengthInBytes + 2];
            baTxMessage[0] = Protocol_LORBEBEX_01.saChannels[13].bChannel_code;
            baTxMessage[1] = 0x80;
            baTxMessage[2] = (byte)(bCalibPointer);
            baTxMessage[3] = (byte)(uiData >> 8);
            baTxMessage[4] = (byte)(uiData);
            byte bReplyRequest = 0; 
            byte[] uData = CreateCompleteTxMessage(bReceiverAddress, baTxMessage, bReplyRequest);
            SendMessage(uData, false, false);
            return true;
        }
            /// <summary>
        /// TxMsg_ReadCountersToggleRelaysData
        /// </summary>
        /// <param name="bReceiverAddress"></param>
        /// <param name="bCalibPointer"></param>
        /// <returns></returns>
        public static ushort[] TxMsg_ReadCountersToggleRelaysData(byte bReceiverAddress, byte bCalibPointer)
        {
            // Channel 8 read request, waited for like the other reads.
            byte[] baTxMessage = new byte[Protocol_LORBEBEX_01.saChannels[8].bReadArgsLengthInBytes + 2];
            baTxMessage[0] = Protocol_LORBEBEX_01.saChannels[8].bChannel_code;
            baTxMessage[1] = 0x00;
            byte bReplyRequest = 1;
            byte[] uData = CreateCompleteTxMessage(bReceiverAddress, baTxMessage, bReplyRequest);
            SendMessage(uData, true, false);
            return null;
        }
        /// <summary>
        /// Six 24-bit big-endian counters from bytes 8 to 25, three bytes each. Example: 0x00,
        /// 0x01, 0x02 give 258.
        /// </summary>
        public static uint []RxMsg_ReadCountersToggleRelaysData(byte[] uiData)
        {
            uint[] uiRetArray = new uint[6];
            byte[] uiRxMonitorArgMsgBuf = uiData;
            uiRetArray[0] = (uint)(((uiRxMonitorArgMsgBuf[8] << 16) + (uiRxMonitorArgMsgBuf[9]<<8) + (uiRxMonitorArgMsgBuf[10]))) ;
            uiRetArray[1] = (uint)(((uiRxMonitorArgMsgBuf[11] << 16) + (uiRxMonitorArgMsgBuf[12] << 8) + (uiRxMonitorArgMsgBuf[13]))) ;
            uiRetArray[2] = (uint)(((uiRxMonitorArgMsgBuf[14] << 16) + (uiRxMonitorArgMsgBuf[15] << 8) + (uiRxMonitorArgMsgBuf[16]))) ;
            uiRetArray[3] = (uint)(((uiRxMonitorArgMsgBuf[17] << 16) + (uiRxMonitorArgMsgBuf[18] << 8) + (uiRxMonitorArgMsgBuf[19]))) ;
            uiRetArray[4] = (uint)(((uiRxMonitorArgMsgBuf[20] << 16) + (uiRxMonitorArgMsgBuf[21] << 8) + (uiRxMonitorArgMsgBuf[22]))) ;
            uiRetArray[5] = (uint)(((uiRxMonitorArgMsgBuf[23] << 16) + (uiRxMonitorArgMsgBuf[24] << 8) + (uiRxMonitorArgMsgBuf[25])));
            return (uiRetArray);
        }
        /// <summary>
        /// TxMsg_WriteCalibrationVoltages
        /// </summary>
        /// <param name="bReceiverAddress"></param>
        /// <param name="bCalibPointer"></param>
        /// <param name="uiData"></param>
        /// <returns></returns>
        public static bool TxMsg_WriteCalibrationVoltages(byte bReceiverAddress, byte bCalibPointer, double uiData)
        {
            byte[] baTxMessage = new byte[Protocol_LORBEBEX_01.saChannels[13].bWriteArgsLengthInBytes + 2];
            baTxMessage[0] = Protocol_LORBEBEX_01.saChannels[13].bChannel_code;
            // Scales volts by 20 and truncates, the inverse of the divide by 20 in
            // RxMsg_ReadCalVoutAndDateData. Example: 12.34 gives 246.8, stored as 246 (0x00,
            // 0xF6). Only values from 0 up to 3276.75 fit the 16 bits.
            ushort usTemp = (ushort)(uiData * 20);
            baTxMessage[1] = 0x80;
            baTxMessage[2] = (byte)(bCalibPointer);
            baTxMessage[3] = (byte)(usTemp >> 8);
            baTxMessage[4] = (byte)(usTemp);
            byte bReplyRequest = 0; 
            byte[] uData = CreateCompleteTxMessage(bReceiverAddress, baTxMessage, bReplyRequest);
            SendMessage(uData, false, false);
            return true;
        }
        /// <summary>
        /// TxMsg_WriteCalibrationData
        /// </summary>
        /// <param name="bReceiverAddress"></param>
        /// <param name="bCalibPointer"></param>
        /// <param name="uiData"></param>
        /// <returns></returns>
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            // Same frame as TxMsg_WriteCalibrationVoltages, but the caller passes the raw 16-bit
            // value unscaled.
            byte[] baTxMessage = new byte[Protocol_LORBEBEX_01.saChannels[13].bWriteArgsLengthInBytes + 2];
            baTxMessage[0] = Protocol_LORBEBEX_01.saChannels[13].bChannel_code;
            baTxMessage[1] = 0x80;
            baTxMessage[2] = (byte)(bCalibPointer);
            baTxMessage[3] = (byte)(uiData >> 8);
            baTxMessage[4] = (byte)(uiData);
            byte bReplyRequest = 0; byte[] uData = CreateCompleteTxMessage(bReceiverAddress, baTxMessage, bReplyRequest);
            SendMessage(uData, false, false);
            return true;
        }
        // This message makes the housekeeping controller jump to the Obbetix protocol
        public static bool TxMsg_JumpToObbetixProtocol(byte bReceiverAddress)
        {
            // Builds a frame in a different layout from CreateCompleteTxMessage: start byte 0x68,
            // length twice, 0x68 again, 11 counted bytes, a checksum byte, and end byte 0x16.
            int iTxIndex = 0;
            UInt16 uiSum = 0;
            // 4 header bytes + 11 counted bytes + checksum + end byte = 17.
            byte[] baTxMessageData = new byte[17];
            baTxMessageData[iTxIndex++] = 0x68;// 'h'
            baTxMessageData[iTxIndex++] = 0x0B;// Length = 11 
            baTxMessageData[iTxIndex++] = 0x0B;// Length = 11 
            baTxMessageData[iTxIndex++] = 0x68;// 'h'
            baTxMessageData[iTxIndex++] = (byte)(bReceiverAddress);
            baTxMessageData[iTxIndex++] = 0x01;
            baTxMessageData[iTxIndex++] = 0x5D;// ']'
            // Jump to other protocol using 5 reserved bytes
            baTxMessageData[iTxIndex++] = 0x00;
            baTxMessageData[iTxIndex++] = 0x00;
            baTxMessageData[iTxIndex++] = 0x00;
            baTxMessageData[iTxIndex++] = 0x00;
            baTxMessageData[iTxIndex++] = 0x62;// 'b'
            baTxMessageData[iTxIndex++] = 0x65;// 'e'
            baTxMessageData[iTxIndex++] = 0x6C;// 'l'
            baTxMessageData[iTxIndex++] = 0x5c;// '\'

            // Sums exactly the 11 bytes that the length field counts, indices 4 to 14; only the
            // low byte of the sum is sent.
            for (int i = 0; i < 11; i++)
            {
                uiSum += (byte)(baTxMessageData[i + 4]);
            }
            baTxMessageData[iTxIndex++] = (byte)(uiSum);
            baTxMessageData[iTxIndex++] = 0x16;
            // Queued with parity on, so the write thread calls COMport.SetParity(true) before
            // sending it, and it does not wait for a reply.
            SendMessage(baTxMessageData, false, true);
            return true;
        }
        /// <summary>
        /// RxMsg_SendChannelValue
        /// </summary>
        /// <param name="baRxMsgData"></param>
        /// <param name="bCtrlStatus"></param>
        /// <returns></returns>
        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Byte 7 of a reply is the control status; the value follows at bytes 8-9.
            int iRxIndex = 7;
            bCtrlStatus = baRxMsgData[iRxIndex++];
            // A length byte of 10 or less is taken as carrying no value (the two value bytes must
            // come before the checksum), and 0xFFFF is returned in its place. A real reading of
            // 0xFFFF looks the same.
            if (baRxMsgData[1] > 10) 
            {
                // Big-endian: bytes 0x01, 0xF4 give 500.
                return ((UInt16)((baRxMsgData[iRxIndex + 1] & 0xFF) + (baRxMsgData[iRxIndex] << 8)));
            }
            return 0xFFFF;
        }
        /// <summary>
        /// RxMsg_SendFwValue
        /// </summary>
        /// <param name="baRxMsgData"></param>
        /// <param name="bCtrlStatus"></param>
        /// <returns></returns>
        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Formats bytes 8-10 as two-digit fields joined by dots with a trailing dash, then
            // bytes 11-12 the same way. Example: 1, 2, 3, 4, 5 give "01.02.03-04.05". Values above
            // 99 print with three digits.
            int iRxIndex = 8;
            string uRetFlag;
            // The pair 0x2C, 0xAA at bytes 8-9 replaces the first part with "NA-"; byte 10 is then
            // not read.
            if (((baRxMsgData[iRxIndex] & 0xFF) == 0x2c) && ((baRxMsgData[iRxIndex + 1] & 0xFF) == 0xAA))
            {
                uRetFlag = "NA-";
            }
            else
            {
                uRetFlag = ((baRxMsgData[iRxIndex] & 0xFF).ToString("00")) + "." + ((baRxMsgData[iRxIndex + 1] & 0xFF).ToString("00")) + "." + ((baRxMsgData[iRxIndex + 2] & 0xFF).ToString("00"))+ "-";
            }
            // The pair 0x04, 0xAA at bytes 11-12 replaces the second part with "NA".
            if (((baRxMsgData[iRxIndex + 3] & 0xFF) == 0x4) && ((baRxMsgData[iRxIndex + 4] & 0xFF) == 0xAA))
            {
                uRetFlag += "NA";
            }
            else
            {
                uRetFlag += ((baRxMsgData[iRxIndex + 3] & 0xFF).ToString("00")) + "." + ((baRxMsgData[iRxIndex + 4] & 0xFF).ToString("00"));
            }
                bCtrlStatus = baRxMsgData[7];
            return uRetFlag;
        }

        /// <summary>
        /// RxMsg_SendFwModuleValue
        /// </summary>
        /// <param name="baRxMsgData"></param>
        /// <param name="bCtrlStatus"></param>
        /// <returns></returns>
        public static string[] RxMsg_SendFwModuleValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Same decoding as RxMsg_SendFwValue, applied to three blocks starting at bytes 8, 14
            // and 20; each block uses five bytes and the sixth is skipped.
            int iRxIndex = 8;
            string[] uRetFlag = new string[3];
            if (((baRxMsgData[iRxIndex] & 0xFF) == 0x2c) && ((baRxMsgData[iRxIndex + 1] & 0xFF) == 0xAA))
            {
                uRetFlag[0] = "NA-";
            }
            else
            {
                uRetFlag[0] = ((baRxMsgData[iRxIndex] & 0xFF).ToString("00")) + "." + ((baRxMsgData[iRxIndex + 1] & 0xFF).ToString("00")) + "." + ((baRxMsgData[iRxIndex + 2] & 0xFF).ToString("00")) + "-";
            }
            if (((baRxMsgData[iRxIndex + 3] & 0xFF) == 0x4) && ((baRxMsgData[iRxIndex + 4] & 0xFF) == 0xAA))
            {
                uRetFlag[0] += "NA";
            }
            else
            {
                uRetFlag[0] += ((baRxMsgData[iRxIndex + 3] & 0xFF).ToString("00")) + "." + ((baRxMsgData[iRxIndex + 4] & 0xFF).ToString("00"));
            }
            iRxIndex += 6;
            if (((baRxMsgData[iRxIndex] & 0xFF) == 0x2c) && ((baRxMsgData[iRxIndex + 1] & 0xFF) == 0xAA))
            {
                uRetFlag[1] = "NA-";
            }
            else
            {
                uRetFlag[1] = ((baRxMsgData[iRxIndex] & 0xFF).ToString("00")) + "." + ((baRxMsgData[iRxIndex + 1] & 0xFF).ToString("00")) + "." + ((baRxMsgData[iRxIndex + 2] & 0xFF).ToString("00")) + "-";
            }
            if (((baRxMsgData[iRxIndex + 3] & 0xFF) == 0x4) && ((baRxMsgData[iRxIndex + 4] & 0xFF) == 0xAA))
            {
                uRetFlag[1] += "NA";
            }
            else
            {
                uRetFlag[1] += ((baRxMsgData[iRxIndex + 3] & 0xFF).ToString("00")) + "." + ((baRxMsgData[iRxIndex + 4] & 0xFF).ToString("00"));
            }
            iRxIndex += 6;
            if (((baRxMsgData[iRxIndex] & 0xFF) == 0x2c) && ((baRxMsgData[iRxIndex + 1] & 0xFF) == 0xAA))
            {
                uRetFlag[2] = "NA-";
            }
            else
            {
                uRetFlag[2] = ((baRxMsgData[iRxIndex] & 0xFF).ToString("00")) + "." + ((baRxMsgData[iRxIndex + 1] & 0xFF).ToString("00")) + "." + ((baRxMsgData[iRxIndex + 2] & 0xFF).ToString("00")) + "-";
            }
            if (((baRxMsgData[iRxIndex + 3] & 0xFF) == 0x4) && ((baRxMsgData[iRxIndex + 4] & 0xFF) == 0xAA))
            {
                uRetFlag[2] += "NA";
            }
            else
            {
                uRetFlag[2] += ((baRxMsgData[iRxIndex + 3] & 0xFF).ToString("00")) + "." + ((baRxMsgData[iRxIndex + 4] & 0xFF).ToString("00"));
            }
            bCtrlStatus = baRxMsgData[7];
            return uRetFlag;
        } 

            /// <summary>
            /// RxMsg_ReadSerialNumber
            /// </summary>
            /// <param name="baRxMsgData"></param>
            /// <param name="bCtrlStatus"></param>
            /// <returns></returns>
        public static string RxMsg_ReadSerialNumber(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // One character per byte from byte 8, for as many bytes as channel 9's response
            // length. Convert.ToChar maps each byte to the same code point.
            int iRxIndex = 8;
            string uRetStr = "";
            bCtrlStatus = baRxMsgData[7];
            for (int i = 0; i < Protocol_LORBEBEX_01.saChannels[9].bResponseLengthInBytes; i++)
            {
                // The index is cast to byte, so it wraps past 255.
                uRetStr += (Convert.ToChar(baRxMsgData[(byte)(iRxIndex + i)])).ToString();
            }
            return uRetStr;
        }
        /// <summary>
        /// RxMsg_ReadDebugStatusWordValue
        /// </summary>
        /// <param name="baRxMsgData"></param>
        /// <param name="bCtrlStatus"></param>
        /// <returns></returns>
        public static UInt16[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Four big-endian 16-bit words from bytes 8 to 15.
            UInt16 []uRetVal = new UInt16[4];
            bCtrlStatus = baRxMsgData[7];
            uRetVal[0] = (UInt16)((UInt16)(baRxMsgData[9] & 0xFF) + (baRxMsgData[8] << 8));
            uRetVal[1] = (UInt16)((UInt16)(baRxMsgData[11] & 0xFF) + (baRxMsgData[10] << 8));
            uRetVal[2] = (UInt16)((UInt16)(baRxMsgData[13] & 0xFF) + (baRxMsgData[12] << 8));
            uRetVal[3] = (UInt16)((UInt16)(baRxMsgData[15] & 0xFF) + (baRxMsgData[14] << 8));
            return uRetVal;
        }
        /// <summary>
        /// RxMsg_ReadEepromData
        /// </summary>
        /// <param name="baRxMsgData"></param>
        /// <param name="bCtrlStatus"></param>
        /// <param name="bEepromAddress"></param>
        /// <returns></returns>
        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out ushort bEepromAddress)
        {
            byte[] baRetMsg = null;
            bCtrlStatus = baRxMsgData[7];
            // The minimum is 11 bytes: ten before the data plus one trailing checksum. Shorter
            // frames give null and address 0.
            if (baRxMsgData.Length >= (6 + 1 + 1 + 2 + 1))
            {
                // Takes the bytes from index 10 up to but not including the last. Example: a
                // 20-byte frame gives 9 bytes, indices 10 to 18. An 11-byte frame gives an empty
                // array.
                baRetMsg = new byte[baRxMsgData.Length - 6 - 1 - 1 - 2 - 1]; // excluding protocol features
                bEepromAddress = (UInt16)((baRxMsgData[8] << 8) + (UInt16)(baRxMsgData[9] & 0xFF));
                Array.Copy(baRxMsgData, 6 + 1 + 1 + 2, baRetMsg, 0, baRetMsg.Length);
            }
            else {
                bEepromAddress = 0;
            }
            return baRetMsg;
        }

        /// <summary>
        /// RxMsg_ReadCalibrationData
        /// </summary>
        /// <param name="baRxMsgData"></param>
        /// <param name="bCtrlStatus"></param>
        /// <param name="bCalibrPointer"></param>
        /// <returns></returns>
        public static UInt16[] RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            // Pointer at byte 8, then two big-endian values at 9-10 and 11-12.
            bCalibrPointer = 0;
            UInt16 []uRetVal = new UInt16[2];
            bCtrlStatus = baRxMsgData[7];
            bCalibrPointer = (byte)(baRxMsgData[8] & 0xFF);
            // A length of 13 or less (the four value bytes not all before the checksum) gives
            // 0xFFFF for both values. The pointer is read either way.
            if (baRxMsgData[1] > 13)
            {
                uRetVal[0] = (UInt16)((UInt16)(baRxMsgData[10] & 0xFF) + (baRxMsgData[9] << 8));
                uRetVal[1] = (UInt16)((UInt16)(baRxMsgData[12] & 0xFF) + (baRxMsgData[11] << 8));
            }
            else
            {
                uRetVal[0] = 0xFFFF;
                uRetVal[1] = 0xFFFF;
            }
            return uRetVal;
        }
        /// <summary>
        /// SendMessage
        /// </summary>
        /// <param name="baTxMessageData"></param>
        /// <param name="bWaitReply"></param>
        /// <param name="bParity"></param>
        /// <returns></returns>
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply, bool bParity)
        {
            { // Fill the Tx buffer with new message
                // A full queue refuses the message, so the head never catches up with the tail.
                if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                    return false;
                // Copies into a new array, so later changes to the caller's array do not reach the
                // queued message.
                saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
                for (int i = 0; i < baTxMessageData.Length; i++)
                {
                    saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
                }
                // Parity is applied per message before sending, and bWaitReply decides whether the
                // write thread holds the queue afterwards.
                saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;
                saTxMessageBuf[bTxMessageBufHead].bParity = bParity;
                // Head equal to tail means empty, so at most 39 messages are pending at once.
                bTxMessageBufHead++;
                // The head moves only after the slot is filled, because the write thread treats
                // head != tail as a ready message.
                if (bTxMessageBufHead == SerialCom_LORBEBEX_01.TX_MSG_BUF_SIZE)
                    bTxMessageBufHead = 0;
                return true;
            }
        }
        /// <summary>
        /// SendMessage2ndCOM
        /// </summary>
        /// <param name="baTxMessageData"></param>
        /// <param name="bWaitReply"></param>
        /// <returns></returns>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            { // Fill the Tx buffer with new message
                // Same full-ring rule as SendMessage; there is no parity flag, because the second
                // port's sends never change parity.
                if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
                    return false;
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];
                for (int i = 0; i < baTxMessageData.Length; i++)
                {
                    saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];
                }
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;
                bTxMessageBufHead2ndCOM++;
                if (bTxMessageBufHead2ndCOM == SerialCom_LORBEBEX_01.TX_MSG_BUF_SIZE)
                    bTxMessageBufHead2ndCOM = 0;
                return true;
            }
        }
        /// <summary>
        /// ResetTxBuffer
        /// </summary>
        public static void ResetTxBuffer()
        {
            // Drops every pending message by moving the tail to the head. SendTxData advances the
            // tail only if it is still the slot it sent, so a reset during a send stays in force.
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }
        /// <summary>
        /// CreateCompleteTxMessage
        /// </summary>
        /// <param name="bReceiverAddr"></param>
        /// <param name="bTxdata"></param>
        /// <param name="bReplyRequest"></param>
        /// <returns></returns>
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            // Frame = 6 header bytes + payload + 1 checksum byte. Byte 1 holds the whole frame
            // length: a 2-byte payload gives a 9-byte frame and byte 1 = 9.
            byte[] MessageData = new byte[bTxdata.Length + 1 + 5 + 1];
            UInt16 uiSum = 0;
            // Byte 2 is the receiver, byte 3 this program's sender address, byte 4 the reply
            // request, and byte 5 is always 1.
            MessageData[0] = 0xFF;// Fixed as per protocol indicate new Frame
            MessageData[1] = (byte)(7 + (byte)bTxdata.Length);//Channel Data 7bytes + ActCod +Data(s); 
            MessageData[2] = bReceiverAddr;
            MessageData[3] = Protocol_LORBEBEX_01.SenderAddress;
            MessageData[4] = bReplyRequest;
            MessageData[5] = 1;
            for (int i = 0; i < bTxdata.Length; i++)
            {
                MessageData[6 + i] = bTxdata[i];
            }
            // The checksum is the low byte of the sum of all earlier bytes, including 0xFF. The
            // 16-bit sum may wrap without changing its low byte.
            for (int i = 0; i < MessageData.Length - 1; i++)
                uiSum += (MessageData[i]);

            MessageData[MessageData.Length - 1] = (byte)(uiSum& 0xFF);
            return MessageData;
        }
        //***********************************************************************
        //* Threads Read Rx Data and Write Tx Data
        //***********************************************************************
        /// <summary>
        /// SendTxData
        /// </summary>
        public static void SendTxData()
        {
            // Write loop: while no reply is awaited and the reply timer is idle, it sends at most
            // one queued message per pass, then one message for the second port.
            bRxEnable = false;

            while (bWriteThreadEnable)
            {
                // Check Controller Message Reply Time Out ( Tx-Rx) START reception
                if (bMsgReplyTimeOuted && bRxEnable)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }
                if ((bRxEnable == false) && (tmrMsgReplyTimeOut.IsEnabled == false))
                {
                    //********************
                    // ***Send any new data to UART
                    //*********************                
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        COMport.SetParity(saTxMessageBuf[bSentTail].bParity);
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                        ((Utility)(DeviceManager.DevList[0])).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 0x7F),saTxMessageBuf[bSentTail].baTxMessage);
                        if (saTxMessageBuf[bSentTail].bWaitReply)
                        {
                            // 500 ms / 100 ms gives 5 ticks; the tick handler expires on the sixth
                            // tick, about 600 ms after this call.
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 500);
                            bRxEnable = true;
                        }
                        lock (oTxTailLock)
                        {
                            if (bTxMessageBufTail == bSentTail)
                                bTxMessageBufTail = (byte)((bSentTail + 1) % SerialCom_LORBEBEX_01.TX_MSG_BUF_SIZE);
                        }
                        // Flips once per sent frame, so a bound display can show activity.
                        COMport.ComBinding.bComActivity = !(COMport.ComBinding.bComActivity);
                    }
                    //********************
                    // ***Send Common Meesage to any 2nd COM Port tty
                    //*********************      
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);
                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == SerialCom_LORBEBEX_01.TX_MSG_BUF_SIZE)
                            bTxMessageBufTail2ndCOM = 0;
                    }


                    // About 8 ms between sends while idle or ready; the outer 2 ms sleep runs on
                    // every pass, including while a reply is awaited.
                    Thread.Sleep(8);

                }
                Thread.Sleep(2);
            }
        }
        /// <summary>
        /// ReadRxData
        /// </summary>
        public static void ReadRxData()
        {
            // Drains the COMport FIFO a byte at a time and passes each byte to
            // Protocol_LORBEBEX_01.RxedMessageFrame until it reports a complete frame.
            byte uByteReceived = 0;
            while (bReadThreadEnable)
            {
                while (COMport.GetFifoByte(out uByteReceived))
                {
                    // Check Rx Message Data Burst ( Reception) START reception
                    MsgRxTimeout(TMR_TIMEOUT_EN, 200);
                    //**********************
                    //* Wait for Rx Message getting full frame and any new frame is received immediately after completing the expected period
                    //**********************
                    Protocol_LORBEBEX_01.RxMessage uRxMessage;
                    if (Protocol_LORBEBEX_01.RxedMessageFrame(uByteReceived, out uRxMessage))
                    {
                        // A complete frame ends the wait: the write thread may send again, and the
                        // pending reply timeout is cancelled.
                        bRxEnable = false;   //Stop receiving after wait-reply message frame filled
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);
                        // Each stored frame is consumed by the call below on this same thread, so
                        // the ring does not build up here.
                        RxMessageBuf[bRxMessageBufHead] = uRxMessage;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == SerialCom_LORBEBEX_01.RX_MSG_BUF_SIZE)
                            bRxMessageBufHead = 0;
                        // Check Rx Message Data Burst ( Reception) ENd OK
                        MsgRxTimeout(TMR_TIMEOUT_DIS, 200);
                        // This routine compares the RxMsgAddress with available configured device address which is up to MaxNo of devices configured
                        SortRxedMessagesByAddress();
                    }
                }
                Thread.Sleep(1);
            }
        }
        /// <summary>
        /// SortRxedMessagesByAddress
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            // Handles one message per call, the one at the tail, and then advances the tail.
            byte bMessageEntryCode = 0;
            byte[] baMessageRxFrame = null;
            // Send Rx Message to UI if Message Available
            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                baMessageRxFrame = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                // Pass back to upper API layer
                bMessageEntryCode = (byte)(1);
                // Index 0 of DevList is the Utility log. Devices start at index 1 and are matched
                // on the sender address carried in the frame. Devices with bBroadCastEnabled set
                // get nothing here.
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    // The cast requires every DevList entry from index 1 on to be a
                    // Device_LORBEBEX_01.
                    if (((Device_LORBEBEX_01)(DeviceManager.DevList[i])).bBroadCastEnabled == false)
                    {
                        // Every enabled device whose bDevAddr equals the frame's sender gets it,
                        // so duplicate addresses each receive a copy.
                        if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr)
                        {
                            DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bMessageEntryCode, baMessageRxFrame);
                        }
                    }
                }
                ((Utility)(DeviceManager.DevList[0])).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, baMessageRxFrame);
                bRxMessageBufTail++;
                if (bRxMessageBufTail == SerialCom_LORBEBEX_01.RX_MSG_BUF_SIZE)
                    bRxMessageBufTail = 0;
            }
        }
        //******************************
        //* Tick Function 100mSec Active when Enabled
        //******************************
        private static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable)
            {
                // Turns milliseconds into 100 ms ticks, so 500 becomes 5. The tick count restarts,
                // but the timer's own phase does not if it is already running.
                uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else
            {
                // Disabling only acts on a running timer and clears any pending expiry flag.
                if ((false == enable) && (tmrMsgReplyTimeOut.IsEnabled))
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;
                }
            }
        }
        //******************************
        //* Tick Function 100mSec Call back 
        //******************************
        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {
            // Runs on the dispatcher thread that owns the timer, not on the worker threads that
            // arm it.
            uiMsgReplyTimeOutTickCnt++;
            // Expiry happens once the count passes the limit, one tick after it is reached.
            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
                // Clearing bRxEnable lets the write thread send the next queued message once the
                // timer shows disabled.
                bRxEnable = false;
                COMport.InitFifo();
            }
        }
        //****************************
        //* Tick Function 100mSec Active when Enabled
        //****************************
        private static void MsgRxTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable)
            {
                // 200 ms becomes 2 ticks; each received byte calls this, pushing expiry back.
                uiMsgRxTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgRxTimeout.Interval.Milliseconds));
                bMsgRxTimeOuted = false;
                uiMsgRxTimeOutTickCnt = 0;
                tmrMsgRxTimeout.IsEnabled = true;
            }
            else
            {
                if ((false == enable) && (tmrMsgRxTimeout.IsEnabled))
                {
                    tmrMsgRxTimeout.IsEnabled = false;
                    bMsgRxTimeOuted = false;
                }
            }
        }
        //******************************
        //* Tick Function 100mSec Call back 
        //******************************
        private static void tmrMsgRxTimeout_Tick(object sender, EventArgs e)
        {
            // Counts ticks between received bytes on the dispatcher thread; after the limit,
            // Protocol_LORBEBEX_01.ResetRxedMessageFrame is called, so a gap in a frame starts
            // assembly over.
            uiMsgRxTimeOutTickCnt++;
            if (uiMsgRxTimeOutTickCnt > uiMsgRxTimeOut)
            {
                tmrMsgRxTimeout.IsEnabled = false;
                uiMsgRxTimeOutTickCnt = 0;
                bMsgRxTimeOuted = true;
                Protocol_LORBEBEX_01.ResetRxedMessageFrame();
            }
        }
    }
}
