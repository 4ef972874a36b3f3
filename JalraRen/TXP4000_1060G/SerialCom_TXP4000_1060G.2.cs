/*
 * Moves command frames between this program and devices over serial ports. The TxMsg_ methods
 * build a payload and CreateCompleteTxMessage wraps it in a frame. SendMessage queues the frame in
 * a ring buffer, and the write thread (SendTxData) sends one entry at a time over COMport. A
 * second queue goes to COMport2 as raw packets. The read thread (ReadRxData) feeds FIFO bytes to
 * the protocol frame assembler, queues each finished frame and passes it to the matching device
 * and to the utility log. bRxEnable and two 100 ms DispatcherTimers pace replies and partial
 * frames. EnableSerialCom must run first to start both threads and attach the timer handlers.
 */
using System;
using JalraRen.TXP4000_1060G;
using System.Windows.Threading;    //DispatcherTimer
using System.Threading;



namespace JalraRen.TXP4000_1060G
{
    /// <summary>
    /// All state is static and shared by the caller's thread, the read thread, the write thread and
    /// the timer ticks. Only the first TX queue's tail is guarded, by oTxTailLock.
    /// </summary>
    public static class SerialCom_TXP4000_1060G
    {
        /// <summary>
        /// Each thread loop keeps running only while it is the thread stored here, so replacing
        /// these references makes an older loop exit at its next check.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;
        public static byte[] baDeviceAddressList;
        // The Receive Buffer Object
        public static Protocol_TXP4000_1060G.RxMessage[] RxMessageBuf = new Protocol_TXP4000_1060G.RxMessage[40];
        // The Transmission Buffer Object
        public static Protocol_TXP4000_1060G.TxMessage[] saTxMessageBuf = new Protocol_TXP4000_1060G.TxMessage[40] ;
        // Receved Buff Status
        public static byte bRxMessageBufTail = 0;
        /// <summary>
        /// RX ring indices. The read thread writes at head, and SortRxedMessagesByAddress consumes
        /// at tail; head equal to tail means empty.
        /// </summary>
        public static byte bRxMessageBufHead = 0;
        // Transmiited Buff Status
        public static byte bTxMessageBufTail = 0;
        /// <summary>
        /// Callers of SendMessage advance head, and the write thread advances tail. One slot is
        /// always kept empty, so the 40-slot ring holds at most 39 pending messages.
        /// </summary>
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Shared by ResetTxBuffer and SendTxData, so a reset made while a frame is being written
        /// is not overwritten by the writer's tail advance.
        /// </summary>
        private static readonly object oTxTailLock = new object();


        // The Transmission Buffer Object
        public static Protocol_TXP4000_1060G.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TXP4000_1060G.TxMessage[40];
        // Transmiited Buff Status
        public static byte bTxMessageBufTail2ndCOM = 0;
        /// <summary>
        /// Second-port queue. It uses the same head/tail rules but has no lock, and its entries are
        /// sent without waiting for a reply.
        /// </summary>
        public static byte bTxMessageBufHead2ndCOM = 0;

        public static bool _bLockThread = true;
        
        // The rd thread and wr thread sync
        public static bool bRxEnable = false;
        /// <summary>
        /// Setting this false makes ReadRxData leave its loop after it has drained the bytes
        /// currently in the FIFO.
        /// </summary>
        public static bool bReadThreadEnable
        {
            get { return _bReadThreadEnable; }
            set
            {
                _bReadThreadEnable = value;
            }
        }

        /// <summary>
        /// Setting this false makes SendTxData leave its loop at its next pass.
        /// </summary>
        public static bool bWriteThreadEnable
        {
            get { return _bWriteThreadEnable; }
            set
            {
                _bWriteThreadEnable = value;
            }
        }

        /// <summary>
        /// Indices wrap at these values, so they must match the 40-element buffer arrays above.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        /// <summary>
        /// Passed to MsgReplyTimeout and MsgRxTimeout to start or stop the matching timer.
        /// </summary>
        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;

        // Time out Timers
        public static System.Windows.Threading.DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer();
        /// <summary>
        /// Both timers tick every 100 ms once enabled. Their handlers count ticks against the
        /// limits below.
        /// </summary>
        public static System.Windows.Threading.DispatcherTimer tmrMsgRxTimeout = new DispatcherTimer();

        /// <summary>
        /// Tick limits are timeout milliseconds divided by the interval; for example, 500 ms / 100
        /// ms = 5. Because the tick test is "greater than", a timeout fires on the 6th tick.
        /// </summary>
        private static bool bMsgReplyTimeOuted = false;
        private static ushort uiMsgReplyTimeOutTickCnt = 0;
        private static ushort uiMsgReplyTimeOut = 0;
        private static bool bMsgRxTimeOuted = false;
        private static ushort uiMsgRxTimeOutTickCnt = 0;
        private static ushort uiMsgRxTimeOut = 0;

        private static bool _bSerialComEnabled = false;
        public static bool bSerialComEnabled
        {
            get { return _bSerialComEnabled; }
            set
            {

                _bSerialComEnabled = value;
            }
        }

        private static winMainWindow _winMain;
        public static winMainWindow winMain
        {
            get { return _winMain; }
            set
            {

                _winMain = value;
            }
        }
   
        /// <summary>
        /// Returns false only when asked to enable while a thread flag is still set. Disabling just
        /// clears the flags: the threads are not joined and the timer handlers stay attached. Every
        /// other combination is a no-op that returns true.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            if (bEnable == true && bSerialComEnabled == false)
            {
                
                    if (bReadThreadEnable == false && bWriteThreadEnable == false)
                    {
                        // New Thread objects are created on each enable, and old loops stop
                        // because they no longer match readThread or writeThread.
                        readThread = new Thread(new ThreadStart(ReadRxData));
                        writeThread = new Thread(new ThreadStart(SendTxData));
                        // The flag is set before Start so the loop condition already holds on the
                        // thread's first check.
                        bReadThreadEnable = true;
                        // A freshly created thread is Unstarted, so this check passes here.
                        if (readThread.ThreadState != ThreadState.Stopped)
                            {readThread.Start();}
                        bWriteThreadEnable = true;
                        if (writeThread.ThreadState != ThreadState.Stopped)
                            {writeThread.Start();}
                        // Priority can be changed after Start. Both threads poll with short
                        // sleeps, so they compete with the UI thread at this level.
                        writeThread.Priority = ThreadPriority.Highest;
                        readThread.Priority = ThreadPriority.Highest;

                        bSerialComEnabled = true;

                        // Each handler is detached before it is attached, so enabling again
                        // after disabling leaves a single handler on each timer.
                        tmrMsgRxTimeout.Tick -= new EventHandler(tmrMsgRxTimeout_Tick);
                        tmrMsgRxTimeout.Tick += new EventHandler(tmrMsgRxTimeout_Tick);
                        // The 100 ms interval is the divisor MsgRxTimeout uses to turn
                        // milliseconds into ticks.
                        tmrMsgRxTimeout.Interval = new TimeSpan(0, 0, 0, 0, 100);
                        // Start followed by IsEnabled = false leaves the timer configured but
                        // stopped until MsgRxTimeout enables it.
                        tmrMsgRxTimeout.Start();
                        tmrMsgRxTimeout.IsEnabled = false;


                        tmrMsgReplyTimeOut.Tick -= new EventHandler(tmrMsgReplyTimeOut_Tick);
                        tmrMsgReplyTimeOut.Tick += new EventHandler(tmrMsgReplyTimeOut_Tick);
                        // Same setup for the reply timer, which stays stopped until SendTxData
                        // first calls MsgReplyTimeout.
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

            else if (bEnable == false && bSerialComEnabled == true)
            {

                // The read loop's inner FIFO drain does not test this flag, so any buffered bytes
                // are still processed before the thread ends.
                bReadThreadEnable = false;

                bWriteThreadEnable = false;
                // Stop the thread
                bSerialComEnabled = false;

                return true;
            }
            return true;
        }        

                            
       /// <summary>
        ///  The utility function for TX 
        /// </summary>

        //  DCDC  SET  Regulation
        public static void TxMsg_SetOutputVoltage(byte bDevAddr, ushort uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM,bool bSaveToEeprom)
        {
            // Argument word bits: 0x04 for output on, 0x01 for clear errors, 0x10 for save to
            // EEPROM. For example, output on, clear errors and save gives 0x15.
            ushort argus = 0;

            if (bOutEnabled == true)
            { argus = 0x04; }
            else
            { argus = 0x00; }

            if (bClearErrors == true)
            { argus |= 0x01; }

            if (bSaveToEeprom == true) // 0x10 Set High means save to EEPROM
            { argus |= 0x10; }

            // The first port gets a full checksummed frame. The second port gets a bare 5-byte
            // packet: channel code, voltage high byte, voltage low byte, argument low byte, and a
            // CRC8 byte.
            if (bSendOver2ndCOM == false)
            {
                byte[] baData = new byte[0];
                // Indices run up to 5, so channel 3's write argument length must be at least 4.
                byte[] baTxArg = new byte[Protocol_TXP4000_1060G.saChannels[3].bWriteArgsLengthInBytes + 2];
                baTxArg[0] = Protocol_TXP4000_1060G.saChannels[3].bChannel_code;
                // 0x80 in byte 1 marks a write; the read builders put 0x00 there.
                baTxArg[1] = 0x80;
                // Big-endian split: a voltage of 0x1234 is sent as 0x12 then 0x34.
                baTxArg[2] = (byte)(uiVoltage >> 8);
                baTxArg[3] = (byte)(uiVoltage & 0xff);
                baTxArg[4] = (byte)(argus >> 8);
                baTxArg[5] = (byte)(argus & 0xff);
            

                // The frame asks for a reply (request byte 1), but it is queued with no reply
                // wait, so the writer does not set bRxEnable for it.
                baData = CreateCompleteTxMessage(bDevAddr, baTxArg, 1);
                SendMessage(baData, false);
            }
            else
            {
                byte[] baTxArg = new byte[5];
                baTxArg[0] = Protocol_TXP4000_1060G.saChannels[3].bChannel_code;
                baTxArg[1] = (byte)(uiVoltage >> 8);
                baTxArg[2] = (byte)(uiVoltage & 0xff);
                baTxArg[3] = (byte)(argus & 0xff);
                // CRC8 covers the first four bytes (Length - 1), and the result fills the last
                // slot.
                baTxArg[4] = (byte)Protocol_TXP4000_1060G.CRC8(baTxArg, baTxArg.Length - 1);
           
                SendMessage2ndCOM(baTxArg, false);  //quick response, without bWaitReply
            }
            
        }


        /// <summary>
        /// Always returns null. Any reply reaches devices through the read thread. The array is
        /// channel 27's write length with no extra bytes, and indices reach 3.
        /// </summary>
        public static ushort[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, ushort uiData)
        {
            byte[] baTxArg = new byte[Protocol_TXP4000_1060G.saChannels[27].bWriteArgsLengthInBytes];
            byte[] baData = new byte[0];

            baTxArg[0] = Protocol_TXP4000_1060G.saChannels[27].bChannel_code;
            baTxArg[1] = 0x80;
            // 0xFFFF is sent as two zero bytes rather than 0xFF 0xFF.
            if (uiData != 0xffff)
            {
                baTxArg[2] = (byte)(uiData >> 8);
                baTxArg[3] = (byte)(uiData & 0xff);
            }
            else
            {
                baTxArg[2] = 0x00;
                baTxArg[3] = 0x00;
            }

            baData = CreateCompleteTxMessage(bReceiverAddress, baTxArg, 1);
            SendMessage (baData, WAIT_REPLY);
            return null;
        }

        /// <summary>
        /// Payload layout: code, 0x80, control low byte, packet number big-endian, packet data,
        /// then CRC8. The CRC index 5 + data length is the final element when channel 29's write
        /// length is 5. Returns true whether or not SendMessage queued the frame.
        /// </summary>
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            byte[] baTxArg = new byte[Protocol_TXP4000_1060G.saChannels[29].bWriteArgsLengthInBytes + baPacketData.Length + 1];  // last byte is for CRC
            byte[] baData = new byte[0];
            baTxArg[0] = Protocol_TXP4000_1060G.saChannels[29].bChannel_code;
            baTxArg[1] = 0x80;
            baTxArg[2] = (byte)uiBootControl;
            baTxArg[3] = (byte)(uiPacketNumber >> 8);
            baTxArg[4] = (byte)(uiPacketNumber & 0xff);
            for (int i = 0; i < baPacketData.Length; i++)
            { baTxArg[5 + i] = baPacketData[i]; }

            // CRC8 runs over every byte before the last, including the packet data.
            baTxArg[5 + baPacketData.Length] = (byte)Protocol_TXP4000_1060G.CRC8 (baTxArg, baTxArg.Length - 1); //cauculate the crc of the whole packet

            baData = CreateCompleteTxMessage(bReceiverAddress, baTxArg, 1);
            // Send the message to the below loop
            SendMessage (baData, WAIT_REPLY);

            return true;
        }

        /// <summary>
        /// Read request: channel code, 0x00, and then zeroed argument bytes sized by the channel's
        /// read length. Returns null, and the reading arrives later via the read thread.
        /// </summary>
        public static ushort[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData)  //no checkSum
        {
            // bChannelID indexes saChannels directly, so it must be a valid index into that table.
            byte[] baTxArg = new byte[Protocol_TXP4000_1060G.saChannels[bChannelID].bReadArgsLengthInBytes +  2];
            byte[] baData = new byte[0];
            baTxArg[0] = Protocol_TXP4000_1060G.saChannels[bChannelID].bChannel_code;
                baTxArg[1] = 0x00;
            baData = CreateCompleteTxMessage(bReceiverAddress, baTxArg, 1);
            SendMessage(baData, WAIT_REPLY);
            return null;
        }


        /// <summary>
        /// Copies exactly the channel's write length of bytes from bData, so bData must be at least
        /// that long. bResponseRequest becomes frame byte 4, and the queue entry always waits for a
        /// reply.
        /// </summary>
        public static ushort[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            byte[] baTxArg = new byte[Protocol_TXP4000_1060G.saChannels[bChannelID].bWriteArgsLengthInBytes + 2 ];
            byte[] baData = new byte[0];
            baTxArg[0] = Protocol_TXP4000_1060G.saChannels[bChannelID].bChannel_code;
            baTxArg[1] = 0x80;
            if (Protocol_TXP4000_1060G.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int i = 0; i < Protocol_TXP4000_1060G.saChannels[bChannelID].bWriteArgsLengthInBytes; i++)
                baTxArg[2+i] = bData[i];
            }
            baData = CreateCompleteTxMessage(bReceiverAddress, baTxArg, bResponseRequest);
            SendMessage(baData, WAIT_REPLY);
            return null;
        }

        /// <summary>
        /// Channel 25 is used when bCustomerOnly is set, and 26 otherwise. The code byte stays 0
        /// when baEepromData is empty. Byte 2 is bDataPointer &gt;&gt; 8, which is 0 for a byte
        /// value. The data starts at index 4.
        /// </summary>
        public static ushort[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            byte[] baTxArg = new byte[baEepromData.Length + Protocol_TXP4000_1060G.saChannels[25].bWriteArgsLengthInBytes + 2];
            byte[] baData = new byte[0];
            if (bCustomerOnly == true)
            {
                if (baEepromData.Length != 0)
                { baTxArg[0] = Protocol_TXP4000_1060G.saChannels[25].bChannel_code; }
            }
            else
            {
                if (baEepromData.Length != 0)
                { baTxArg[0] = Protocol_TXP4000_1060G.saChannels[26].bChannel_code; }
            }
            baTxArg[1] = 0x80;
            baTxArg[2] = (byte)(bDataPointer >> 8);
            baTxArg[3] = (byte)(bDataPointer & 0xff);
            for (int i = 0; i < baEepromData.Length; i++)
            { baTxArg[4 + i] = baEepromData[i]; }
            baData = CreateCompleteTxMessage(bReceiverAddress, baTxArg, 0);
            SendMessage(baData, WAIT_REPLY);

            return null;

        }

        /// <summary>
        /// Byte 4 carries only the low byte of uiLength; for example, 300 is sent as 44. Channel
        /// 25's read length must be at least 3 for index 4 to exist.
        /// </summary>
        public static ushort[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, bool bCustomerOnly)
        {
            byte[] baTxArg = new byte[Protocol_TXP4000_1060G.saChannels[25].bReadArgsLengthInBytes + 2];
            byte[] baData = new byte[0];
            if (bCustomerOnly == true)
            { baTxArg[0] = Protocol_TXP4000_1060G.saChannels[25].bChannel_code; }
            else
            { baTxArg[0] = Protocol_TXP4000_1060G.saChannels[26].bChannel_code; }

            baTxArg[1] = 0x00;
            baTxArg[2] = (byte)(bDataPointer >> 8);
            baTxArg[3] = (byte)(bDataPointer & 0xff);
            baTxArg[4] = (byte)uiLength;
            baData = CreateCompleteTxMessage(bReceiverAddress, baTxArg, 1);
            SendMessage(baData, WAIT_REPLY);

            return null;

        }




        /// <summary>
        /// Byte 2 holds the calibration pointer. The value comes back later and is decoded by
        /// RxMsg_ReadCalibrationData.
        /// </summary>
        public static ushort[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] baTxArg = new byte[Protocol_TXP4000_1060G.saChannels[28].bReadArgsLengthInBytes + 2];
            byte[] baData = new byte[0];
            baTxArg[0] = Protocol_TXP4000_1060G.saChannels[28].bChannel_code;
            baTxArg[1] = 0x00;
            baTxArg[2] = bCalibPointer;
            baData = CreateCompleteTxMessage(bReceiverAddress, baTxArg, 1);
            SendMessage(baData, WAIT_REPLY);
            return null;
            
        }

        /// <summary>
        /// Layout: pointer, then the value big-endian. The frame requests no reply and is queued
        /// with NO_REPLY. Returns true even if the queue was full.
        /// </summary>
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] baTxArg = new byte[Protocol_TXP4000_1060G.saChannels[28].bWriteArgsLengthInBytes + 2];
            byte[] baData = new byte[0];
            baTxArg[0] = Protocol_TXP4000_1060G.saChannels[28].bChannel_code;
            baTxArg[1] = 0x80;
            baTxArg[2] = bCalibPointer;
            baTxArg[3] = (byte)(uiData >> 8);
            baTxArg[4] = (byte)(uiData & 0xff);
            baData = CreateCompleteTxMessage(bReceiverAddress, baTxArg, 0);
            SendMessage (baData, NO_REPLY);

            return true;
        }



        /// <summary>
        /// //////Rx decoding
        /// </summary>


        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus
            )
        {
            // Reply layout: byte 1 is the frame length, byte 7 the control status, and bytes 8–9
            // the value big-endian. For example, 0x01 and 0xF4 give 500. Byte 7 is read before the
            // length test, so the array needs at least 8 bytes.
            bCtrlStatus = baRxMsgData[7];
            // A frame-length byte of 10 or less carries no value before the checksum and yields
            // 0xFFFF, so 0xFFFF cannot be told apart from a real reading of that value.
            if (baRxMsgData[1] >10)
            {
                ushort uiData = (ushort)((((ushort)(baRxMsgData[9 ] & 0xff)) + (((ushort)(baRxMsgData[8] & 0xff)) << 8)));
                return (uiData);
            }
            else
            {
                return (ushort)0xffff;
            }
        }

        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Bytes 8–13 are printed as two-digit decimals; for example, 1,2,3,4,5,6 gives
            // "01.02.03-04.05.06". The frame must hold at least 14 bytes.
            string sFirmwareVersion = (((ushort)baRxMsgData[8]) & 0xff).ToString("00") + "." + (((ushort)baRxMsgData[9]) & 0xff).ToString("00")
                + "." + (((ushort)baRxMsgData[10]) & 0xff).ToString("00") + "-" + (((ushort)baRxMsgData[11]) & 0xff).ToString("00")+ "."
                + (((ushort)baRxMsgData[12]) & 0xff).ToString("00") + "." + (((ushort)baRxMsgData[13]) & 0xff).ToString("00");
            bCtrlStatus = baRxMsgData[7];
            return sFirmwareVersion;
        }

        public static ushort[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Four big-endian words from byte pairs 8–9, 10–11, 12–13 and 14–15, so the frame
            // needs at least 16 bytes.
            ushort[] uiData = new ushort[4];
            bCtrlStatus = baRxMsgData[7];

            uiData[0] = (ushort)((((ushort)(baRxMsgData[9] & 0xff)) + (((ushort)(baRxMsgData[8] & 0xff)) << 8)));
            uiData[1] = (ushort)((((ushort)(baRxMsgData[11] & 0xff)) + (((ushort)(baRxMsgData[10] & 0xff)) << 8)));
            uiData[2] = (ushort)((((ushort)(baRxMsgData[13] & 0xff)) + (((ushort)(baRxMsgData[12] & 0xff)) << 8)));
            uiData[3] = (ushort)((((ushort)(baRxMsgData[15] & 0xff)) + (((ushort)(baRxMsgData[14] & 0xff)) << 8)));
            return uiData;
        }




        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out ushort bEepromAddress)
        {
            byte[] baEepromData = null;
            bCtrlStatus = baRxMsgData[7];
            // Address is bytes 8–9 big-endian. The data runs from index 10 up to the last byte but
            // excludes it. For example, a 15-byte frame yields 4 data bytes and an 11-byte frame
            // yields an empty array. Shorter frames return null and address 0.
            if (baRxMsgData.Length >= 11)
            {
                baEepromData = new byte[baRxMsgData.Length - 8 - 2 - 1];  //11 - 8 -2 -1
                bEepromAddress = (ushort)(((((ushort)baRxMsgData[8]) & 0xff) << 8) + (ushort)(((ushort)baRxMsgData[9]) & 0xff));
                Array.Copy(baRxMsgData, 10, baEepromData, 0, baEepromData.Length);
            }
            else
            { bEepromAddress = 0; }
            return baEepromData;
        }


        public static ushort RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            ushort uiCalibrData = 0;
            bCalibrPointer = 0;
            bCtrlStatus = baRxMsgData[7];
            bCalibrPointer = (byte)(((ushort)baRxMsgData[8]) & 0xff);

            // The pointer is byte 8 and the value bytes 9–10 big-endian. A frame-length byte of 11
            // or less returns 0xFFFF.
            if (baRxMsgData[1] > 11)
            {
                uiCalibrData = (ushort)(((ushort)baRxMsgData[10]) + ((((ushort)baRxMsgData[9]) & 0xff) << 8));

                return (uiCalibrData);
            }
            else
            {
                return (ushort)0xffff;
            }
        }



        
#region TX/RX message buffer handlling functions

        /// <summary>
        /// Copies the caller's bytes, so the caller's array can be reused right away. Returns false
        /// and drops the message when the ring is full.
        /// </summary>
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // Full test example: head 39 and tail 0 gives (39 + 1) % 40 = 0, which equals the
            // tail.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
            {
                return false;
            }

            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            }
            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;

            // A message that would make head equal tail (the queue reading as empty) is dropped
            // above.
            bTxMessageBufHead++;
            // Wraps head from 40 back to 0.
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead = 0;
            }

            return true;
        }

        /// <summary>
        /// Same ring logic as SendMessage, for the second-port queue. bWaitReply is stored, but the
        /// writer does not check it for this queue.
        /// </summary>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
            {
                return false;
            }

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

        // Reset the entend tx buffer to default state
        public static void ResetTxBuffer()
        {
            // Discards all pending messages by moving tail to head. A frame the writer is already
            // sending still goes out.
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            // Frame: 0xFF, total length, receiver, sender, reply request, a constant 1, the
            // payload, then a checksum that is the low byte of the sum of all preceding bytes. For
            // example, a 3-byte payload gives a 10-byte frame with byte 1 equal to 10; a sum of
            // 0x1A3 gives checksum 0xA3.
            byte[] baMessageData = new byte[bTxdata.Length + 6 + 1];
            ushort uiCalSum = 0;
            baMessageData[0] = 0xff;
            // The length is cast to a byte, so payloads longer than 248 bytes wrap this value.
            baMessageData[1] = (byte)(7 + (byte)bTxdata.Length);
            baMessageData[2] = bReceiverAddr;
            baMessageData[3] = Protocol_TXP4000_1060G.SenderAddress;
            baMessageData[4] = bReplyRequest;
            baMessageData[5] = 1;

            for (int i = 0; i < bTxdata.Length; i++)
            {
                baMessageData[6 + i] = bTxdata[i];
            }

            for (int i = 0; i < baMessageData.Length - 1; i++)
            {
                uiCalSum = (ushort)(uiCalSum + baMessageData[i]);
            }

            baMessageData[baMessageData.Length - 1] = (byte)(uiCalSum & 0xff);
            return baMessageData;
        }

#endregion

#region Read Write Thread functions

        /// <summary>
        /// bRxEnable true means a reply is awaited. The read thread clears it when a frame arrives,
        /// or the reply timer tick clears it. The reply timer starts for every sent frame, even
        /// with NO_REPLY, so the next first-port frame waits for either an incoming frame or the
        /// tick timeout (about 600 ms).
        /// </summary>
        public static void SendTxData()
        {
            bRxEnable = false;

            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {

                // Clears a leftover timeout flag, so a later reply wait starts from a clean state.
                if ((bMsgReplyTimeOuted == true) && (bRxEnable == true))
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }
                if (bRxEnable == false && tmrMsgReplyTimeOut.IsEnabled == false)      //Is it the only Tx to send?
                {
                    // The snapshot lets the locked check below detect a ResetTxBuffer that ran
                    // during the write.
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        // The timer starts before the write so the time spent writing counts
                        // toward the 500 ms.
                        MsgReplyTimeout(TMR_TIMEOUT_EN, 500);
                        // Sends the entry and then logs it to the utility device at DevList[0],
                        // using the receiver byte with its top bit masked off.
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                       ((Utility)(DeviceManager.DevList[0])).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] &0x7f), saTxMessageBuf[bSentTail].baTxMessage);
                        if (saTxMessageBuf[bSentTail].bWaitReply == WAIT_REPLY)
                        {
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 500);
                            bRxEnable = true;
                        }
                        // Adjust the reading pointer, unless ResetTxBuffer moved it during the write
                        lock (oTxTailLock)
                        {
                            // If ResetTxBuffer moved tail meanwhile, its value is kept rather than
                            // advanced past.
                            if (bTxMessageBufTail == bSentTail)
                            {
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                            }
                        }
                        // Toggled once per sent frame as an activity indicator.
                        COMport.ComBinding.bComActivity = !COMport.ComBinding.bComActivity;
                    }

                    // The second port sends at most one packet per pass, with no reply wait or
                    // timer.
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);

                        // Adjust the reading pointer
                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                        {
                            bTxMessageBufTail2ndCOM = 0;
                        }
                    }

                    // 8 ms after each pass where sending was allowed; when blocked, only the 2 ms
                    // poll below applies.
                    Thread.Sleep(8);

                }
                Thread.Sleep(2);

            }
        }

        /// <summary>
        /// Every byte restarts the 200 ms RX timer (timeout on the 3rd tick without a byte). A
        /// complete frame clears bRxEnable and stops the reply timer, which frees the writer, and
        /// is then dispatched right away.
        /// </summary>
        public static void ReadRxData()
        {
            byte bFifoByte = 0;

            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                while (COMport.GetFifoByte(out bFifoByte) == true)
                {
                    // Rx time out must be reset ASAP
                    MsgRxTimeout(TMR_TIMEOUT_EN, 200);
                    Protocol_TXP4000_1060G.RxMessage RxedMessage;

                    if (Protocol_TXP4000_1060G.RxedMessageFrame(bFifoByte, out RxedMessage) == true)
                    {
                        
                        bRxEnable = false;
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);

                        // The frame is stored at head with no full check. Dispatch below consumes
                        // it immediately, so tail normally follows head.
                        RxMessageBuf[bRxMessageBufHead] = RxedMessage;
                        bRxMessageBufHead++;

                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE) bRxMessageBufHead = 0;
                        MsgRxTimeout(TMR_TIMEOUT_DIS, 200);
                        SortRxedMessagesByAddress();
                    }
                }

                Thread.Sleep(1);

            }

        }

        // Broadcast the rxed message to all device
        public static void SortRxedMessagesByAddress()
        {

            // Handles only the oldest frame. It reaches each device from index 1 whose address
            // matches the sender and whose bBroadCastEnabled is false; devices with the flag set
            // get nothing here. Entries from index 1 are cast to Device_TXP4000_1060G, so they
            // must be that type. The frame is always logged to the utility device.
            byte bMessageType = 0;   
            byte[] baData = null;
            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                
                baData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;

                // Every dispatched frame is tagged with message type 1.
                bMessageType = 1;

                for (int i = 1; i < DeviceManager.DevList.Count; i++) //ignore the [0] since this is reserved for the utility
                {
                    if (((Device_TXP4000_1060G)DeviceManager.DevList[i]).bBroadCastEnabled == true)
                    {   
                    }
                    else
                    {
                        if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr)
                        {
                            DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bMessageType, baData);
                        }
                    }
                }
                ((Utility)(DeviceManager.DevList[0])).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, baData);

                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE) bRxMessageBufTail = 0;
            }
        }





#endregion

#region TimingManager on TX message
        /// <summary>
        /// Enabling recomputes the tick limit and zeroes the counter, so calling it again restarts
        /// the full wait. Interval.Milliseconds is the TimeSpan's millisecond component, which is
        /// 100 here. Disabling does nothing if the timer is already stopped.
        /// </summary>
        private static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable == true)
            {

                uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / System.Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
               tmrMsgReplyTimeOut.IsEnabled = true;

            }
            else if (enable == false)
            {
                if (tmrMsgReplyTimeOut.IsEnabled == true)
                {
                    tmrMsgReplyTimeOut.IsEnabled = false; ;

                    bMsgReplyTimeOuted = false;
                }
            }
        }
        /// <summary>
        /// Counts the ticks while waiting for a reply; on time out the reply wait is dropped
        /// </summary>
        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {

            // Runs on the dispatcher thread that owns the timer. With a limit of 5 it fires on the
            // 6th tick. It clears bRxEnable so the writer can continue, and reinitialises the
            // COMport FIFO, so bytes still buffered there are not read.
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
        #endregion TimingManager on TX message

        #region TimingManager on RX

        // Functions for enable/disable MsgRxTimeOut mechanism
        private static void MsgRxTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            // 200 ms / 100 ms gives 2 ticks. ReadRxData calls this for every byte, so the count
            // restarts on each arrival.
            if (enable == true)
            {
                uiMsgRxTimeOut = (ushort)(uiTimeOut1Ms / tmrMsgRxTimeout.Interval.Milliseconds);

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
        /// The thread that wait for receiving a complete message frame
        /// When time out append, just reset the frame counter
        /// </summary>
        private static void tmrMsgRxTimeout_Tick(object sender, EventArgs e)  //tmrMsgRxTimeout.tick
        {
            // Fires on the 3rd tick with no new byte. It leaves the frame reset to
            // Protocol_TXP4000_1060G, so the next byte starts a new frame.
            uiMsgRxTimeOutTickCnt++;
            if (uiMsgRxTimeOutTickCnt > uiMsgRxTimeOut)
            {
                tmrMsgRxTimeout.IsEnabled = false;
                uiMsgRxTimeOutTickCnt = 0;
                bMsgRxTimeOuted = true;
                Protocol_TXP4000_1060G.ResetRxedMessageFrame();
            }
        }
#endregion





    }
}
