/*
 * Builds command frames for devices on a serial line, queues them for a write thread and routes
 * frames that a read thread receives. Callers use the TxMsg_ methods, which put a payload in the
 * common frame through CreateCompleteTxMessage and push the result into a ring that SendTxData
 * drains. When a queued message wants a reply, SendTxData sends nothing more until ReadRxData
 * completes a frame or the dispatcher-timer timeout runs out. Received frames go into a second
 * ring and are handed to DeviceManager.DevList entries by sender address, with entry 0 logging all
 * traffic. The RxMsg_ methods decode fields from a received frame, and EnableSerialCom is the only
 * place where the threads are started.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace JalraRen.TCP3500_1024G
{
    public static class SerialCom_TCP3500_1024G
    {
        /// <summary>
        /// Each worker loop keeps running only while it is still the thread stored here, so
        /// replacing these fields retires the old loops.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;

        public static byte[] baDeviceAddressList; //valid addresses from the search, only on the first used port

        //Constants definitions
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;
        /// <summary>
        /// Stored with each queued message: a true value makes SendTxData start the reply timeout
        /// and hold later sends until a frame arrives or the timeout runs out.
        /// </summary>
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;
        /// <summary>
        /// Ring of complete received frames; ReadRxData writes at the head and
        /// SortRxedMessagesByAddress consumes at the tail, both from the read thread.
        /// </summary>
        public static Protocol_TCP3500_1024G.RxMessage[] RxMessageBuf = new Protocol_TCP3500_1024G.RxMessage[RX_MSG_BUF_SIZE]; //Message buffer for RxedMessages
        public static Protocol_TCP3500_1024G.TxMessage[] saTxMessageBuf = new Protocol_TCP3500_1024G.TxMessage[TX_MSG_BUF_SIZE]; //Structured message buffer
        /// <summary>
        /// Equal head and tail mean the receive ring is empty; both wrap to 0 at RX_MSG_BUF_SIZE.
        /// </summary>
        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;
        /// <summary>
        /// The head is advanced by SendMessage and the tail by SendTxData or ResetTxBuffer; equal
        /// values mean nothing is waiting to be sent.
        /// </summary>
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Guards only tail updates, so that a reset and the write thread's advance of the tail do
        /// not overwrite each other.
        /// </summary>
        private static readonly object oTxTailLock = new object();

        /// <summary>
        /// Separate ring for the second port, filled by SendMessage2ndCOM and drained one entry per
        /// pass by SendTxData with no reply handling.
        /// </summary>
        public static Protocol_TCP3500_1024G.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TCP3500_1024G.TxMessage[TX_MSG_BUF_SIZE]; //Structured message buffer
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;

        public static bool _bLockThread = true;

        /// <summary>
        /// True while the write thread waits for a reply; SendTxData sets it before writing and
        /// ReadRxData or an expired timeout clears it.
        /// </summary>
        public static bool bRxEnable = false;

        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;

        private static winMainWindow _winMain;
        /// <summary>
        /// Ticks every 10 ms on the application dispatcher, so its handler runs on the UI thread;
        /// the static initializer therefore needs a running WPF Application.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 10), DispatcherPriority.Normal, tmrMsgReplyTimeOut_Tick, System.Windows.Application.Current.Dispatcher);
        public static DispatcherTimer tmrSerial = new DispatcherTimer();
        /// <summary>
        /// Set by the tick handler when the tick count passes the limit, and consumed by SendTxData
        /// to end the wait for a reply.
        /// </summary>
        private static bool bMsgReplyTimeOuted = false;
        private static ushort uiMsgReplyTimeOutTickCnt = 0;
        private static ushort uiMsgReplyTimeOut = 0;

        //Private fields
        private static bool _bSerialComEnabled = false;

        //Public Properties
        public static bool bReadThreadEnable { get { return _bReadThreadEnable; } set { _bReadThreadEnable = value; } }
        public static bool bWriteThreadEnable { get { return _bWriteThreadEnable; } set { _bWriteThreadEnable = value; } }
        public static bool bSerialComEnabled { get { return _bSerialComEnabled; } set { _bSerialComEnabled = value; } }
        public static winMainWindow winMain { get { return _winMain; } set { _winMain = value; } }

        /// <summary>
        /// Enabling makes and starts fresh threads only when currently disabled; disabling only
        /// clears flags, and a call that changes nothing still returns true.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            if (bEnable && (!bSerialComEnabled))
            {
                readThread = new Thread(ReadRxData);
                writeThread = new Thread(SendTxData);

                bReadThreadEnable = true;
                // Fresh Thread objects are Unstarted, so both start here. Disabling only clears
                // the loop flags. A later enable makes new threads; the old loops end because
                // they are no longer the current threads.
                if (readThread.ThreadState != ThreadState.Stopped) readThread.Start();
                bWriteThreadEnable = true;
                if (writeThread.ThreadState != ThreadState.Stopped) writeThread.Start();

                // Priorities are raised after Start, while the threads are already running.
                writeThread.Priority = ThreadPriority.Highest;
                readThread.Priority = ThreadPriority.Highest;

                bSerialComEnabled = true;
                return true;
            }
            else if (!bEnable && bSerialComEnabled)
            {
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;
                return true;
            }
            else return true;
        }

        /// <summary>
        /// Sets a device's output voltage either as a framed message on the main port or as a short
        /// CRC-checked packet on the second port.
        /// </summary>
        public static void TxMsg_SetOutputVoltage(byte bDevAddr, ushort uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            ushort uiCtrl;
            // Control bits: bit 2 output enabled, bit 0 clear errors, bit 4 save to EEPROM;
            // enabled with save gives 0x0014.
            if (bOutEnabled) uiCtrl = (ushort)(1 << 2); else uiCtrl = 0;
            if (bClearErrors) uiCtrl |= (1 << 0);
            if (bSaveToEeprom) uiCtrl |= (1 << 4);
            if (!bSendOver2ndCOM)
            {
                byte[] baTxMessageData = new byte[0];
                // Bytes 0 to 5 are written, so channel 3 needs at least four write-argument bytes;
                // the voltage and control word go big-endian, so 1200 (0x04B0) becomes 0x04, 0xB0.
                byte[] baPayload = new byte[Protocol_TCP3500_1024G.saChannels[3].bWriteArgsLengthInBytes + 2];
                baPayload[0] = Protocol_TCP3500_1024G.saChannels[3].bChannel_code;
                baPayload[1] = 1 << 7; //Always use Replay
                baPayload[2] = (byte)(uiVoltage >> 8);
                baPayload[3] = (byte)(uiVoltage & 0xFF);
                baPayload[4] = (byte)(uiCtrl >> 8);
                baPayload[5] = (byte)(uiCtrl & 0xFF);
                // The frame's reply-request byte is 1, yet it is queued with NO_REPLY, so the
                // write thread does not hold later sends for this reply.
                baTxMessageData = CreateCompleteTxMessage(bDevAddr, baPayload, 1);
                SendMessage(baTxMessageData, NO_REPLY);
            }
            else
            {
                // The second port gets no frame header: channel code, big-endian voltage, the low
                // byte of the control word, then a CRC8.
                byte[] baPayload = new byte[5];
                baPayload[0] = Protocol_TCP3500_1024G.saChannels[3].bChannel_code;
                baPayload[1] = (byte)(uiVoltage >> 8);
                baPayload[2] = (byte)(uiVoltage & 0xFF);
                baPayload[3] = (byte)(uiCtrl & 0xFF);
                // The CRC covers the first four bytes, the count passed being the array length
                // minus the CRC slot.
                baPayload[4] = (byte)Protocol_TCP3500_1024G.CRC8(baPayload, baPayload.Length - 1);
                SendMessage2ndCOM(baPayload, NO_REPLY);
            }
        }

        /// <summary>
        /// Same payload as the main-port path of TxMsg_SetOutputVoltage, but the frame's
        /// reply-request byte is 0.
        /// </summary>
        public static void TxMsg_SetOutputVoltageGlobal(byte bDevAddr, ushort uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSaveToEeprom)
        {
            ushort uiCtrl;
            if (bOutEnabled) uiCtrl = (ushort)(1 << 2); else uiCtrl = 0;
            if (bClearErrors) uiCtrl |= (1 << 0);
            if (bSaveToEeprom) uiCtrl |= (1 << 4);
            byte[] baTxMessageData = new byte[0];
            byte[] baPayload = new byte[Protocol_TCP3500_1024G.saChannels[3].bWriteArgsLengthInBytes + 2];
            baPayload[0] = Protocol_TCP3500_1024G.saChannels[3].bChannel_code;
            baPayload[1] = 1 << 7; //Always use Replay
            baPayload[2] = (byte)(uiVoltage >> 8);
            baPayload[3] = (byte)(uiVoltage & 0xFF);
            baPayload[4] = (byte)(uiCtrl >> 8);
            baPayload[5] = (byte)(uiCtrl & 0xFF);
            baTxMessageData = CreateCompleteTxMessage(bDevAddr, baPayload, 0);
            SendMessage(baTxMessageData, NO_REPLY);
        }

        /// <summary>
        /// Writes a 16-bit word to channel 24; the value 0xFFFF is sent as zero. The method always
        /// returns null, and any reply is taken in by the read thread.
        /// </summary>
        public static ushort[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, ushort uiData)
        {
            byte[] baMsg = new byte[Protocol_TCP3500_1024G.saChannels[24].bWriteArgsLengthInBytes];
            byte[] baTxMessageData = new byte[0];
            baMsg[0] = Protocol_TCP3500_1024G.saChannels[24].bChannel_code;
            baMsg[1] = 1 << 7; //Always use Replay
            // Bytes 2 and 3 are written, so channel 24 needs at least four write-argument bytes.
            if (uiData != 0xFFFF)
             {
            baMsg[2] = (byte)((uiData & 0xFF00) >> 8);
            baMsg[3] = (byte)(uiData & 0xFF);
             }
             else
            {
            baMsg[2] = 0;
            baMsg[3] = 0;
            }
           baTxMessageData = CreateCompleteTxMessage(bReceiverAddress, baMsg, 1);
           SendMessage(baTxMessageData, WAIT_REPLY);
           return null;
        }
        
        
        /// <summary>
        /// Sends one bootloader packet on channel 26: control byte, big-endian packet number, the
        /// packet bytes, then a CRC8 over everything before it.
        /// </summary>
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // Bytes 0 to 4 hold the fixed fields, so the CRC index 5 + packet length is the last
            // slot when the channel's write-argument length is 5.
            byte[] baMsg = new byte[Protocol_TCP3500_1024G.saChannels[26].bWriteArgsLengthInBytes + baPacketData.Length + 1];
            byte[] baTxMessageData = new byte[0];
            baMsg[0] = Protocol_TCP3500_1024G.saChannels[26].bChannel_code;
            baMsg[1] = 1 << 7; //Always use Replay
            // Only the low byte of the boot control word is sent.
            baMsg[2] = (byte)uiBootControl;
            baMsg[3] = (byte)((uiPacketNumber & 0xFF00) >> 8);
            baMsg[4] = (byte)(uiPacketNumber & 0xFF);
            for (int ii = 0; ii < baPacketData.Length; ii++)
            {
                baMsg[(5 + ii)] = baPacketData[ii];
            }
            baMsg[(5 + baPacketData.Length)] = (byte)Protocol_TCP3500_1024G.CRC8(baMsg, baMsg.Length - 1);
            baTxMessageData = CreateCompleteTxMessage(bReceiverAddress, baMsg, 1);
            // The message is always queued with WAIT_REPLY, whatever bWaitReply holds.
            SendMessage(baTxMessageData, WAIT_REPLY);
            return true;
        }

        /// <summary>
        /// Requests a channel's value; the flag byte is 0 and the rest of the read arguments stay
        /// zero.
        /// </summary>
        public static ushort[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData)
        {
            byte[] baMsg = new byte[Protocol_TCP3500_1024G.saChannels[bChannelID].bReadArgsLengthInBytes + 2];
            byte[] baTxMessageData = new byte[0];
            baMsg[0] = Protocol_TCP3500_1024G.saChannels[bChannelID].bChannel_code;
            baMsg[1] = 0;
            baTxMessageData = CreateCompleteTxMessage(bReceiverAddress, baMsg, 1);
            SendMessage(baTxMessageData, WAIT_REPLY);
            return null;
        }

        /// <summary>
        /// Writes a channel from bData, which needs at least as many bytes as the channel's
        /// write-argument length; the reply-request byte is passed straight through to the frame.
        /// </summary>
        public static ushort[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            byte[] baMsg = new byte[Protocol_TCP3500_1024G.saChannels[bChannelID].bWriteArgsLengthInBytes + 2];
            byte[] baTxMessageData = new byte[0];
            baMsg[0] = Protocol_TCP3500_1024G.saChannels[bChannelID].bChannel_code;
            baMsg[1] = 1 << 7; //Always use Replay
            //Copy data
            if (Protocol_TCP3500_1024G.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int c = 0; c < Protocol_TCP3500_1024G.saChannels[bChannelID].bWriteArgsLengthInBytes; c++)
                {
                    baMsg[2 + c] = bData[c];
                }
            }

            baTxMessageData = CreateCompleteTxMessage(bReceiverAddress, baMsg, bResponseRequest);
            SendMessage(baTxMessageData, WAIT_REPLY);
            return null;
        }

        /// <summary>
        /// Writes EEPROM bytes on channel 22 when bCustomerOnly is set and channel 23 otherwise;
        /// with empty data byte 0 stays zero.
        /// </summary>
        public static ushort[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            byte[] baMsg = new byte[baEepromData.Length + Protocol_TCP3500_1024G.saChannels[22].bWriteArgsLengthInBytes + 2];
            byte[] baTxMessageData = new byte[0];
            if (bCustomerOnly)
            {
                if (baEepromData.Length > 0)
                {
                    baMsg[0] = Protocol_TCP3500_1024G.saChannels[22].bChannel_code;
                }
            }
            else
            {
                if (baEepromData.Length > 0)
                {
                    baMsg[0] = Protocol_TCP3500_1024G.saChannels[23].bChannel_code;
                }
            }

            baMsg[1] = 1 << 7; //Always use Replay
            baMsg[2] = (byte)((bDataPointer & 0xFF00) >> 8);
            baMsg[3] = (byte)(bDataPointer & 0x00FF);
            // Data starts at byte 4, after the channel code, the flag byte and the two pointer
            // bytes.
            for (int ii = 0; ii < baEepromData.Length; ii++)
            {
                baMsg[(4 + ii)] = baEepromData[ii];
            }
            // The frame's reply-request byte is 0, but the message is queued with WAIT_REPLY, so
            // later sends wait for a frame or the timeout.
            baTxMessageData = CreateCompleteTxMessage(bReceiverAddress, baMsg, 0);
            SendMessage(baTxMessageData, WAIT_REPLY);
            return null;
        }

        /// <summary>
        /// Asks for EEPROM data from channel 22 or 23; the array size always comes from channel
        /// 22's read-argument length.
        /// </summary>
        public static ushort[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, bool bCustomerOnly)
        {
            byte[] baMsg = new byte[Protocol_TCP3500_1024G.saChannels[22].bReadArgsLengthInBytes + 2];
            byte[] baTxMessageData = new byte[0];
            if (bCustomerOnly)
            {
                baMsg[0] = Protocol_TCP3500_1024G.saChannels[22].bChannel_code;
            }
            else
            {
                baMsg[0] = Protocol_TCP3500_1024G.saChannels[23].bChannel_code;
            }
            baMsg[1] = 0;
            baMsg[2] = (byte)((bDataPointer & 0xFF00) >> 8);
            baMsg[3] = (byte)(bDataPointer & 0x00FF);
            // Only the low byte of the length is sent, so 300 goes out as 44.
            baMsg[4] = (byte)uiLength;
            baTxMessageData = CreateCompleteTxMessage(bReceiverAddress, baMsg, 1);
            SendMessage(baTxMessageData, WAIT_REPLY);
            return null;
        }

        /// <summary>
        /// Asks for one calibration value; the pointer goes in byte 2 and the flag byte is 0.
        /// </summary>
        public static ushort[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] baMsg = new byte[Protocol_TCP3500_1024G.saChannels[25].bReadArgsLengthInBytes + 2];
            byte[] baTxMessageData = new byte[0];
            baMsg[0] = Protocol_TCP3500_1024G.saChannels[25].bChannel_code;
            baMsg[1] = 0;
            baMsg[2] = bCalibPointer;
            baTxMessageData = CreateCompleteTxMessage(bReceiverAddress, baMsg, 1);
            SendMessage(baTxMessageData, WAIT_REPLY);
            return null;
        }

        /// <summary>
        /// Writes one calibration value: pointer, then the value big-endian, with the frame's
        /// reply-request byte 0; the method always returns true.
        /// </summary>
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] baMsg = new byte[Protocol_TCP3500_1024G.saChannels[25].bWriteArgsLengthInBytes + 2];
            byte[] baTxMessageData = new byte[0];
            baMsg[0] = Protocol_TCP3500_1024G.saChannels[25].bChannel_code;
            baMsg[1] = 1 << 7; //Always use Replay
            baMsg[2] = bCalibPointer;
            baMsg[3] = (byte)((uiData & 0xFF00) >> 8);
            baMsg[4] = (byte)(uiData & 0x00FF);
            baTxMessageData = CreateCompleteTxMessage(bReceiverAddress, baMsg, 0); 
            SendMessage(baTxMessageData, WAIT_REPLY);
            return true;
        }

        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // In received frames, byte 7 is the status byte that follows the channel code at byte
            // 6.
            bCtrlStatus = baRxMsgData[7];
            // Byte 1 is the frame length. A frame of 10 bytes or less carries no value before the
            // checksum, and 0xFFFF marks that case. Otherwise bytes 8 and 9 form a big-endian
            // value. Byte 7 is read in every case, so a frame shorter than 8 bytes throws.
            if (baRxMsgData[1] > 10)
            {
                ushort uiRetVal = (ushort)((ushort)(baRxMsgData[9] & 0xFF) + (baRxMsgData[8] << 8));
                return uiRetVal;
            }
            else
            {
                return 0xFFFF;
            }
        }

        /// <summary>
        /// Formats bytes 8 to 13 as two-digit fields, so 1,2,3,4,5,6 gives "01.02.03-04.05.06"; a
        /// byte above 99 gives three digits, and a frame shorter than 14 bytes throws.
        /// </summary>
        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            string sText = (baRxMsgData[(0 + 8)] & 0xFF).ToString("00") + '.' +
                           (baRxMsgData[(0 + 9)] & 0xFF).ToString("00") + '.' +
                           (baRxMsgData[(0 + 10)] & 0xFF).ToString("00") + '-' +
                           (baRxMsgData[(0 + 11)] & 0xFF).ToString("00") + '.' +
                           (baRxMsgData[(0 + 12)] & 0xFF).ToString("00") + '.' +
                           (baRxMsgData[(0 + 13)] & 0xFF).ToString("00"); 
            bCtrlStatus = baRxMsgData[7];
            return sText;
        }
        /// <summary>
        /// Decodes four big-endian words from bytes 8 to 15; the frame needs at least 16 bytes.
        /// </summary>
        public static ushort[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            ushort[] uiRetVal = new ushort[4];
            bCtrlStatus = baRxMsgData[7];

            uiRetVal[0] = (ushort)((ushort)(baRxMsgData[9] & 0xFF) + (baRxMsgData[8] << 8));
            uiRetVal[1] = (ushort)((ushort)(baRxMsgData[11] & 0xFF) + (baRxMsgData[10] << 8));
            uiRetVal[2] = (ushort)((ushort)(baRxMsgData[13] & 0xFF) + (baRxMsgData[12] << 8));
            uiRetVal[3] = (ushort)((ushort)(baRxMsgData[15] & 0xFF) + (baRxMsgData[14] << 8));
            return uiRetVal;
        }

        /// <summary>
        /// The data length comes from the array length, not from byte 1: a 19-byte frame yields 19
        /// - 11 = 8 bytes copied from index 10.
        /// </summary>
        public static byte[] RxMsg_ReadEepromData (byte[] baRxMsgData, out byte bCtrlStatus,out ushort bEepromAddress)
        {
            byte[] baReturnValue = null;
            bCtrlStatus = baRxMsgData[7];
            // A frame shorter than 11 bytes returns null and address 0.
            if (!(baRxMsgData.Length < 11))
            {
                baReturnValue = new byte[baRxMsgData.Length - 8 - 2 - 1]; //Header - EepromStartAddress - CRC;
                bEepromAddress = (ushort) ((baRxMsgData[8] << 8) + (ushort)(baRxMsgData[9] & 0xFF));
                System.Array.Copy(baRxMsgData, 10, baReturnValue, 0, baReturnValue.Length);
            }
            else
            {
                bEepromAddress = 0;
            }
            return baReturnValue;
        }

        public static ushort RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus,out byte bCalibrPointer)
        {
            ushort uiReturnValue = 0;
            bCalibrPointer = 0;
            bCtrlStatus = baRxMsgData[7];
            bCalibrPointer = (byte) (baRxMsgData[8] & 0xFF);
            // The calibration frame carries the pointer at byte 8 and the value at bytes 9 and 10.
            // A frame of 11 bytes or less returns 0xFFFF.
            if (baRxMsgData[1] > 11)
            {
                // Big-endian value: byte 9 = 0x01 and byte 10 = 0x2C give 300.
                uiReturnValue = (ushort)((ushort)(baRxMsgData[10] & 0xFF) + (baRxMsgData[9] << 8));
                return uiReturnValue;
            }
            else
            {
                return 0xFFFF;
            }
        }

        /// <summary>
        /// The queue holds at most TX_MSG_BUF_SIZE - 1 unsent messages; when it is full the new
        /// message is not queued and false is returned. Head and tail are plain
        /// statics shared by the UI and the write thread.
        /// </summary>
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // One slot always stays empty so that head equal to tail means empty: with head 39 the
            // next head wraps to 0, and if the tail is 0 the ring is full.
            byte bNextHead = (byte)(bTxMessageBufHead + 1);
            if (bNextHead == TX_MSG_BUF_SIZE) bNextHead = 0;
            if (bNextHead == bTxMessageBufTail) return false;
            // The bytes are copied into a new array, so the caller may reuse its own array after
            // the call.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
            for (int ii = 0; ii < baTxMessageData.Length; ii++)
            { saTxMessageBuf[bTxMessageBufHead].baTxMessage[ii] = baTxMessageData[ii]; }
            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;
            bTxMessageBufHead++;
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
            { bTxMessageBufHead = 0; }
            return true;
        }

        /// <summary>
        /// The second port has its own ring with the same wrap at TX_MSG_BUF_SIZE and the same
        /// full check. Its entries are written without waiting for a reply.
        /// </summary>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            byte bNextHead = (byte)(bTxMessageBufHead2ndCOM + 1);
            if (bNextHead == TX_MSG_BUF_SIZE) bNextHead = 0;
            if (bNextHead == bTxMessageBufTail2ndCOM) return false;
            // Copied the same way as in SendMessage; the bWaitReply flag is stored but SendTxData
            // never reads it for this ring.
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];
            for (int ii = 0; ii < baTxMessageData.Length; ii++)
            { saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[ii] = baTxMessageData[ii]; }
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;
            bTxMessageBufHead2ndCOM++;
            if (bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE)
            { bTxMessageBufHead2ndCOM = 0; }
            return true;
        }

        /// <summary>
        /// Drops every message that is still queued by moving the tail onto the head; the write
        /// thread's locked check keeps a send already in progress from undoing this.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        /// <summary>
        /// Frames a payload: 0xFF, total length, receiver, sender, reply-request byte, result byte
        /// 1, the payload, then an 8-bit sum; a 6-byte payload gives a 13-byte frame with byte 1 =
        /// 13.
        /// </summary>
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            // Six header bytes plus one checksum byte surround the payload.
            byte[] bData = new byte[bTxdata.Length + 6 + 1];

            UInt16 sum = 0;
            //Fill header
            bData[0] = 0xFF;
            //Fill message length
            bData[1] = (byte)(7 + (byte)bTxdata.Length);
            //Fill receiver address
            bData[2] = bReceiverAddr;
            //Fill sender address
            bData[3] = Protocol_TCP3500_1024G.SenderAddress;
            //Fill returned message required flag
            bData[4] = bReplyRequest;
            //Fill Results
            bData[5] = 1; //Command processed; no errors
            //Copy Data
            for (int ii = 0; ii < bTxdata.Length; ii++)
            {
                bData[(6 + ii)] = bTxdata[ii];
            }
            //Calculate sum
            for (int ii = 0; ii < (bData.Length - 1); ii++)
            {
                // The sum covers every byte but the last; only its low byte is kept, so a sum of
                // 0x01A3 stores 0xA3, and a ushort wrap does not change the low byte.
                sum += bData[ii];
            }
            //Fill SUM
            bData[(bData.Length - 1)] = ((byte)(sum & 0xFF));

            return bData;
        }

        /// <summary>
        /// Write thread body: on each pass it sends at most one message from each ring, and only
        /// while no reply is awaited and the timeout timer is stopped.
        /// </summary>
        public static void SendTxData()
        {

            bRxEnable = false;
            while (bWriteThreadEnable && Thread.CurrentThread == writeThread)
            {


                // An expired timeout ends the wait for a reply, so the next queued message can go
                // out.
                if ((bMsgReplyTimeOuted) && (bRxEnable))
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }

                // Checking the timer as well as the flag keeps sending held until the UI-thread
                // tick handler has stopped it.
                if (!bRxEnable && !tmrMsgReplyTimeOut.IsEnabled)
                {
                    // The tail is read once so the whole send uses one slot even if ResetTxBuffer
                    // moves the tail meanwhile.
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        // The 20 ms timeout and the wait flag are set before the write, so a reply
                        // that arrives at once clears a flag that is already set rather than being
                        // overwritten by it.
                        if (saTxMessageBuf[bSentTail].bWaitReply)
                        { MsgReplyTimeout(TMR_TIMEOUT_EN, 20); bRxEnable = true; }
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);// send data out.
                        ((Utility)(object)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 0x7F), saTxMessageBuf[bSentTail].baTxMessage);
                        lock (oTxTailLock)
                        {
                            // The tail only moves on if it still equals the sent slot; if
                            // ResetTxBuffer moved it meanwhile, the reset stands.
                            if (bTxMessageBufTail == bSentTail)
                            {
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                            }
                        }

                    }

                    // The second port is served in the same pass, with no reply wait and no lock
                    // on its tail.
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);
                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                        { bTxMessageBufTail2ndCOM = 0; }
                    }
                    // After a pass that may have sent, the loop sleeps 8 ms plus the 2 ms below;
                    // while waiting for a reply it sleeps only the 2 ms.
                    Thread.Sleep(8);
                }
                Thread.Sleep(2);

            }
        }

        /// <summary>
        /// Read thread body: drains the port's FIFO one byte at a time into the frame parser and
        /// stores and dispatches each complete frame.
        /// </summary>
        public static void ReadRxData()
        {
            byte bSerData = 0;
            while (bReadThreadEnable && Thread.CurrentThread == readThread)
            {
                while (COMport.GetFifoByte(out bSerData))
                {
                    Protocol_TCP3500_1024G.RxMessage rxMessage;

                    if (Protocol_TCP3500_1024G.RxedMessageFrame(bSerData, out rxMessage))
                    {
                        // Any complete frame ends a pending wait, whichever device sent it, and
                        // stops the timeout timer.
                        bRxEnable = false;
                        // The timeout value is ignored when disabling.
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);
                        // The receive ring is not checked for room. It is drained by one
                        // message per received frame, right after that frame is stored.
                        RxMessageBuf[bRxMessageBufHead] = rxMessage;      // add message to buffer
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE) bRxMessageBufHead = 0;

                        SortRxedMessagesByAddress(); //add message to device message FIFO

                    }
                }

                Thread.Sleep(1);

            }


        }
        
        /// <summary>
        /// Hands the oldest stored frame to the matching devices, logs it through DevList entry 0
        /// as received, then advances the tail; with an empty ring it does nothing.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte bCheckBroadcast = 0; //Assume no broadcast
            byte[] baRxMsgData = null;
            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                baRxMsgData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                // The broadcast argument is always 1 whenever a frame is handed on.
                bCheckBroadcast = 1;
                // Entry 0 of DevList is the Utility logger and is skipped. Devices in broadcast or
                // search mode get every frame, and the others only get frames whose sender
                // address matches their own.
                for (int ii = 1; ii < DeviceManager.DevList.Count; ii++)
                {
                    if (((Device_TCP3500_1024G)(object)DeviceManager.DevList[ii]).bBroadCastEnabled || ((Device_TCP3500_1024G)(object)DeviceManager.DevList[ii]).bSearchEnabled)
                    {
                        DeviceManager.DevList[ii].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bCheckBroadcast, baRxMsgData);
                    }
                    //Search for a targeted Redirector  messages, device addresses  is also taking into the account                    
                    else
                    {
                        if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[ii].bDevAddr)
                        {
                            DeviceManager.DevList[ii].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bCheckBroadcast, baRxMsgData);
                        }

                    }
                }
                ((Utility)(object)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, baRxMsgData);
                // The tail wraps to 0 at RX_MSG_BUF_SIZE, matching the head in ReadRxData.
                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE) bRxMessageBufTail = 0;
            }
        }

        /// <summary>
        /// Arms or stops the reply timeout, which is counted in ticks of the 10 ms dispatcher
        /// timer.
        /// </summary>
        private static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable)
            {
                // Interval.Milliseconds is 10, so 20 ms gives a limit of 2 ticks; the timeout
                // fires on the third tick, about 30 ms after arming.
                uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else if (!enable)
            {
                // Disabling clears the expired flag only when the timer is still running; an
                // expiry that has already happened stays flagged for SendTxData.
                if (tmrMsgReplyTimeOut.IsEnabled)
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread each 10 ms; the counter is reset to 0 each time MsgReplyTimeout
        /// arms the timer.
        /// </summary>
        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {
            uiMsgReplyTimeOutTickCnt++;
            // The limit must be exceeded, so with a limit of 2 the third tick stops the timer and
            // sets the expired flag.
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

        /// <summary>
        /// True when no reply is awaited, the timeout timer is stopped and the main send ring is
        /// empty; the second port's ring is not considered.
        /// </summary>
        public static bool NoMoreMessagesExpected()
        {
            if (!tmrMsgReplyTimeOut.IsEnabled && !bRxEnable && (bTxMessageBufTail == bTxMessageBufHead))
            { return true; }
            else { return false; }
        }
    }
}
