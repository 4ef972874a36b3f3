/*
 * Queues command frames for devices on a serial link and matches their replies to device objects.
 * Callers build a payload with one of the TxMsg_ methods. CreateCompleteTxMessage wraps it in a
 * framed header with a checksum, and SendMessage puts it in a 40-slot ring. A writer thread drains
 * that ring one frame at a time, and a frame that expects a reply blocks further sends until it
 * arrives or a 10 ms dispatcher timer times out. A reader thread feeds port bytes to the protocol
 * parser, stores each complete frame in an RX ring and hands it to every matching device. A second
 * port has its own ring, filled with bare commands that the writer sends alongside.
 */
using System;
using System.Windows.Threading;
using System.Threading;
using System.Windows;



namespace JalraRen.TCP4000_H090
{
    //==========================================
    public static class SerialCom_TCP4000_H090
    {
        /// <summary>
        /// The read and write loops compare the current thread with these fields, so assigning a
        /// new thread here ends any older loop on its next pass.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;
        public static byte[] baDeviceAddressList;

        private static winMainWindow _winMain;
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;

        public static bool bReadThreadEnable { get { return _bReadThreadEnable; } set { _bReadThreadEnable = value; } }
        public static bool bWriteThreadEnable { get { return _bWriteThreadEnable; } set { _bWriteThreadEnable = value; } }

        /// <summary>
        /// Both rings keep one slot empty to tell full from empty, so each holds at most 39 pending
        /// entries.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;
        public static Protocol_TCP4000_H090.RxMessage[] RxMessageBuf = new Protocol_TCP4000_H090.RxMessage[RX_MSG_BUF_SIZE];
        public static Protocol_TCP4000_H090.TxMessage[] saTxMessageBuf = new Protocol_TCP4000_H090.TxMessage[TX_MSG_BUF_SIZE];
        /// <summary>
        /// Ring indices: head is where the next message is stored, tail is the oldest one not yet
        /// handled; equal values mean the ring is empty.
        /// </summary>
        public static byte bRxMessageBufTail = 0, bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0, bTxMessageBufHead = 0;
        /// <summary>
        /// Guards only the primary TX tail, shared between ResetTxBuffer and the writer thread.
        /// </summary>
        private static readonly object oTxBufLock = new object();
        public static Protocol_TCP4000_H090.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TCP4000_H090.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bTxMessageBufTail2ndCOM = 0, bTxMessageBufHead2ndCOM = 0;
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        public static bool _bLockThread = true;
        /// <summary>
        /// True while the writer is waiting for a reply to the last frame it sent; the reader
        /// clears it when any complete frame arrives.
        /// </summary>
        public static bool bRxEnable = false;
        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;

        /// <summary>
        /// Ticks every 10 ms on the application's UI dispatcher, so a WPF Application must exist
        /// when this class is first used; it counts reply-wait time for the writer thread.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 10), DispatcherPriority.Normal, tmrMsgReplyTimeOut_Tick, System.Windows.Application.Current.Dispatcher);
        public static DispatcherTimer tmrSerial = new DispatcherTimer();

        /// <summary>
        /// Set by the timer tick when the wait limit passes and consumed by the writer loop, which
        /// then stops waiting for the reply.
        /// </summary>
        private static bool bMsgReplyTimeOuted = false;
        private static ushort uiMsgReplyTimeOutTickCnt = 0;
        private static ushort uiMsgReplyTimeOut = 0;
        private static bool _bSerialComEnabled = false;
        public static bool bSerialComEnabled
        {
            get { return _bSerialComEnabled; }
            set { _bSerialComEnabled = value; }
        }

        public static winMainWindow winMain { get { return _winMain; } set { _winMain = value; } }

        /// <summary>
        /// Each enable creates fresh thread objects, so a new Thread is always Unstarted and both
        /// Start calls run. Priority is raised after Start. Calling with the state the class
        /// already has changes nothing, and every path returns true.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            //been disabled, so enable with threads
            if (bEnable == true && bSerialComEnabled == false)
            {
                readThread = new Thread(ReadRxData);
                writeThread = new Thread(SendTxData);
                //create threads for TX/RX, enable them
                bReadThreadEnable = true;
                if (readThread.ThreadState != ThreadState.Stopped)
                    readThread.Start();
                bWriteThreadEnable = true;
                if (writeThread.ThreadState != ThreadState.Stopped)
                    writeThread.Start();
                writeThread.Priority = ThreadPriority.Highest;
                readThread.Priority = ThreadPriority.Highest;
                bSerialComEnabled = true;
                return true;
            }
            //been enabled, so disable with thread finalization
            else if (bEnable == false && bSerialComEnabled == true)
            {
                
                // Disabling only clears the flags; the loops end on their next pass and are not
                // joined. A quick re-enable replaces the thread fields, so old loops end too.
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;
                return true;
            }

            return true;
        }

        public static void TxMsg_SetOutputVoltage(byte bDevAddr, double dVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            // Example: output enabled, clear errors and save all set gives 4 | 0x01 | 0x10 = 0x15.
            ushort v; // bit0-clear errors, bit1-disable output, bit2 - enable outp.
            if (bOutEnabled == true)  v = 4; else v = 0;
            if (bClearErrors == true) v |= 0x01;
            if (bSaveToEeprom) v |= 0x010;
            // Voltage is divided by ten and truncated to an integer, so 1234.5 is sent as 123
            // (0x007B), high byte first.
            ushort vv1 = (ushort)(dVoltage / 10.0);
            if (bSendOver2ndCOM == false)
            {
                byte[] baTx1 = new byte[0];
                // Payload is channel code, write marker 0x80, voltage word and flag word; the
                // indices up to 5 assume channel 3 declares at least four write-argument bytes.
                byte[] baChVal1 = new byte[Protocol_TCP4000_H090.saChannels[3].bWriteArgsLengthInBytes + 2];

                baChVal1[0] = Protocol_TCP4000_H090.saChannels[3].bChannel_code;
                baChVal1[1] = 0x80;
                baChVal1[2] = (byte)(vv1 >> 8);
                baChVal1[3] = (byte)(vv1 & 0xff);
                baChVal1[4] = (byte)(v >> 8);
                baChVal1[5] = (byte)(v & 0xff);

                baTx1 = CreateCompleteTxMessage(bDevAddr, baChVal1, 1);
                SendMessage(baTx1, false);
            }
            else
            {
                //same command over other com
                byte[] baCmd = new byte[5];
                baCmd[0] = Protocol_TCP4000_H090.saChannels[3].bChannel_code;
                baCmd[1] = (byte)(vv1 >> 8);
                baCmd[2] = (byte)(vv1 & 0xff);
                baCmd[3] = (byte)(v & 0xff);
                baCmd[4] = (byte)Protocol_TCP4000_H090.CRC8(baCmd, baCmd.Length - 1);
                SendMessage2ndCOM(baCmd, false);
            }

        }

        /// <summary>
        /// Builds the same frame as the primary-port path of TxMsg_SetOutputVoltage, but with a
        /// reply-request byte of 0 and no second-port option.
        /// </summary>
        public static void TxMsg_SetOutputVoltageGlobal(byte bDevAddr, double dVoltage, bool bOutEnabled, bool bClearErrors, bool bSaveToEeprom)
        {
            ushort v; // bit0-clear errors, bit1-disable output, bit2 - enable outp.
            if (bOutEnabled == true)  v = 4; else v = 0;
            if (bClearErrors == true) v |= 0x01;
            if (bSaveToEeprom) v |= 0x010;
            ushort vv1 = (ushort)(dVoltage / 10.0);
            byte[] baTx1 = new byte[0];
            byte[] baChVal1 = new byte[Protocol_TCP4000_H090.saChannels[3].bWriteArgsLengthInBytes + 2];

            baChVal1[0] = Protocol_TCP4000_H090.saChannels[3].bChannel_code;
            baChVal1[1] = 0x80;
            baChVal1[2] = (byte)(vv1 >> 8);
            baChVal1[3] = (byte)(vv1 & 0xff);
            baChVal1[4] = (byte)(v >> 8);
            baChVal1[5] = (byte)(v & 0xff);

            baTx1 = CreateCompleteTxMessage(bDevAddr, baChVal1, 0);
            SendMessage(baTx1, false);
        }

        public static ushort[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, ushort uiData)
        {
            byte[] baChVal = new byte[Protocol_TCP4000_H090.saChannels[24].bWriteArgsLengthInBytes + 2];
            byte[] baTx = new byte[0];
            baChVal[0] = Protocol_TCP4000_H090.saChannels[24].bChannel_code;
            baChVal[1] = 0x80;//write
            // The value 0xFFFF is sent as zero instead of as itself.
            if (uiData != 0xFFFF)
            {
                baChVal[2] = (byte)(uiData >> 8);
                baChVal[3] = (byte)(uiData & 0xff);
            }
            else
            {
                baChVal[2] = 0x00;
                baChVal[3] = 0x00;
            }

            baTx = CreateCompleteTxMessage(bReceiverAddress, baChVal,1);

            // The reply is not awaited here; the caller always gets null, and the answer arrives
            // later through ReadRxData and the device's received events.
            SendMessage(baTx, WAIT_REPLY);
            return null;
        }

        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // Layout: code, 0x80, low byte of the boot control, packet number high and low, packet
            // bytes from index 5, then CRC8 over everything before it. The CRC lands in the last
            // slot only if channel 26 declares five write-argument bytes.
            byte[] baChVal = new byte[Protocol_TCP4000_H090.saChannels[26].bWriteArgsLengthInBytes + baPacketData.Length + 1/*crc*/];
            byte[] baTx = new byte[0];
            baChVal[0] = Protocol_TCP4000_H090.saChannels[26].bChannel_code;
            baChVal[1] = 0x80;//write
            baChVal[2] = (byte)uiBootControl;
            baChVal[3] = (byte)(uiPacketNumber >> 8);
            baChVal[4] = (byte)(uiPacketNumber & 0xff);

            for (int i = 0; i < baPacketData.Length; i++)
            {
                baChVal[5 + i] = baPacketData[i];
            }
            baChVal[5 + baPacketData.Length] = (byte)Protocol_TCP4000_H090.CRC8(baChVal, baChVal.Length - 1);
            baTx = CreateCompleteTxMessage(bReceiverAddress, baChVal, 1);
            SendMessage(baTx, WAIT_REPLY);
            return true;
        }

        public static ushort[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData)
        {
            // Read requests carry only the channel code and the 0x00 read marker; any further
            // read-argument bytes stay zero.
            byte[] baChVal = new byte[Protocol_TCP4000_H090.saChannels[bChannelID].bReadArgsLengthInBytes+2];
            byte[] baTx = new byte[0];
            baChVal[0] = Protocol_TCP4000_H090.saChannels[bChannelID].bChannel_code;
            baChVal[1] = 0x00;//read


            baTx = CreateCompleteTxMessage(bReceiverAddress, baChVal, 1);
            SendMessage(baTx, WAIT_REPLY);
            return null;
        }

        public static ushort[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {

            // Copies exactly the channel's declared write-argument count from bData starting at
            // index 2, so bData must hold at least that many bytes. bResponseRequest goes
            // unchanged into header byte 4.
            byte[] baChVal = new byte[Protocol_TCP4000_H090.saChannels[bChannelID].bWriteArgsLengthInBytes+2];
            byte[] baTx = new byte[0];
            baChVal[0] = Protocol_TCP4000_H090.saChannels[bChannelID].bChannel_code;
            baChVal[1] = 0x80;//write
            if (Protocol_TCP4000_H090.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int i = 0; i < Protocol_TCP4000_H090.saChannels[bChannelID].bWriteArgsLengthInBytes; i++)
                {
                    baChVal[i + 2] = bData[i];
                }
            }

            baTx = CreateCompleteTxMessage(bReceiverAddress, baChVal, bResponseRequest);

            SendMessage(baTx, WAIT_REPLY);
            return null;
        }

        public static ushort[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            byte[] baChVal = new byte[baEepromData.Length + Protocol_TCP4000_H090.saChannels[22].bWriteArgsLengthInBytes + 2];
            byte[] baTx = new byte[0];

            // Channel 22 is used when bCustomerOnly is true and channel 23 otherwise; with empty
            // data the code byte stays zero.
            if (bCustomerOnly == true)
            {
                if (baEepromData.Length != 0)
                {
                    baChVal[0] = Protocol_TCP4000_H090.saChannels[22].bChannel_code;
                }
            }
            else
            {
                if (baEepromData.Length != 0)
                {
                    baChVal[0] = Protocol_TCP4000_H090.saChannels[23].bChannel_code;
                }
            }

            baChVal[1] = 0x80;//write
            baChVal[2] = (byte)(bDataPointer >> 8);
            baChVal[3] = (byte)(bDataPointer & 0xff);
            for (int i = 0; i < baEepromData.Length; i++)
            {
                baChVal[i + 4] = baEepromData[i];
            }

            baTx = CreateCompleteTxMessage(bReceiverAddress, baChVal, 0);

            SendMessage(baTx, WAIT_REPLY);
            return null;
        }

        public static ushort[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, bool bCustomerOnly)
        {

            // Both EEPROM areas use channel 22's read-argument length to size the request,
            // whichever channel code is sent.
            byte[] baChVal = new byte[Protocol_TCP4000_H090.saChannels[22].bReadArgsLengthInBytes+2];
            byte[] baTx = new byte[0];

            if (bCustomerOnly == true)
            {
                baChVal[0] = Protocol_TCP4000_H090.saChannels[22].bChannel_code;
            }
            else
            {
                baChVal[0] = Protocol_TCP4000_H090.saChannels[23].bChannel_code;
            }

            baChVal[1] = 0x00;//read
            baChVal[2] = (byte)(bDataPointer >> 8);
            baChVal[3] = (byte)(bDataPointer & 0xff);
            // Only the low byte of the length is sent, so 300 goes out as 44.
            baChVal[4] = (byte)(uiLength);

            baTx = CreateCompleteTxMessage(bReceiverAddress, baChVal, 1);

            SendMessage(baTx, WAIT_REPLY);
            return null;
        }

        public static ushort[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {

            // Request is code, read marker and one pointer byte; the reply is decoded by
            // RxMsg_ReadCalibrationData.
            byte[] baChVal = new byte[Protocol_TCP4000_H090.saChannels[25].bReadArgsLengthInBytes + 2];
            byte[] baTx = new byte[0];
            baChVal[0] = Protocol_TCP4000_H090.saChannels[25].bChannel_code;
            baChVal[1] = 0x00;//read
            baChVal[2] = bCalibPointer;

            baTx = CreateCompleteTxMessage(bReceiverAddress, baChVal, 1);

            SendMessage(baTx, WAIT_REPLY);
            return null;
        }

        /// <summary>
        /// Sends pointer and a big-endian 16-bit value with reply request 0, yet queues it as
        /// waiting for a reply, so the writer holds further frames until a frame arrives or the
        /// timeout passes.
        /// </summary>
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] baChVal = new byte[Protocol_TCP4000_H090.saChannels[25].bWriteArgsLengthInBytes + 2];
            byte[] baTx = new byte[0];
            baChVal[0] = Protocol_TCP4000_H090.saChannels[25].bChannel_code;
            baChVal[1] = 0x80;//write
            baChVal[2] = bCalibPointer;
            baChVal[3] = (byte)(uiData >> 8);
            baChVal[4] = (byte)(uiData & 0xff);
            baTx = CreateCompleteTxMessage(bReceiverAddress, baChVal, 0);
            SendMessage(baTx, WAIT_REPLY);
            return true;
        }

        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            
            // Received frames carry the control status at index 7 and data from index 8; index 1
            // is the frame length, and a length of 10 or less means no value before the checksum,
            // returned as 65535.
            bCtrlStatus = baRxMsgData[7];
            if (baRxMsgData[1] > 10)
            {

                // Example: bytes 8 and 9 equal 0x01 and 0x2C give 0x012C = 300.
                ushort vn = (ushort)((ushort)(baRxMsgData[9] & 0xff) + (baRxMsgData[8] << 8));
                return vn;
            }
            else
            {
                return 65535;
            }
        }

        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            string sFwNumber;
            // Reads six bytes from index 8, each shown as two digits, so 1,2,3,4,5,6 becomes
            // "01.02.03-04.05.06"; the frame must hold at least 14 bytes.
            sFwNumber = (baRxMsgData[8] & 0xff).ToString("00") + "." +
                    (baRxMsgData[9] & 0xff).ToString("00") + "." +
                    (baRxMsgData[10] & 0xff).ToString("00") + "-" +
                    (baRxMsgData[11] & 0xff).ToString("00") + "." +
                    (baRxMsgData[12] & 0xff).ToString("00") + "." +
                    (baRxMsgData[13] & 0xff).ToString("00");

            bCtrlStatus = baRxMsgData[7];
            return sFwNumber;
        }

        public static ushort[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Decodes four big-endian words from bytes 8 to 15, so the frame must be at least 16
            // bytes long.
            ushort[] usReadData = new ushort[4];
            bCtrlStatus = baRxMsgData[7];
            usReadData[0] = (ushort)((ushort)(baRxMsgData[9]  & 0xff) + (baRxMsgData[8]  << 8));
            usReadData[1] = (ushort)((ushort)(baRxMsgData[11] & 0xff) + (baRxMsgData[10] << 8));
            usReadData[2] = (ushort)((ushort)(baRxMsgData[13] & 0xff) + (baRxMsgData[12] << 8));
            usReadData[3] = (ushort)((ushort)(baRxMsgData[15] & 0xff) + (baRxMsgData[14] << 8));
            return usReadData;
        }

        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out ushort bEepromAddress)
        {
            byte[] baRet = null;
            bCtrlStatus = baRxMsgData[7];
            // Bytes 8 and 9 are the EEPROM address, and the data runs from byte 10 up to the final
            // checksum byte. A 15-byte frame gives 15 - 11 = 4 data bytes (indices 10 to 13). A
            // frame of exactly 11 bytes returns an empty array, a shorter one returns null with
            // address 0.
            if (baRxMsgData.Length >= 11)
            {
                baRet = new byte[(baRxMsgData.Length - 8 - 2 - 1)];
                bEepromAddress = (ushort)((ushort)((ushort)(baRxMsgData[8]) << 8) + (ushort)(baRxMsgData[9] & 0xff));
                System.Array.Copy(baRxMsgData, 10, baRet, 0, baRet.Length);
            }
            else
            {
                bEepromAddress = 0;
            }
            return baRet;
        }


        public static ushort RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            ushort vn = 0;
            bCalibrPointer = 0;
            bCtrlStatus = baRxMsgData[7];
            // The pointer at byte 8 is always returned; the value at bytes 9 and 10 only when the
            // length byte is over 11, otherwise 65535.
            bCalibrPointer = (byte)(baRxMsgData[8] & 0xff);
            if (baRxMsgData[1] > 11)
            {
                vn = (ushort)((ushort)(baRxMsgData[10] & 0xff) + (baRxMsgData[9] << 8));
                return vn;
            }
            else
            {
                return 65535;
            }
        }

        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {

            // A full queue (39 pending) refuses the message. The data is copied so the caller may
            // reuse its array.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                return false;
            // Data and the wait flag are stored before the head moves, so the slot is complete by
            // the time the writer loop sees it as pending.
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
        /// Same ring logic as SendMessage, on the second port's separate buffer and indices;
        /// ResetTxBuffer does not clear this ring.
        /// </summary>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
                return false;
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
        /// Drops every pending primary message by making the tail equal the head. The lock matches
        /// the one around the writer's tail advance, so a frame being sent at that moment does not
        /// push the tail past the head.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxBufLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        /// <summary>
        /// Frame layout: 0xFF start byte, total length, receiver, sender, reply-request byte,
        /// constant 1, payload, checksum. A 6-byte payload gives a 13-byte frame whose length byte
        /// is 13.
        /// </summary>
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            //header consts length: 6: msgStartId,msgLength,ReceiverAddress,Sender,bReplyRequest,bMustRead
            byte[] baMessage = new byte[bTxdata.Length + 6 + 1];
            ushort crc = 0;

            baMessage[0] = 0xFF;
            baMessage[1] = (byte)(7 + (byte)bTxdata.Length);
            baMessage[2] = bReceiverAddr;
            baMessage[3] = (byte)Protocol_TCP4000_H090.SenderAddress;
            baMessage[4] = bReplyRequest;
            baMessage[5] = 1;


            for (int i = 0; i < bTxdata.Length; i++)
            {
                //length must be +2 for channelcode and ctrlbyte
                baMessage[6 + i] = bTxdata[i];
            }
            // The checksum is the low byte of the sum of every byte before it; a sum of 0x1A3
            // stores 0xA3.
            for (int i = 0; i < baMessage.Length - 1; i++)
            {
                crc = (ushort)(crc + baMessage[i]);
            }
            baMessage[baMessage.Length - 1] = (byte)(crc & 0xff);

            return baMessage;
        }

        /// <summary>
        /// Runs on writeThread until its flag is cleared or a newer thread replaces it. It sends at
        /// most one primary frame per pass and only while no reply is pending and the timeout timer
        /// is stopped, so frames that wait for replies go out strictly one at a time.
        /// </summary>
        public static void SendTxData()
        {
            bRxEnable = false;

            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {
                // A timeout that fired while waiting releases the wait, so the next queued frame
                // can go out.
                if (bMsgReplyTimeOuted == true && bRxEnable == true)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }
                if (bRxEnable == false && tmrMsgReplyTimeOut.IsEnabled == false)
                {
                    if ((bTxMessageBufHead != bTxMessageBufTail))
                    {
                        // Remembers which slot was sent so a ResetTxBuffer call during the write
                        // is not undone by the tail advance below.
                        byte bSentTail = bTxMessageBufTail;
                        if (saTxMessageBuf[bTxMessageBufTail].bWaitReply)
                        {
                            // The timer is started before the write so that a fast reply, which
                            // stops the timer in ReadRxData, cannot arrive before the timer runs.
                            // 20 ms at 10 ms per tick gives a limit of 2, which expires on the
                            // third tick.
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 20);
                            bRxEnable = true;
                        }

                        COMport.Write(saTxMessageBuf[bTxMessageBufTail].baTxMessage.Length, saTxMessageBuf[bTxMessageBufTail].baTxMessage);

                        ((Utility)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[bTxMessageBufTail].baTxMessage[2] & 0x7f), saTxMessageBuf[bTxMessageBufTail].baTxMessage);
                        // The tail advances only if ResetTxBuffer did not move it meanwhile.
                        lock (oTxBufLock)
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
                    

                    // Second-port commands are sent in the same pass without waiting for any
                    // reply, but only while the primary port is not waiting for one.
                    if ((bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM))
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

        /// <summary>
        /// Drains every byte the port FIFO holds into the frame parser, then sleeps 1 ms. Any
        /// complete frame ends the current reply wait, whatever its sender. Each stored frame is
        /// dispatched at once, so in this loop the RX ring is emptied as fast as it fills.
        /// </summary>
        public static void ReadRxData()
        {
            Protocol_TCP4000_H090.RxMessage msgRx;
            byte bReadData;

            while ((SerialCom_TCP4000_H090.bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                while (COMport.GetFifoByte(out bReadData) == true)
                {
                    if (Protocol_TCP4000_H090.RxedMessageFrame(bReadData, out msgRx) == true)
                    {
                        bRxEnable = false;
                        // When disabling, the timeout argument is ignored.
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);//stop timeout
                        RxMessageBuf[bRxMessageBufHead] = msgRx;
                        bRxMessageBufHead++;

                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                            bRxMessageBufHead = 0;

                        SortRxedMessagesByAddress();
                    }
                }
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Handles the oldest stored frame, if any. Device 0 is cast to Utility and only logs the
        /// frame as received; every later device must be a Device_TCP4000_H090. A device with
        /// broadcast or search enabled receives every frame, and the others only frames whose
        /// address matches their own. The index passed is always 1.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte bIndex = 0;
            byte[] baRetData = null;


            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                baRetData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;

                bIndex = 1;//devId==0 is reserved for utility
                for (int devId = 1; devId < DeviceManager.DevList.Count; devId++)
                {
                    if (((Device_TCP4000_H090)DeviceManager.DevList[devId]).bBroadCastEnabled ||
                        ((Device_TCP4000_H090)DeviceManager.DevList[devId]).bSearchEnabled)
                    {
                        DeviceManager.DevList[devId].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bReceiverAddress, bIndex, baRetData);
                    }
                    else
                    {
                        if (RxMessageBuf[bRxMessageBufTail].bReceiverAddress == DeviceManager.DevList[devId].bDevAddr)
                        {
                            DeviceManager.DevList[devId].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bReceiverAddress, bIndex, baRetData);
                        }
                    }
                }

                ((Utility)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bReceiverAddress, baRetData);


                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE) bRxMessageBufTail = 0;
            }

        }

        /// <summary>
        /// Converts milliseconds into a tick limit using the timer's 10 ms interval, so 20 becomes
        /// 2 and 500 becomes 50. Enabling resets the count and the timed-out flag. Disabling acts
        /// only on a running timer and also clears the flag.
        /// </summary>
        private static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable == true)
            {

                uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else if (enable == false)
            {
                if (tmrMsgReplyTimeOut.IsEnabled == true)
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;
                }
            }
        }


        /// <summary>
        /// Runs on the UI dispatcher. After one more tick than the limit it stops the timer and
        /// raises the flag that the writer thread polls.
        /// </summary>
        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {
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

        /// <summary>
        /// True only when no reply is awaited, the timeout timer is stopped and the primary TX ring
        /// is empty; the second port's ring is not checked.
        /// </summary>
        public static bool NoMoreMessagesExpected()
        {

            if (tmrMsgReplyTimeOut.IsEnabled == false
                && bRxEnable == false
                && bTxMessageBufTail == bTxMessageBufHead)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
