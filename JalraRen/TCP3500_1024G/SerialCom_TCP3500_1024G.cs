/*
 * Runs a serial message link to TCP3500_1024G devices over a main port and a second port. The
 * TxMsg_ methods build payloads, CreateCompleteTxMessage frames them with header and checksum, and
 * SendMessage or SendMessage2ndCOM puts them in ring buffers. A writer thread drains one message
 * per pass and, for messages marked to wait, holds further sends until a reader-thread frame or a
 * DispatcherTimer timeout clears the wait. The reader thread parses incoming bytes into frames,
 * queues them and passes each to the entries of DeviceManager.DevList, while the RxMsg_ methods
 * decode payload fields. EnableSerialCom must run before either queue is drained.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using JalraRen.TCP3500_1024G;
using System.Threading;
using MelroLio;

namespace JalraRen.TCP3500_1024G
{
    public static partial class SerialCom_TCP3500_1024G
    {
        /// <summary>
        /// Set only by EnableSerialCom; each loop also checks that it is running on the thread
        /// stored here, so a thread whose field has been replaced leaves its loop.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;

        /// <summary>
        /// Read by the thread loops on every pass; clearing them makes the loops end after their
        /// current pass.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;

        public static byte[] baDeviceAddressList;

        /// <summary>
        /// Received frames, written at bRxMessageBufHead by ReadRxData and consumed at
        /// bRxMessageBufTail by SortRxedMessagesByAddress.
        /// </summary>
        public static Protocol_TCP3500_1024G.RxMessage[] RxMessageBuf = new Protocol_TCP3500_1024G.RxMessage[RX_MSG_BUF_SIZE];
        /// <summary>
        /// Main-port send queue: SendMessage writes at bTxMessageBufHead, SendTxData reads at
        /// bTxMessageBufTail.
        /// </summary>
        public static Protocol_TCP3500_1024G.TxMessage[] saTxMessageBuf = new Protocol_TCP3500_1024G.TxMessage[TX_MSG_BUF_SIZE];

        /// <summary>
        /// Ring indices wrap at 40, so a byte holds them. Head equal to tail means empty, and one
        /// slot is kept free, so at most 39 messages can be queued.
        /// </summary>
        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;

        /// <summary>
        /// Second-port queue with the same ring rules. SendTxData writes its entries to COMport2
        /// without setting up a reply wait.
        /// </summary>
        public static Protocol_TCP3500_1024G.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TCP3500_1024G.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;

        public static bool _bLockThread = true;
        /// <summary>
        /// True while a sent message waits for its reply. SendTxData sets it and ReadRxData clears
        /// it on any complete frame. While it is true, neither queue is sent from.
        /// </summary>
        public static bool bRxEnable = false;

        /// <summary>
        /// Both sizes must stay below 256 because the indices are bytes.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;

        /// <summary>
        /// Values for the bWaitReply argument of SendMessage and SendMessage2ndCOM.
        /// </summary>
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY   = false;
        /// <summary>
        /// Passed as the enable argument of MsgReplyTimeout.
        /// </summary>
        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;

        public static bool bReadThreadEnable
        {
            get { return _bReadThreadEnable; }
            set { _bReadThreadEnable = value; }
        }

        public static bool bWriteThreadEnable
        {
            get { return _bWriteThreadEnable; }
            set { _bWriteThreadEnable = value; }
        }

        private static winMainWindow _winMain;

        public static winMainWindow winMain
        {
            get { return _winMain; }
            set { _winMain = value; }
        }


        #region "Timers for controlling outgoing, incoming messages"

        /// <summary>
        /// Ticks every 10 ms. MsgReplyTimeout converts a millisecond timeout into a count of these
        /// ticks, so the timeout resolution is one interval.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 10), DispatcherPriority.Normal, tmrMsgReplyTimeOut_Tick, Application.Current.Dispatcher);  //created in the application's dispatcher, so can update GUI items
        public static DispatcherTimer tmrSerial = new DispatcherTimer();

        /// <summary>
        /// Set by the tick handler when the count passes the limit. SendTxData reads it to end a
        /// wait that never got a reply.
        /// </summary>
        private static bool bMsgReplyTimeOuted = false;
        /// <summary>
        /// uiMsgReplyTimeOutTickCnt counts ticks since the timer was enabled. uiMsgReplyTimeOut is
        /// the limit in ticks.
        /// </summary>
        private static UInt16 uiMsgReplyTimeOutTickCnt = 0;
        private static UInt16 uiMsgReplyTimeOut = 0;

        private static bool _bSerialComEnabled = false;
         
        #endregion "Timers"

                    
        public static bool bSerialComEnabled
        {
            get { return _bSerialComEnabled; }
            set { _bSerialComEnabled = value; }
        }

        /// <summary>
        /// Starts both threads only when enabling from the disabled state, and stops them only by
        /// clearing their flags. A repeated call with the same value changes nothing. Every path
        /// returns true.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            if (bEnable && !bSerialComEnabled)
            {
                // New Thread objects are made on each enable, because a thread that has run cannot
                // be started again.
                readThread = new Thread(new ThreadStart(ReadRxData));
                writeThread = new Thread(new ThreadStart(SendTxData));
                                
                // The flag is set before Start so the loop condition already holds on the thread's
                // first pass. A freshly created thread is never Stopped, so the Start check always
                // passes here.
                bReadThreadEnable  = true;
                if (readThread.ThreadState != ThreadState.Stopped) readThread.Start();

                bWriteThreadEnable = true;
                if (writeThread.ThreadState != ThreadState.Stopped) writeThread.Start();

                writeThread.Priority = ThreadPriority.Highest;
                readThread.Priority = ThreadPriority.Highest;

                bSerialComEnabled = true;
                return true;
            }
            else if (!bEnable && bSerialComEnabled)
            {
                // The threads are not joined. Each finishes its current pass, then sees the
                // cleared flag and returns.
                bReadThreadEnable = false;

                bWriteThreadEnable = false;
                bSerialComEnabled = false;
                return true;
            }

            return (true);
        }

//******* Application message transmitting functions *******
        public static void TxMsg_SetOutputVoltage(byte bDevAddr, UInt16 uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            byte[] baCombinedMsg;
            UInt16 ctrlBits;

            if (bOutEnabled)
                ctrlBits = (UInt16)Protocol_TCP3500_1024G.CONTROL_BITS.ENABLE;
            else
                ctrlBits = (UInt16)Protocol_TCP3500_1024G.CONTROL_BITS.DISABLE;
                        
            if (bClearErrors)
                ctrlBits |= (UInt16)Protocol_TCP3500_1024G.CONTROL_BITS.CLEAR_ERROR;

            if (bSaveToEeprom)    
                ctrlBits |= (UInt16)Protocol_TCP3500_1024G.CONTROL_BITS.WRITE_TO_EEPROM;
            
            if (!bSendOver2ndCOM)
            {
                // Indices 0 to 5 are written, so BOOT_CONTROL's write-args length must be at least
                // 4.
                baCombinedMsg = new byte[Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.DEVICE_APP_CHANNELS.BOOT_CONTROL].bWriteArgsLengthInBytes + 2];
                baCombinedMsg[0] = Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.DEVICE_APP_CHANNELS.BOOT_CONTROL].bChannel_code;
                baCombinedMsg[1] = (byte)Protocol_TCP3500_1024G.DATA_DIRECTION.WRITE;
                baCombinedMsg[2] = (byte)(uiVoltage >> 8);
                baCombinedMsg[3] = (byte)(uiVoltage & 0xFF);

                baCombinedMsg[4] = (byte)(ctrlBits >> 8);
                baCombinedMsg[5] = (byte)(ctrlBits & 0xFF);

                // Requests a reply in the frame (1), but is queued without a wait, so the writer
                // goes straight on to the next message.
                SendMessage(CreateCompleteTxMessage(bDevAddr, baCombinedMsg,1), false);
            }
            else
            {
                // The second port gets a short 5-byte form that is not built by
                // CreateCompleteTxMessage. It has no header, only the low byte of the control
                // bits, and a CRC8 byte over the first four bytes.
                byte[] baTxMsg = new byte[5];

                baTxMsg[0] = Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.DEVICE_APP_CHANNELS.BOOT_CONTROL].bChannel_code;
                baTxMsg[1] = (byte)(uiVoltage >> 8);
                baTxMsg[2] = (byte)(uiVoltage & 0xFF);
                baTxMsg[3] = (byte)(ctrlBits & 0xFF);
                baTxMsg[4] = (byte)Protocol_TCP3500_1024G.CRC8(baTxMsg, baTxMsg.Length - 1);

                SendMessage2ndCOM(baTxMsg, NO_REPLY);
            }
        }

        /// <summary>
        /// Same payload as the main-port branch of TxMsg_SetOutputVoltage, but the frame's
        /// reply-request byte is 0, and the message is queued without waiting.
        /// </summary>
        public static void TxMsg_SetOutputVoltageGlobal(byte bDevAddr, UInt16 uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSaveToEeprom)
        {
            byte[] baCombinedMsg;
            UInt16 ctrlBits;

            if (bOutEnabled)
                ctrlBits = (UInt16)Protocol_TCP3500_1024G.CONTROL_BITS.ENABLE;
            else
                ctrlBits = (UInt16)Protocol_TCP3500_1024G.CONTROL_BITS.DISABLE;

            if (bClearErrors)
                ctrlBits |= (UInt16)Protocol_TCP3500_1024G.CONTROL_BITS.CLEAR_ERROR;

            if (bSaveToEeprom)
                ctrlBits |= (UInt16)Protocol_TCP3500_1024G.CONTROL_BITS.WRITE_TO_EEPROM;

                baCombinedMsg = new byte[Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.DEVICE_APP_CHANNELS.BOOT_CONTROL].bWriteArgsLengthInBytes + 2];
                baCombinedMsg[0] = Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.DEVICE_APP_CHANNELS.BOOT_CONTROL].bChannel_code;
                baCombinedMsg[1] = (byte)Protocol_TCP3500_1024G.DATA_DIRECTION.WRITE;
                baCombinedMsg[2] = (byte)(uiVoltage >> 8);
                baCombinedMsg[3] = (byte)(uiVoltage & 0xFF);

                baCombinedMsg[4] = (byte)(ctrlBits >> 8);
                baCombinedMsg[5] = (byte)(ctrlBits & 0xFF);

                SendMessage(CreateCompleteTxMessage(bDevAddr, baCombinedMsg, 0), false);
        }

        /// <summary>
        /// The payload is sized without the +2 used elsewhere, so DEBUG_STATUS_WORD's write-args
        /// length must be at least 4. The value 0xFFFF is sent as 0. It always returns null; any
        /// reply arrives through the receive path.
        /// </summary>
        public static UInt16[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, UInt16 uiData)
        {
            byte[] baCombinedMsg = new byte[Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.DEVICE_APP_CHANNELS.DEBUG_STATUS_WORD].bWriteArgsLengthInBytes];

            baCombinedMsg[0] = Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.DEVICE_APP_CHANNELS.DEBUG_STATUS_WORD].bChannel_code;
            baCombinedMsg[1] = (byte)Protocol_TCP3500_1024G.DATA_DIRECTION.WRITE;

            if (uiData != 0xFFFF)
            {
                baCombinedMsg[2] = (byte)(uiData >> 8);
                baCombinedMsg[3] = (byte)(uiData & 0xFF);
            }
            else
            {
                baCombinedMsg[2] = (byte)(0x00 >> 8);
                baCombinedMsg[3] = (byte)(0x00 & 0xFF);
            }

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baCombinedMsg, (int)Protocol_TCP3500_1024G.CTRL_RESPONSE_REQUEST.REQUEST_RESPONSE), true);

            return null;
        }

 
        /// <summary>
        /// Payload is channel code, WRITE, the low byte of uiBootControl, the packet number
        /// big-endian, the packet bytes, and a CRC8 byte. For the CRC8 byte to fall in the last
        /// slot, BOOT_DATA's write-args length must be 5. For a 64-byte packet the array is then 70
        /// bytes: header in 0 to 4, data in 5 to 68, CRC8 in 69.
        /// </summary>
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {   
            byte[] baCombinedMsg = new byte[Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.DEVICE_APP_CHANNELS.BOOT_DATA].bWriteArgsLengthInBytes + baPacketData.Length+1];

            baCombinedMsg[0] = Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.DEVICE_APP_CHANNELS.BOOT_DATA].bChannel_code;
            baCombinedMsg[1] = (byte)Protocol_TCP3500_1024G.DATA_DIRECTION.WRITE;

            baCombinedMsg[2] = (byte)uiBootControl;
            baCombinedMsg[3] = (byte)(uiPacketNumber >> 8);
            baCombinedMsg[4] = (byte)(uiPacketNumber & 0xFF);

            for (int i = 0; i < baPacketData.Length; i++)
                baCombinedMsg[5 + i] = baPacketData[i];

            baCombinedMsg[5 + baPacketData.Length] = (byte)Protocol_TCP3500_1024G.CRC8(baCombinedMsg, baCombinedMsg.Length - 1);

            // Always queued as waiting for a reply, so each packet is held until a frame arrives
            // or the 20 ms wait times out before the next one is sent.
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baCombinedMsg, 1), true);
            return (true);
        }


        /// <summary>
        /// bChannelID indexes saChannels directly and must be a valid index. Only the channel code
        /// and READ are filled; the remaining read-argument bytes stay zero.
        /// </summary>
        public static UInt16[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, UInt16 uiData)
        {
            byte[] baCombinedMsg = new byte[Protocol_TCP3500_1024G.saChannels[(int)bChannelID].bReadArgsLengthInBytes + 2];

            baCombinedMsg[0] = Protocol_TCP3500_1024G.saChannels[(int)bChannelID].bChannel_code;
            baCombinedMsg[1] = (byte)Protocol_TCP3500_1024G.DATA_DIRECTION.READ;

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baCombinedMsg, (int)Protocol_TCP3500_1024G.CTRL_RESPONSE_REQUEST.REQUEST_RESPONSE), true);

            return null;
        }

        /// <summary>
        /// Copies exactly the channel's write-args length from bData, so bData must be at least
        /// that long. The caller's bResponseRequest goes into the frame, but the queued message
        /// always waits for a reply.
        /// </summary>
        public static UInt16[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            byte[] baCombinedMsg = new byte[Protocol_TCP3500_1024G.saChannels[(int)bChannelID].bWriteArgsLengthInBytes + 2];

            baCombinedMsg[0] = Protocol_TCP3500_1024G.saChannels[(int)bChannelID].bChannel_code;
            baCombinedMsg[1] = (byte)Protocol_TCP3500_1024G.DATA_DIRECTION.WRITE;

            if (Protocol_TCP3500_1024G.saChannels[(int)bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int i = 0; i < Protocol_TCP3500_1024G.saChannels[(int)bChannelID].bWriteArgsLengthInBytes; i++)
                    baCombinedMsg[2 + i] = bData[i];
            }
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baCombinedMsg, bResponseRequest), true);

            return null;
        }

        /// <summary>
        /// The array is sized with the customer channel's write-args length for both channels. With
        /// empty data, the channel code is left as 0.
        /// </summary>
        public static UInt16[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            byte[] baCombinedMsg = new byte[baEepromData.Length + Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.DEVICE_APP_CHANNELS.EEPROM_DATA_CUSTOMER].bWriteArgsLengthInBytes + 2];

            if (bCustomerOnly)
            {
                if (baEepromData.Length > 0)
                    baCombinedMsg[0] = Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.DEVICE_APP_CHANNELS.EEPROM_DATA_CUSTOMER].bChannel_code;
            }
            else
            {
                if (baEepromData.Length > 0)
                    baCombinedMsg[0] = Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.DEVICE_APP_CHANNELS.EEPROM_DATA_SYSTEM].bChannel_code;
            }

            baCombinedMsg[1] = (byte)Protocol_TCP3500_1024G.DATA_DIRECTION.WRITE;
            // bDataPointer is a byte, so the high address byte is always 0 and the pointer fits in
            // byte 3.
            baCombinedMsg[2] = (byte)(bDataPointer >> 8);
            baCombinedMsg[3] = (byte)(bDataPointer & 0xFF);

            for (int i = 0; i < baEepromData.Length; i++)
            {
                baCombinedMsg[4 + i] = (byte)(baEepromData[i]);
            }
            // The frame requests no response but is queued as waiting, so the writer holds further
            // sends until a frame arrives or the timeout expires.
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baCombinedMsg, (int)Protocol_TCP3500_1024G.CTRL_RESPONSE_REQUEST.NO_RESPONSE), true);

            return null;
        }

        /// <summary>
        /// Layout is channel code, READ, a two-byte address (high byte always 0), and the low byte
        /// of uiLength as the count to read.
        /// </summary>
        public static UInt16[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, bool bCustomerOnly)
        {
            byte[] baCombinedMsg = new byte[Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.DEVICE_APP_CHANNELS.EEPROM_DATA_CUSTOMER].bReadArgsLengthInBytes + 2];

            if (bCustomerOnly)
            {
                baCombinedMsg[0] = Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.DEVICE_APP_CHANNELS.EEPROM_DATA_CUSTOMER].bChannel_code;
            }
            else
            {
                baCombinedMsg[0] = Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.DEVICE_APP_CHANNELS.EEPROM_DATA_SYSTEM].bChannel_code;
            }

            baCombinedMsg[1] = (byte)Protocol_TCP3500_1024G.DATA_DIRECTION.READ;
            baCombinedMsg[2] = (byte)(bDataPointer >> 8);
            baCombinedMsg[3] = (byte)(bDataPointer & 0xFF);
            baCombinedMsg[4] = (byte)uiLength;
            
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baCombinedMsg, (int)Protocol_TCP3500_1024G.CTRL_RESPONSE_REQUEST.REQUEST_RESPONSE), true);
            
            return null;
        }
                
        /// <summary>
        /// One pointer byte follows the READ marker.
        /// </summary>
        public static UInt16[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {
            byte[] baCombinedMsg = new byte[Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.DEVICE_APP_CHANNELS.CALIBRATION_DATA].bReadArgsLengthInBytes + 2];

            baCombinedMsg[0] = Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.DEVICE_APP_CHANNELS.CALIBRATION_DATA].bChannel_code;
            baCombinedMsg[1] = (byte)Protocol_TCP3500_1024G.DATA_DIRECTION.READ;
            baCombinedMsg[2] = bCalibPointer;  //as Read

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baCombinedMsg, (int)Protocol_TCP3500_1024G.CTRL_RESPONSE_REQUEST.REQUEST_RESPONSE), true);

            return null;
        }

        /// <summary>
        /// Layout is channel code, WRITE, pointer, then the value big-endian. Like the EEPROM
        /// write, it asks for no response but is queued as waiting.
        /// </summary>
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {
            byte[] baCombinedMsg = new byte[Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.DEVICE_APP_CHANNELS.CALIBRATION_DATA].bWriteArgsLengthInBytes + 2];

            baCombinedMsg[0] = Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.DEVICE_APP_CHANNELS.CALIBRATION_DATA].bChannel_code;
            baCombinedMsg[1] = (byte)Protocol_TCP3500_1024G.DATA_DIRECTION.WRITE;          //Write calibration mode message

            baCombinedMsg[2] = bCalibPointer;
            baCombinedMsg[3] = (byte)(uiData >> 8);
            baCombinedMsg[4] = (byte)(uiData & 0xFF);
            
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baCombinedMsg, (int)Protocol_TCP3500_1024G.CTRL_RESPONSE_REQUEST.NO_RESPONSE), true);

            return (true);
        }
//******* Application message transmitting functions end*******


//******* Application message Rx functions *******
        public static UInt16 RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // bCtrlStatus is set before the length test, so callers get the status even from a
            // short reply.
            UInt16 uiMonitorCh = 0xFFFF;
            bCtrlStatus = baRxMsgData[(int)Protocol_TCP3500_1024G.RX_MSG_ORDER.CTRL_OR_STATUS_BYTE];

            // Short replies (10 bytes or less) return 0xFFFF. Otherwise the value is big-endian in
            // bytes 8 and 9. For example, 0x01, 0x2C gives 300.
            if (baRxMsgData[1] > 10)
                uiMonitorCh = (UInt16)(((((UInt16)baRxMsgData[9]) & 0x00FF) + ((baRxMsgData[8]) << 8)));
            else
                uiMonitorCh = (UInt16)0xFFFF;

            return uiMonitorCh;
        }

        /// <summary>
        /// Formats bytes 8 to 13 as two-digit fields: 1,2,3,4,5,6 gives "01.02.03-04.05.06". The
        /// status is read from fixed index 7. There is no length test, so the array must hold at
        /// least 14 bytes.
        /// </summary>
        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            string sRxHwSwVal = ((baRxMsgData[8] & 0xFF).ToString("00")) + "." + ((baRxMsgData[9] & 0xFF).ToString("00")) + "." + ((baRxMsgData[10] & 0xFF).ToString("00")) + "-" + ((baRxMsgData[11] & 0xFF).ToString("00")) + "." + ((baRxMsgData[12] & 0xFF).ToString("00")) + "." + ((baRxMsgData[13] & 0xFF).ToString("00"));

            bCtrlStatus = baRxMsgData[7];

            return sRxHwSwVal;
        }

        /// <summary>
        /// Reads four big-endian words from bytes 8 to 15, so the array needs at least 16 bytes.
        /// </summary>
        public static UInt16[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            UInt16[] uiMonitorCh = new UInt16[4];
            bCtrlStatus = baRxMsgData[7];

            uiMonitorCh[0] = (UInt16)(((((UInt16)baRxMsgData[9]) & 0x00FF) + ((baRxMsgData[8]) << 8)));
            uiMonitorCh[1] = (UInt16)(((((UInt16)baRxMsgData[11]) & 0x00FF) + ((baRxMsgData[10]) << 8)));
            uiMonitorCh[2] = (UInt16)(((((UInt16)baRxMsgData[13]) & 0x00FF) + ((baRxMsgData[12]) << 8)));
            uiMonitorCh[3] = (UInt16)(((((UInt16)baRxMsgData[15]) & 0x00FF) + ((baRxMsgData[14]) << 8)));
            
            return uiMonitorCh;
        }

        /// <summary>
        /// With S as the CTRL_OR_STATUS_BYTE index, the frame holds status at S, a two-byte
        /// address, the data from S+3, and one trailing byte. A 20-byte frame yields 20 - S - 4
        /// data bytes. Frames shorter than 11 bytes give null and address 0.
        /// </summary>
        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out UInt16 bEepromAddress)
        {
            byte[] baRxEepromData = null;
            bCtrlStatus = baRxMsgData[(int)Protocol_TCP3500_1024G.RX_MSG_ORDER.CTRL_OR_STATUS_BYTE];
            if (baRxMsgData.Length >= 11)
            {
                baRxEepromData = new byte[baRxMsgData.Length - ((int)Protocol_TCP3500_1024G.RX_MSG_ORDER.CTRL_OR_STATUS_BYTE + 1) - 2 - 1];
                bEepromAddress = (UInt16)(baRxMsgData[(int)Protocol_TCP3500_1024G.RX_MSG_ORDER.DATAWORD_MSB] << 8 | (((UInt16)baRxMsgData[(int)Protocol_TCP3500_1024G.RX_MSG_ORDER.DATAWORD_LSB]) & 0x00FF));
                Array.Copy(baRxMsgData, ((int)Protocol_TCP3500_1024G.RX_MSG_ORDER.CTRL_OR_STATUS_BYTE + 3), baRxEepromData, 0, baRxEepromData.Length);
            }
            else
                bEepromAddress = 0;
            
            return baRxEepromData;
        }

        /// <summary>
        /// The calibration pointer sits right after the status byte and shifts the data word one
        /// place later than DATAWORD_MSB and DATAWORD_LSB. That is why both indices get +1.
        /// </summary>
        public static UInt16 RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            UInt16 uiMonitorCh = 0xFFFF;
            bCalibrPointer = 0;
            
            bCtrlStatus = baRxMsgData[(int)Protocol_TCP3500_1024G.RX_MSG_ORDER.CTRL_OR_STATUS_BYTE];
            bCalibrPointer = (byte)(((UInt16)baRxMsgData[((int)Protocol_TCP3500_1024G.RX_MSG_ORDER.CTRL_OR_STATUS_BYTE + 1)]) & 0x00FF); //get calibr. pointer back

            // A length byte of 11 or less means there is no data word, and 0xFFFF is returned.
            if (baRxMsgData[1] > 11) 
                uiMonitorCh = (UInt16)(((((UInt16)baRxMsgData[((int)Protocol_TCP3500_1024G.RX_MSG_ORDER.DATAWORD_LSB + 1)]) & 0x00FF) + ((baRxMsgData[(int)Protocol_TCP3500_1024G.RX_MSG_ORDER.DATAWORD_MSB + 1]) << 8)));
            else
                uiMonitorCh = 0xFFFF;

            return uiMonitorCh;
        }

//******* Application message Rx functions end*******

        //******** message handling functions *******/

        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // Copies the data so the caller may reuse its array. Head equal to tail means the
            // queue is empty; a full queue refuses the message.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                return false;
            // Each enqueue allocates a new array, so the slot never shares storage with the caller
            // or an earlier message.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];

            for (int i = 0; i < baTxMessageData.Length; i++)
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];

            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;
            
            // The head moves only after the slot is filled, so the writer thread's head != tail
            // test cannot pick up a half-written entry.
            bTxMessageBufHead++;
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE) bTxMessageBufHead = 0;
            
            return (true);
        }
        
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            // Same ring logic as SendMessage, on the second-port queue; returns false when 39
            // messages are already waiting.
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
                return false;
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];

            for (int i = 0; i < baTxMessageData.Length; i++)
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];

            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;

            bTxMessageBufHead2ndCOM++;
            if (bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE) bTxMessageBufHead2ndCOM = 0;

            return (true);
        }
        
                
        public static void ResetTxBuffer()
        {
        }

        /// <summary>
        /// The frame is the header at the MSG_ORDER positions, the payload from MSG_DATA0, and one
        /// trailing checksum byte. The length byte is COMMON plus the payload length.
        /// </summary>
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            byte[] baTxMsg;
            UInt16 uiCRC = 0x00;

            baTxMsg = new byte[(int)(bTxdata.Length + (byte)Protocol_TCP3500_1024G.MSG_ORDER.MSG_DATA0 + 1)];
            baTxMsg[(int)Protocol_TCP3500_1024G.MSG_ORDER.SYNCBYTE] = (byte)Protocol_TCP3500_1024G.MSG_CODE.TX_SYNC_BYTE;
            baTxMsg[(int)Protocol_TCP3500_1024G.MSG_ORDER.LENGTH] = (byte)(Protocol_TCP3500_1024G.STANDARD_MESSAGE_LENGTHS.COMMON + (byte)bTxdata.Length);
            baTxMsg[(int)Protocol_TCP3500_1024G.MSG_ORDER.RECEIVERADDRESS] = bReceiverAddr;
            baTxMsg[(int)Protocol_TCP3500_1024G.MSG_ORDER.SENDERADDRESS] = (byte)Protocol_TCP3500_1024G.SenderAddress;
            baTxMsg[(int)Protocol_TCP3500_1024G.MSG_ORDER.REQUESTREPLY] = (byte)bReplyRequest;
            baTxMsg[(int)Protocol_TCP3500_1024G.MSG_ORDER.NEXT_ADDRESS] = 1;

            // copy data bytes
            for (int i = 0; i < bTxdata.Length; i++)
                baTxMsg[(int)Protocol_TCP3500_1024G.MSG_ORDER.MSG_DATA0 + i] = bTxdata[i];

            // The checksum is the low byte of the sum of all earlier bytes: a sum of 0x01A3 gives
            // 0xA3. A wrap of the 16-bit sum leaves that low byte unchanged.
            for (int i = 0; i < (baTxMsg.Length - 1); i++)
                uiCRC += baTxMsg[i];
            baTxMsg[baTxMsg.Length - 1] = (byte)(uiCRC & 0xFF);

            return baTxMsg;
        }
                

        /// <summary>
        /// Loop for the writer thread. Each pass may send one main-port message and one second-port
        /// message, but only when no reply is awaited and the timeout timer is idle.
        /// </summary>
        public static void SendTxData()
        {
            // Cleared at start so the first pass is not blocked by a wait left from an earlier
            // run.
            bRxEnable = false;

            while (bWriteThreadEnable && Thread.CurrentThread == writeThread)
            {
                // A timeout that ends while still waiting drops the wait, so sending resumes on
                // the next pass without any reply.
                if (bMsgReplyTimeOuted && bRxEnable)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }

                if (!bRxEnable && !tmrMsgReplyTimeOut.IsEnabled)
                {
                    if (bTxMessageBufHead != bTxMessageBufTail)
                    {
                        
                        if (saTxMessageBuf[bTxMessageBufTail].bWaitReply)
                        {
                            // A 20 ms limit over 10 ms ticks gives a limit of 2, and the tick
                            // handler stops on the third tick, about 30 ms. bRxEnable is set
                            // before Write, so a very fast reply that clears it cannot be
                            // overwritten afterward.
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 20); //in ms
                            bRxEnable = true;//start waiting for any response                            
                        }

						// Each sent frame is logged through the Utility at DevList index 0, with
						// the top bit of the receiver address masked off.
						SerialCom_TCP3500_1024G.COMport.Write(saTxMessageBuf[bTxMessageBufTail].baTxMessage.Length, saTxMessageBuf[bTxMessageBufTail].baTxMessage);
                        ((JalraRen.TCP3500_1024G.Utility)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[bTxMessageBufTail].baTxMessage[(int)Protocol_TCP3500_1024G.MSG_ORDER.RECEIVERADDRESS] & 0x7F), saTxMessageBuf[bTxMessageBufTail].baTxMessage);
                        
                        bTxMessageBufTail++;
                        if (bTxMessageBufTail == TX_MSG_BUF_SIZE) bTxMessageBufTail = 0;
                    }

                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {   
						SerialCom_TCP3500_1024G.COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);
                        
                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                            bTxMessageBufTail2ndCOM = 0;
                    }

                    // The extra 8 ms after any send opportunity spaces frames even when no reply
                    // is awaited.
                    Thread.Sleep(8); // to give time to receive reply to previous send
                }
                
                Thread.Sleep(2);//keep very small, since this is for handling the sends
            }
        }

        /// <summary>
        /// Loop for the reader thread. It drains every byte now in the main port's FIFO through the
        /// frame parser, then sleeps 1 ms when the FIFO is empty.
        /// </summary>
        public static void ReadRxData()
        {
            byte bRxdByte;
            Protocol_TCP3500_1024G.RxMessage rxEvent;
                  
            while (bReadThreadEnable && Thread.CurrentThread == readThread)
            {
                while (SerialCom_TCP3500_1024G.COMport.GetFifoByte(out bRxdByte))
                {
                    if (Protocol_TCP3500_1024G.RxedMessageFrame(bRxdByte, out rxEvent))
                    {
                        // Any complete frame ends the wait and stops the timer, whichever device
                        // sent it. The 500 is ignored because the call disables the timer.
                        bRxEnable = false;
                        MsgReplyTimeout(false,500);

                        RxMessageBuf[bRxMessageBufHead] = rxEvent;
                        bRxMessageBufHead++; //buf head always +1 and wraps if needed
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE) bRxMessageBufHead = 0;
                        
                        // Called once per stored frame, and it consumes one frame, so the tail
                        // catches up with the head after each store.
                        SortRxedMessagesByAddress();
                    }
                }

                Thread.Sleep(1);
            }

        }//threadprocedure terminates and the thread object is destroyed

        /// <summary>
        /// Delivers the oldest unprocessed frame. Devices with broadcast or search enabled get
        /// every frame, and the rest get only frames whose sender matches their address. Every
        /// entry from index 1 must be a Device_TCP3500_1024G or the cast throws.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte bRxType=0;
            byte[] baData = null;

            if (bRxMessageBufHead != bRxMessageBufTail)
            {//there are unprocessed messages
                baData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                
                bRxType = 1;

                for (int i=1;i<DeviceManager.DevList.Count;i++)
                {//device at index 0 is always utility
                    if (((Device_TCP3500_1024G)DeviceManager.DevList[i]).bBroadCastEnabled || ((Device_TCP3500_1024G)DeviceManager.DevList[i]).bSearchEnabled)
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bRxType, baData);//add to all devices
                    else if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr)
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bRxType, baData);//add to receiver
                }
                ((JalraRen.TCP3500_1024G.Utility)DeviceManager.DevList[0]).AddMessage(true,RxMessageBuf[bRxMessageBufTail].bSenderAddress, baData);

                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                    bRxMessageBufTail = 0;
            }
        }

        /// <summary>
        /// Enabling converts milliseconds into ticks using the interval's millisecond component, 20
        /// / 10 = 2, and resets the count and timed-out flag. Disabling has an effect only while
        /// the timer is running.
        /// </summary>
        private static void MsgReplyTimeout(bool enable,ushort uiTimeOut1Ms)
        {
            if (enable)
            {
                uiMsgReplyTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else
            {
                if (tmrMsgReplyTimeOut.IsEnabled)
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;
                }
            }
        }

        /// <summary>
        /// Runs on the application's dispatcher thread, not the writer thread. It stops the timer
        /// and raises the flag once the count exceeds the limit, so limit + 1 ticks pass.
        /// </summary>
        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {   
            uiMsgReplyTimeOutTickCnt++;
            
            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut) //this should come eventually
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
        /// True only when no reply is awaited, the timer is idle and the main-port queue is empty.
        /// The second-port queue is not part of the test.
        /// </summary>
        public static bool NoMoreMessagesExpected()
        {
            if (!tmrMsgReplyTimeOut.IsEnabled && !bRxEnable && bTxMessageBufTail == bTxMessageBufHead)
                return true;
            else
                return false;
        }
    }    
}
