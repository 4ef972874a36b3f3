/*
 * Runs a polled serial link. Callers build framed messages and queue them in 40-slot ring buffers.
 * A dedicated write thread sends the primary queue to COMport and a secondary queue to COMport2. A
 * read thread takes received bytes from COMport's FIFO, assembles frames through
 * Protocol_INV_08_12_24 and hands each one to the matching devices in DeviceManager.DevList, with
 * entry 0, cast to Utility, logging every sent and received frame. A message that asks for a reply
 * blocks further sending until a frame arrives or a timer-driven reply timeout gives up.
 * EnableSerialCom must run first, since it creates the threads, sets the timer intervals and hooks
 * the tick handlers.
 */
using System;
using System.Threading;


namespace JalraRen.INV_08_12_24
{
    public static class SerialCom_INV_08_12_24
    {
        /// <summary>
        /// Each loop checks that the thread running it is still the one stored here, so storing a
        /// new thread makes the old loop leave at its next check.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;
        /// <summary>
        /// Backing flags for the properties below; clearing one makes the matching loop exit on its
        /// next pass.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;


        /// <summary>
        /// Received frames are stored at bRxMessageBufHead by ReadRxData and taken from
        /// bRxMessageBufTail by SortRxedMessagesByAddress, and both indices wrap at 40.
        /// </summary>
        public static Protocol_INV_08_12_24.RxMessage[] RxMessageBuf = new Protocol_INV_08_12_24.RxMessage[TX_MSG_BUF_SIZE];
        /// <summary>
        /// Primary send queue: SendMessage fills the head slot and SendTxData sends the tail slot;
        /// equal head and tail mean the queue is empty.
        /// </summary>
        public static Protocol_INV_08_12_24.TxMessage[] saTxMessageBuf = new Protocol_INV_08_12_24.TxMessage[TX_MSG_BUF_SIZE];

        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Guards the tail: SendTxData's advance and ResetTxBuffer both take it, so a reset made
        /// while a frame is on the wire is not undone by the writer's increment.
        /// </summary>
        private static readonly object oTxBufLock = new object();

        /// <summary>
        /// Secondary send queue, drained one message per pass by SendTxData with no reply wait and
        /// no lock.
        /// </summary>
        public static Protocol_INV_08_12_24.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_INV_08_12_24.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;

        public static bool _bLockThread = true;

        /// <summary>
        /// True while the writer waits for a reply; SendTxData sets it, and a complete received
        /// frame or the reply timeout's tick clears it.
        /// </summary>
        public static bool bRxEnable = false;
        /// <summary>
        /// These are DispatcherTimers, so their Tick handlers run on a dispatcher thread, not on
        /// the read or write thread, and share state with them only through these static fields.
        /// </summary>
        public static System.Windows.Threading.DispatcherTimer tmrMsgReplyTimeOut = new System.Windows.Threading.DispatcherTimer();
        public static System.Windows.Threading.DispatcherTimer tmrMsgRxTimeout = new System.Windows.Threading.DispatcherTimer();
        private static bool bMsgReplyTimeOuted = false;
        /// <summary>
        /// The tick counter and the limit in ticks. The limit is milliseconds divided by the timer
        /// interval, so 500 ms at 100 ms per tick gives 5.
        /// </summary>
        private static UInt16 uiMsgReplyTimeOutTickCnt = 0;
        private static UInt16 uiMsgReplyTimeOut = 0;
        private static bool bMsgRxTimeOuted = false;
        private static UInt16 uiMsgRxTimeOutTickCnt = 0;
        private static UInt16 uiMsgRxTimeOut = 0;

        public static byte[] baDeviceAddressList;
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;
        /// <summary>
        /// Used both as the queue's wait flag and, through Convert.ToByte, as header byte 4 (1 or
        /// 0).
        /// </summary>
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        /// <summary>
        /// Passed to MsgReplyTimeout and MsgRxTimeout to choose between arming and cancelling the
        /// timeout.
        /// </summary>
        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;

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
        

        /// <summary>
        /// Write-thread loop. It sends at most one primary and one secondary message per pass, and
        /// only while no reply is awaited and the reply timer is idle; otherwise it only sleeps 2
        /// ms.
        /// </summary>
        public static void SendTxData()
        {
            // The wait state starts cleared, so the first queued message can go out at once.
            bRxEnable = false;
            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {
                // A reply timeout flagged while the wait state is still set ends the wait and
                // consumes the flag.
                if (bMsgReplyTimeOuted && bRxEnable)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }
                // The secondary queue sits inside this gate too, so it also pauses while a reply
                // is awaited.
                if (!bRxEnable && !tmrMsgReplyTimeOut.IsEnabled)
                {
                    if (bTxMessageBufHead != bTxMessageBufTail)
                    {
                        // The tail is recorded before the write so the advance below can tell
                        // whether ResetTxBuffer moved it in the meantime.
                        byte bSentTail = bTxMessageBufTail;
                        // The timer is armed and the wait state set before the write, so a fast
                        // reply's clearing of bRxEnable in ReadRxData cannot be overwritten
                        // afterwards. With the 100 ms interval, 20 / 100 = 0 ticks, so the wait
                        // ends at the first tick.
                        if (saTxMessageBuf[bTxMessageBufTail].bWaitReply)
                        {
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 20);
                            bRxEnable = true;
                        }
                        COMport.Write(saTxMessageBuf[bTxMessageBufTail].baTxMessage.Length,
                                      saTxMessageBuf[bTxMessageBufTail].baTxMessage);

                        //****************Add Tx Event******************//
                        ((Utility)DeviceManager.DevList[0]).AddMessage(false,
                            (byte)(saTxMessageBuf[bTxMessageBufTail].baTxMessage[2] & 127),
                            saTxMessageBuf[bTxMessageBufTail].baTxMessage);

                        //**********************************************//
                        lock (oTxBufLock)
                        {
                            // The tail advances only if it still points at the slot just sent;
                            // after a reset it already equals the head and is left there.
                            if (bTxMessageBufTail == bSentTail)
                            {
                                bTxMessageBufTail++;
                                if (bTxMessageBufTail == TX_MSG_BUF_SIZE)
                                {
                                    bTxMessageBufTail = 0;
                                }
                            }
                        }
                        // Toggled once per sent primary frame, so each send flips the binding's
                        // value.
                        COMport.ComBinding.bComActivity = !COMport.ComBinding.bComActivity;
                    }
                    // The secondary tail is not locked and not checked against a reset, unlike the
                    // primary one.
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);
                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                        {
                            bTxMessageBufTail2ndCOM = 0;
                        }
                    }
                    // Together with the 2 ms sleep below, a pass through the send gate pauses
                    // about 10 ms.
                    Thread.Sleep(8);
                }
                Thread.Sleep(2);
            }
        }


        /// <summary>
        /// Read-thread loop. It empties COMport's FIFO byte by byte, and each completed frame is
        /// stored and dispatched at once, so the receive ring holds at most one pending frame after
        /// each dispatch.
        /// </summary>
        public static void ReadRxData()
        {
            byte RxedByte = 0;
            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                while (COMport.GetFifoByte(out RxedByte))
                {
                    // Every byte restarts the 200 ms receive timeout (2 ticks), so the frame reset
                    // fires only after the bytes stop arriving.
                    MsgRxTimeout(TMR_TIMEOUT_EN, 200);
                    Protocol_INV_08_12_24.RxMessage rxMsg;
                    // Returns true only on the byte that completes a frame, and rxMsg then holds
                    // it.
                    if (Protocol_INV_08_12_24.RxedMessageFrame(RxedByte, out rxMsg))
                    {
                        // A complete frame of any kind ends the reply wait; the 500 is not used
                        // when cancelling.
                        bRxEnable = false;
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);
                        // Stores at the head and wraps at 40; the call below then consumes the
                        // entry at the tail.
                        RxMessageBuf[bRxMessageBufHead] = rxMsg;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == TX_MSG_BUF_SIZE) bRxMessageBufHead = 0;
                        MsgRxTimeout(TMR_TIMEOUT_DIS, 200);
                        SortRxedMessagesByAddress();
                    }
                }
                Thread.Sleep(1);
            }
        }


        /// <summary>
        /// Takes the oldest received frame, if any, and delivers it to devices from index 1 whose
        /// address matches the sender and whose broadcast mode is off, always with channel ID 1.
        /// Then it logs the frame to the Utility entry and advances the tail. An empty ring does
        /// nothing.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte bChannelID = 0;
            byte[] bRxMessageData = null;
            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                bRxMessageData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                bChannelID = 1;
                // Index 0 is skipped because it is the Utility logger, which gets the frame
                // separately below.
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    // Devices in broadcast mode receive nothing from this path.
                    if (((Device_INV_08_12_24)DeviceManager.DevList[i]).bBroadCastEnabled)
                    {
                    }
                    else
                    {
                        // A frame is delivered to every device whose address equals the sender
                        // address, so duplicate addresses each get a copy.
                        if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr)
                        {
                            DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bChannelID, bRxMessageData);
                        }
                    }
                }
                //**************Add Rx Event***************//

                ((Utility)DeviceManager.DevList[0]).AddMessage(true,
                                                                RxMessageBuf[bRxMessageBufTail].bSenderAddress,
                                                                bRxMessageData);

                //**********************************************//
                bRxMessageBufTail++;
                // Wraps the tail at 40, matching the head's wrap in ReadRxData.
                if (bRxMessageBufTail == TX_MSG_BUF_SIZE) bRxMessageBufTail = 0;
            }
        }


        /// <summary>
        /// Enabling works only when it is off and neither thread flag is still set, and returns
        /// false otherwise. Disabling only clears the flags, so the threads end on their own at
        /// their next loop check, and the timers are left hooked. A request for the state already
        /// in effect returns true without acting.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            if (bEnable && !bSerialComEnabled)
            {
                if (!bReadThreadEnable && !bWriteThreadEnable)
                {
                    // MsgReplyTimeout and MsgRxTimeout divide by this 100 ms interval, so this
                    // must be set before either is armed.
                    tmrMsgRxTimeout.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    tmrMsgReplyTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    readThread = new Thread(new ThreadStart(ReadRxData));
                    writeThread = new Thread(new ThreadStart(SendTxData));
                    // The flag and the thread field are both set before Start, so the loop
                    // condition holds on the thread's first check.
                    bReadThreadEnable = true;
                    if (readThread.ThreadState != ThreadState.Stopped) readThread.Start();
                    bWriteThreadEnable = true;
                    if (writeThread.ThreadState != ThreadState.Stopped) writeThread.Start();
                    writeThread.Priority = ThreadPriority.Highest;
                    readThread.Priority = ThreadPriority.Highest;
                    bSerialComEnabled = true;

                    // Removing before adding keeps a single handler after repeated enable and
                    // disable cycles.
                    tmrMsgRxTimeout.Tick -= tmrMsgRxTimeout_Tick;
                    tmrMsgRxTimeout.Tick += tmrMsgRxTimeout_Tick;
                    // Start followed by IsEnabled = false leaves the timer stopped; the timeout
                    // helpers later restart it by setting IsEnabled.
                    tmrMsgRxTimeout.Start();
                    tmrMsgRxTimeout.IsEnabled = false;

                    tmrMsgReplyTimeOut.Tick -= tmrMsgReplyTimeOut_Tick;
                    tmrMsgReplyTimeOut.Tick += tmrMsgReplyTimeOut_Tick;
                    tmrMsgReplyTimeOut.Start();
                    tmrMsgReplyTimeOut.IsEnabled = false;

                    return (true);
                }
                else
                {
                    return (false);
                }
            }
            else if (!bEnable && bSerialComEnabled)
            {
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;
                return (true);
            }

            return (true);
        }
        static bool _bSerialComEnabled = false;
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


        #region Device specific messageing functions

        /// <summary>
        /// Duty values above 100 are silently dropped. The frame carries the channel code, 128
        /// (write frames use 128 and read frames 0), the duty with the direction in bit 7, and the
        /// enable byte. Index 3 exists only when entry 17 declares at least two write argument
        /// bytes.
        /// </summary>
        public static void TxMsg_SetPwmDuty(byte bDevAddr, UInt16 uiDuty, bool bReverseDirection, bool bEnable)
        {
            if (uiDuty <= 100)
            {
                byte[] baTxMessageData = new byte[0];
                byte[] baTXFrame = new byte[Protocol_INV_08_12_24.saChannels[17].bWriteArgsLengthInBytes + 2];

                baTXFrame[0] = Protocol_INV_08_12_24.saChannels[17].bChannel_code;
                baTXFrame[1] = 128;
                // For duty 50 with reverse set: 50 & 0x7F = 50, then 50 | 0x80 = 178.
                baTXFrame[2] = (byte)(uiDuty & 0x7f);
                baTXFrame[2] |= (byte)(Convert.ToByte(bReverseDirection) << 7);
                baTXFrame[3] = Convert.ToByte(bEnable);

                // NO_REPLY puts 0 in header byte 4 and lets the writer send the next message
                // without waiting.
                baTxMessageData = CreateCompleteTxMessage(bDevAddr, baTXFrame, Convert.ToByte(NO_REPLY));
                SendMessage(baTxMessageData, NO_REPLY);
            }
        }


        /// <summary>
        /// Sends channel entry 8 as a write with the fixed byte 165 followed by the debug word, and
        /// waits for no reply.
        /// </summary>
        public static void TxMsg_SetDebugWord(byte bDevAddr, byte bDebugWord)
        {
            byte[] baTxMessageData = new byte[0];
            byte[] baTXFrame = new byte[Protocol_INV_08_12_24.saChannels[8].bWriteArgsLengthInBytes + 2];

            baTXFrame[0] = Protocol_INV_08_12_24.saChannels[8].bChannel_code;
            baTXFrame[1] = 128;
            baTXFrame[2] = 165;
            baTXFrame[3] = bDebugWord;

            baTxMessageData = CreateCompleteTxMessage(bDevAddr, baTXFrame, Convert.ToByte(NO_REPLY));
            SendMessage(baTxMessageData, NO_REPLY);
        }


        public static void TxMsg_SetOutputVoltage(byte bDevAddr, UInt16 uiVoltage,bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            UInt16 uiControlWord;
            if (bOutEnabled) uiControlWord = 0x0004;//PWR_UP;
            else uiControlWord = 0x0000;// OFF;

            if (bClearErrors) uiControlWord |= 0x0001;//RESET;
            if (bSaveToEeprom) uiControlWord |= 0x0010; //SAVE_TO_EEPROM

        }


        /// <summary>
        /// Sends the word big-endian in bytes 2 and 3 and queues it with a reply wait. 0xFFFF is
        /// sent as two zero bytes, and the result always comes back as null; any answer arrives
        /// through the read thread.
        /// </summary>
        public static UInt16[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, UInt16 uiData)
        {
            byte[] baTXFrame = new byte[Protocol_INV_08_12_24.saChannels[20].bWriteArgsLengthInBytes];
            byte[] baTxMessageData = new byte[0];
            baTXFrame[0] = Protocol_INV_08_12_24.saChannels[20].bChannel_code;
            baTXFrame[1] = 128;
            if (uiData != 0xffff)
            {
                // For 0x1234 this gives byte 2 = 0x12 and byte 3 = 0x34.
                baTXFrame[2] = (byte)(uiData >> 8);
                baTXFrame[3] = (byte)(uiData & 0xff);
            }
            else
            {
                baTXFrame[2] = 0;
                baTXFrame[3] = 0;
            }

            baTxMessageData = CreateCompleteTxMessage(bReceiverAddress, baTXFrame, Convert.ToByte(WAIT_REPLY));
            SendMessage(baTxMessageData, WAIT_REPLY);
            return (null);
        }


        /// <summary>
        /// Frame layout: channel code, 128, the low byte of uiBootControl, a big-endian packet
        /// number, the packet bytes and a CRC8 byte last. The CRC lands in the final byte only when
        /// entry 22 declares exactly five write argument bytes.
        /// </summary>
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            byte[] baTXFrame = new byte[Protocol_INV_08_12_24.saChannels[22].bWriteArgsLengthInBytes + baPacketData.Length + 1];
            byte[] baTxMessageData = new byte[0];
            baTXFrame[0] = Protocol_INV_08_12_24.saChannels[22].bChannel_code;
            baTXFrame[1] = 128;
            baTXFrame[2] = (byte)uiBootControl;
            // Packet 300 (0x012C) is sent as 0x01 then 0x2C.
            baTXFrame[3] = (byte)(uiPacketNumber >> 8);
            baTXFrame[4] = (byte)(uiPacketNumber & 0xff);
            for (int i = 0; i < baPacketData.Length; i++)
            {
                baTXFrame[5 + i] = baPacketData[i];
            }
            // The CRC covers every byte before the last, header bytes 0 and 1 included.
            baTXFrame[5 + baPacketData.Length] = (byte)Protocol_INV_08_12_24.CRC8(baTXFrame, baTXFrame.Length - 1);
            baTxMessageData = CreateCompleteTxMessage(bReceiverAddress, baTXFrame, Convert.ToByte(WAIT_REPLY));
            SendMessage(baTxMessageData, WAIT_REPLY);
            return (true);
        }


        /// <summary>
        /// Builds a read frame (byte 1 = 0) whose argument bytes stay zero and queues it with a
        /// reply wait. bChannelID indexes saChannels directly, and the reply reaches devices
        /// through SortRxedMessagesByAddress rather than the null return.
        /// </summary>
        public static UInt16[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, UInt16 uiData)
        {
            byte[] baTXFrame = new byte[Protocol_INV_08_12_24.saChannels[(int)bChannelID].bReadArgsLengthInBytes + 2];
            byte[] baTxMessageData = new byte[0];
            baTXFrame[0] = Protocol_INV_08_12_24.saChannels[(int)bChannelID].bChannel_code;
            baTXFrame[1] = 0;
            baTxMessageData = CreateCompleteTxMessage(bReceiverAddress, baTXFrame,Convert.ToByte(WAIT_REPLY));
            SendMessage(baTxMessageData, WAIT_REPLY);
            return (null);
        }

        /// <summary>
        /// Copies exactly the channel's write argument length from bData, so bData must be at least
        /// that long. bResponseRequest goes unchanged into header byte 4, while the queue entry is
        /// marked WAIT_REPLY, so the writer pauses after it.
        /// </summary>
        public static UInt16[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData,byte bResponseRequest)
        {
            byte[] baTXFrame = new byte[Protocol_INV_08_12_24.saChannels[(int)bChannelID].bWriteArgsLengthInBytes + 2];
            byte[] baTxMessageData = new byte[0];
            baTXFrame[0] = Protocol_INV_08_12_24.saChannels[(int)bChannelID].bChannel_code;
            baTXFrame[1] = 128;
            if (Protocol_INV_08_12_24.saChannels[(int)bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int i = 0; i < Protocol_INV_08_12_24.saChannels[(int)bChannelID].bWriteArgsLengthInBytes; i++)
                {
                    baTXFrame[2 + i] = bData[i];
                }
            }
            baTxMessageData = CreateCompleteTxMessage(bReceiverAddress, baTXFrame, bResponseRequest);
            SendMessage(baTxMessageData, WAIT_REPLY);
            return (null);
        }

        public static UInt16[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            byte[] baTXFrame = new byte[baEepromData.Length + Protocol_INV_08_12_24.saChannels[18].bWriteArgsLengthInBytes + 2];
            byte[] baTxMessageData = new byte[0];

            // Entry 18 supplies the code when bCustomerOnly is set and entry 19 otherwise; byte 0
            // is written only when baEepromData is not empty.
            if (bCustomerOnly)
            {
                if (baEepromData.Length != 0)
                {
                    baTXFrame[0] = Protocol_INV_08_12_24.saChannels[18].bChannel_code;
                }
            }
            else
            {
                if (baEepromData.Length != 0)
                {
                    baTXFrame[0] = Protocol_INV_08_12_24.saChannels[19].bChannel_code;
                }
            }

            baTXFrame[1] = 128;
            baTXFrame[2] = (byte)(bDataPointer >> 8);
            baTXFrame[3] = (byte)(bDataPointer & 0xff);
            // The EEPROM bytes follow the four fixed bytes, starting at index 4.
            for (int i = 0; i < baEepromData.Length; i++)
            {
                baTXFrame[4 + i] = baEepromData[i];
            }

            baTxMessageData = CreateCompleteTxMessage(bReceiverAddress, baTXFrame, Convert.ToByte(NO_REPLY));
            SendMessage(baTxMessageData, WAIT_REPLY);
            return (null);
        }


        /// <summary>
        /// A read frame with the pointer in bytes 2 and 3 and the length's low byte in byte 4, so a
        /// length of 300 is sent as 44. The frame is sized from entry 18 whichever channel code is
        /// chosen.
        /// </summary>
        public static UInt16[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, bool bCustomerOnly)
        {
            byte[] baTXFrame = new byte[Protocol_INV_08_12_24.saChannels[18].bReadArgsLengthInBytes + 2];
            byte[] baTxMessageData = new byte[0];
            if (bCustomerOnly)
            {
                baTXFrame[0] = Protocol_INV_08_12_24.saChannels[18].bChannel_code;
            }
            else
            {
                baTXFrame[0] = Protocol_INV_08_12_24.saChannels[19].bChannel_code;
            }
            baTXFrame[1] = 0;
            baTXFrame[2] = (byte)(bDataPointer >> 8);
            baTXFrame[3] = (byte)(bDataPointer & 0xff);
            baTXFrame[4] = (byte)uiLength;
            baTxMessageData = CreateCompleteTxMessage(bReceiverAddress, baTXFrame, Convert.ToByte(WAIT_REPLY));
            SendMessage(baTxMessageData, WAIT_REPLY);
            return (null);
        }


        /// <summary>
        /// A read frame whose byte 2 holds the calibration pointer; the value comes back through
        /// the read thread.
        /// </summary>
        public static UInt16[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {
            byte[] baTXFrame = new byte[Protocol_INV_08_12_24.saChannels[21].bReadArgsLengthInBytes + 2];
            byte[] baTxMessageData = new byte[0];
            baTXFrame[0] = Protocol_INV_08_12_24.saChannels[21].bChannel_code;
            baTXFrame[1] = 0;
            baTXFrame[2] = bCalibPointer;
            baTxMessageData = CreateCompleteTxMessage(bReceiverAddress, baTXFrame, Convert.ToByte(WAIT_REPLY));
            SendMessage(baTxMessageData, WAIT_REPLY);
            return (null);
        }


        /// <summary>
        /// A write frame with the pointer and then the value big-endian, queued without a reply
        /// wait.
        /// </summary>
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {
            byte[] baTXFrame = new byte[Protocol_INV_08_12_24.saChannels[21].bWriteArgsLengthInBytes + 2];
            byte[] baTxMessageData = new byte[0];

            baTXFrame[0] = Protocol_INV_08_12_24.saChannels[21].bChannel_code;
            baTXFrame[1] = 128;
            baTXFrame[2] = bCalibPointer;
            baTXFrame[3] = (byte)(uiData >> 8);
            baTXFrame[4] = (byte)(uiData & 0xff);
            baTxMessageData = CreateCompleteTxMessage(bReceiverAddress, baTXFrame, Convert.ToByte(NO_REPLY));
            SendMessage(baTxMessageData, NO_REPLY);
            return (true);
        }


        /// <summary>
        /// Byte 7 is the status and byte 1 the frame length, as written by CreateCompleteTxMessage.
        /// Bytes 8 and 9 hold a big-endian value, so 0x01 and 0xF4 give 500.
        /// </summary>
        public static UInt16 RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            bCtrlStatus = baRxMsgData[7];
            // A length of 10 or less means no value bytes, and 0xFFFF is returned instead.
            if(baRxMsgData[1]>10)
            {
                UInt16 uiSendValue = (UInt16)((UInt16)(baRxMsgData[9] & 0xff) + (baRxMsgData[8] << 8));
                return (uiSendValue);
            }
            else
            {
                return (0xffff);
            }
            
        }


        /// <summary>
        /// Formats three 3-byte groups at indices 8, 11 and 14 as two-digit decimal triples, such
        /// as 1, 2, 3 giving "01.02.03". A group whose first two bytes match that group's sentinel
        /// pair gives "NA-" for the first, nothing for the second and "NA" for the last.
        /// </summary>
        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            string sFw = "";
            if ((baRxMsgData[8] & 0xff) == 0x2c && (baRxMsgData[9] & 0xff) == 0xaa)
            {
                sFw = "NA-";
            }
            else
            {
                sFw = (baRxMsgData[8] & 0xff).ToString("00") + "." + (baRxMsgData[9] & 0xff).ToString("00") + "." + (baRxMsgData[10] & 0xff).ToString("00") + "-";
            }
            if ((baRxMsgData[11] & 0xff) == 0x2c && (baRxMsgData[12] & 0xff) == 0xaa)
            {
            }
            else
            {
                sFw += (baRxMsgData[11] & 0xff).ToString("00") + "." + (baRxMsgData[12] & 0xff).ToString("00") + "." + (baRxMsgData[13] & 0xff).ToString("00") + "-";
            }
            if ((baRxMsgData[14] & 0xff) == 0x04 && (baRxMsgData[15] & 0xff) == 0xaa)
            {
                sFw += "NA";
            }
            else
            {
                sFw += (baRxMsgData[14] & 0xff).ToString("00") + "." + (baRxMsgData[15] & 0xff).ToString("00") + "." + (baRxMsgData[16] & 0xff).ToString("00");
            }
            // The status byte is read only after all the groups, so a short array fails before
            // bCtrlStatus is set.
            bCtrlStatus = baRxMsgData[7];
            return (sFw);

        }
       
        /// <summary>
        /// Reads four big-endian words from bytes 8 to 15, so the frame must be at least 16 bytes
        /// long.
        /// </summary>
        public static UInt16[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            UInt16[] uiSendValue = new UInt16[(4)];
            bCtrlStatus = baRxMsgData[7];
            uiSendValue[0] = (UInt16)((UInt16)(baRxMsgData[9] & 0xff) + (baRxMsgData[8] << 8));
            uiSendValue[1] = (UInt16)((UInt16)(baRxMsgData[11] & 0xff) + (baRxMsgData[10] << 8));
            uiSendValue[2] = (UInt16)((UInt16)(baRxMsgData[13] & 0xff) + (baRxMsgData[12] << 8));
            uiSendValue[3] = (UInt16)((UInt16)(baRxMsgData[15] & 0xff) + (baRxMsgData[14] << 8));
            return (uiSendValue);
        }

        /// <summary>
        /// Needs at least 11 bytes: the data is what lies between the 2-byte address at 8 and 9 and
        /// the final byte. A 15-byte frame gives 4 data bytes from index 10. A shorter frame
        /// returns null with address 0.
        /// </summary>
        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out UInt16 bEepromAddress)
        {
            byte[] baEepromData = null;
            bCtrlStatus = baRxMsgData[7];
            if (baRxMsgData.Length >= 11)
            {
                baEepromData = new byte[baRxMsgData.Length - 8 - 2 - 1];
                bEepromAddress = (UInt16)((baRxMsgData[8] << 8) + (UInt16)(baRxMsgData[9] & 0xff));
                Array.Copy(baRxMsgData, 10, baEepromData, 0, baEepromData.Length);
            }
            else
                bEepromAddress = 0;
            return baEepromData;
        }


        /// <summary>
        /// The pointer is always read from byte 8; the value is big-endian in bytes 9 and 10, so
        /// 0x03 and 0xE8 give 1000.
        /// </summary>
        public static UInt16 RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            UInt16 uiRxCalibData = 0x0000;
            bCalibrPointer = 0;

            bCtrlStatus = baRxMsgData[7];
            bCalibrPointer = (byte)(baRxMsgData[8] & 0xff);
            // A length of 11 or less means no value bytes, and 0xFFFF is returned.
            if(baRxMsgData[1]>11)
            {
                uiRxCalibData = (UInt16)((UInt16)(baRxMsgData[10] & 0xff) + (baRxMsgData[9] << 8));
                return (uiRxCalibData);
            }
            else
            {
                return (0xffff);
            }
        }

        #endregion


        #region Message and Buffer Management

        private static winMainWindow _winMain;
        public static winMainWindow winMain
        {
            get
            {
                return (_winMain);
            }
            set
            {
                _winMain = value;
            }

        }


        /// <summary>
        /// The data is copied into the slot, so the caller may reuse its array. Head equal to tail
        /// means empty, so no more than 39 messages may be pending; the 40th is dropped.
        /// </summary>
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // Full when one step past the head is the tail: head 39 and tail 0 give 40 % 40 = 0,
            // so the message is refused and false returned.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                return (false);
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            }
            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;
            bTxMessageBufHead++;
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead = 0;
            }

            return (true);
        }


        /// <summary>
        /// Same ring scheme as SendMessage for the secondary port. bWaitReply is stored, but the
        /// writer's secondary path does not read it.
        /// </summary>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
                return (false);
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

            return (true);
        }


        /// <summary>
        /// Drops all pending primary messages by moving the tail to the head; a frame already being
        /// written still goes out, and the writer's locked tail check keeps it from stepping past
        /// the reset.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxBufLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }


        /// <summary>
        /// Wraps payload bytes in a frame: 0xFF, total length, receiver, sender, reply request, the
        /// constant 1, the payload and a checksum. A 2-byte payload gives a 9-byte frame with byte
        /// 1 = 9.
        /// </summary>
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            byte[] baTxMesgDataToSend = new byte[bTxdata.Length + 6 + 1];
            UInt16 ui16Temp = 0;

            baTxMesgDataToSend[0] = 0xff;
            baTxMesgDataToSend[1] = (byte)(7 + (byte)bTxdata.Length);
            baTxMesgDataToSend[2] = bReceiverAddr;
            baTxMesgDataToSend[3] = Protocol_INV_08_12_24.SenderAddress;
            baTxMesgDataToSend[4] = bReplyRequest;
            baTxMesgDataToSend[5] = 1;

            for (int i = 0; i < bTxdata.Length; i++)
            {
                baTxMesgDataToSend[6 + i] = bTxdata[i];
            }

            // The checksum is the low byte of the sum of every byte before it; a sum of 0x1A3
            // stores 0xA3.
            for (int i = 0; i < (baTxMesgDataToSend.Length - 1); i++)
            {
                ui16Temp = (UInt16)(ui16Temp + baTxMesgDataToSend[i]);
            }
            baTxMesgDataToSend[baTxMesgDataToSend.Length - 1] = ((byte)(ui16Temp & 0xff));
            return (baTxMesgDataToSend);
        }


        #endregion


        #region Protocol


        /// <summary>
        /// Arming turns milliseconds into ticks, clears the counter and flag and starts the timer;
        /// cancelling stops it only if it is running, and ignores the milliseconds.
        /// Interval.Milliseconds is only the millisecond part of the TimeSpan, so the interval must
        /// be set, as EnableSerialCom does, or the division fails.
        /// </summary>
        private static void MsgReplyTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable)
            {
                uiMsgReplyTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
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
        /// The limit is exceeded one tick past it: a limit of 5 fires on tick 6, about 600 ms. It
        /// then stops the timer, flags the timeout, ends the reply wait and reinitialises COMport's
        /// FIFO before the writer moves on.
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


        /// <summary>
        /// Same scheme as MsgReplyTimeout for the gap between received bytes: 200 ms gives a limit
        /// of 2 ticks, firing at the third tick, about 300 ms after the last byte.
        /// </summary>
        private static void MsgRxTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable)
            {
                uiMsgRxTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgRxTimeout.Interval.Milliseconds));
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
        /// Runs on the dispatcher thread while ReadRxData may be parsing bytes. Once the limit
        /// passes, it stops the timer and calls Protocol_INV_08_12_24.ResetRxedMessageFrame.
        /// </summary>
        private static void tmrMsgRxTimeout_Tick(object sender, EventArgs e)
        {
            uiMsgRxTimeOutTickCnt++;
            if (uiMsgRxTimeOutTickCnt > uiMsgRxTimeOut)
            {
                tmrMsgRxTimeout.IsEnabled = false;
                uiMsgRxTimeOutTickCnt = 0;
                bMsgRxTimeOuted = true;
                Protocol_INV_08_12_24.ResetRxedMessageFrame();
            }
        }


        #endregion
    }

}
