/*
 * Builds command frames for devices on a serial link, queues them, and runs two worker threads
 * that send the queues and route received frames. The TxMsg_ methods lay out a channel payload
 * from Protocol_LORVOVEL_01.saChannels, wrap it with CreateCompleteTxMessage and enqueue it with
 * SendMessage; one path instead builds a bare CRC8 packet for the second port. SendTxData drains
 * the first queue one frame at a time. For frames marked to wait, it holds further sends until
 * ReadRxData sees a complete frame or tmrMsgReplyTimeOut runs out, and the two sides meet through
 * bRxEnable and bMsgReplyTimeOuted. ReadRxData assembles incoming bytes into frames,
 * SortRxedMessagesByAddress hands each one to entries of DeviceManager.DevList, and the RxMsg_
 * methods decode fields from a received frame's bytes. EnableSerialCom(true) must run before
 * anything queued is sent.
 */
using System;
using System.Threading;
using System.Windows;
using System.Diagnostics;
using System.IO.Ports;

namespace JalraRen.LORVOVEL_01
{
    public static class SerialCom_LORVOVEL_01
    {
        /// <summary>
        /// Loop conditions for the reader and writer threads. Clearing one lets its thread leave
        /// its loop at the next check, which is how EnableSerialCom(false) stops them.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;
        /// <summary>
        /// The thread loops also compare Thread.CurrentThread with these fields, so replacing them
        /// in EnableSerialCom makes any earlier thread still running exit.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;
        public static byte[] baDeviceAddressList;
        
        /// <summary>
        /// Ring-buffer slot counts. One slot always stays empty to tell a full buffer from an empty
        /// one, so at most 39 frames wait in a send queue.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;
        /// <summary>
        /// These select start or stop in MsgReplyTimeout.
        /// </summary>
        const bool TMR_TIMEOUT_EN = true;
        const bool TMR_TIMEOUT_DIS = false;

        // The 1st COM
        static public Protocol_LORVOVEL_01.RxMessage[] RxMessageBuf = new Protocol_LORVOVEL_01.RxMessage[RX_MSG_BUF_SIZE];
        static public Protocol_LORVOVEL_01.TxMessage[] saTxMessageBuf = new Protocol_LORVOVEL_01.TxMessage[TX_MSG_BUF_SIZE];
        /// <summary>
        /// Head is where the next entry is written and tail is the next one to read; equal indices
        /// mean empty, and both wrap to 0 at the buffer size.
        /// </summary>
        static public byte bRxMessageBufTail = 0;
        static public byte bRxMessageBufHead = 0;
        static public byte bTxMessageBufTail = 0;
        static public byte bTxMessageBufHead = 0;
        /// <summary>
        /// Guards the first-port send tail so ResetTxBuffer and SendTxData do not both move it at
        /// once.
        /// </summary>
        private static readonly object oTxTailLock = new object();
        // The 2nd COM
        static public Protocol_LORVOVEL_01.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_LORVOVEL_01.TxMessage[TX_MSG_BUF_SIZE];
        static public byte bTxMessageBufTail2ndCOM = 0;
        static public byte bTxMessageBufHead2ndCOM = 0;
        //
        public static bool bReadThreadEnable { get { return _bReadThreadEnable; } set { _bReadThreadEnable = value; } }
        public static bool bWriteThreadEnable { get { return _bWriteThreadEnable; } set { _bWriteThreadEnable = value; } }
        public static bool _bLockThread = true;
        //
        public static bool bRxEnable = false;
        //
        public static System.Windows.Threading.DispatcherTimer tmrMsgReplyTimeOut = new System.Windows.Threading.DispatcherTimer(new TimeSpan(0, 0, 0, 0, 10), System.Windows.Threading.DispatcherPriority.Normal, new EventHandler(tmrMsgReplyTimeOut_Tick), System.Windows.Application.Current.Dispatcher);
        public static System.Windows.Threading.DispatcherTimer tmrSerial = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Set by the tick handler when a reply wait runs out, and cleared by SendTxData or
        /// MsgReplyTimeout. The timer above is built with the constructor overload that starts it
        /// at once; as uiMsgReplyTimeOut begins at 0, its first tick, about 10 ms later, stops it
        /// and sets this flag. Building that timer reads Application.Current, so this class must
        /// first be touched inside a running WPF application.
        /// </summary>
        private static bool bMsgReplyTimeOuted = false;
        /// <summary>
        /// Ticks counted since the wait began, and the count that must be passed before the wait is
        /// declared over.
        /// </summary>
        private static ushort uiMsgReplyTimeOutTickCnt = 0;
        private static ushort uiMsgReplyTimeOut = 0;
        //
        private static bool _bSerialComEnabled = false;
        public static bool bSerialComEnabled { get { return _bSerialComEnabled; } set { _bSerialComEnabled = value; } }
        private static winMainWindow _winMain;
        public static winMainWindow winMain { get { return _winMain; } set { _winMain = value; } }

        public static bool EnableSerialCom(bool bEnable)
        {
            // Repeated enable or disable calls fall to the last branch and change nothing; every
            // branch returns true.
            if (bEnable == true && bSerialComEnabled == false)
            {
                // Fresh Thread objects are made each time. A thread not yet started is Unstarted,
                // not Stopped, so both checks below pass and Start is always called.
                readThread = new Thread(ReadRxData);
                writeThread = new Thread(SendTxData);
                bReadThreadEnable = true;
                if (readThread.ThreadState != System.Threading.ThreadState.Stopped)
                    readThread.Start();
                bWriteThreadEnable = true;
                if (writeThread.ThreadState != System.Threading.ThreadState.Stopped)
                    writeThread.Start();
                // Priorities are set after Start, on the already running threads.
                writeThread.Priority = ThreadPriority.Highest;
                readThread.Priority = ThreadPriority.Highest;
                bSerialComEnabled = true;
                return true;
            }
            else if (bEnable == false && bSerialComEnabled == true)
            {
                // Only the flags are cleared. The threads are not joined and leave their loops at
                // their next check, so a frame being written when this runs still completes.
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;
                return true;
            }
            else
                return true;
        }

        public static void TxMsg_SetOutputVoltage(byte bDevAddr, double dVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            // Service word bits: 0x0004 output on, 0x0001 clear errors, 0x0010 save to EEPROM. All
            // sit in the low byte, so output on plus save gives 0x0014, and the high byte sent
            // below is always 0.
            ushort mServiceData = 0;

            if (bOutEnabled == true)
                mServiceData = 0x0004;
            else
                mServiceData = 0;
            if (bClearErrors == true)
                mServiceData |= 0x0001;
            if (bSaveToEeprom == true)
                mServiceData |= 0x0010;

            // The voltage is divided by 10 and truncated: 1234.5 gives 123, sent as 0x00 then
            // 0x7B. Only inputs from 0 up to below 655360 fit the 16-bit field.
            ushort mVoltage = (ushort)(dVoltage / 10);
            
            if (bSendOver2ndCOM == false)
            {
                byte[] baCompleteFrame = new byte[0];
                // The writes up to index 5 below need channel 3's write-argument length to be at
                // least 4.
                byte[] baSerialCmd1 = new byte[Protocol_LORVOVEL_01.saChannels[3].bWriteArgsLengthInBytes + 2];
                //
                
                baSerialCmd1[0] = Protocol_LORVOVEL_01.saChannels[3].bChannel_code;
                baSerialCmd1[1] = 0x80; //                     Indicates Write Command
                baSerialCmd1[2] = (byte)(mVoltage >> 8);      // 0 = High-Byte of DAC value
                baSerialCmd1[3] = (byte)(mVoltage & 0xFF);    // 1 = Low-Byte of DAC value
                baSerialCmd1[4] = (byte)(mServiceData >> 8);  // 2 = Indicates output enable
                baSerialCmd1[5] = (byte)(mServiceData & 0xFF);// 3 = reserve

                // The frame's reply-request byte is 1, but it is queued with bWaitReply false, so
                // the writer does not hold later frames for that reply.
                baCompleteFrame = CreateCompleteTxMessage(bDevAddr, baSerialCmd1, 1);
                SendMessage(baCompleteFrame, false); //   NO_REPLY
            }
            else
            // A7 : XMIT Optic 2nd COM port
            {
                // The second port gets a bare 5-byte packet with no frame header or sum: channel
                // code, voltage high and low bytes, the service word's low byte, and a CRC8 over
                // the first four bytes.
                byte[] baSerialCmd1 = new byte[5];
                //
                baSerialCmd1[0] = Protocol_LORVOVEL_01.saChannels[3].bChannel_code;
                baSerialCmd1[1] = (byte)(mVoltage >> 8);      // 0 = High-Byte of DAC value
                baSerialCmd1[2] = (byte)(mVoltage & 0xFF);    // 1 = Low-Byte of DAC value
                baSerialCmd1[3] = (byte)(mServiceData & 0xFF);// 2 = Indicates output enable
                baSerialCmd1[4] = (byte)(Protocol_LORVOVEL_01.CRC8(baSerialCmd1, baSerialCmd1.Length - 1));           // 3 = reserve

                SendMessage2ndCOM(baSerialCmd1, false);
            }
        }

        // WPF, non-blocking type
        public static void TxMsg_SetOutputVoltageGlobal(byte bDevAddr, double dVoltage, bool bOutEnabled, bool bClearErrors, bool bSaveToEeprom)
        {
            ushort mServiceData = 0;

            if (bOutEnabled == true)
                mServiceData = 0x0004;
            else
                mServiceData = 0;
            if (bClearErrors == true)
                mServiceData |= 0x0001;
            if (bSaveToEeprom == true)
                mServiceData |= 0x0010;

            ushort mVoltage = (ushort)(dVoltage / 10);

            byte[] baCompleteFrame = new byte[0];
            byte[] baSerialCmd1 = new byte[Protocol_LORVOVEL_01.saChannels[3].bWriteArgsLengthInBytes + 2];
            //

            baSerialCmd1[0] = Protocol_LORVOVEL_01.saChannels[3].bChannel_code;
            baSerialCmd1[1] = 0x80; //                     Indicates Write Command
            baSerialCmd1[2] = (byte)(mVoltage >> 8);      // 0 = High-Byte of DAC value
            baSerialCmd1[3] = (byte)(mVoltage & 0xFF);    // 1 = Low-Byte of DAC value
            baSerialCmd1[4] = (byte)(mServiceData >> 8);  // 2 = Indicates output enable
            baSerialCmd1[5] = (byte)(mServiceData & 0xFF);// 3 = reserve

            // The payload is the same as on the first-port path of TxMsg_SetOutputVoltage, but the
            // frame's reply-request byte is 0 and it always goes to the first port.
            baCompleteFrame = CreateCompleteTxMessage(bDevAddr, baSerialCmd1, 0);
            SendMessage(baCompleteFrame, false); //   NO_REPLY
        }

        public static ushort[] TxMsg_Write_GPIOs_Status(byte bReceiverAddress, ushort uiData)
        {
            byte[] s_baSerialCmdTx = new byte[Protocol_LORVOVEL_01.saChannels[28].bWriteArgsLengthInBytes + 2];
            //
            s_baSerialCmdTx[0] = Protocol_LORVOVEL_01.saChannels[28].bChannel_code;
            // 0x80 in the second payload byte marks a write; read requests put 0x00 there.
            s_baSerialCmdTx[1] = 0x80;
            // uiData goes big-endian: 0x1234 sends 0x12 then 0x34.
            s_baSerialCmdTx[2] = (byte)(uiData >> 8);
            s_baSerialCmdTx[3] = (byte)(uiData & 0x00FF);
            //
            byte[] baCompleteFrame = new byte[0];
            baCompleteFrame = CreateCompleteTxMessage(bReceiverAddress, s_baSerialCmdTx, 1);
            // Queued to wait, so the writer sends no further first-port frame until a frame
            // arrives or the reply wait runs out. The method returns null in every case.
            SendMessage(baCompleteFrame, true);
            return null;
        }

        public static ushort[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, ushort uiData)
        {
            byte[] tx_Buffer = new byte[Protocol_LORVOVEL_01.saChannels[25].bWriteArgsLengthInBytes + 2];
            byte[] baCompleteFrame = new byte[0];
            //
            tx_Buffer[0] = Protocol_LORVOVEL_01.saChannels[25].bChannel_code;
            tx_Buffer[1] = 0x80;
            // An input of 0xFFFF is sent as two zero bytes, the same as an input of 0; any other
            // value goes big-endian.
            if (uiData != 0x0000FFFF)
            {
                tx_Buffer[2] = (byte)(uiData >> 8);
                tx_Buffer[3] = (byte)(uiData & 0x00FF);
            }
            else
            {
                tx_Buffer[2] = 0x0000;
                tx_Buffer[3] = 0x0000;
            }
            baCompleteFrame = CreateCompleteTxMessage(bReceiverAddress, tx_Buffer, 1);
            SendMessage(baCompleteFrame, true);
            return null;
        }

        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // Room for the fixed bytes, the packet and a CRC byte. The CRC is written at index 5
            // plus the packet length; that is the last slot, and the CRC8 covers exactly the bytes
            // before it, only when channel 27's write-argument length is 5.
            byte[] tx_Buffer = new byte[Protocol_LORVOVEL_01.saChannels[27].bWriteArgsLengthInBytes + baPacketData.Length + 1];
            byte[] baCompleteFrame = new byte[0];
            tx_Buffer[0] = Protocol_LORVOVEL_01.saChannels[27].bChannel_code;
            tx_Buffer[1] = 0x80;
            // Only the low byte of uiBootControl is sent; the packet number goes big-endian.
            tx_Buffer[2] = (byte)uiBootControl;
            tx_Buffer[3] = (byte)(uiPacketNumber >> 8);
            tx_Buffer[4] = (byte)(uiPacketNumber & 0x00FF);
            for (int i = 0; i < baPacketData.Length; i++)
            {
                tx_Buffer[5 + i] = baPacketData[i];
            }
            tx_Buffer[5+baPacketData.Length] = (byte)Protocol_LORVOVEL_01.CRC8(tx_Buffer, tx_Buffer.Length - 1);
            baCompleteFrame = CreateCompleteTxMessage(bReceiverAddress, tx_Buffer, 1);
            // The inner CRC8 covers the payload alone, and CreateCompleteTxMessage adds its own
            // additive sum over the whole frame. The frame is always queued to wait for a reply.
            SendMessage(baCompleteFrame, true);
            return true;
        }
        //
        //------------------------------------------
        public static ushort[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData)
        {
            // bChannelID indexes saChannels directly, so it must be a valid table index. The
            // payload carries the channel code and 0x00 for a read; any argument bytes after them
            // stay zero.
            byte[] s_baSerialCmdTx = new byte[Protocol_LORVOVEL_01.saChannels[(int)bChannelID].bReadArgsLengthInBytes + 2];
            byte[] baCompleteFrame = new byte[0];
            //
            s_baSerialCmdTx[0] = Protocol_LORVOVEL_01.saChannels[(int)bChannelID].bChannel_code;
            s_baSerialCmdTx[1] = 0x00;

            baCompleteFrame = CreateCompleteTxMessage(bReceiverAddress, s_baSerialCmdTx, 1);				        
            SendMessage(baCompleteFrame, true);
            return null;
        }

        // 5.3.2	Set DAC CH-1 and CH-2
        public static ushort[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            byte[] s_baSerialCmdTx = new byte[Protocol_LORVOVEL_01.saChannels[(int)bChannelID].bWriteArgsLengthInBytes + 2];
            byte[] baCompleteFrame = new byte[0];
            //
            s_baSerialCmdTx[0] = Protocol_LORVOVEL_01.saChannels[(int)bChannelID].bChannel_code;
            s_baSerialCmdTx[1] = 0x80;
            if (Protocol_LORVOVEL_01.saChannels[(int)bChannelID].bWriteArgsLengthInBytes > 0)
            {
                // Copies exactly the channel's write-argument length from bData, so bData must be
                // at least that long; extra bytes are ignored.
                for (int i = 0; i < Protocol_LORVOVEL_01.saChannels[(int)bChannelID].bWriteArgsLengthInBytes; i++)
                {
                    s_baSerialCmdTx[2 + i] = bData[i];
                }
            }
            //
            baCompleteFrame = CreateCompleteTxMessage(bReceiverAddress, s_baSerialCmdTx, bResponseRequest);
            // The caller picks the frame's reply-request byte, but the queue entry waits for a
            // reply either way.
            SendMessage(baCompleteFrame, true);
            return null;
        }

        //------------------------------------------
        public static ushort[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            // Sized with channel 23's write-argument length even when channel 24's code is used
            // below. The data is copied from index 4, so that length must be at least 2.
            byte[] s_baSerialCmdTx = new byte[baEepromData.Length + Protocol_LORVOVEL_01.saChannels[23].bWriteArgsLengthInBytes + 2];
            byte[] baCompleteFrame = new byte[0];
            //

            if (bCustomerOnly == true)
            {
                // With no data the channel code byte stays 0.
                if (baEepromData.Length != 0)
                    s_baSerialCmdTx[0] = Protocol_LORVOVEL_01.saChannels[23].bChannel_code;
            }
            else
            {
                if (baEepromData.Length != 0)
                    s_baSerialCmdTx[0] = Protocol_LORVOVEL_01.saChannels[24].bChannel_code;
            }
            s_baSerialCmdTx[1] = 0x80;// TYPE_W
            // bDataPointer is a byte, so shifting it right by 8 always gives 0; the address high
            // byte is 0 and addresses range from 0 to 255.
            s_baSerialCmdTx[2] = (byte)(bDataPointer >> 8);// ADDRESS
            s_baSerialCmdTx[3] = (byte)bDataPointer;// ADDRESS
            //
            for (int i = 0; i < baEepromData.Length; i++)
            {
                s_baSerialCmdTx[4 + i] = baEepromData[i];
            }
            //
            baCompleteFrame = CreateCompleteTxMessage(bReceiverAddress, s_baSerialCmdTx, 0);
            // The frame's reply-request byte is 0, yet the entry waits. Unless some frame comes
            // in, the writer pauses for the reply timeout, about 30 ms, before the next first-port
            // frame.
            SendMessage(baCompleteFrame, true);

            return null;
        }
        //
        public static ushort[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, bool bCustomerOnly)
        {
            byte[] s_baSerialCmdTx = new byte[Protocol_LORVOVEL_01.saChannels[23].bReadArgsLengthInBytes + 2];
            byte[] baCompleteFrame = new byte[0];
            //

            if (bCustomerOnly == true)
            {
                s_baSerialCmdTx[0] = Protocol_LORVOVEL_01.saChannels[23].bChannel_code;
            }
            else
            {
                s_baSerialCmdTx[0] = Protocol_LORVOVEL_01.saChannels[24].bChannel_code;
            }
            s_baSerialCmdTx[1] = 0x00;
            s_baSerialCmdTx[2] = (byte)(bDataPointer >> 8);
            s_baSerialCmdTx[3] = (byte)bDataPointer;
            // Only the low byte of uiLength is sent, so at most 255 bytes can be requested.
            // Channel 23's read-argument length must be at least 3 for this index.
            s_baSerialCmdTx[4] = (byte)uiLength;

            baCompleteFrame = CreateCompleteTxMessage(bReceiverAddress, s_baSerialCmdTx, 1);
            SendMessage(baCompleteFrame, true);
            return null;
        }
        //------------------------------------------
        public static ushort[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] s_baSerialCmdTx = new byte[Protocol_LORVOVEL_01.saChannels[26].bReadArgsLengthInBytes + 2];
            byte[] baCompleteFrame = new byte[0];
            //
            s_baSerialCmdTx[0] = Protocol_LORVOVEL_01.saChannels[26].bChannel_code;
            s_baSerialCmdTx[1] = 0x00;
            // The pointer picks the calibration entry; the reply is decoded by
            // RxMsg_ReadCalibrationData.
            s_baSerialCmdTx[2] = bCalibPointer;

            baCompleteFrame = CreateCompleteTxMessage(bReceiverAddress, s_baSerialCmdTx, 1);
            SendMessage(baCompleteFrame, true);

            return null;
        }
        //
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] s_baSerialCmdTx = new byte[Protocol_LORVOVEL_01.saChannels[26].bWriteArgsLengthInBytes + 2];
            byte[] baCompleteFrame = new byte[0];
            //
            s_baSerialCmdTx[0] = Protocol_LORVOVEL_01.saChannels[26].bChannel_code;
            s_baSerialCmdTx[1] = 0x80;
            s_baSerialCmdTx[2] = bCalibPointer;
            // The value goes big-endian after the pointer, which needs channel 26's write-argument
            // length to be at least 3. As in TxMsg_WriteEepromData, the reply-request byte is 0
            // while the queue entry waits.
            s_baSerialCmdTx[3] = (byte)(uiData >> 8);
            s_baSerialCmdTx[4] = (byte)(uiData & 0xFF);
            //
            baCompleteFrame = CreateCompleteTxMessage(bReceiverAddress, s_baSerialCmdTx, 0);
            SendMessage(baCompleteFrame, true);

            return true;
        }

        //------------------------------------------
        public static bool TxMsg_WriteGpioStatusWordValue(byte bReceiverAddress, ushort uiState, ushort uiPin)
        {
            byte[] s_baSerialCmdTx = new byte[Protocol_LORVOVEL_01.saChannels[28].bWriteArgsLengthInBytes + 2];
            byte[] baCompleteFrame = new byte[0];
            //
            s_baSerialCmdTx[0] = Protocol_LORVOVEL_01.saChannels[28].bChannel_code;
            s_baSerialCmdTx[1] = 0x80;
            // Low byte of the pin number first, then the low byte of the state. The frame is
            // queued without a reply wait.
            s_baSerialCmdTx[2] = (byte)uiPin;
            s_baSerialCmdTx[3] = (byte)uiState;

            baCompleteFrame = CreateCompleteTxMessage(bReceiverAddress, s_baSerialCmdTx, 0);
            SendMessage(baCompleteFrame, false);

            return true;
        }

        //------------------------------------------
        public static bool TxMsg_DebugEnable(byte bReceiverAddress, bool flag)
        {
            byte[] s_baSerialCmdTx = new byte[Protocol_LORVOVEL_01.saChannels[28].bWriteArgsLengthInBytes + 2];
            byte[] baCompleteFrame = new byte[0];
            //
            s_baSerialCmdTx[0] = Protocol_LORVOVEL_01.saChannels[28].bChannel_code;
            s_baSerialCmdTx[1] = 0x80;
            // Same channel 28 layout as TxMsg_WriteGpioStatusWordValue, with 0xFF in the pin slot.
            s_baSerialCmdTx[2] = (byte)0x00FF;

            if ((flag == false))
            {
                s_baSerialCmdTx[3] = (byte)0x5A; ;//Disable debug mode
            }
            else
            {
                s_baSerialCmdTx[3] = (byte)0x00;//Enable debug mode
            }

            baCompleteFrame = CreateCompleteTxMessage(bReceiverAddress, s_baSerialCmdTx, 0);
            SendMessage(baCompleteFrame, false);  // NO_REPLY

            return true;
        }

        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Byte 7 of a received frame carries the control status in every RxMsg_ decoder here.
            bCtrlStatus = baRxMsgData[7];

            // baRxMsgData[1] is the frame length byte. The value field is present only when the
            // frame is longer than 10 bytes (the value comes before the checksum). Otherwise 0xFFFF
            // is returned.
            if (baRxMsgData[1] > 10)
            {
                // Big-endian: bytes 8 and 9 of 0x01 and 0x2C give 300. A real value of 0xFFFF
                // cannot be told apart from the short-frame result.
                ushort uiRxedData = (ushort)((((ushort)(baRxMsgData[9] & 0xFF)) + (baRxMsgData[8] << 8)));
                return uiRxedData;
            }
            else
                return 0xFFFF;
        }
        //
        //------------------------------------------
        public static ushort[] TxMsg_ReadGPIOStatusWordValue(byte bReceiverAddress, byte bChannelID, ushort uiData)
        {
            // bChannelID indexes saChannels directly; the request is built exactly as in
            // TxMsg_ReadChnannelVal.
            byte[] s_baSerialCmdTx = new byte[Protocol_LORVOVEL_01.saChannels[bChannelID].bReadArgsLengthInBytes + 2];
            byte[] baCompleteFrame = new byte[0];
            //
            s_baSerialCmdTx[0] = Protocol_LORVOVEL_01.saChannels[bChannelID].bChannel_code;
            s_baSerialCmdTx[1] = 0x00;
           
            baCompleteFrame = CreateCompleteTxMessage(bReceiverAddress, s_baSerialCmdTx, 1);
            SendMessage(baCompleteFrame, true);
            return null;
        }
        //
        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            string sBugildInfo;
            // Six bytes from index 8 print as two-digit decimals in two dotted groups: 1, 2, 3, 4,
            // 5, 6 gives 01.02.03-04.05.06, and values of 100 or more print three digits. No
            // length check is made, so the frame must hold at least 14 bytes.
            sBugildInfo = (baRxMsgData[8] & 0xFF).ToString("00") + "." + (baRxMsgData[9] & 0xFF).ToString("00") + "." + (baRxMsgData[10] & 0xFF).ToString("00");
            sBugildInfo = sBugildInfo + "-" + (baRxMsgData[11] & 0xFF).ToString("00") + "." + (baRxMsgData[12] & 0xFF).ToString("00") + "." + (baRxMsgData[13] & 0xFF).ToString("00");
            bCtrlStatus = baRxMsgData[7];
            return sBugildInfo;
        }
        //
        public static UInt16[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Four big-endian words from bytes 8 to 15, so the frame must be at least 16 bytes
            // long. For example, bytes 8 and 9 of 0x12 and 0x34 give 0x1234 in slot 0.
            UInt16[] uiRxedData = new UInt16[4];
            bCtrlStatus = baRxMsgData[7];
            uiRxedData[0] = (UInt16)((((ushort)(baRxMsgData[9] & 0xFF)) + (baRxMsgData[8] << 8)));
            uiRxedData[1] = (UInt16)((((ushort)(baRxMsgData[11] & 0xFF)) + (baRxMsgData[10] << 8)));
            uiRxedData[2] = (UInt16)((((ushort)(baRxMsgData[13] & 0xFF)) + (baRxMsgData[12] << 8)));
            uiRxedData[3] = (UInt16)((((ushort)(baRxMsgData[15] & 0xFF)) + (baRxMsgData[14] << 8)));
            //
            return uiRxedData;
        }

        public static UInt16[] RxMsg_ReadGPIOStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Same layout as RxMsg_ReadDebugStatusWordValue.
            UInt16[] uiRxedData = new UInt16[4];
            bCtrlStatus = baRxMsgData[7];
            uiRxedData[0] = (UInt16)((((ushort)(baRxMsgData[9] & 0xFF)) + (baRxMsgData[8] << 8)));
            uiRxedData[1] = (UInt16)((((ushort)(baRxMsgData[11] & 0xFF)) + (baRxMsgData[10] << 8)));
            uiRxedData[2] = (UInt16)((((ushort)(baRxMsgData[13] & 0xFF)) + (baRxMsgData[12] << 8)));
            uiRxedData[3] = (UInt16)((((ushort)(baRxMsgData[15] & 0xFF)) + (baRxMsgData[14] << 8)));
            //
            return uiRxedData;
        }

        // 5.3.7	Using EEPROM Data Fields
        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out UInt16 bEepromAddress)
        {
            byte[] baEepromData = null;
            bCtrlStatus = baRxMsgData[7];
            //
            if (baRxMsgData.Length >= 11)
            {
                // Drops the first 8 bytes, the 2 address bytes and the final checksum. A 15-byte
                // frame yields 4 data bytes from indices 10 to 13, and an 11-byte frame yields an
                // empty array. Shorter frames return null with address 0.
                baEepromData = new byte[baRxMsgData.Length - 8 - 2 - 1];
                bEepromAddress = (UInt16)((baRxMsgData[8] << 8) + (baRxMsgData[9] & 0xFF));
                Array.Copy(baRxMsgData, 10, baEepromData, 0, baEepromData.Length);
            }
            else
                bEepromAddress = 0;

            return baEepromData;
        }

        public static UInt16 RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            UInt16 uiCalibrCode = 0;
            bCalibrPointer = 0;
            bCtrlStatus = baRxMsgData[7];
            // The pointer is read from byte 8 whatever the frame length, so even the 0xFFFF result
            // comes with a pointer.
            bCalibrPointer = (byte)(baRxMsgData[8] & 0xFF);
            // The calibration value is at bytes 9 and 10, after the pointer byte. If the frame
            // length byte is not above 11, the method returns 0xFFFF.
            if (baRxMsgData[1] > 11)
            {
                // Bytes 9 and 10 of 0x03 and 0xE8 give 1000.
                uiCalibrCode = (ushort)((((ushort)(baRxMsgData[10] & 0xFF)) + (baRxMsgData[9] << 8)));
                return uiCalibrCode;
            }
            else
                return 0xFFFF;
        }

        /// <summary>
        /// Appends a copy of the frame to the first-port ring buffer of 40 slots. A full buffer
        /// refuses the frame, so pending frames are kept.
        /// </summary>
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // The buffer is full when advancing head would meet tail. With tail 0 and head 39, (39
            // + 1) % 40 is 0, so that frame is refused and false is returned.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
            {
                return false;
            }
            // The bytes are copied into a new array, so the caller may reuse its own array
            // afterward.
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
            return true;
        }

        /// <summary>
        /// This is the same ring-buffer enqueue for the second port, with the same full check.
        /// </summary>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            // Second-port entries are sent without waiting, whatever bWaitReply holds.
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
        //
        public static void ResetTxBuffer()
        {
            // Moving tail onto head empties the first-port queue; the old frames stay in their
            // slots until overwritten. The second-port queue and any reply wait in progress are
            // left as they are.
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            // Frame layout: start byte 0xFF, length, receiver, sender, reply request, 0x01,
            // payload, then a one-byte sum. Six header bytes plus the sum make the frame 7 bytes
            // longer than the payload.
            byte[] baSerialMsg = new byte[bTxdata.Length + 6 + 1];
            ushort ushSerialMsgCheckSum = 0;
            //
            baSerialMsg[0] = 0xFF;
            // The length byte holds the whole frame length: a 4-byte payload gives 11. It wraps
            // for payloads over 248 bytes.
            baSerialMsg[1] = (byte)(7 + (byte)bTxdata.Length);
            baSerialMsg[2] = bReceiverAddr;
            baSerialMsg[3] = Protocol_LORVOVEL_01.SenderAddress;
            baSerialMsg[4] = bReplyRequest;
            baSerialMsg[5] = 0x01;
            //
            for (int i = 0; i < bTxdata.Length; i++)
            {
                baSerialMsg[6 + i] = bTxdata[i];
            }
            //
            for (int i = 0; i < (baSerialMsg.Length - 1); i++)
            {
                // The sum covers every byte before the last, start byte included, and only its low
                // byte is kept: bytes summing to 0x2A5 give a checksum of 0xA5.
                ushSerialMsgCheckSum = (ushort)(ushSerialMsgCheckSum + baSerialMsg[i]);
            }
            //
            baSerialMsg[(baSerialMsg.Length - 1)] = (byte)(ushSerialMsgCheckSum & 0xFF);
            //
            return baSerialMsg;
        }
        //
        public static void SendTxData()
        {
            // No reply is awaited when the writer starts.
            bRxEnable = false;
            // Besides the enable flag, the loop stops once writeThread refers to a newer thread,
            // so a replaced writer exits.
            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {
                // A reply wait ran out. Dropping bRxEnable lets the next frame go even though no
                // reply came.
                if (bMsgReplyTimeOuted == true && bRxEnable == true)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }
                // Frames go out only while no reply is awaited and the timer is stopped. A frame
                // marked to wait sets both conditions, and they clear when ReadRxData gets a frame
                // or the timer runs out.
                if (bRxEnable == false && tmrMsgReplyTimeOut.IsEnabled == false)
                {
                    //--------------------------------
                    //  Tx PC-[Host] >> MCU-[DUT]    |
                    //--------------------------------
                    if (bTxMessageBufHead != bTxMessageBufTail)
                    {
                        // Remembers which slot is being sent so the lock below can tell whether
                        // ResetTxBuffer moved the tail during the write.
                        byte bSentTail = bTxMessageBufTail;
                        if (saTxMessageBuf[bTxMessageBufTail].bWaitReply)
                        {
                            // The wait is armed before the write. Otherwise a quick reply could
                            // clear bRxEnable first, have it set again afterward, and stall the
                            // queue until the timeout.
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 20);
                            bRxEnable = true;
                        }
                        // After the write, the frame is logged to DevList[0] under its receiver
                        // byte with the top bit cleared.
                        COMport.Write(saTxMessageBuf[bTxMessageBufTail].baTxMessage.Length, saTxMessageBuf[bTxMessageBufTail].baTxMessage);
                        (DeviceManager.DevList[0] as Utility).AddMessage(false, (byte)(saTxMessageBuf[bTxMessageBufTail].baTxMessage[2] & 0x7f), saTxMessageBuf[bTxMessageBufTail].baTxMessage);
                        // The tail moves on only if ResetTxBuffer has not moved it meanwhile.
                        lock (oTxTailLock)
                        {
                            if (bTxMessageBufTail == bSentTail)
                            {
                                bTxMessageBufTail++;
                                if (bTxMessageBufTail == TX_MSG_BUF_SIZE)
                                {
                                    bTxMessageBufTail = 0;
                                }
                            }
                        }
                    }
                    //
                    //----------------------------------------------------
                    //  Tx PC-[Host] >> LTEC DAC Control board-[DUT] *2  |
                    //----------------------------------------------------
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        // The second queue is sent with no reply wait or log, and without the
                        // lock, since ResetTxBuffer leaves it alone.
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);

                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                        {
                            bTxMessageBufTail2ndCOM = 0;
                        }
                    }

                    // With up to one frame per port per pass, this and the sleep below space
                    // first-port frames roughly 10 ms apart when no reply is awaited.
                    Thread.Sleep(8);
                }
                // While a reply is awaited only this sleep runs, so the wait is polled about every
                // 2 ms.
                Thread.Sleep(2);
            }
        }
        //
        public static void ReadRxData()
        {
            byte bRxedData = 0;
            // As with the writer, a reader replaced by a newer readThread leaves its loop.
            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                // Drains every buffered byte before sleeping 1 ms. RxedMessageFrame is fed one
                // byte at a time and returns true once a whole frame is ready.
                while (COMport.GetFifoByte(out bRxedData))
                {
                    Protocol_LORVOVEL_01.RxMessage RxMessage;
                    if (Protocol_LORVOVEL_01.RxedMessageFrame(bRxedData, out RxMessage))
                    {
                        // Any complete frame ends the reply wait, whoever sent it, and stops the
                        // timer; the 500 passed is ignored on the stop path.
                        bRxEnable = false;
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);
                        RxMessageBuf[bRxMessageBufHead] = RxMessage;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                            bRxMessageBufHead = 0;
                        // The frame is routed right away on this thread, so in this class the
                        // receive buffer never holds more than one unrouted frame, and its head
                        // needs no full check.
                        SortRxedMessagesByAddress();

                    }
                }
                Thread.Sleep(1);
            }
        }
        //
        public static void SortRxedMessagesByAddress()
        {
            Byte bChannelId = 0;
            byte[] baRxMessage = null;

            // Only the frame at the tail is handled, at most one per call.
            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                baRxMessage = (RxMessageBuf[bRxMessageBufTail].baRxMessageData);
                // The channel id passed to every device is always 1.
                bChannelId = 1;

                // The loop starts at 1 because entry 0 is the Utility log, which gets every frame
                // after the loop. Each later entry must be a Device_LORVOVEL_01, or the cast
                // throws.
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    // A device in broadcast or search mode takes every frame regardless of
                    // address. Any other device takes only frames whose sender address equals
                    // its own bDevAddr.
                    if (((Device_LORVOVEL_01)DeviceManager.DevList[i]).bBroadCastEnabled ||  ((Device_LORVOVEL_01)DeviceManager.DevList[i]).bSearchEnabled)
                    {
                        //
                        // For Serach and Broadcast type command only, otherwise will conflict
                        // with each other's sent command devicelist[0] -> Utility is special, no need to do in the case.
                        //
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bChannelId, baRxMessage);
                    }
                    else
                    {
                        if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr)
                        {
                            // for the designated device only
                            DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bChannelId, baRxMessage);
                        }
                    }
                }
                (DeviceManager.DevList[0] as Utility).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, baRxMessage);
                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                    bRxMessageBufTail = 0;

            }
        }
        //
        private static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable)
            {
                // Converts milliseconds to ticks: 20 ms over the 10 ms interval gives 2. Since the
                // tick handler needs the count to pass that, the wait ends on the third tick,
                // about 30 ms in. An interval under 1 ms would divide by zero.
                uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / System.Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else if (!enable)
            {
                // Stopping clears the expired flag only if the timer was running. A flag already
                // set stays until the next start resets it, and SendTxData ignores it while
                // bRxEnable is false.
                if (tmrMsgReplyTimeOut.IsEnabled == true)
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;
                }
            }
        }
        //
        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {
            // Runs on the application's UI dispatcher, so a busy UI thread delays the timeout.
            uiMsgReplyTimeOutTickCnt++;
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


        public static bool NoMoreMessagesExpected()
        {
            // True only with no reply awaited, the timer stopped and the first-port queue empty;
            // the second-port queue is not checked.
            if (tmrMsgReplyTimeOut.IsEnabled == false && bRxEnable == false && bTxMessageBufTail == bTxMessageBufHead)
            {
                return true;
            }
            else
                return false;
        }
    }
}
