/*
 * Builds command frames for TCP3500_H060G devices and queues them in static ring buffers. A writer
 * thread drains the main queue to COMport and a second, unframed queue to COMport2, while a reader
 * thread turns bytes from COMport into frames and hands each one to the registered devices. When a
 * queued message asks for a reply, the writer arms a 10 ms-tick dispatcher timer and sends nothing
 * more until the reader sees a complete frame or the timer runs out; bRxEnable and the timeout
 * flag carry that handshake between the threads. EnableSerialCom must run before anything queued
 * is written. Because the timer is a static field bound to Application.Current.Dispatcher, the
 * class needs a running WPF application when it is first touched.
 */
using JalraRen.TCP3500_H060G;
using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Windows;

namespace JalraRen.TCP3500_H060G
{
    /// <summary>
    /// Source tag handed to AddRxedEvent with each received frame (the only source here is the bus).
    /// </summary>
    public enum MODULE_SRC
    {
        TCP3500_H060G_DC_SOURCE = 1
    }

    public static class SerialCom_TCP3500_H060G
    {
        /// <summary>
        /// Backing flags polled by the read and write loops; clearing them lets each loop end at
        /// its next pass.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;


        /// <summary>
        /// Each loop keeps running only while it is the thread stored here, so storing new threads
        /// retires any older ones.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;

        public static byte[] baDeviceAddressList;

        /// <summary>
        /// Receive ring: the reader thread advances the head, and SortRxedMessagesByAddress
        /// advances the tail.
        /// </summary>
        public static Protocol_TCP3500_H060G.RxMessage[] RxMessageBuf = new Protocol_TCP3500_H060G.RxMessage[RX_MSG_BUF_SIZE];
        public static Protocol_TCP3500_H060G.TxMessage[] saTxMessageBuf = new Protocol_TCP3500_H060G.TxMessage[TX_MSG_BUF_SIZE];

        /// <summary>
        /// Indices are bytes that wrap to 0 on reaching the buffer size, so the head equals the
        /// tail only when the ring is empty.
        /// </summary>
        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;

        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Guards only the tail of the main transmit queue, between ResetTxBuffer and the writer's
        /// advance after a send.
        /// </summary>
        private static readonly object oTxBufLock = new object();

        /// <summary>
        /// Because one slot always stays free, each ring holds at most 39 pending messages.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;


        /// <summary>
        /// Queue for the second port, which takes raw 5-byte packets rather than full frames; its
        /// writer wraps the tail with the literal 40.
        /// </summary>
        public static Protocol_TCP3500_H060G.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TCP3500_H060G.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;

        public static bool _bLockThread= true;

        /// <summary>
        /// Passed as bWaitReply and stored with each queued message; the writer reads it to decide
        /// whether to hold the queue until a reply arrives.
        /// </summary>
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        /// <summary>
        /// True while the writer waits for a reply. The reader clears it when a frame completes,
        /// and the writer clears it after the timeout fires.
        /// </summary>
        public static bool bRxEnable = false;

        /// <summary>
        /// Ticks every 10 ms on the UI dispatcher, so its handler runs on that thread and not on
        /// the reader or writer thread.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer(new TimeSpan(TimeSpan.TicksPerMillisecond * 10), DispatcherPriority.Normal, tmrMsgReplyTimeOut_Tick, Application.Current.Dispatcher);
        public static DispatcherTimer tmrSerial = new DispatcherTimer();
        /// <summary>
        /// Set by the tick handler once the tick count passes uiMsgReplyTimeOut; the writer uses it
        /// to drop a reply wait.
        /// </summary>
        private static bool bMsgReplyTimeOuted = false;
        private static ushort uiMsgReplyTimeOutTickCnt = 0;
        private static ushort uiMsgReplyTimeOut = 0;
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

        private static bool _bSerialComEnabled = false;

        public static bool bSerialComEnabled
        {
            get { return _bSerialComEnabled; }
            set { _bSerialComEnabled = value; }
        }


        private static winMainWindow _winMain;
        public static winMainWindow winMain
        {
            get { return _winMain; }
            set { _winMain = value; }
        }


        /// <summary>
        /// Enabling starts fresh read and write threads. Disabling only clears the flags, and the
        /// threads exit on their next loop check, so nothing is joined. A call that matches the
        /// current state changes nothing, and the method returns true on every path.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            if (bEnable == true && bSerialComEnabled == false)
            {

                readThread = new Thread(ReadRxData);
                writeThread = new Thread(SendTxData);

                bReadThreadEnable = true;
                // A newly built thread is Unstarted, not Stopped, so this check lets Start run.
                if (readThread.ThreadState != ThreadState.Stopped)
                {
                    readThread.Start();
                }
                bWriteThreadEnable = true;
                if (writeThread.ThreadState != ThreadState.Stopped)
                {
                    writeThread.Start();
                }

                // Priorities are raised after Start, so each thread may run briefly at normal
                // priority.
                writeThread.Priority = ThreadPriority.Highest;
                readThread.Priority = ThreadPriority.Highest;
                bSerialComEnabled = true;
                return true;
            }
            else if (bEnable == false && bSerialComEnabled == true)
            {
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;
                return true;
            }
            return true;
        }


        /// <summary>
        /// Control word bits: 0x04 turns the output on, 0x01 clears errors, and 0x10 saves to
        /// EEPROM. For example, output on with save gives 0x14.
        /// </summary>
        public static void TxMsg_SetOutputVoltage(byte bDevAddr, ushort uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            ushort uiWriteCtrlWord = 0;

            if (bOutEnabled == true)
            {
                uiWriteCtrlWord = (ushort)0b_00000100;
            }
            else
            {
                uiWriteCtrlWord = (ushort)0b_00000000;
            }

            if (bClearErrors == true)
            {
                uiWriteCtrlWord |= (ushort)0b_00000001;
            }

            if (bSaveToEeprom == true)
            {
                uiWriteCtrlWord |= (ushort)0b_00010000;
            }

            byte[] baData;
            if (bSendOver2ndCOM == false)
            {
                byte[] baData2 = new byte[0];
                // Indices 0 to 5 are written, so channel 3 must declare at least 4 write-argument
                // bytes or the indexing throws.
                baData = new byte[Protocol_TCP3500_H060G.saChannels[3].bWriteArgsLengthInBytes + 2];

                baData[0] = Protocol_TCP3500_H060G.saChannels[3].bChannel_code;
                baData[1] = 128; //0x80
                // Voltage goes high byte first: 5000 becomes 0x13, 0x88.
                baData[2] = (byte)(uiVoltage >> 8);
                baData[3] = (byte)(uiVoltage & 0xFF);
                baData[4] = (byte)(uiWriteCtrlWord >> 8);
                baData[5] = (byte)(uiWriteCtrlWord & 0xFF);

                // The frame header asks for a reply (1), but the queue entry is NO_REPLY, so the
                // writer does not wait for one.
                SerialCom_TCP3500_H060G.SendMessage(CreateCompleteTxMessage(bDevAddr, baData, 1), SerialCom_TCP3500_H060G.NO_REPLY);

            }
            else
            {
                // The second port gets a bare packet: channel code, voltage high and low bytes,
                // the low byte of the control word, and a CRC8 over the first 4 bytes, with no
                // address header.
                byte[] baData2 = new byte[5];
                baData2[0] = Protocol_TCP3500_H060G.saChannels[3].bChannel_code;
                baData2[1] = (byte)(uiVoltage >> 8);
                baData2[2] = (byte)(uiVoltage & 0xFF);
                baData2[3] = (byte)(uiWriteCtrlWord & 0xFF);
                baData2[4] = (byte)Protocol_TCP3500_H060G.CRC8(baData2, baData2.Length - 1);

                SerialCom_TCP3500_H060G.SendMessage2ndCOM(baData2, SerialCom_TCP3500_H060G.NO_REPLY);
            }

        }
                               
        /// <summary>
        /// Sends the output control message without requesting or waiting for a reply.
        /// </summary>
        public static void TxMsg_SetOutputVoltageGlobal(byte bDevAddr, ushort uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSaveToEeprom)
        {
            ushort uiWriteCtrlWord = 0;

            if (bOutEnabled == true)
            {
                uiWriteCtrlWord = (ushort)0b_00000100;
            }
            else
            {
                uiWriteCtrlWord = (ushort)0b_00000000;
            }

            if (bClearErrors == true)
            {
                uiWriteCtrlWord |= (ushort)0b_00000001;
            }

            if (bSaveToEeprom == true)
            {
                uiWriteCtrlWord |= (ushort)0b_00010000;
            }


            byte[] baData2 = new byte[0];
            byte[] baData = new byte[Protocol_TCP3500_H060G.saChannels[3].bWriteArgsLengthInBytes + 2];

            baData[0] = Protocol_TCP3500_H060G.saChannels[3].bChannel_code;
            baData[1] = 128; //0x80
            baData[2] = (byte)(uiVoltage >> 8);
            baData[3] = (byte)(uiVoltage & 0xFF);
            baData[4] = (byte)(uiWriteCtrlWord >> 8);
            baData[5] = (byte)(uiWriteCtrlWord & 0xFF);

            // The same payload as the main-port path of TxMsg_SetOutputVoltage, but with a reply
            // request of 0 in the header.
            SerialCom_TCP3500_H060G.SendMessage(CreateCompleteTxMessage(bDevAddr, baData, 0), SerialCom_TCP3500_H060G.NO_REPLY);

        }
        


        public static ushort[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, ushort uiData)
        {
            // Code and write flag come before the channel's write arguments.
            byte[] baDataBytes = new byte[Protocol_TCP3500_H060G.saChannels[24].bWriteArgsLengthInBytes + 2];
            byte[] baData2 = new byte[0];

            baDataBytes[0] = Protocol_TCP3500_H060G.saChannels[24].bChannel_code;
            baDataBytes[1] = (byte)(0x80);

            // 0xFFFF is sent as 0x0000, and every other value goes high byte first.
            if (uiData != 0xFFFF)
            {
                baDataBytes[2] = (byte)(uiData >> 8);
                baDataBytes[3] = (byte)(uiData & 0xFF);
            }
            else
            {
                baDataBytes[2] = 0x00;
                baDataBytes[3] = 0x00;
            }

            // The message is queued to wait for a reply, and the method returns null without
            // reading that reply.
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baDataBytes, 1), true);

            return null;
        }

        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // Layout: code, 0x80, low byte of boot control, packet number high byte first, packet
            // data, CRC8. The CRC lands in the last byte only when channel 26 declares 5 write
            // argument bytes.
            byte[] baDataBytes = new byte[Protocol_TCP3500_H060G.saChannels[26].bWriteArgsLengthInBytes + baPacketData.Length + 1];
            byte[] baData2 = new byte[0];

            baDataBytes[0] = Protocol_TCP3500_H060G.saChannels[26].bChannel_code;
            baDataBytes[1] = (byte)(0x80);

            // Only the low byte of uiBootControl is sent.
            baDataBytes[2] = (byte)uiBootControl;
            baDataBytes[3] = (byte)(uiPacketNumber >> 8);
            baDataBytes[4] = (byte)(uiPacketNumber & 0xFF);

            // Packet bytes start at index 5, after the packet number. With 64 packet bytes and 5
            // write-argument bytes, the array is 70 long and the CRC goes at index 69.
            for (int j = 0; j < baPacketData.Length; j++)
            {
                baDataBytes[5 + j] = baPacketData[j];
            }

            baDataBytes[5 + baPacketData.Length] = (byte)Protocol_TCP3500_H060G.CRC8(baDataBytes, baDataBytes.Length - 1);

            SerialCom_TCP3500_H060G.SendMessage(CreateCompleteTxMessage(bReceiverAddress, baDataBytes, 1), true);

            return true;
        }

        public static ushort[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData)
        {
            // bChannelID indexes saChannels directly, so it must be a valid index into that table.
            byte[] baDataBytes = new byte[Protocol_TCP3500_H060G.saChannels[bChannelID].bReadArgsLengthInBytes + 2];
            byte[] baData2 = new byte[0];

            baDataBytes[0] = Protocol_TCP3500_H060G.saChannels[bChannelID].bChannel_code;
            // 0x00 in the second byte marks a read where writes use 0x80. Any read-argument bytes
            // stay zero.
            baDataBytes[1] = (byte)(0x00);

            SerialCom_TCP3500_H060G.SendMessage(CreateCompleteTxMessage(bReceiverAddress, baDataBytes, 1), true);

            return null;
        }

        public static ushort[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            // Exactly bWriteArgsLengthInBytes bytes are copied from bData, so bData must be at
            // least that long.
            byte[] baDataBytes = new byte[Protocol_TCP3500_H060G.saChannels[bChannelID].bWriteArgsLengthInBytes + 2];
            byte[] baData2 = new byte[0];

            baDataBytes[0] = Protocol_TCP3500_H060G.saChannels[bChannelID].bChannel_code;
            baDataBytes[1] = (byte)(0x80);
            if (Protocol_TCP3500_H060G.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int j = 0; j < Protocol_TCP3500_H060G.saChannels[bChannelID].bWriteArgsLengthInBytes; j++)
                {
                    baDataBytes[2 + j] = bData[j];
                }
            }

            // bResponseRequest goes into header byte 4, while the queue entry always waits for a
            // reply.
            SerialCom_TCP3500_H060G.SendMessage(CreateCompleteTxMessage(bReceiverAddress, baDataBytes, bResponseRequest), true);

            return null;
        }


        public static ushort[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            byte[] baDataBytes;
            // bCustomerOnly selects channel 22's code or channel 23's code. Both branches size the
            // array from channel 22's write-argument length.
            if (bCustomerOnly == true)
            {
                baDataBytes = new byte[baEepromData.Length + Protocol_TCP3500_H060G.saChannels[22].bWriteArgsLengthInBytes + 2];
                // The channel code is set only when data is present, so an empty array leaves byte
                // 0 as zero.
                if (baEepromData.Length > 0)
                {
                    baDataBytes[0] = Protocol_TCP3500_H060G.saChannels[22].bChannel_code;
                }
            }
            else
            {
                baDataBytes = new byte[baEepromData.Length + Protocol_TCP3500_H060G.saChannels[22].bWriteArgsLengthInBytes + 2];
                if (baEepromData.Length > 0)
                {
                    baDataBytes[0] = Protocol_TCP3500_H060G.saChannels[23].bChannel_code;
                }

            }
            byte[] baData2 = new byte[0];
            baDataBytes[1] = (byte)(0x80);
            // The pointer occupies bytes 2 and 3 and the data starts at byte 4, so the data fits
            // only if channel 22 declares at least 2 write-argument bytes.
            baDataBytes[2] = (byte)(bDataPointer >> 8);
            baDataBytes[3] = (byte)(bDataPointer & 0xFF);
            for (int j = 0; j < baEepromData.Length; j++)
            {
                baDataBytes[4 + j] = baEepromData[j];
            }

            // The header's reply request is 0, but the message is queued to wait for a reply.
            SerialCom_TCP3500_H060G.SendMessage(CreateCompleteTxMessage(bReceiverAddress, baDataBytes, 0), true);

            return null;
        }

        public static ushort[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, bool bCustomerOnly)
        {
            // Bytes 0 to 4 are written, so channel 22 must declare at least 3 read-argument bytes.
            byte[] baDataBytes = new byte[Protocol_TCP3500_H060G.saChannels[22].bReadArgsLengthInBytes + 2];
            byte[] baDataBytes2 = new byte[0];

            if (bCustomerOnly == true)
            {
                baDataBytes[0] = Protocol_TCP3500_H060G.saChannels[22].bChannel_code;
            }
            else
            {
                baDataBytes[0] = Protocol_TCP3500_H060G.saChannels[23].bChannel_code;
            }

            baDataBytes[1] = (byte)(0x00);
            baDataBytes[2] = (byte)(bDataPointer >> 8);
            baDataBytes[3] = (byte)(bDataPointer & 0xFF);
            // Only the low byte of uiLength is sent.
            baDataBytes[4] = (byte)(uiLength);

            SerialCom_TCP3500_H060G.SendMessage(CreateCompleteTxMessage(bReceiverAddress, baDataBytes, 1), true);

            return null;
        }


        public static ushort[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] baDataBytes = new byte[Protocol_TCP3500_H060G.saChannels[25].bReadArgsLengthInBytes + 2];
            byte[] baData2 = new byte[0];

            baDataBytes[0] = Protocol_TCP3500_H060G.saChannels[25].bChannel_code;
            baDataBytes[1] = (byte)(0x00);
            // Calibration reads carry only the pointer after the code and the read flag.
            baDataBytes[2] = (byte)(bCalibPointer);

            SerialCom_TCP3500_H060G.SendMessage(CreateCompleteTxMessage(bReceiverAddress, baDataBytes, 1), true);

            return null;
        }

        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] baDataBytes = new byte[Protocol_TCP3500_H060G.saChannels[25].bWriteArgsLengthInBytes + 2];
            byte[] baData2 = new byte[0];

            baDataBytes[0] = Protocol_TCP3500_H060G.saChannels[25].bChannel_code;
            baDataBytes[1] = (byte)(0x80);
            // Pointer, then the value high byte first: pointer 3 with 1000 gives 0x03, 0x03, 0xE8.
            baDataBytes[2] = (byte)(bCalibPointer);
            baDataBytes[3] = (byte)(uiData >> 8);
            baDataBytes[4] = (byte)(uiData & 0xFF);
            SerialCom_TCP3500_H060G.SendMessage(CreateCompleteTxMessage(bReceiverAddress, baDataBytes, 0), true);

            return true;
        }


        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Every parser here reads the control status from byte 7 and the payload from byte 8
            // onward.
            bCtrlStatus = (byte)baRxMsgData[7];
            // Frames whose length byte is 10 or less yield 0xFFFF. Otherwise bytes 8 and 9 are read
            // high byte first: 0x01, 0xF4 gives 500.
            if (baRxMsgData[1] > 10)
            {
                return (ushort)((ushort)(baRxMsgData[9] & 0xFF) + (ushort)(baRxMsgData[8] << 8));
            }
            else
            {
                return 0xFFFF;
            }
        }
                
        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Six bytes from index 8 are printed as two-digit numbers: 1,2,3,4,5,6 gives
            // "01.02.03-04.05.06". A value of 100 or more prints with three digits, and the frame
            // must be at least 14 bytes long.
            string str = (baRxMsgData[8] & 0xFF).ToString("00") + "."
                        + (baRxMsgData[8 + 1] & 0xFF).ToString("00") + "."
                        + (baRxMsgData[8 + 2] & 0xFF).ToString("00") + "-"
                        + (baRxMsgData[8 + 3] & 0xFF).ToString("00") + "."
                        + (baRxMsgData[8 + 4] & 0xFF).ToString("00") + "."
                        + (baRxMsgData[8 + 5] & 0xFF).ToString("00");

            bCtrlStatus = (byte)baRxMsgData[7];
            return (string)str;
        }

        public static ushort[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            ushort[] uiData = new ushort[4];
            bCtrlStatus = (byte)baRxMsgData[7];
            // Four big-endian words from bytes 8 to 15, so the frame needs at least 16 bytes.
            uiData[0] = (ushort)((ushort)(baRxMsgData[9] & 0xFF) + (ushort)(baRxMsgData[8] << 8));
            uiData[1] = (ushort)((ushort)(baRxMsgData[8 + 3] & 0xFF) + (ushort)(baRxMsgData[8 + 2] << 8));
            uiData[2] = (ushort)((ushort)(baRxMsgData[8 + 5] & 0xFF) + (ushort)(baRxMsgData[8 + 4] << 8));
            uiData[3] = (ushort)((ushort)(baRxMsgData[8 + 7] & 0xFF) + (ushort)(baRxMsgData[8 + 6] << 8));
            return uiData;
        }

        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus,out ushort bEepromAddress)
        {
            byte[] baData = null;
            bCtrlStatus = (byte)baRxMsgData[7];
            // This test uses the array length, not the frame's length byte. A frame shorter than
            // 11 bytes returns null with address 0.
            if (baRxMsgData.Length >= 11)
            {
                // The data runs from index 10 and leaves out the final byte, so a 20-byte frame
                // yields 9 bytes and an 11-byte frame yields an empty array.
                baData = new byte[(baRxMsgData.Length - 8 - 2) - 1];
                bEepromAddress = (ushort)((ushort)(baRxMsgData[8] << 8) + (ushort)(baRxMsgData[8 + 1] & 0xFF));
                System.Array.Copy(baRxMsgData, 8 + 2, baData, 0, baData.Length);
            }
            else
            {
                bEepromAddress = 0;
            }
            return baData;
        }

        public static ushort RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus,out byte bCalibrPointer)
        {
            bCalibrPointer = 0x00;
            bCtrlStatus = (byte)baRxMsgData[7];
            // Byte 8 is the calibration pointer, and the value is bytes 9 and 10, high byte first.
            // The value is 0xFFFF when the length byte is 11 or less.
            bCalibrPointer = (byte)(baRxMsgData[8] & 0xFF);
            if (baRxMsgData[1] > 11)
            {
                return (ushort)((ushort)(baRxMsgData[8 + 2] & 0xFF) + (ushort)(baRxMsgData[8 + 1] << 8));
            }
            else
            {
                return 0xFFFF;
            }
        }


        /// <summary>
        /// The message is copied, so the caller can reuse its array. The queue has no lock on the
        /// head, and the writer thread reads entries from the tail.
        /// </summary>
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // A full queue refuses the message, so the head never catches up with the tail.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
            {
                return false;
            }
            // The slot is filled before the head advances, so the writer never sees a half-written
            // entry at the old head.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
            for (int j = 0; j < baTxMessageData.Length; j++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[j] = baTxMessageData[j];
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
        /// Same ring logic as SendMessage, but for the second port's queue.
        /// </summary>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
            {
                return false;
            }
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];

            for (int j = 0; j < baTxMessageData.Length; j++)
            {
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[j] = baTxMessageData[j];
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
        /// Drops only the main queue's pending messages. The second port's queue and any reply wait
        /// already in progress are left as they are.
        /// </summary>
        public static void ResetTxBuffer()
        {
            // flush outstanding data to reset everything
            lock (oTxBufLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }



        /// <summary>
        /// Frame layout: 0xFF, total length, receiver, sender, reply request, 0x01, payload,
        /// checksum. With a 6-byte payload the frame is 13 bytes, byte 1 is 13, and the last byte
        /// is the low byte of the sum of the first 12 bytes.
        /// </summary>
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            byte[] bTxMsgNew = new byte[bTxdata.Length + 6 + 1];
            UInt16 bTxMsgCheckSum = 0;

            bTxMsgNew[0] = (byte)0xFF;
            bTxMsgNew[1] = (byte)(7 + (byte)bTxdata.Length);
            bTxMsgNew[2] = (byte)bReceiverAddr;
            bTxMsgNew[3] = (byte)Protocol_TCP3500_H060G.SenderAddress;
            bTxMsgNew[4] = (byte)bReplyRequest;
            bTxMsgNew[5] = (byte)0x01;

            for (int j = 0; j < bTxdata.Length; j++)
            {
                bTxMsgNew[j + 6] = bTxdata[j];
            }

            for (int j = 0; j < bTxMsgNew.Length - 1; j++)
            {
                bTxMsgCheckSum += bTxMsgNew[j];
            }

            bTxMsgNew[bTxMsgNew.Length - 1] = (byte)(bTxMsgCheckSum & 0xff);

            return bTxMsgNew;
        }

        /// <summary>
        /// Write loop. It sends only when no reply is pending and the timeout timer is off, then
        /// sleeps 8 ms after that pass; every loop also sleeps 2 ms.
        /// </summary>
        public static void SendTxData()
        {

            bRxEnable = false;
            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {
                // A timeout that fired during a reply wait releases the gate, so the next queued
                // message can go out.
                if (bMsgReplyTimeOuted == true && bRxEnable == true)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }

                if (bRxEnable == false && tmrMsgReplyTimeOut.IsEnabled == false)
                {
                    // The tail is captured before sending, so a ResetTxBuffer during the write is
                    // detected below.
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        // Get the next message to be sent from the queue
                        if (saTxMessageBuf[bSentTail].bWaitReply == true)
                        {
                            // 20 ms at a 10 ms tick sets a limit of 2 ticks, so the wait ends on
                            // the third tick, about 30 ms later.
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 20);
                            bRxEnable = true;
                        }

                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);

                        ((Utility)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 0x7F),saTxMessageBuf[bSentTail].baTxMessage);

                        // Increment the pointer to the next message to be sent, unless
                        // ResetTxBuffer moved the tail meanwhile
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


                    // The second port is served only when the main gate is open, one packet per
                    // pass, and never waits for a reply.
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        // Get the next message to be sent from the queue
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);

                        // Increment the pointer to the next message to be sent
                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == 40)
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
        /// Read loop. It drains the port FIFO a byte at a time into the frame parser, then sleeps 1
        /// ms when the FIFO is empty.
        /// </summary>
        public static void ReadRxData()
        {
            byte bData;

            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {

                Protocol_TCP3500_H060G.RxMessage tempRxMessage;

                while (COMport.GetFifoByte(out bData))
                {

                    if (Protocol_TCP3500_H060G.RxedMessageFrame(bData, out tempRxMessage) == true)
                    {
                        // A complete frame ends any reply wait and stops the timer, so the writer
                        // can send again. When disabling, the 500 argument is ignored.
                        bRxEnable = false;
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);
                        // The receive ring is not checked for fullness, and each stored frame is
                        // dispatched right away.
                        RxMessageBuf[bRxMessageBufHead] = tempRxMessage;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                        {
                            bRxMessageBufHead = 0;
                        }

                        SortRxedMessagesByAddress();
                    }

                }
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Dispatches only the oldest pending frame per call. Devices from index 1 that have
        /// broadcast or search enabled get every frame; the others get a frame only when its sender
        /// matches their address, and the else keeps any device from getting it twice.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte msgSrc = 0;
            byte[] baRxMsg = null;

            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                baRxMsg = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                msgSrc = (byte)MODULE_SRC.TCP3500_H060G_DC_SOURCE;

                //device traffic
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    if (((Device_TCP3500_H060G)DeviceManager.DevList[i]).bBroadCastEnabled == true || ((Device_TCP3500_H060G)DeviceManager.DevList[i]).bSearchEnabled == true)
                    {
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, msgSrc, baRxMsg);
                    }
                    else if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr)
                    {
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, msgSrc, baRxMsg);
                    }
                }

                ((Utility)DeviceManager.DevList[0]).AddMessage(true, (byte)RxMessageBuf[bRxMessageBufTail].bSenderAddress, baRxMsg);

                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                {
                    bRxMessageBufTail = 0;
                }
            }
        }

        /// <summary>
        /// On enable, the limit is the timeout divided by the tick interval's millisecond part, so
        /// 20 at 10 ms gives 2. Disabling stops the timer only if it is running.
        /// </summary>
        private static void MsgReplyTimeout(bool enable,ushort uiTimeOut1Ms)
        {
            if (enable==true)
            {
                uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else
            {
                if (enable==false && tmrMsgReplyTimeOut.IsEnabled == true)
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;
                }
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread. Once the count passes the limit, it stops the timer and
        /// raises the timeout flag that the writer checks.
        /// </summary>
        static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {

            uiMsgReplyTimeOutTickCnt++;
            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
            }
        }

        static void tmrSerial_Tick(object sender, EventArgs e)
        {
        }



        /// <summary>
        /// True only when no reply wait or timer is active and the main queue is empty. The second
        /// port's queue is not checked.
        /// </summary>
        public static bool NoMoreMessagesExpected()
        {
            if (tmrMsgReplyTimeOut.IsEnabled == false && bRxEnable == false && bTxMessageBufTail == bTxMessageBufHead)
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
