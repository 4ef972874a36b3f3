/*
 * Moves command frames to devices over two serial ports and passes their replies back, using a
 * send thread, a receive thread and two timeout timers. The TxMsg_ helpers build a channel payload
 * (code byte, read or write flag, arguments), CreateCompleteTxMessage wraps it in a header and
 * checksum, and SendMessage puts it on a 40-slot ring. SendTxData takes frames off that ring one
 * at a time and arms a reply timer before each write; it also drains a second ring for the other
 * port. ReadRxData feeds bytes to the protocol parser, stores each finished frame and hands it
 * straight to SortRxedMessagesByAddress, which routes it to devices by sender address.
 * EnableSerialCom must run first to start the threads and set up the timers; every field is static
 * and shared by the threads, and only the first-port tail move is under a lock.
 */
using System;
using System.Windows;
using System.Threading;
using System.Windows.Threading;

// User specief
using GardeRex_Devices;
using Utility = JalraRen.Utility;

using MelroLio;

namespace JalraRen.TXP4000_1060G
{
    public static class SerialCom_TXP4000_1060G
    {
        /// <summary>
        /// The loops in SendTxData and ReadRxData keep running only while the current thread is the
        /// one stored here, so storing a new thread makes an older loop end on its next pass.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;

        /// <summary>
        /// Setting these to false, directly or through the properties, ends the matching loop on
        /// its next check; nothing waits for the thread to finish.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;

        /// <summary>
        /// Ring of parsed frames: ReadRxData writes at bRxMessageBufHead and
        /// SortRxedMessagesByAddress reads at bRxMessageBufTail, and equal indexes mean empty.
        /// </summary>
        public static Protocol_TXP4000_1060G.RxMessage[] RxMessageBuf = new Protocol_TXP4000_1060G.RxMessage[40];
        /// <summary>
        /// First-port send ring: SendMessage fills at the head and SendTxData empties at the tail;
        /// one slot always stays free, so at most 39 frames wait.
        /// </summary>
        public static Protocol_TXP4000_1060G.TxMessage[] saTxMessageBuf = new Protocol_TXP4000_1060G.TxMessage[40];

        /// <summary>
        /// Byte indexes that wrap back to 0 at 40, the length of the matching arrays.
        /// </summary>
        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Keeps ResetTxBuffer and SendTxData from moving bTxMessageBufTail at the same time.
        /// </summary>
        private static readonly object oTxTailLock = new object();

        /// <summary>
        /// Second-port ring with the same head and tail rule as saTxMessageBuf, but with no lock,
        /// and SendTxData does not wait for replies on it.
        /// </summary>
        public static Protocol_TXP4000_1060G.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TXP4000_1060G.TxMessage[40];
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;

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
        public static bool _bLockThread = true;

        public static byte[] baDeviceAddressList;
        /// <summary>
        /// Both sizes must equal the lengths of the ring arrays above, because the indexes wrap
        /// when they reach these values.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40; // in item
        public const byte TX_MSG_BUF_SIZE = 40; // in item

        /// <summary>
        /// Given to SendMessage; a frame queued with WAIT_REPLY sets bRxEnable after it is written,
        /// and SendTxData then sends nothing more until a frame arrives or the reply timer runs
        /// out.
        /// </summary>
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        // must define message receiver type: TXP4000   FPGA
        //      message type  : inquery, response, malfunction report
        public static bool bRxEnable = false;

        /// <summary>
        /// Passed as the enable argument of MsgReplyTimeout and MsgRxTimeout.
        /// </summary>
        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;

        /// <summary>
        /// A DispatcherTimer belongs to the dispatcher of the thread that builds it, so these tick,
        /// and run their handlers, on that thread's message loop and not on the worker threads.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer();
        public static DispatcherTimer tmrMsgRxTimeout = new DispatcherTimer();
        private static bool _bSerialComEnabled = false;

        /// <summary>
        /// Timeouts are counted in timer ticks: a limit of 5 with a 100 ms interval fires on the
        /// sixth tick, about 600 ms after arming.
        /// </summary>
        private static bool bMsgReplyTimeOuted = false;
        private static UInt16 uiMsgReplyTimeOutTickCnt = 0;
        private static UInt16 uiMsgReplyTimeOut = 0; // in count
        private static bool bMsgRxTimeOuted = false;
        private static UInt16 uiMsgRxTimeOutTickCnt = 0;
        private static UInt16 uiMsgRxTimeOut = 0; // in count

        public static bool bSerialComEnabled
        {
            get { return _bSerialComEnabled; }
            set { _bSerialComEnabled = value; }
        }

        /// <summary>
        /// Turning on works only when both thread flags are off; it returns false if either flag is
        /// still set. Turning off clears the flags and returns true. A call that asks for the
        /// current state changes nothing and returns true.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            if (bEnable && !bSerialComEnabled)
            {
                if ((!bReadThreadEnable) && (!bWriteThreadEnable))
                {
                    // New Thread objects are made on each enable, so a loop still running from an
                    // earlier enable fails its current-thread check and ends.
                    readThread = new Thread(new ThreadStart(ReadRxData));
                    writeThread = new Thread(new ThreadStart(SendTxData));

                    bReadThreadEnable = true;
                    // A new thread is in the Unstarted state, not Stopped, so this check passes
                    // and Start runs.
                    if (readThread.ThreadState != System.Threading.ThreadState.Stopped)
                        readThread.Start();
                    bWriteThreadEnable = true;
                    if (writeThread.ThreadState != System.Threading.ThreadState.Stopped)
                        writeThread.Start();

                    writeThread.Priority = System.Threading.ThreadPriority.Highest;
                    readThread.Priority = System.Threading.ThreadPriority.Highest;

                    bSerialComEnabled = true;

                    // Removing the handler before adding it keeps repeated enables from attaching
                    // it twice.
                    tmrMsgRxTimeout.Tick -= new EventHandler(tmrMsgRxTimeout_Tick);
                    tmrMsgRxTimeout.Tick += new EventHandler(tmrMsgRxTimeout_Tick);     // +=: add tmrTimeout_Tick to the method
                    tmrMsgRxTimeout.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    // Start and then IsEnabled = false leaves the timer set up but stopped;
                    // MsgRxTimeout turns it on later by setting IsEnabled.
                    tmrMsgRxTimeout.Start();
                    tmrMsgRxTimeout.IsEnabled = false;

                    tmrMsgReplyTimeOut.Tick -= new EventHandler(tmrMsgReplyTimeOut_Tick);
                    tmrMsgReplyTimeOut.Tick += new EventHandler(tmrMsgReplyTimeOut_Tick);     // +=: add tmrTimeout_Tick to the method
                    tmrMsgReplyTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    tmrMsgReplyTimeOut.Start();
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    return true;
                }
                return false;
            }
            else if (!bEnable && bSerialComEnabled)
            {
                // Disabling does not stop the timers or join the threads; each loop ends on its
                // next check of its flag.
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;
                return true;
            }
            return true;
        }

        /// <summary>
        /// Flags combine bit 2 (output on), bit 0 (clear errors) and bit 4 (save EEPROM), so all
        /// three together give 0x0015. The first port gets a full channel 3 write frame with no
        /// reply wait. The second port gets a raw 5-byte frame with no header.
        /// </summary>
        public static void TxMsg_SetOutputVoltage(byte bDevAddr, UInt16 uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            UInt16 flags;

            if (bOutEnabled)
                flags = 0x0004; // b2: enable output bit
            else
                flags = 0x0000;

            if (bClearErrors)
                flags |= 0x0001; // b0: clear errors

            if (bSaveToEeprom)
                flags |= 0x0010; // b4: save EEPROM

            if (!bSendOver2ndCOM)
            {
                // Indexes up to 5 are written, so channel 3's write argument length must be at
                // least 4. A voltage of 12345 goes out as 0x30, 0x39.
                byte[] baTxArgs = new byte[Protocol_TXP4000_1060G.saChannels[3].bWriteArgsLengthInBytes + 2];
                baTxArgs[0] = Protocol_TXP4000_1060G.saChannels[3].bChannel_code;
                baTxArgs[1] = 0x80; // Write command
                baTxArgs[2] = (byte)(uiVoltage >> 8); // in 1/10 mV
                baTxArgs[3] = (byte)(uiVoltage & 0x000000FF); // in 1/10 mV
                baTxArgs[4] = (byte)(flags >> 8); // b2: enable output bit
                baTxArgs[5] = (byte)(flags & 0x000000FF); // b0: clear errors

                SendMessage(CreateCompleteTxMessage(bDevAddr, baTxArgs, 0x01), NO_REPLY);
            }
            else
            {
                // Second-port layout: channel code, voltage high byte, voltage low byte, flags low
                // byte, and a CRC8 over those four bytes in the last byte.
                byte[] baTxMsgBuf = new byte[5];

                baTxMsgBuf[0] = Protocol_TXP4000_1060G.saChannels[3].bChannel_code;
                baTxMsgBuf[1] = (byte)(uiVoltage >> 8); // in 1/10 mV
                baTxMsgBuf[2] = (byte)(uiVoltage & 0x000000FF); // in 1/10 mV
                // Only the low byte of flags is sent, which holds all three bits set above.
                baTxMsgBuf[3] = (byte)(flags & 0x000000FF);

                baTxMsgBuf[baTxMsgBuf.Length - 1] = (byte)Protocol_TXP4000_1060G.CRC8(baTxMsgBuf, (baTxMsgBuf.Length - 1));

                SendMessage2ndCOM(baTxMsgBuf, NO_REPLY);
            }
        }

        // Write debug status word: Lock In amplifier - index 27
        public static UInt16[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, UInt16 uiData)
        {
            // Code and write flag come before the channel's write arguments. 0xFFFF is sent as 0x0000.
            byte[] baTxArgs = new byte[Protocol_TXP4000_1060G.saChannels[27].bWriteArgsLengthInBytes + 2];

            baTxArgs[0] = Protocol_TXP4000_1060G.saChannels[27].bChannel_code;
            baTxArgs[1] = 0x80; // b7: Write command
            if (uiData != 0xFFFF)
            {
                baTxArgs[2] = (byte)(uiData >> 8);
                baTxArgs[3] = (byte)(uiData & 0x000000FF);
            }
            else
            {
                baTxArgs[2] = 0x00;
                baTxArgs[3] = 0x00;
            }
            // The reply comes later through the receive thread, so the method returns null.
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxArgs, 0x01), WAIT_REPLY);
            return null;
        }

        // write Bootloader - index 29
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // Layout: code, 0x80, control byte, packet number big-endian, packet data, then a CRC8
            // over every byte before the last slot. Writing index 5 + data length fits only when
            // channel 29's write length is at least 5. The frame is always queued with WAIT_REPLY,
            // and the method returns true whatever the queue result.
            byte[] baTxArgs = new byte[Protocol_TXP4000_1060G.saChannels[29].bWriteArgsLengthInBytes + baPacketData.Length + 1];

            baTxArgs[0] = Protocol_TXP4000_1060G.saChannels[29].bChannel_code;
            baTxArgs[1] = 0x80; // Write command

            baTxArgs[2] = (byte)uiBootControl; // bootloader control byte
            baTxArgs[3] = (byte)(uiPacketNumber >> 8); // Packet number MSB
            baTxArgs[4] = (byte)(uiPacketNumber & 0x00FF); // Packet number LSB
            for (int j = 0; j < baPacketData.Length; j++)
                baTxArgs[5 + j] = baPacketData[j]; // Packet Data

            baTxArgs[5 + baPacketData.Length] = (byte)Protocol_TXP4000_1060G.CRC8(baTxArgs, (baTxArgs.Length - 1)); // CRC

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxArgs, 0x01), WAIT_REPLY);
            return true;
        }

        /// <summary>
        /// Builds a read request of code, 0x00, then the channel's read argument bytes, which stay
        /// zero. The value comes back later through the receive thread, so the method returns null.
        /// </summary>
        public static UInt16[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, UInt16 uiData)
        {
            byte[] baTxArgs = new byte[Protocol_TXP4000_1060G.saChannels[bChannelID].bReadArgsLengthInBytes + 2];

            baTxArgs[0] = Protocol_TXP4000_1060G.saChannels[bChannelID].bChannel_code;
            baTxArgs[1] = 0x00; // b7: Read command
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxArgs, 0x01), WAIT_REPLY);
            return null;
        }

        // write channel value
        public static UInt16[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            // Exactly the channel's write length is copied from bData, so a shorter bData throws
            // IndexOutOfRangeException. bResponseRequest goes into header byte 4.
            byte[] baTxArgs = new byte[Protocol_TXP4000_1060G.saChannels[bChannelID].bWriteArgsLengthInBytes + 2];

            baTxArgs[0] = Protocol_TXP4000_1060G.saChannels[bChannelID].bChannel_code;
            baTxArgs[1] = 0x80; // b7: Write command
            if (Protocol_TXP4000_1060G.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int i = 0; i < Protocol_TXP4000_1060G.saChannels[bChannelID].bWriteArgsLengthInBytes; i++)
                {
                    baTxArgs[2 + i] = bData[i];
                }
            }
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxArgs, bResponseRequest), WAIT_REPLY);
            return null;
        }

        // Write EEPROM - index 25 "Manufacturer Area" customer: index 26
        public static UInt16[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            // The buffer is sized from channel 25's write length whichever channel is picked
            // below, and with no data byte 0 stays zero.
            byte[] baTxArgs = new byte[baEepromData.Length + Protocol_TXP4000_1060G.saChannels[25].bWriteArgsLengthInBytes + 2];

            if (bCustomerOnly)// customer only
            {
                if (baEepromData.Length != 0)
                    baTxArgs[0] = Protocol_TXP4000_1060G.saChannels[25].bChannel_code;
            }
            else
            {
                if (baEepromData.Length != 0)
                    baTxArgs[0] = Protocol_TXP4000_1060G.saChannels[26].bChannel_code;
            }
            baTxArgs[1] = 0x80; // b7: Write command
            // bDataPointer is a byte, so the shift always gives 0 and only byte 3 carries the
            // address.
            baTxArgs[2] = (byte)(bDataPointer >> 8); // Eeprom address
            baTxArgs[3] = (byte)(bDataPointer & 0x00FF); // Eeprom address
            for (int i = 0; i < baEepromData.Length; i++)
            {
                baTxArgs[4 + i] = baEepromData[i];
            }

            // Header reply byte 0x00, yet the frame is queued with WAIT_REPLY, so the send thread
            // still waits for a frame or the timeout.
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxArgs, 0x00), WAIT_REPLY);
            return null;
        }

        // Read EEPROM - index 25 "Manufacturer Area" customer: index 26
        public static UInt16[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, bool bCustomerOnly)
        {
            byte[] baTxArgs = new byte[Protocol_TXP4000_1060G.saChannels[25].bReadArgsLengthInBytes + 2];

            if (bCustomerOnly)
                baTxArgs[0] = Protocol_TXP4000_1060G.saChannels[25].bChannel_code;
            else
                baTxArgs[0] = Protocol_TXP4000_1060G.saChannels[26].bChannel_code;

            baTxArgs[1] = 0x00; // b7: Read command
            baTxArgs[2] = (byte)(bDataPointer >> 8); // Eeprom address
            baTxArgs[3] = (byte)(bDataPointer & 0x00FF); // Eeprom address
            // Only the low 8 bits of uiLength are sent, so 300 goes out as 44. Writing index 4
            // needs channel 25's read length to be at least 3.
            baTxArgs[4] = (byte)uiLength;
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxArgs, 0x01), WAIT_REPLY);
            return null;
        }

        // Read calibration data - index 28
        public static UInt16[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {
            byte[] baTxArgs = new byte[Protocol_TXP4000_1060G.saChannels[28].bReadArgsLengthInBytes + 2];

            baTxArgs[0] = Protocol_TXP4000_1060G.saChannels[28].bChannel_code;
            baTxArgs[1] = 0x00; // b7: Read command
            // The calibration slot to read goes in byte 2; the value comes back through the
            // receive thread.
            baTxArgs[2] = bCalibPointer;
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxArgs, 0x01), WAIT_REPLY);
            return null;
        }

        /// <summary>
        /// Sends the slot pointer and then the value big-endian; with NO_REPLY the send thread does
        /// not set bRxEnable after this frame.
        /// </summary>
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {
            byte[] baTxArgs = new byte[Protocol_TXP4000_1060G.saChannels[28].bWriteArgsLengthInBytes + 2];

            baTxArgs[0] = Protocol_TXP4000_1060G.saChannels[28].bChannel_code;
            baTxArgs[1] = 0x80; // b7: Write command
            baTxArgs[2] = bCalibPointer;

            baTxArgs[3] = (byte)(uiData >> 8);
            baTxArgs[4] = (byte)(uiData & 0x000000FF);

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxArgs, 0x00), NO_REPLY);

            return true;
        }

        /// <summary>
        /// Byte 1 is the frame length, and a value above 10 means both value bytes come before the
        /// checksum. The value is big-endian in bytes 8 and 9, so 0x01, 0x2C gives 300. 0xFFFF is
        /// returned when there is no data, and a real 0xFFFF looks the same.
        /// </summary>
        public static UInt16 RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            UInt16 result;

            bCtrlStatus = baRxMsgData[7];
            if (baRxMsgData[0x01] > 10)
            {//  2+2+5+2
                result = (UInt16)((baRxMsgData[9] & 0x00FF) + (baRxMsgData[8] << 8));
                return result;
            }
            return 0xFFFF;
        }

        /// <summary>
        /// Six version bytes, 8 to 13, each printed with at least two digits, so 1,2,3,4,5,6 gives
        /// "01.02.03-04.05.06". The frame must hold at least 14 bytes.
        /// </summary>
        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            string result;

            result = ((baRxMsgData[8] & 0x00FF)).ToString("00") + "." +
                     ((baRxMsgData[9] & 0x00FF)).ToString("00") + "." +
                     ((baRxMsgData[10] & 0x00FF)).ToString("00") + "-" +
                     ((baRxMsgData[11] & 0x00FF)).ToString("00") + "." +
                     ((baRxMsgData[12] & 0x00FF)).ToString("00") + "." +
                     ((baRxMsgData[13] & 0x00FF)).ToString("00");
            bCtrlStatus = baRxMsgData[7];
            return result;
        }

        /// <summary>
        /// Four big-endian words from bytes 8 to 15; bytes 0x12, 0x34 give 0x1234. The frame must
        /// hold at least 16 bytes.
        /// </summary>
        public static UInt16[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            UInt16[] result = new UInt16[4];
            bCtrlStatus = baRxMsgData[7];
            result[0] = (UInt16)((baRxMsgData[9] & 0x00FF) + (baRxMsgData[8] << 8));
            result[1] = (UInt16)((baRxMsgData[11] & 0x00FF) + (baRxMsgData[10] << 8));
            result[2] = (UInt16)((baRxMsgData[13] & 0x00FF) + (baRxMsgData[12] << 8));
            result[3] = (UInt16)((baRxMsgData[15] & 0x00FF) + (baRxMsgData[14] << 8));
            return result;
        }

        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out UInt16 bEepromAddress)
        {
            byte[] result = null;

            bCtrlStatus = baRxMsgData[7];
            // Frames under 11 bytes give null and address 0. A 15-byte frame gives 4 data bytes,
            // 10 to 13, and leaves out its last byte.
            if (baRxMsgData.Length >= 11)
            {
                result = new byte[(baRxMsgData.Length - 8 - 2 - 1)]; // RFI(2) + Header(8) + CRC(1)
                bEepromAddress = (UInt16)((baRxMsgData[8] << 8) + (baRxMsgData[9] & 0x00FF));
                Array.Copy(baRxMsgData, 10, result, 0, result.Length);
            }
            else
                bEepromAddress = 0;
            return result;
        }

        /// <summary>
        /// The slot pointer is byte 8. The value is big-endian in bytes 9 and 10 and is read only
        /// when length byte 1 exceeds 11; otherwise 0xFFFF is returned.
        /// </summary>
        public static UInt16 RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            bCalibrPointer = 0;
            bCtrlStatus = baRxMsgData[7];
            bCalibrPointer = (byte)(baRxMsgData[8] & 0x00FF);
            if (baRxMsgData[0x01] > 11)
                return (UInt16)((baRxMsgData[10] & 0x00FF) + (baRxMsgData[9] << 8));
            return 0xFFFF;
        }

        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // The slot is filled before the head moves, so the send thread, which reads only up to
            // the head, never sees a half-filled entry. Head == tail means the queue is empty, so a
            // message that would make them equal is dropped.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                return false;
            // The data is copied into a new array, so a later change to the caller's buffer does
            // not change the queued frame.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;

            // The head moves only after the slot is complete, and it wraps from 40 to 0.
            bTxMessageBufHead++;
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
                bTxMessageBufHead = 0;
            return true;
        }

        /// <summary>
        /// Same ring rule as SendMessage, for the second port: a full ring returns false and the
        /// frame is not queued.
        /// </summary>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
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

        /// <summary>
        /// Drops every queued first-port frame by moving the tail to the head; a frame already
        /// being written still goes out.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        // User custom message - tx channel value
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            // Frame: 0xFF, length, receiver, sender, reply request, tag 1, payload, checksum. The
            // length byte is payload + 7, which is the whole frame length, so a payload over 248
            // bytes makes it wrap. The checksum is the low byte of the sum of all earlier bytes:
            // FF 09 02 01 01 01 05 00 adds to 0x112 and gives 0x12. The 16-bit sum can wrap
            // without changing its low byte.
            byte[] baTxData = new byte[bTxdata.Length + 6 + 1]; // header(6) + payload + checksum(1)
            UInt16 uiCRCsum = 0;

            baTxData[0] = 0xFF; // SOM
            baTxData[1] = (byte)(7 + (byte)bTxdata.Length); // (- SOM): 7 + arg length
            baTxData[2] = bReceiverAddr;
            baTxData[3] = Protocol_TXP4000_1060G.SenderAddress;
            baTxData[4] = bReplyRequest;
            baTxData[5] = 1; // message tag

            // Frame payload
            for (int i = 0; i < bTxdata.Length; i++)
                baTxData[6 + i] = bTxdata[i];

            // Calculate checksum
            for (int i = 0; i < baTxData.Length - 1; i++)
                uiCRCsum += baTxData[i];
            baTxData[baTxData.Length - 1] = (byte)(uiCRCsum & 0x00FF);

            return baTxData;
        }

        /// <summary>
        /// Sends only while no reply is awaited and the reply timer is off. The timer is armed
        /// before every first-port write, so the next frame waits for a received frame or the
        /// timeout, whatever bWaitReply is.
        /// </summary>
        public static void SendTxData()
        {
            bRxEnable = false;
            while (bWriteThreadEnable && (Thread.CurrentThread == writeThread))
            {
                if (bMsgReplyTimeOuted)
                {
                    if (bRxEnable)
                    {
                        bRxEnable = false;
                        bMsgReplyTimeOuted = false;
                    }
                }
                if (!bRxEnable && !tmrMsgReplyTimeOut.IsEnabled)
                {
                    // The tail is copied first so a ResetTxBuffer during the write can be detected
                    // below.
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        MsgReplyTimeout(TMR_TIMEOUT_EN, 500); // wait max 500ms
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                        ((Utility)(object)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 0x7F), saTxMessageBuf[bSentTail].baTxMessage);
                        if (saTxMessageBuf[bSentTail].bWaitReply)
                        {
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 500); // wait max 500ms
                            bRxEnable = true;
                        }
                        // A ResetTxBuffer during the write has already moved the tail; it is then
                        // left where the reset put it.
                        lock (oTxTailLock)
                        {
                            if (bTxMessageBufTail == bSentTail)
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                        }
                        // Flips once for each first-port frame written.
                        COMport.ComBinding.bComActivity = !(COMport.ComBinding.bComActivity);
                    }
                    // Sends one second-port frame per pass with no reply wait, and only when the
                    // first port is not waiting.
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);
                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                            bTxMessageBufTail2ndCOM = 0;
                    }
                    // Pause after each pass that could send, on top of the 2 ms paid on every
                    // pass.
                    Thread.Sleep(8);
                }
                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Reads every byte waiting in the port buffer. Each byte re-arms the 200 ms partial-frame
        /// timer, which is 2 ticks. A byte that finishes a frame ends the reply wait, stops both
        /// timers, stores the frame and routes it at once.
        /// </summary>
        public static void ReadRxData()
        {
            byte bRxData = 0;

            while (bReadThreadEnable && (Thread.CurrentThread == readThread))
            {
                while (COMport.GetFifoByte(out bRxData))
                {
                    MsgRxTimeout(TMR_TIMEOUT_EN, 200); // wait max 200ms

                    Protocol_TXP4000_1060G.RxMessage rxed;
                    if (Protocol_TXP4000_1060G.RxedMessageFrame(bRxData, out rxed))
                    {
                        // Only disable reply timeout when message was uccessfully received
                        bRxEnable = false;
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);

                        // Each stored frame is routed right away, so this ring holds at most one
                        // waiting entry.
                        RxMessageBuf[bRxMessageBufHead] = rxed;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                            bRxMessageBufHead = 0;

                        MsgRxTimeout(TMR_TIMEOUT_DIS, 200); // timeout disable

                        SortRxedMessagesByAddress();
                    }
                }
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Takes the frame at the tail, if there is one. It is passed with protocol index 1 to each
        /// device from index 1 up that has broadcast off and whose address matches the sender. It
        /// is then logged through device 0 and the tail moves on. Device 0 must cast to Utility and
        /// the others to Device_TXP4000_1060G, or the cast throws.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte bProtocolIndex = 0;
            byte[] baRxedMsgData = null;

            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                baRxedMsgData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                bProtocolIndex = 1;
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    // Devices with broadcast enabled are skipped. Others get the frame only when
                    // the sender address matches.
                    if (((Device_TXP4000_1060G)(object)DeviceManager.DevList[i]).bBroadCastEnabled == false)
                        if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr)
                            DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bProtocolIndex, baRxedMsgData);
                }
                ((Utility)(object)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, baRxedMsgData);
                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                    bRxMessageBufTail = 0;

            }
        }

        private static void MsgReplyTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable)
            {
                // Interval.Milliseconds is only the milliseconds part of the interval, so it must
                // be nonzero; at 100 ms, 500 becomes 5 ticks.
                uiMsgReplyTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else
            {   // disable immediate
                // Turning off acts only if the timer is running; it stops the timer and clears the
                // timeout flag.
                if ((enable == false) && (tmrMsgReplyTimeOut.IsEnabled == true))
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;
                }
            }
        }

        /// <summary>
        /// After the set number of ticks, it stops the timer, flags the timeout, ends the reply
        /// wait so SendTxData can go on, and calls COMport.InitFifo.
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

        private static void MsgRxTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable)
            {
                // At 100 ms, 200 becomes 2 ticks, so the timeout fires on the third tick with no
                // new byte.
                uiMsgRxTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgRxTimeout.Interval.Milliseconds));
                bMsgRxTimeOuted = false;
                uiMsgRxTimeOutTickCnt = 0;
                tmrMsgRxTimeout.IsEnabled = true;
            }
            else
            {   // disable immediate
                if (!enable && tmrMsgRxTimeout.IsEnabled)
                {
                    tmrMsgRxTimeout.IsEnabled = false;
                    bMsgRxTimeOuted = false;
                }
            }
        }

        /// <summary>
        /// When a partial frame times out, ResetRxedMessageFrame is called so the parser starts a
        /// new frame with the next byte.
        /// </summary>
        private static void tmrMsgRxTimeout_Tick(object sender, EventArgs e)
        {
            uiMsgRxTimeOutTickCnt++;
            if (uiMsgRxTimeOutTickCnt > uiMsgRxTimeOut)
            {
                tmrMsgRxTimeout.IsEnabled = false;
                uiMsgRxTimeOutTickCnt = 0;
                bMsgRxTimeOuted = true;
                Protocol_TXP4000_1060G.ResetRxedMessageFrame();
            }
        }


        private static winMainWindow _winMain;
        /// <summary>
        /// Holds a main-window reference that other code sets and reads.
        /// </summary>
        public static winMainWindow winMain
        {
            get { return _winMain; }
            set { _winMain = value; }
        }
    }
}
