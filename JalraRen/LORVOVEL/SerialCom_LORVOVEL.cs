/*
 * Queues command frames for a primary and a second serial port, sends them from a background write
 * thread, and turns incoming bytes into frames on a background read thread. The TxMsg_ methods
 * build a channel payload of channel code, a read (0x00) or write (0x80) byte and arguments. They
 * wrap it with CreateCompleteTxMessage and queue it through SendMessage, or build a shorter
 * CRC8-terminated payload for SendMessage2ndCOM. When a frame expects a reply, SendTxData holds
 * back the next frame until ReadRxData sees a complete frame or the reply timer expires. Received
 * frames pass through a ring buffer to SortRxedMessagesByAddress, and the RxMsg_ methods decode
 * their fields by fixed byte offsets. EnableSerialCom must run first to start both threads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Media.Media3D;
using System.Windows.Controls.DataVisualization;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Threading;
using JalraRen.LORVOVEL;
using System.Windows.Interop;

namespace JalraRen.LORVOVEL
{
    public static class SerialCom_LORVOVEL
    {
        /// <summary>
        /// Each worker loop keeps running only while its thread is the one stored here, so
        /// assigning a new thread makes any older loop leave on its next check.
        /// </summary>
        public static Thread                        readThread;
        public static Thread                        writeThread;

        public static byte[]                        baDeviceAddressList;

        /// <summary>
        /// Backing flags for the properties below; the worker loops poll them, and clearing one
        /// ends its loop.
        /// </summary>
        public static bool                          _bReadThreadEnable = false;
        public static bool                          _bWriteThreadEnable = false;
        /// <summary>
        /// Ring buffer of received frames: ReadRxData writes at bRxMessageBufHead and
        /// SortRxedMessagesByAddress reads at bRxMessageBufTail.
        /// </summary>
        public static Protocol_LORVOVEL.RxMessage[]  RxMessageBuf = new Protocol_LORVOVEL.RxMessage[RX_MSG_BUF_SIZE];
        /// <summary>
        /// Ring buffer of complete frames for the primary port, written by SendMessage and drained
        /// by SendTxData.
        /// </summary>
        public static Protocol_LORVOVEL.TxMessage[]  saTxMessageBuf = new Protocol_LORVOVEL.TxMessage[TX_MSG_BUF_SIZE];
        /// <summary>
        /// Indices run from 0 to 39 and wrap to 0 at the buffer size; equal head and tail mean the
        /// buffer is empty.
        /// </summary>
        public static byte                          bRxMessageBufTail = 0;
        public static byte                          bRxMessageBufHead = 0;
        public static byte                          bTxMessageBufTail = 0;
        public static byte                          bTxMessageBufHead = 0;
        /// <summary>
        /// Serialises tail updates between ResetTxBuffer and SendTxData so that a reset cannot be
        /// undone by a send that was in progress.
        /// </summary>
        private static readonly object              oTxTailLock = new object();

        /// <summary>
        /// Queue for the second port, with its own head and tail; SendTxData sends from it without
        /// waiting for any reply.
        /// </summary>
        public static Protocol_LORVOVEL.TxMessage[]  saTxMessageBuf2ndCOM = new Protocol_LORVOVEL.TxMessage[TX_MSG_BUF_SIZE];
        public static byte                          bTxMessageBufTail2ndCOM = 0;
        public static byte                          bTxMessageBufHead2ndCOM = 0;

        /// <summary>
        /// One slot always stays empty to tell full from empty, so each transmit queue holds at
        /// most 39 frames.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE   = 40;
        public const byte TX_MSG_BUF_SIZE   = 40;
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        /// <summary>
        /// Passed as the enable argument of MsgReplyTimeout to start or stop the reply timer.
        /// </summary>
        private const bool TMR_TIMEOUT_EN  = true;      
        private const bool TMR_TIMEOUT_DIS = false;      

        public static bool                          bReadThreadEnable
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

        public static bool                          bWriteThreadEnable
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

        public static bool                          _bLockThread = true;

        private static winMainWindow                _winMain;
        /// <summary>
        /// True while the last sent frame is waiting for a reply. SendTxData sets it, and
        /// ReadRxData clears it on a complete frame; SendTxData also clears it after a timeout.
        /// Nothing is sent from the primary queue while it is true.
        /// </summary>
        public static bool                          bRxEnable = false;

        /// <summary>
        /// Guards EnableSerialCom so that a second call with true does not start another pair of
        /// threads.
        /// </summary>
        public static bool                          bSerialComEnabled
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

        public static winMainWindow                 winMain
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
        /// Fires every 10 ms on the application dispatcher, so the tick handler runs on that
        /// thread. Application.Current must exist when this class is first used, because this
        /// static initializer reads its Dispatcher.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut    = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 10), DispatcherPriority.Normal, tmrMsgReplyTimeOut_Tick, Application.Current.Dispatcher);
        public static DispatcherTimer tmrSerial             = new DispatcherTimer();



        /// <summary>
        /// Reply timeout state: the tick limit computed by MsgReplyTimeout, the ticks counted so
        /// far, and the flag the tick handler sets on expiry.
        /// </summary>
        private static bool     bMsgReplyTimeOuted = false;
        private static ushort   uiMsgReplyTimeOutTickCnt = 0;
        private static ushort   uiMsgReplyTimeOut = 0;

        private static bool                         _bSerialComEnabled = false;

        /// <summary>
        /// Starts or stops the two workers. A repeated start or stop does nothing, and the result
        /// is always true. Stopping only clears the flags: the threads leave their loops on their
        /// next check, and nothing waits for them to end.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            if (bEnable == true && bSerialComEnabled == false)
            {
                readThread = new Thread(new ThreadStart(ReadRxData));
                writeThread = new Thread(new ThreadStart(SendTxData));

                // The flag is set before Start so that the loop condition already holds when the
                // thread begins.
                bReadThreadEnable = true;
                // A freshly constructed thread is in the Unstarted state, so this check passes and
                // Start runs.
                if (readThread.ThreadState != System.Threading.ThreadState.Stopped)
                    readThread.Start();

                bWriteThreadEnable = true;
                if (writeThread.ThreadState != System.Threading.ThreadState.Stopped)
                    writeThread.Start();

                // Priorities are set after Start, so each thread may begin running at normal
                // priority.
                writeThread.Priority = ThreadPriority.Highest;
                readThread.Priority = ThreadPriority.Highest;

                bSerialComEnabled = true;

                return true;
            }
            else
                if (bEnable == false && bSerialComEnabled == true)
                {
                    // Clearing the flags ends both loops, and the Tx and Rx buffers keep their
                    // contents.
                    bReadThreadEnable = false;
                    bWriteThreadEnable = false;
                    bSerialComEnabled = false;

                    return true;
                }
                else
                    return true;
        }


        /// <summary>
        /// Builds the control word from the flags: bOutEnabled sets 0x0004, bClearErrors ORs in
        /// 0x0001, and bSaveToEeprom ORs in 0x0010. On the primary port it writes voltage and
        /// control big-endian into channel 3 with reply request 0x01. That frame is queued without
        /// waiting for a reply. The second-port form sends only the low control byte and ends with
        /// a CRC8.
        /// </summary>
        public static void TxMsg_SetOutputVoltage(byte bDevAddr, double dVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            byte[] baTxData = new byte[0];
            byte[] baDataPayload;
            byte[] baDataPayload2ndCOM;


            UInt16 uiControl    = 0;

            if (bOutEnabled)
            {
                uiControl = 0x0004; 
            }
            else
            {
                uiControl = 0x0000; 
            }
            if (bClearErrors)
            {
                uiControl |= 0x0001; 
            }
            if (bSaveToEeprom)
            {
                uiControl |= 0x0010; 
            }
            // Divides by 10 and truncates toward zero: 12345.6 gives 1234.56, which becomes 1234 =
            // 0x04D2, sent as 0x04 then 0xD2.
            UInt16 vVal = (UInt16)(dVoltage / 10); 

            if (!bSendOver2ndCOM)
            {
                // The six fixed indices below require channel 3's write argument length to be at
                // least 4.
                baDataPayload = new byte[Protocol_LORVOVEL.saChannels[3].bWriteArgsLengthInBytes + 2]; // channel code + read/write + dataBytes
                
                baDataPayload[0] = Protocol_LORVOVEL.saChannels[3].bChannel_code; // command = Set Output Voltage
                baDataPayload[1] = 0x80;                                            // write data
                baDataPayload[2] = (byte)(vVal >> 8);                               // high byte
                baDataPayload[3] = (byte)((vVal & 0x00FF));                         // low byte
                baDataPayload[4] = (byte)((uiControl >> 8));                        // control byte high
                baDataPayload[5] = (byte)((uiControl & 0x00FF));                    // control byte low

                baTxData = CreateCompleteTxMessage(bDevAddr, baDataPayload, 0x01);
                SendMessage(baTxData, false);
                                
            }
            else
            {
                // This payload has no read/write byte and no frame header; it is passed to
                // SendMessage2ndCOM as it is.
                baDataPayload2ndCOM = new byte[5]; // command + DataHigh + DataLow + Control + CRC8
                
                baDataPayload2ndCOM[0] = Protocol_LORVOVEL.saChannels[3].bChannel_code; // command = Set Output Voltage              
                baDataPayload2ndCOM[1] = (byte)(vVal >> 8);					// high byte
                baDataPayload2ndCOM[2] = (byte)((vVal & 0x00FF));			// low byte              
                baDataPayload2ndCOM[3] = (byte)(uiControl & 0x00FF);        // control byte low
                // CRC8 covers the first four bytes and fills the last one.
                baDataPayload2ndCOM[4] = (byte)Protocol_LORVOVEL.CRC8(baDataPayload2ndCOM, (baDataPayload2ndCOM.Length-1));

                SendMessage2ndCOM(baDataPayload2ndCOM, false);
            }    
        }


        /// <summary>
        /// Same payload as the primary-port path of TxMsg_SetOutputVoltage, except that the frame
        /// carries reply request 0x00 and there is no second-port option.
        /// </summary>
        public static void TxMsg_SetOutputVoltageGlobal(byte bDevAddr, double dVoltage, bool bOutEnabled, bool bClearErrors, bool bSaveToEeprom)
        {
            byte[] baTxData = new byte[0];
            byte[] baDataPayload;

            UInt16 uiControl    = 0;

            if (bOutEnabled)
            {
                uiControl = 0x0004; 
            }
            else
            {
                uiControl = 0x0000; 
            }
            if (bClearErrors)
            {
                uiControl |= 0x0001; 
            }
            if (bSaveToEeprom)
            {
                uiControl |= 0x0010; 
            }
            UInt16 vVal = (UInt16)(dVoltage / 10); 

            // create packet
            baDataPayload = new byte[Protocol_LORVOVEL.saChannels[3].bWriteArgsLengthInBytes + 2]; // command + read/write + dataBytes
            baDataPayload[0] = Protocol_LORVOVEL.saChannels[3].bChannel_code; // command = Set Output Voltage
            baDataPayload[1] = 0x80;                                            // write data
            baDataPayload[2] = (byte)(vVal >> 8);                               // high byte
            baDataPayload[3] = (byte)((vVal & 0x00FF));                         // low byte
            baDataPayload[4] = (byte)((uiControl >> 8));                        // control byte high
            baDataPayload[5] = (byte)((uiControl & 0x00FF));                    // control byte low


            baTxData = CreateCompleteTxMessage(bDevAddr, baDataPayload, 0x0);
            SendMessage(baTxData, false);
        }


        /// <summary>
        /// Writes the 16-bit word high byte first into channel 27 and queues the frame to wait for
        /// a reply. The return value is always null.
        /// </summary>
        public static ushort[] TxMsg_Write_GPIOs_Status(byte bReceiverAddress, UInt16 uiData)
        {
            byte[] baChannelData = new byte[Protocol_LORVOVEL.saChannels[27].bWriteArgsLengthInBytes + 2];
            baChannelData[0] = Protocol_LORVOVEL.saChannels[27].bChannel_code;   // channel = GPIO status word
            baChannelData[1] = 0x80;                                            // 0x80 = write


            byte[] baTxData = new byte[0];

            baChannelData[2] = (byte)(uiData >> 8);
            baChannelData[3] = (byte)(uiData & 0x00FF);

            baTxData = CreateCompleteTxMessage(bReceiverAddress, baChannelData, 0x01);


            SendMessage(baTxData, true);
            return null;
        }

        /// <summary>
        /// Any value other than 0xFFFF is sent high byte first. 0xFFFF is sent as 0x0000. The frame
        /// waits for a reply and the method returns null.
        /// </summary>
        public static ushort[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, UInt16 uiData)
        {
            byte[] baChannelData = new byte[Protocol_LORVOVEL.saChannels[24].bWriteArgsLengthInBytes + 2];


            byte[] baTxData = new byte[0];

            baChannelData[0] = Protocol_LORVOVEL.saChannels[24].bChannel_code; // command = write debug status word
            baChannelData[1] = 0x80;                    // 0x80 = write

            if (uiData != 0xFFFF)
            {
                baChannelData[2] = (byte)(uiData >> 8);
                baChannelData[3] = (byte)(uiData & 0x00FF);
            }
            else
            {
                // resume normal operation
                baChannelData[2] = 0;
                baChannelData[3] = 0;
            }

            baTxData = CreateCompleteTxMessage(bReceiverAddress, baChannelData, 0x01);


            SendMessage(baTxData, true);
            return null;
        }

        /// <summary>
        /// Payload layout is channel code, 0x80, the low byte of uiBootControl, the packet number
        /// high then low, the packet bytes, and a CRC8. The frame is queued as waiting for a reply,
        /// and the method returns true whether or not SendMessage accepted it.
        /// </summary>
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // The CRC lands in the last byte only when channel 26's write argument length is 5.
            // For example, 64 packet bytes give a 70-byte array, with the CRC at index 69.
            byte[] baChannelData = new byte[Protocol_LORVOVEL.saChannels[26].bWriteArgsLengthInBytes + baPacketData.Length + 1];
            byte[] baTxData = new byte[0];


            baChannelData[0] = Protocol_LORVOVEL.saChannels[26].bChannel_code; // channel = bootloader
            baChannelData[1] = 0x80;    // 0x80 = write
            baChannelData[2] = (byte)uiBootControl;
            baChannelData[3] = (byte)(uiPacketNumber >> 8);
            baChannelData[4] = (byte)(uiPacketNumber & 0x00FF);

            for (int i = 0; i < baPacketData.Length; i++)
            {
                baChannelData[5 + i] = baPacketData[i];
            }

            // CRC8
            baChannelData[5+baPacketData.Length] = (byte)Protocol_LORVOVEL.CRC8(baChannelData, (baChannelData.Length-1));


            baTxData = CreateCompleteTxMessage(bReceiverAddress, baChannelData, 0x01);


            SendMessage(baTxData, true);
            return true;
        }

        /// <summary>
        /// Sends a read request for any channel index. Any read argument bytes after the channel
        /// code and read flag stay zero. The frame waits for a reply.
        /// </summary>
        public static ushort[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, UInt16 uiData)
        {
            // bChannelID indexes saChannels directly, so it must be a valid index into that table.
            byte[] baChannelData = new byte[Protocol_LORVOVEL.saChannels[bChannelID].bReadArgsLengthInBytes + 2];


            byte[] baTxData = new byte[0];

            baChannelData[0] = Protocol_LORVOVEL.saChannels[bChannelID].bChannel_code; // channel code
            baChannelData[1] = 0x00;                                                    // 0x00 = read


            baTxData = CreateCompleteTxMessage(bReceiverAddress, baChannelData, 0x01);


            SendMessage(baTxData, true);
            return null;
        }

        /// <summary>
        /// Copies exactly the channel's write argument length from bData, so bData must be at least
        /// that long. bResponseRequest becomes byte 4 of the frame. The frame is queued to wait for
        /// a reply whatever that byte holds.
        /// </summary>
        public static ushort[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            byte[] baChannelData = new byte[Protocol_LORVOVEL.saChannels[bChannelID].bWriteArgsLengthInBytes + 2];
            byte[] baTxData = new byte[0];


            baChannelData[0] = Protocol_LORVOVEL.saChannels[bChannelID].bChannel_code;   // channel code
            baChannelData[1] = 0x80;                                                    // 0x80 = write

            if (Protocol_LORVOVEL.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int i = 0; i < Protocol_LORVOVEL.saChannels[bChannelID].bWriteArgsLengthInBytes; i++)
                {
                    baChannelData[2 + i] = bData[i];
                }
            }

            baTxData = CreateCompleteTxMessage(bReceiverAddress, baChannelData, bResponseRequest);

            SendMessage(baTxData, true);
            return null;
        }

        /// <summary>
        /// bCustomerOnly picks channel 22, otherwise 23. The array size comes from channel 22 in
        /// both cases. With empty data the channel code byte stays 0.
        /// </summary>
        public static ushort[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            byte[] baChannelData = new byte[baEepromData.Length + Protocol_LORVOVEL.saChannels[22].bWriteArgsLengthInBytes + 2];
            byte[] baTxData = new byte[0];

            if (bCustomerOnly)
            {
                if (baEepromData.Length > 0)
                {
                    baChannelData[0] = Protocol_LORVOVEL.saChannels[22].bChannel_code; // channel = EEPROM data
                }
            }
            else
            {
                if (baEepromData.Length > 0)
                {
                    baChannelData[0] = Protocol_LORVOVEL.saChannels[23].bChannel_code; // channel = EEPROM data (manufacturer area)
                }
            }
            baChannelData[1] = 0x80;                                                    // 0x80 = write
            // bDataPointer is a byte, so byte 2 is 0 and byte 3 carries the whole pointer.
            baChannelData[2] = (byte)(bDataPointer >> 8);
            baChannelData[3] = (byte)(bDataPointer & 0x00FF);
            for (int i = 0; i < baEepromData.Length; i++)
            {
                baChannelData[4+i] = baEepromData[i];
            }

            baTxData = CreateCompleteTxMessage(bReceiverAddress, baChannelData, 0x00);

            SendMessage(baTxData, true);
            return null;
        }


        /// <summary>
        /// Requests uiLength bytes from the pointer. Only the low byte of uiLength is sent, and
        /// channel 22's read argument length must be at least 3 to hold index 4.
        /// </summary>
        public static ushort[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, bool bCustomerOnly)
        {
            byte[] baChannelData = new byte[Protocol_LORVOVEL.saChannels[22].bReadArgsLengthInBytes + 2];
            byte[] baTxData = new byte[0];



            if (bCustomerOnly)
            {
                baChannelData[0] = Protocol_LORVOVEL.saChannels[22].bChannel_code; // channel = EEPROM data
            }
            else
            {
                baChannelData[0] = Protocol_LORVOVEL.saChannels[23].bChannel_code; // channel = EEPROM data (manufacturer area)
            }
            baChannelData[1] = 0x00;                                                    // 0x00 = read
            baChannelData[2] = (byte)(bDataPointer>>8);
            baChannelData[3] = (byte)(bDataPointer & 0x00FF);
            baChannelData[4] = (byte)uiLength;

            baTxData = CreateCompleteTxMessage(bReceiverAddress, baChannelData, 0x01);

            SendMessage(baTxData, true);
            return null;
        }

        /// <summary>
        /// Requests the calibration value at bCalibPointer through channel 25 and waits for the
        /// reply; the result is read later by RxMsg_ReadCalibrationData.
        /// </summary>
        public static ushort[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {
            byte[] baChannelData = new byte[Protocol_LORVOVEL.saChannels[25].bReadArgsLengthInBytes + 2];


            byte[] baTxData = new byte[0];

            baChannelData[0] = Protocol_LORVOVEL.saChannels[25].bChannel_code;    // channel = read calibration
            baChannelData[1] = 0x00;                                             // 0x00 = read
            baChannelData[2] = bCalibPointer;


            baTxData = CreateCompleteTxMessage(bReceiverAddress, baChannelData, 0x01);


            SendMessage(baTxData, true);
            return null;
        }

        /// <summary>
        /// Writes a 16-bit calibration value, high byte first, at bCalibPointer. The frame carries
        /// reply request 0x00 but is queued as waiting for a reply, and the method always returns
        /// true.
        /// </summary>
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {
            byte[] baChannelData = new byte[Protocol_LORVOVEL.saChannels[25].bWriteArgsLengthInBytes + 2];


            byte[] baTxData = new byte[0];

            baChannelData[0] = Protocol_LORVOVEL.saChannels[25].bChannel_code;    // channel = write calibration
            baChannelData[1] = 0x80;                                             // 0x80 = write
            baChannelData[2] = bCalibPointer;
            baChannelData[3] = (byte)(uiData >> 8);
            baChannelData[4] = (byte)(uiData & 0x00FF);


            baTxData = CreateCompleteTxMessage(bReceiverAddress, baChannelData, 0x00);


            SendMessage(baTxData, true);
            return true;
        }

        /// <summary>
        /// Sends the pin and state as single bytes, taking only the low byte of each argument, in
        /// channel 27. The frame is not held for a reply.
        /// </summary>
        public static bool TxMsg_WriteGpioStatusWordValue(byte bReceiverAddress, UInt16 uiState, UInt16 uiPin)
        {
            byte[] baChannelData = new byte[Protocol_LORVOVEL.saChannels[27].bWriteArgsLengthInBytes + 2];
            byte[] baTxData = new byte[0];


            baChannelData[0] = Protocol_LORVOVEL.saChannels[27].bChannel_code;   // channel = GPIO status word
            baChannelData[1] = 0x80;                                            // 0x80 = write
            baChannelData[2] = (byte)uiPin;
            baChannelData[3] = (byte)uiState;


            baTxData = CreateCompleteTxMessage(bReceiverAddress, baChannelData, 0x00);


            SendMessage(baTxData, false);
            return true;
        }

        /// <summary>
        /// Uses channel 27 with 0xFF in the first argument byte. The second argument byte is 0x5A
        /// when flag is false and 0x00 when it is true. The frame is not held for a reply.
        /// </summary>
        public static bool TxMsg_DebugEnable(byte bReceiverAddress, bool flag)
        {
            byte[] baChannelData = new byte[Protocol_LORVOVEL.saChannels[27].bWriteArgsLengthInBytes + 2];
            byte[] baTxData = new byte[0];


            baChannelData[0] = Protocol_LORVOVEL.saChannels[27].bChannel_code;
            baChannelData[1] = 0x80;                                            // 0x80 = write
            baChannelData[2] = 0xFF;
            if (flag == false)
                baChannelData[3] = 0x5A;
            else
                baChannelData[3] = 0x00;


            baTxData = CreateCompleteTxMessage(bReceiverAddress, baChannelData, 0x00);


            SendMessage(baTxData, false);
            return true;
        }

        /// <summary>
        /// Byte 7 of a received frame is the controller status, and byte 1 is the frame length. A
        /// length above 10 means the value bytes 8 and 9 come before the checksum, high byte first.
        /// Otherwise the result is 0xFFFF, which callers cannot tell apart from a real 0xFFFF value.
        /// </summary>
        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            bCtrlStatus = baRxMsgData[7];

            if (baRxMsgData[1] > (0x0A))
            {
                // With byte 8 = 0x12 and byte 9 = 0x34 the result is 0x1234.
                ushort v = (ushort)((ushort)(baRxMsgData[9] & 0x00FF) + (baRxMsgData[8] << 8));

                return v;
            }
            else
            {
                return 0xFFFF;
            }
        }

        /// <summary>
        /// Builds the same read request as TxMsg_ReadChnannelVal; uiData is not placed in the
        /// frame.
        /// </summary>
        public static ushort[] TxMsg_ReadGPIOStatusWordValue(byte bReceiverAddress, byte bChannelID, UInt16 uiData)
        {
            byte[] baChannelData = new byte[Protocol_LORVOVEL.saChannels[bChannelID].bReadArgsLengthInBytes + 2];


            byte[] baTxData = new byte[0];

            baChannelData[0] = Protocol_LORVOVEL.saChannels[bChannelID].bChannel_code; 
            baChannelData[1] = 0x00;                                                  


            baTxData = CreateCompleteTxMessage(bReceiverAddress, baChannelData, 0x01);


            SendMessage(baTxData, true);
            return null;
        }



        //////////////////////////////////////////////////
        // 
        //  FUNCTION:
        //      Receiver message functions
        //
        //  INPUTS:
        //      baRxMsgData     - message data buffer
        //
        //  OUTPUTS:
        //      bCtrlStatus     - controller status
        //      RxValue         - received value
        //
        //////////////////////////////////////////////////

        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Formats bytes 8 to 13 as two-digit decimals: 1,2,3,4,5,6 gives "01.02.03-04.05.06".
            // A byte of 100 or more prints three digits, and the frame needs at least 14 bytes.
            string RxValue = (baRxMsgData[8] & 0x00FF).ToString("00");

            RxValue = RxValue + "." + (baRxMsgData[9] & 0x00FF).ToString("00");
            RxValue = RxValue + "." + (baRxMsgData[10] & 0x00FF).ToString("00");
            RxValue = RxValue + "-" + (baRxMsgData[11] & 0x00FF).ToString("00");
            RxValue = RxValue + "." + (baRxMsgData[12] & 0x00FF).ToString("00");
            RxValue = RxValue + "." + (baRxMsgData[13] & 0x00FF).ToString("00");
            
            bCtrlStatus = baRxMsgData[7];

            return RxValue;
        }

        /// <summary>
        /// Reads four big-endian words from bytes 8 to 15, so the frame needs at least 16 bytes.
        /// For example, bytes 8 and 9 of 0x00 and 0x2A give 42 in the first word.
        /// </summary>
        public static ushort[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {

            ushort[] RxValue = new ushort[4];
            bCtrlStatus = baRxMsgData[7];

            RxValue[0] = (ushort)((ushort)(baRxMsgData[9] & 0x00FF) + (baRxMsgData[8] << 8));
            RxValue[1] = (ushort)((ushort)(baRxMsgData[11] & 0x00FF) + (baRxMsgData[10] << 8));
            RxValue[2] = (ushort)((ushort)(baRxMsgData[13] & 0x00FF) + (baRxMsgData[12] << 8));
            RxValue[3] = (ushort)((ushort)(baRxMsgData[15] & 0x00FF) + (baRxMsgData[14] << 8));

            return RxValue;
        }



        /// <summary>
        /// Same layout as RxMsg_ReadDebugStatusWordValue: four big-endian words from bytes 8 to 15.
        /// </summary>
        public static ushort[] RxMsg_ReadGPIOStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {

            ushort[] RxValue = new ushort[4];
            bCtrlStatus = baRxMsgData[7];

            RxValue[0] = (ushort)((ushort)(baRxMsgData[9] & 0x00FF) + (baRxMsgData[8] << 8));
            RxValue[1] = (ushort)((ushort)(baRxMsgData[11] & 0x00FF) + (baRxMsgData[10] << 8));
            RxValue[2] = (ushort)((ushort)(baRxMsgData[13] & 0x00FF) + (baRxMsgData[12] << 8));
            RxValue[3] = (ushort)((ushort)(baRxMsgData[15] & 0x00FF) + (baRxMsgData[14] << 8));

            return RxValue;
        }

        /// <summary>
        /// Uses the array length, not byte 1. The address is in bytes 8 and 9, and the data runs
        /// from byte 10 up to, but not including, the last byte. For example, a 15-byte frame
        /// yields 4 data bytes from indices 10 to 13. Frames shorter than 11 bytes give null and
        /// address 0.
        /// </summary>
        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out ushort bEepromAddress)
        {
            byte[] RxValue = null;

            bCtrlStatus = baRxMsgData[7];

            if (baRxMsgData.Length >= 11)
            {
                RxValue = new byte[(baRxMsgData.Length - 8 - 2 - 1)];

                bEepromAddress = (ushort)( (baRxMsgData[8] << 8) + (ushort)(baRxMsgData[9] & 0x00FF));
                Array.Copy(baRxMsgData, 10, RxValue, 0, RxValue.Length);
            }
            else
            {
                bEepromAddress = 0;
            }

            return RxValue;
        }

        /// <summary>
        /// Byte 8 is the calibration pointer and bytes 9 and 10 are the value, high byte first.
        /// 0xFFFF is returned when the length byte is 11 or less.
        /// </summary>
        public static ushort RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            ushort RxValue = 0;

            bCalibrPointer = 0;

            bCtrlStatus = baRxMsgData[7];

            bCalibrPointer = (byte)(baRxMsgData[8] & 0x00FF);

            if (baRxMsgData[1] > (0x0B))
            {
                // With byte 9 = 0x01 and byte 10 = 0x90 the value is 0x0190 = 400.
                RxValue = (ushort)((ushort)(baRxMsgData[10] & 0x00FF) + (baRxMsgData[9] << 8));

                return RxValue;
            }
            else
            {
                return 0xFFFF;
            }
        }

        

    
        //******************************************************************************
        //
        //  FUNCTION:
        //      SendMessage - Queues a message for the COM port
        //      
        //  INPUTS:
        //      baTxMessageData - complete Tx message
        //      bWaitReply      - a reply is expected
        //
        /// <returns>True, or false when the buffer is full</returns>
        //
        //******************************************************************************
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // save the whole Tx message in the Tx message buffer
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                return false;
            // The frame is copied into a new array, so later changes to the caller's array do not
            // alter what is sent.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            }


            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;

            // increment the head pointer
            bTxMessageBufHead++;
            // Ring buffer of TX_MSG_BUF_SIZE slots. Head equal to tail means the queue is empty,
            // so a message that would make them equal is dropped above. Only this method advances
            // the head and only SendTxData advances the tail.
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
                bTxMessageBufHead = 0;

            return true;
        }
        /// <summary>
        /// Ring buffer logic matches SendMessage; SendTxData drains this queue one frame per pass,
        /// with no reply wait.
        /// </summary>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            // save the whole Tx message in the 2nd COM Tx message buffer
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
                return false;
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];
            }

            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;

            // increment the head pointer
            bTxMessageBufHead2ndCOM++;
            if (bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE)
                bTxMessageBufHead2ndCOM = 0;

            return true;
        }

        /// <summary>
        /// Drops every pending primary-port frame by moving the tail to the head. A frame that
        /// SendTxData is already writing still goes out, but its tail update is then skipped.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        /// <summary>
        /// Frame layout is 0xFF, the total frame length, receiver, sender, reply request, 0x01, the
        /// payload and a checksum. For example, a 4-byte payload gives an 11-byte frame with byte 1
        /// = 0x0B.
        /// </summary>
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {

            byte[] baData = new byte[bTxdata.Length + 6 + 1];
            UInt16 uiChksum = 0;

            baData[0] = 0xFF;
            // The length counts the 6 header bytes, the payload and the checksum byte.
            baData[1] = (byte)(0x07 + (byte)bTxdata.Length);
            baData[2] = bReceiverAddr;
            baData[3] = Protocol_LORVOVEL.SenderAddress;
            baData[4] = bReplyRequest;
            baData[5] = 0x01;
            for (int i = 0; i < bTxdata.Length; i++)
            {
                baData[i + 6] = bTxdata[i];
            }

            // calculate the checksum - add all bytes
            for (int i = 0; i < (baData.Length - 1); i++)
            {
                // Only the low byte of the sum is kept, so a wrap of the 16-bit sum does not
                // change the result. A sum of 0x01A3 gives 0xA3.
                uiChksum = (ushort)(uiChksum + baData[i]);
            }
            baData[(baData.Length - 1)] = (byte)(uiChksum & 0x00FF);

            return baData;
        }

        /// <summary>
        /// Writer loop. A frame is sent only when no reply is pending and the reply timer is idle.
        /// For each frame marked as waiting, the timer starts and bRxEnable is set before the bytes
        /// are written. The loop pauses 8 ms after each sending pass and 2 ms on every loop.
        /// </summary>
        public static void SendTxData()
        {
            bRxEnable = false;

            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {
                // After the tick handler reports a timeout, the wait is released so the next frame
                // can go out.
                if (bMsgReplyTimeOuted == true && bRxEnable == true)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }
                
                if (bRxEnable == false && !tmrMsgReplyTimeOut.IsEnabled)
                {
                    // The tail is captured before the write so that the later comparison can
                    // detect a ResetTxBuffer made in between.
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        // The timer and flag are set before the write. Otherwise a fast reply
                        // could clear them before they are set, and the writer would then wait the
                        // full timeout.
                        if (saTxMessageBuf[bSentTail].bWaitReply)
                        {
                            // 20 ms over the 10 ms interval gives a limit of 2 ticks. The handler
                            // expires on the third tick, about 30 ms.
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 20);
                            bRxEnable = true;
                        }
                        // Each sent frame is also logged to the device at index 0, with its
                        // receiver byte masked to 7 bits.
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                        ((Utility)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 0x7F), saTxMessageBuf[bSentTail].baTxMessage);

                        // The tail moves on only if ResetTxBuffer has not moved it meanwhile.
                        lock (oTxTailLock)
                        {
                            if (bTxMessageBufTail == bSentTail)
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                        }
                    }


                    // The second port is served only in passes where the primary port is not
                    // waiting for a reply.
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);

                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                            bTxMessageBufTail2ndCOM = 0;
                    }
                    
                    
                    System.Threading.Thread.Sleep(8);
                }
                System.Threading.Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Reader loop. It feeds each byte from the port FIFO to RxedMessageFrame, which returns
        /// true once a frame is complete. It then ends any reply wait, buffers the frame and routes
        /// it. The loop sleeps 1 ms when the FIFO is empty.
        /// </summary>
        public static void ReadRxData()
        {
            byte bRxData;
            Protocol_LORVOVEL.RxMessage RxedMessage;

            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                while (COMport.GetFifoByte(out bRxData))
                {
                    if (Protocol_LORVOVEL.RxedMessageFrame(bRxData, out RxedMessage) == true)
                    {
                        // got a complete message!

                        bRxEnable = false;
                        // Only the disable branch runs here, so the 500 ms argument has no effect.
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);

                        // save the whole Rx message in the Rx message buffer
                        RxMessageBuf[bRxMessageBufHead] = RxedMessage;

                        // increment the head pointer
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                            bRxMessageBufHead = 0;

                        // sort received messages and put them to the DeviceList devices
                        SortRxedMessagesByAddress();
                    }
                }
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Routes the oldest buffered frame. Index 0 of DevList is the log and is skipped. Devices
        /// with broadcast or search enabled receive every frame; the others receive only frames
        /// whose sender address matches theirs. Each call consumes at most one frame.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte I = 0;
            byte[] RxMessageTempBuf = null;

            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                RxMessageTempBuf = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                I = 0x01;

                // The loop starts at 1 and casts each entry to Device_LORVOVEL, so every entry
                // after the first must be of that type.
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    if (((Device_LORVOVEL)DeviceManager.DevList[i]).bBroadCastEnabled ||
                        ((Device_LORVOVEL)DeviceManager.DevList[i]).bSearchEnabled)
                    {
                        // add Rx message to each device's message buffer regardless of its sender address....
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, I, RxMessageTempBuf);
                    }
                    else
                    {
                        // add Rx message to this specific device's message buffer only...
                        if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr)
                        {
                            DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, I, RxMessageTempBuf);
                        }
                    }
                }

                // add a separate log entry of this message on the custom message log (table) in the Utility for development purposes
                ((Utility)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, RxMessageTempBuf);

                // increment the tail pointer
                bRxMessageBufTail++;
                // The tail advances even when no device matched, so an unmatched frame is still
                // consumed and logged.
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                    bRxMessageBufTail = 0;
            }

        }

        // timer for message reply timeout handling
        private static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable == TMR_TIMEOUT_EN)
            {
                // reset timeout timer
                uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / System.Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else
            {
                if (enable == TMR_TIMEOUT_DIS)
                {
                    // reset timeout timer
                    if (tmrMsgReplyTimeOut.IsEnabled == true)
                    {
                        tmrMsgReplyTimeOut.IsEnabled = false;
                        bMsgReplyTimeOuted = false;
                    }
                }
            }
        }
        /// <summary>
        /// Runs every 10 ms on the dispatcher. Once the count exceeds the limit it stops the timer
        /// and raises bMsgReplyTimeOuted, which SendTxData consumes.
        /// </summary>
        private static void tmrMsgReplyTimeOut_Tick(Object sender, EventArgs e)
        {
            uiMsgReplyTimeOutTickCnt++;

            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
            }
        }
        private static void tmrSerial_Tick(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// True only when the reply timer is idle, no reply is pending and the primary transmit
        /// queue is empty. The second-port queue and the Rx buffer are not checked.
        /// </summary>
        public static bool NoMoreMessagesExpected()
        {
            if (tmrMsgReplyTimeOut.IsEnabled == false && bRxEnable == false && (bTxMessageBufTail == bTxMessageBufHead))
            {
                return true;
            }
            else
                return false;
        }


    }
}
