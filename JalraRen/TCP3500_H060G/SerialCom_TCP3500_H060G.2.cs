/*
 * Builds command frames for devices on a serial link, queues them in a 40-slot ring, sends them
 * one at a time from a background writer thread, and hands replies gathered by a background reader
 * thread to the matching devices. TxMsg_* methods fill a channel payload, CreateCompleteTxMessage
 * wraps it with a header and checksum, and SendMessage copies it into the ring that SendTxData
 * drains. When a queued message expects a reply, the writer arms a dispatcher timer and sets
 * bRxEnable, and sends nothing more until ReadRxData receives a complete frame or the timer
 * expires. Each received frame is stored in a second ring and passed on at once by
 * SortRxedMessagesByAddress. EnableSerialCom must run first to start both threads, and the RxMsg_*
 * methods decode reply bytes at fixed offsets.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Markup;

using JalraRen.TCP3500_H060G;




namespace JalraRen.TCP3500_H060G
{
    /// <summary>
    /// All state is static and shared by the UI thread, the writer thread, the reader thread and
    /// the dispatcher timer callback. Static initialization reads Application.Current.Dispatcher,
    /// so the class must first be used while a WPF Application exists.
    /// </summary>
    public static class SerialCom_TCP3500_H060G
    {
        /// <summary>
        /// Each loop keeps running only while its enable flag is set and the thread field still
        /// refers to the thread running it. Replacing these fields therefore makes an older loop
        /// end on its next check.
        /// </summary>
        public static System.Threading.Thread readThread;
        public static System.Threading.Thread writeThread;

        /// <summary>
        /// The worker loops poll these flags on every pass, so clearing one stops its thread after
        /// its current sleep.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;

        /// <summary>
        /// Both rings use head as the next slot to write and tail as the next slot to read. Head
        /// equal to tail means the ring is empty.
        /// </summary>
        public static Protocol_TCP3500_H060G.RxMessage[] RxMessageBuf = new Protocol_TCP3500_H060G.RxMessage[SerialCom_TCP3500_H060G.RX_MSG_BUF_SIZE];
        public static Protocol_TCP3500_H060G.TxMessage[] saTxMessageBuf = new Protocol_TCP3500_H060G.TxMessage[SerialCom_TCP3500_H060G.TX_MSG_BUF_SIZE];

        /// <summary>
        /// Byte indices are enough because both rings hold 40 slots. The reader advances the Rx
        /// head, and SortRxedMessagesByAddress advances the Rx tail.
        /// </summary>
        public static Byte bRxMessageBufTail = 0;
        public static Byte bRxMessageBufHead = 0;

        public static Byte bTxMessageBufTail = 0;
        public static Byte bTxMessageBufHead = 0;
        /// <summary>
        /// Guards the main-port tail, so that ResetTxBuffer and the writer's tail advance cannot
        /// interleave.
        /// </summary>
        private static readonly object oTxBufLock = new object();

        public static byte[] baDeviceAddressList;

        //for 2ndCom
        public static Protocol_TCP3500_H060G.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TCP3500_H060G.TxMessage[SerialCom_TCP3500_H060G.TX_MSG_BUF_SIZE];
        /// <summary>
        /// Indices for the second-port ring. Only SendMessage2ndCOM moves the head and only
        /// SendTxData moves the tail.
        /// </summary>
        public static Byte bTxMessageBufTail2ndCOM = 0;
        public static Byte bTxMessageBufHead2ndCOM = 0;
        //for 2ndCom

        public const Byte RX_MSG_BUF_SIZE = 40;
        /// <summary>
        /// One slot is always left empty to tell full from empty, so each ring holds at most 39
        /// waiting messages.
        /// </summary>
        public const Byte TX_MSG_BUF_SIZE = 40;


        public static bool _bLockThread = true;
        /// <summary>
        /// Values for the bWaitReply argument of SendMessage. WAIT_REPLY makes the writer hold back
        /// later messages until a reply arrives or the timeout ends.
        /// </summary>
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        /// <summary>
        /// True while the writer is waiting for a reply. The writer sets it before sending, and it
        /// is cleared by the reader on any complete frame or by the writer after a timeout.
        /// </summary>
        public static bool bRxEnable = false;

        /// <summary>
        /// Ticks every 10 ms on the application dispatcher, so tmrMsgReplyTimeOut_Tick runs on the
        /// UI thread. MsgReplyTimeout divides by this interval to turn milliseconds into ticks.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 10), DispatcherPriority.Normal, tmrMsgReplyTimeOut_Tick, System.Windows.Application.Current.Dispatcher);
        /// <summary>
        /// Timeout state: the limit in ticks, the ticks counted so far, and a flag the tick handler
        /// raises for the writer loop to consume.
        /// </summary>
        private static bool bMsgReplyTimeOuted = false;
        private static UInt16 uiMsgReplyTimeOutTickCnt = 0;
        private static UInt16 uiMsgReplyTimeOut = 0;

        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;

        public static DispatcherTimer tmrSerial = new DispatcherTimer();

        private static bool _bSerialComEnabled = false;

        public static bool bSerialComEnabled
        {
            get { return _bSerialComEnabled; }
            set { _bSerialComEnabled = value; }
        }

        private static winMainWindow _winMain;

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

        public static winMainWindow winMain
        {
            get { return _winMain; }
            set { _winMain = value; }
        }



        /// <summary>
        /// Always returns true. Enabling while already enabled does nothing. Disabling only clears
        /// the flags and does not wait for the threads to finish. Enabling again builds new Thread
        /// objects, so loops left from an earlier start exit through their thread-identity check.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            if (bEnable && !bSerialComEnabled)
            {
                readThread = new Thread(ReadRxData);
                writeThread = new Thread(SendTxData);

                bReadThreadEnable = true;
                // A newly constructed thread is Unstarted, so this test passes and Start runs.
                // Priority is raised only after both threads have started.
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

            else if (!bEnable && bSerialComEnabled)
            {

                // The loops see these flags on their next pass and return, which can be a few
                // milliseconds after this method returns.
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;
                return true;
            }
            else
                return true;
        }





        ////////////////////////////////////////
        //misc routines
        //// On/Off, Clear error, Save to EEPROM sent to address 0, special case, NO RESPONSE MESSAGE 
        public static void TxMsg_SetOutputVoltage(byte bDevAddr, ushort uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            // Control word bits are 4 for output enable, 1 for clear errors and 16 for save to
            // EEPROM. For example, enabled and saved gives 4 | 16 = 20, which is sent as bytes
            // 0x00 and 0x14.
            UInt16 uiCtrl;
            if (bOutEnabled)
                uiCtrl = 4;
            else
                uiCtrl = 0;

            if (bClearErrors)
                uiCtrl |= 1;

            if (bSaveToEeprom)
                uiCtrl |= 16;

            // Main-port path. The payload is the channel 3 code, then 128 (writes use 128 in byte
            // 1 where reads use 0), then the voltage and the control word, each high byte first.
            // The array has six bytes only if channel 3's write-arg length is at least 4.
            if (!bSendOver2ndCOM)
            {
                byte[] baDataToSend = new byte[0];

                byte[] baTxData = new byte[Protocol_TCP3500_H060G.saChannels[3].bWriteArgsLengthInBytes + 2];
                baTxData[0] = Protocol_TCP3500_H060G.saChannels[3].bChannel_code;
                baTxData[1] = 128;
                // For example, a voltage of 1200 (0x04B0) becomes bytes 0x04 and 0xB0.
                baTxData[2] = (byte)(uiVoltage >> 8);
                baTxData[3] = (byte)(uiVoltage & 0xff);
                baTxData[4] = (byte)(uiCtrl >> 8);
                baTxData[5] = (byte)(uiCtrl & 0xff);
                // Reply request 1 is written in the frame, but the message is queued with
                // NO_REPLY, so the writer does not wait for an answer.
                baDataToSend = CreateCompleteTxMessage(bDevAddr, baTxData, 1);
                SendMessage(baDataToSend, NO_REPLY);
            }
            else
            {
                // Second-port path: a bare 5-byte packet with no CreateCompleteTxMessage header.
                // Only the low byte of the control word is sent, and bits 1, 4 and 16 all fit in
                // it.
                byte[] baDataToSend = new byte[5];
                baDataToSend[0] = Protocol_TCP3500_H060G.saChannels[3].bChannel_code;
                baDataToSend[1] = (byte)(uiVoltage >> 8);
                baDataToSend[2] = (byte)(uiVoltage & 0xff);
                baDataToSend[3] = (byte)(uiCtrl & 0xff);
                // CRC8 is given the buffer and Length - 1, and its result fills the final byte.
                baDataToSend[4] = (byte)(Protocol_TCP3500_H060G.CRC8(baDataToSend, baDataToSend.Length - 1));
                SendMessage2ndCOM(baDataToSend, NO_REPLY);
            }
        }
        /// <summary>
        /// Builds the same payload as the main-port branch of TxMsg_SetOutputVoltage. The
        /// difference is that the frame carries reply request 0, and this method only uses the main
        /// port.
        /// </summary>
        public static void TxMsg_SetOutputVoltageGlobal(byte bDevAddr, ushort uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSaveToEeprom )
        {
            UInt16 uiCtrl;
            if (bOutEnabled)
                uiCtrl = 4;
            else
                uiCtrl = 0;

            if (bClearErrors)
                uiCtrl |= 1;

            if (bSaveToEeprom)
                uiCtrl |= 16;


            byte[] baDataToSend = new byte[0];
           
            byte[] baTxData = new byte[Protocol_TCP3500_H060G.saChannels[3].bWriteArgsLengthInBytes + 2];
            baTxData[0] = Protocol_TCP3500_H060G.saChannels[3].bChannel_code;
            baTxData[1] = 128;
            baTxData[2] = (byte)(uiVoltage >> 8);
            baTxData[3] = (byte)(uiVoltage & 0xff);
            baTxData[4] = (byte)(uiCtrl >> 8);
            baTxData[5] = (byte)(uiCtrl & 0xff);

            baDataToSend = CreateCompleteTxMessage(bDevAddr, baTxData, 0);

            SendMessage(baDataToSend, NO_REPLY);
        }

        /// <summary>
        /// The payload is sized from channel 24's write-arg length with no +2, so that length must
        /// be at least 4 to hold the code, 128 and two data bytes. This always returns null, and
        /// the reply reaches the devices through the reader thread.
        /// </summary>
        public static UInt16[] TxMsg_WriteDebugStatusWord(Byte bReceiverAddress, UInt16 uiData)
        {
            byte[] baTxData = new byte[Protocol_TCP3500_H060G.saChannels[24].bWriteArgsLengthInBytes];
            byte[] baDataToSend = new byte[0];

            baTxData[0] = Protocol_TCP3500_H060G.saChannels[24].bChannel_code;
            baTxData[1] = 128;

            // An input of 0xFFFF is sent as zero; every other value is sent high byte first.
            if (uiData != 0xFFFF)
            {
                baTxData[2] = (byte)(uiData >> 8);
                baTxData[3] = (byte)(uiData & 0xff);
            }
            else
            {
                baTxData[2] = (byte)(0);
                baTxData[3] = (byte)(0);
            }
            baDataToSend = CreateCompleteTxMessage(bReceiverAddress, baTxData, 1);
            SendMessage(baDataToSend, WAIT_REPLY);

            return null;
        }

        /// <summary>
        /// Payload layout: channel 26 code, 128, the low byte of the boot control, the packet
        /// number high byte first, the packet data from index 5, and a CRC8 in the last byte. For
        /// example, a write-arg length of 5 and a 64-byte packet give a 70-byte array with the CRC
        /// at index 69.
        /// </summary>
        public static bool TxMsg_WriteBootloader(Byte bReceiverAddress, UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            byte[] baTxData = new byte[Protocol_TCP3500_H060G.saChannels[26].bWriteArgsLengthInBytes + baPacketData.Length + 1];
            byte[] baDataToSend = new byte[0];

            baTxData[0] = Protocol_TCP3500_H060G.saChannels[26].bChannel_code;
            baTxData[1] = 128;
            baTxData[2] = (byte)(uiBootControl);
            baTxData[3] = (byte)(uiPacketNumber >> 8);
            baTxData[4] = (byte)(uiPacketNumber & 0xff);

            // The packet data lands at fixed index 5, right after the packet number, whatever
            // channel 26's write-arg length is. That length only sets how large the array is.
            for (int ii = 0; ii < baPacketData.Length; ii++)
            {
                baTxData[5 + ii] = baPacketData[ii];
            }


            // The CRC covers every earlier payload byte, including the channel code and header
            // fields, and the whole payload is then framed again with its own checksum.
            baTxData[5 + baPacketData.Length] =(byte)( Protocol_TCP3500_H060G.CRC8(baTxData, baTxData.Length -1));
            baDataToSend = CreateCompleteTxMessage(bReceiverAddress, baTxData, 1);
            SendMessage(baDataToSend, WAIT_REPLY);
            return true;
        }

        ////////////////////////////////////////
        //get channel value routines

        public static UInt16[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, UInt16 uiData)
        {
            byte[] baTxData = new byte[Protocol_TCP3500_H060G.saChannels[bChannelID].bReadArgsLengthInBytes + 2];
            byte[] baDataToSend = new byte[0];

            baTxData[0] = Protocol_TCP3500_H060G.saChannels[bChannelID].bChannel_code;
            baTxData[1] = 0;

            baDataToSend = CreateCompleteTxMessage(bReceiverAddress, baTxData, 1);
            SendMessage(baDataToSend, WAIT_REPLY);

            return null;
        }

        /// <summary>
        /// Copies exactly the channel's write-arg length from bData, so bData must be at least that
        /// long. The caller's reply-request byte goes into the frame, and the message is queued
        /// with WAIT_REPLY.
        /// </summary>
        public static UInt16[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            byte[] baTxData = new byte[Protocol_TCP3500_H060G.saChannels[bChannelID].bWriteArgsLengthInBytes + 2];
            byte[] baDataToSend = new byte[0];

            baTxData[0] = Protocol_TCP3500_H060G.saChannels[bChannelID].bChannel_code;
            baTxData[1] = 128;

            // Channels with no write arguments send just the code and 128.
            if (Protocol_TCP3500_H060G.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int ii = 0; ii < Protocol_TCP3500_H060G.saChannels[bChannelID].bWriteArgsLengthInBytes; ii++)
                {
                    baTxData[2 + ii] = bData[ii];
                }
            }
            baDataToSend = CreateCompleteTxMessage(bReceiverAddress, baTxData, bResponseRequest);
            SendMessage(baDataToSend, WAIT_REPLY);
            return null;
        }


        /// <summary>
        /// The customer-only flag picks channel 22's code, and otherwise channel 23's. The array is
        /// sized from channel 22 plus the data, so the spare bytes after the data stay zero. The
        /// message is queued with WAIT_REPLY even though reply request 0 goes into the frame.
        /// </summary>
        public static UInt16[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, byte[] baEepromData, bool bCustomerOnly)
        {


            byte[] baTxData = new byte[baEepromData.Length + Protocol_TCP3500_H060G.saChannels[22].bWriteArgsLengthInBytes + 2];
            byte[] baDataToSend = new byte[0];
            if (bCustomerOnly)
            {
                // With empty data, byte 0 is left as zero instead of a channel code.
                if (baEepromData.Length != 0)
                {
                    baTxData[0] = Protocol_TCP3500_H060G.saChannels[22].bChannel_code;
                }
            }
            else
            {
                if (baEepromData.Length != 0)
                {
                    baTxData[0] = Protocol_TCP3500_H060G.saChannels[23].bChannel_code;
                }
            }

            baTxData[1] = 128;
            // bDataPointer is a byte, so byte 2 is always 0 and byte 3 carries the whole pointer.
            baTxData[2] = (byte)(bDataPointer >> 8);
            baTxData[3] = (byte)(bDataPointer & 0xff);

            for (int ii = 0; ii < baEepromData.Length; ii++)
            {
                baTxData[4 + ii] = baEepromData[ii];
            }

            baDataToSend = CreateCompleteTxMessage(bReceiverAddress, baTxData, 0);
            SendMessage(baDataToSend, WAIT_REPLY);
            return null;
        }

        /// <summary>
        /// The array is sized from channel 22's read-arg length even when channel 23 is chosen. The
        /// pointer goes into bytes 2–3, and only the low byte of uiLength is sent, so a length of
        /// 300 goes out as 44.
        /// </summary>
        public static UInt16[] TxMsg_ReadEepromData(byte  bReceiverAddress, byte bDataPointer, UInt16 uiLength, bool bCustomerOnly)
        {

            byte[] baTxData = new byte[Protocol_TCP3500_H060G.saChannels[22].bReadArgsLengthInBytes + 2];
            byte[] baDataToSend = new byte[0];

            if (bCustomerOnly)
            {
                baTxData[0] = Protocol_TCP3500_H060G.saChannels[22].bChannel_code;
            }
            else
            {
                baTxData[0] = Protocol_TCP3500_H060G.saChannels[23].bChannel_code;
            }
                baTxData[1] = 0;
            baTxData[2] = (byte)(bDataPointer >> 8);
            baTxData[3] = (byte)(bDataPointer & 0xff);
            baTxData[4] = (byte)(uiLength);

            baDataToSend = CreateCompleteTxMessage(bReceiverAddress, baTxData, 1);
            SendMessage(baDataToSend, WAIT_REPLY);
            return null;
        }

        /// <summary>
        /// Payload is the channel 25 code, 0 and the calibration pointer. The value comes back
        /// later and is decoded by RxMsg_ReadCalibrationData.
        /// </summary>
        public static UInt16[] TxMsg_ReadCalibrationData(Byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {
            byte[] baTxData = new byte[Protocol_TCP3500_H060G.saChannels[25].bReadArgsLengthInBytes + 2];
            byte[] baDataToSend = new byte[0];

            baTxData[0] = Protocol_TCP3500_H060G.saChannels[25].bChannel_code;
            baTxData[1] = 0;
            baTxData[2] = bCalibPointer;

            baDataToSend = CreateCompleteTxMessage(bReceiverAddress, baTxData, 1);
            SendMessage(baDataToSend, WAIT_REPLY);

            return null;
        }

        /// <summary>
        /// Payload is the code, 128, the pointer and the value high byte first. This returns true
        /// once the message has been handed to SendMessage.
        /// </summary>
        public static bool TxMsg_WriteCalibrationData(Byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {
            byte[] baTxData = new byte[Protocol_TCP3500_H060G.saChannels[25].bWriteArgsLengthInBytes + 2];
            byte[] baDataToSend = new byte[0];

            baTxData[0] = Protocol_TCP3500_H060G.saChannels[25].bChannel_code;
            baTxData[1] = 128;
            baTxData[2] = bCalibPointer;
            baTxData[3] = (byte)(uiData >> 8);
            baTxData[4] = (byte)(uiData & 0xff);

            baDataToSend = CreateCompleteTxMessage(bReceiverAddress, baTxData, 0);
            SendMessage(baDataToSend, WAIT_REPLY);

            return true;
        }




        ////////////////////////////////////////
        //route Rx msgs to appropriate function

        public static UInt16 RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {


            // In replies, byte 7 is the control status and byte 1 the frame length. A length above
            // 10 means a value is present in bytes 8 and 9, high byte first. Otherwise 0xffff is
            // returned.
            bCtrlStatus = baRxMsgData[7];
            if (baRxMsgData[1] > 10)
            {
                UInt16 uiChanVal;
                // For example, bytes 0x01 and 0x2C at offsets 8 and 9 give 0x012C, which is 300.
                uiChanVal = (UInt16)((baRxMsgData[9] & 0xff) + (baRxMsgData[8] << 8));
                return uiChanVal;
            }
            else
            {
                return 0xffff;

            }
        }

        /// <summary>
        /// Formats six bytes from offsets 8–13 as two-digit numbers: three joined by dots, a dash,
        /// then three more. Bytes 1,2,3,4,5,6 give "01.02.03-04.05.06", and values of 100 or more
        /// print three digits. The frame must be at least 14 bytes long.
        /// </summary>
        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {

            string sFwRevString;
            sFwRevString = (baRxMsgData[8] & 0xff).ToString("00") + "." +
                (baRxMsgData[9] & 0xff).ToString("00") + "." +
                (baRxMsgData[10] & 0xff).ToString("00") + '-' +
                (baRxMsgData[11] & 0xff).ToString("00") + "." +
                (baRxMsgData[12] & 0xff).ToString("00") + "." +
                (baRxMsgData[13] & 0xff).ToString("00");

            bCtrlStatus = baRxMsgData[7];
            return sFwRevString;
        }

        /// <summary>
        /// Decodes four words, high byte first, from offsets 8–15, so the frame needs at least 16
        /// bytes.
        /// </summary>
        public static UInt16[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            UInt16[] uiChanVal = new UInt16[4];

            bCtrlStatus = baRxMsgData[7];
            uiChanVal[0] = (UInt16)((baRxMsgData[9] & 0xff) + (baRxMsgData[8] << 8));
            uiChanVal[1] = (UInt16)((baRxMsgData[11] & 0xff) + (baRxMsgData[10] << 8));
            uiChanVal[2] = (UInt16)((baRxMsgData[13] & 0xff) + (baRxMsgData[12] << 8));
            uiChanVal[3] = (UInt16)((baRxMsgData[15] & 0xff) + (baRxMsgData[14] << 8));

            return uiChanVal;
        }

        /// <summary>
        /// Uses the array length, not the length byte. With 11 or more bytes, the address comes
        /// from bytes 8–9 and the data from index 10 up to but not including the final byte. A
        /// 20-byte frame yields 9 data bytes. Shorter frames return null with address 0.
        /// </summary>
        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out UInt16 bEepromAddress)
        {
            byte[] bBuff = null;

            bCtrlStatus = baRxMsgData[7];
            if (baRxMsgData.Length >= 11)
            {
                // An 11-byte frame gives an empty array, not null.
                bBuff = new byte[(baRxMsgData.Length - 8 - 2 - 1)];
                bEepromAddress = (UInt16)((baRxMsgData[8] << 8) +
                    (baRxMsgData[9] & 0xff));
                Array.Copy(baRxMsgData, 10, bBuff, 0, bBuff.Length);


            }
            else
            {
                bEepromAddress = 0;
            }

            return bBuff;
        }

        /// <summary>
        /// The pointer always comes from byte 8. The value is read from bytes 9–10, high byte
        /// first, only when the length byte exceeds 11. For example, 0x03 and 0xE8 give 1000; a
        /// shorter frame returns 0xffff.
        /// </summary>
        public static UInt16 RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            UInt16 uiChanVal = 0;

            bCalibrPointer = 0;
            bCtrlStatus = baRxMsgData[7];
            bCalibrPointer = (byte)(baRxMsgData[8] & 0xff);
            if (baRxMsgData[1] > 11)
            {
                uiChanVal = (UInt16)((baRxMsgData[10] & 0xff) + (baRxMsgData[9] << 8));
                return uiChanVal;
            }
            else
            {
                return 0xffff;

            }
        }


        ////////////////////////////////////////
        //High level Comm Routines



        //bWaitReply indicates that this message will cause a device to respond. Messages that have 
        //REPLY_MODE_NEVER_REPLY need to have bWaitReply set to False
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // Full test: with head 39 and tail 0, (39 + 1) % 40 equals 0, which equals tail. The
            // message is then dropped and false is returned.
            if ((bTxMessageBufHead + 1) % SerialCom_TCP3500_H060G.TX_MSG_BUF_SIZE == bTxMessageBufTail)
            {
                return false;
            }
            // The bytes are copied, so the caller may reuse its array after this returns.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];

            for (int ii = 0; ii < baTxMessageData.Length; ii++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[ii] = baTxMessageData[ii];
            }

            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;
            // message is put into ring buffer and written out in SendTxData
            bTxMessageBufHead++;
            // Wraps the head from 40 back to 0. The head moves only after the slot is filled,
            // because the writer treats head differing from tail as a message being ready.
            if (bTxMessageBufHead == SerialCom_TCP3500_H060G.TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead = 0;
            }
            return true;
        }

        /// <summary>
        /// Same ring scheme as SendMessage. bWaitReply is stored, but the writer sends second-port
        /// messages without waiting for any reply.
        /// </summary>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            if ((bTxMessageBufHead2ndCOM + 1) % SerialCom_TCP3500_H060G.TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
            {
                return false;
            }
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];

            for (int ii = 0; ii < baTxMessageData.Length; ii++)
            {
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[ii] = baTxMessageData[ii];
            }

            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;
            // message is put into ring buffer and written out in SendTxData
            bTxMessageBufHead2ndCOM++;
            if (bTxMessageBufHead2ndCOM == SerialCom_TCP3500_H060G.TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead2ndCOM = 0;
            }
            return true;
        }

        /// <summary>
        /// Discards every pending main-port message by moving tail up to head. It leaves the
        /// second-port ring, a running reply wait and the Rx ring untouched.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxBufLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        /// <summary>
        /// Frame layout: 0xFF, the total length, receiver, sender, reply request, a constant 1, the
        /// payload, and a checksum. For example, a 2-byte payload makes a 9-byte frame with byte 1
        /// set to 9.
        /// </summary>
        public static byte[] CreateCompleteTxMessage(Byte bReceiverAddr, byte[] bTxdata, Byte bReplyRequest)
        {
            byte[] bBuff1 = new byte[bTxdata.Length + 6 + 1];
            UInt16 uiSum = 0;

            bBuff1[0] = 0xFF;
            // The length counts the whole frame including the checksum, and it wraps for payloads
            // longer than 248 bytes.
            bBuff1[1] = (Byte)(7 + (Byte)bTxdata.Length);
            bBuff1[2] = bReceiverAddr;
            bBuff1[3] = Protocol_TCP3500_H060G.SenderAddress;
            bBuff1[4] = bReplyRequest;
            bBuff1[5] = 1;
            for (int ii = 0; ii < bTxdata.Length; ii++)
            {
                bBuff1[6 + ii] = bTxdata[ii];
            }
            // The checksum is the sum of every byte before it, modulo 256. If the UInt16 sum
            // wraps, its low byte is still correct.
            for (int ii = 0; ii < bBuff1.Length - 1; ii++)
            {
                uiSum = (UInt16)(uiSum + bBuff1[ii]);
            }
            bBuff1[bBuff1.Length - 1] = (byte)(uiSum & 0xff);
            return bBuff1;
        }




        /// <summary>
        /// The writer loop sends at most one main-port message and one second-port message per
        /// pass. Passes that send are about 10 ms apart, and passes blocked by a reply wait are 2
        /// ms apart.
        /// </summary>
        public static void SendTxData()
        {

            bRxEnable = false;
            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {
                // A timeout with a reply still pending ends the wait, so the next queued message
                // can go out.
                if (bMsgReplyTimeOuted && bRxEnable)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }

                // Sends only when no reply is pending and the timer is stopped. The reader stops
                // the timer on a received frame, and the tick handler stops it on expiry.
                if (!bRxEnable && !tmrMsgReplyTimeOut.IsEnabled)
                {
                    // The tail is copied first so that the locked check below notices if
                    // ResetTxBuffer moved it during the write. In that case the tail is not
                    // advanced a second time.
                    Byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        // The wait is armed before the write, so a reply that arrives at once
                        // finds bRxEnable already set and clears it. A 20 ms timeout becomes a
                        // limit of 2 ticks, so it expires on the third 10 ms tick, about 30 ms
                        // later.
                        if (saTxMessageBuf[bSentTail].bWaitReply)
                        {
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 20);
                            bRxEnable = true;
                        }

                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                        ((Utility)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 0x7F), saTxMessageBuf[bSentTail].baTxMessage);
                        lock (oTxBufLock)
                        {
                            if (bTxMessageBufTail == bSentTail)
                            {
                                bTxMessageBufTail++;
                                if (bTxMessageBufTail == SerialCom_TCP3500_H060G.TX_MSG_BUF_SIZE)
                                {
                                    bTxMessageBufTail = 0;
                                }
                            }
                        }
                    }
                    //for 2ndCom
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);

                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == SerialCom_TCP3500_H060G.TX_MSG_BUF_SIZE)
                        {
                            bTxMessageBufTail2ndCOM = 0;
                        }
                    }
                    //for 2ndCom


                    Thread.Sleep(8); // delay interval from sending messages = 10ms.
                }
                // just taking up time.
                Thread.Sleep(2);

            }
        }

        // keep reading and sorting messages until runtime flag goes low. 
        public static void ReadRxData()
        {
            byte RxedData = 0;
            // Drains every available byte, feeding each to the frame parser. When a frame
            // completes, the reader stores it and dispatches it right away before reading on.
            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                while (COMport.GetFifoByte(out RxedData))
                {
                    //RxMessageBuf simply contains a FIFO(message buffer) of messages from the COM port
                    Protocol_TCP3500_H060G.RxMessage RxMessage;
                    if (Protocol_TCP3500_H060G.RxedMessageFrame(RxedData, out RxMessage))
                    {
                        // Any complete frame ends the reply wait, whichever device sent it.
                        bRxEnable = false;      //  response message reply, wait flags cleared
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);
                        RxMessageBuf[bRxMessageBufHead] = RxMessage;

                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == SerialCom_TCP3500_H060G.RX_MSG_BUF_SIZE)
                            bRxMessageBufHead = 0;

                        // Called after each stored frame, so the Rx tail catches up with the head
                        // every time, and this one-message-per-call sort keeps pace.
                        SortRxedMessagesByAddress();
                    }
                }
                //// lets see how busy we can make the dual port memory accesses.
                Thread.Sleep(1);
            }
        }

        //this function takes any messages from the Rx buffer and sorts them by device
        public static void SortRxedMessagesByAddress()
        {
            // Handles at most one message per call. Entry 0 of the device list is a Utility log
            // and is skipped in the loop. Every later entry is cast to Device_TCP3500_H060G, so
            // any other type there throws InvalidCastException.
            byte MessageType = 0;
            byte[] rcvData = null;

            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                // The same array reference goes to every matching device and to the log.
                rcvData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;

                // for single device devices: the index of the target device works out to be the address! but we have to test all cases in case of broadcasting


                MessageType = 1;
                // Devices with broadcast or search enabled receive every message. Others receive
                // it only when the sender address equals their bDevAddr.
                for (int ii = 1; ii < DeviceManager.DevList.Count; ii++)
                {
                    if (((Device_TCP3500_H060G)DeviceManager.DevList[ii]).bBroadCastEnabled || ((Device_TCP3500_H060G)DeviceManager.DevList[ii]).bSearchEnabled)
                    {
                        DeviceManager.DevList[ii].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, MessageType, rcvData);
                        
                    }
                    else
                    {
                        if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[ii].bDevAddr)
                        {
                            DeviceManager.DevList[ii].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, MessageType, rcvData);
                        }
                    }
                }
                ((Utility)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, rcvData);

                // The tail advances only after all devices and the log have been given the
                // message.
                bRxMessageBufTail++;
                if (bRxMessageBufTail == SerialCom_TCP3500_H060G.RX_MSG_BUF_SIZE)
                    bRxMessageBufTail = 0;
            }
        }

        private static void MsgReplyTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable)
            {
                // Converts milliseconds to ticks by integer division by the 10 ms interval: 20
                // gives 2, 500 gives 50 and 15 gives 1. The count is reset, and the timer is
                // restarted.
                uiMsgReplyTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(SerialCom_TCP3500_H060G.tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else if(!enable)
            {
                // Disabling acts only on a running timer and clears any pending timeout flag. The
                // millisecond argument is not used here.
                if (tmrMsgReplyTimeOut.IsEnabled)
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;
                }
            }
        }

        private static void tmrMsgReplyTimeOut_Tick( object sender, EventArgs e)
        {
            // Uses > rather than >=, so a limit of 2 expires on the third tick. Stopping the timer
            // here also lets the writer's send guard pass again.
            uiMsgReplyTimeOutTickCnt++;
            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
            }
        }

        private static void tmrSerial_Tick( object sender, EventArgs e)
        {

        }


        /// <summary>
        /// True only when no reply is awaited, the timer is stopped and the main-port Tx ring is
        /// empty. The second-port ring and the Rx ring are not checked.
        /// </summary>
        public static bool NoMoreMessagesExpected()
        {
            if (!tmrMsgReplyTimeOut.IsEnabled && !bRxEnable && bTxMessageBufTail == bTxMessageBufHead)
            {
                return true;
            }
            else
                return false;

        }
    }

}
