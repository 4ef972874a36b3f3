/*
 * Runs request and reply traffic with devices over a primary serial port and a second port. The
 * TxMsg_ methods build a request payload, CreateCompleteTxMessage wraps it in a framed message
 * with a sum checksum, and SendMessage or SendMessage2ndCOM copies it into a 40-slot ring queue.
 * The writer thread in SendTxData drains both queues. After a primary message that wants a reply,
 * it holds all further sends until ReadRxData completes a frame or the dispatcher timer counts out
 * the timeout. The reader thread feeds incoming bytes to the protocol framer, stores each
 * completed frame in a receive ring and passes it through SortRxedMessagesByAddress to matching
 * devices and the log, and the RxMsg_ methods decode the fields of received frames. All queues,
 * indexes and flags are static and shared across threads, and only the primary transmit tail is
 * guarded by a lock.
 */
using System;
using System.Windows.Threading;
using System.Windows;
using System.Threading;
using Microsoft.Win32;
using GardeRex_Devices;
using WelviNix;
using SydaRel;
using System.Windows.Controls;
using GardeRex_API;
using MelroLio;
using System.Diagnostics;
using JalraRen;

namespace JalraRen.TCP3500_1048G
{
    public static class SerialCom_TCP3500_1048G
    {
        /// <summary>
        /// SendTxData and ReadRxData each loop only while Thread.CurrentThread equals the thread
        /// stored here, so storing a new thread makes an older loop end on its next pass.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;
        public static Thread sendRepeatedly;
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;
        /// <summary>
        /// This is the loop condition for SendRepeatedly and SendToSecondPort. This class only
        /// reads it, so it must be true before either runs or they return at once.
        /// </summary>
        public static bool _bsendRepeatedly = false;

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



        public static byte temporarySharedAddress=0;


        public static byte[] baDeviceAddressList;


        /// <summary>
        /// ReadRxData stores each completed frame at bRxMessageBufHead, and
        /// SortRxedMessagesByAddress consumes the one at bRxMessageBufTail. Both indexes wrap at
        /// RX_MSG_BUF_SIZE.
        /// </summary>
        public static Protocol_TCP3500_1048G.RxMessage[] RxMessageBuf = new Protocol_TCP3500_1048G.RxMessage[RX_MSG_BUF_SIZE];
        public static Protocol_TCP3500_1048G.TxMessage[] saTxMessageBuf = new Protocol_TCP3500_1048G.TxMessage[TX_MSG_BUF_SIZE];
        
        /// <summary>
        /// Byte indexes are enough because every ring holds 40 slots, and head equal to tail means
        /// a ring is empty.
        /// </summary>
        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Serialises changes to bTxMessageBufTail between ResetTxBuffer and the writer thread. The
        /// head and the other indexes are not covered by it.
        /// </summary>
        private static readonly object oTxTailLock = new object();


        /// <summary>
        /// SendTxData writes at most one entry of this second-port queue per pass and never waits
        /// for a reply to it.
        /// </summary>
        public static Protocol_TCP3500_1048G.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TCP3500_1048G.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;
       

        /// <summary>
        /// A transmit queue counts as full when advancing the head would reach the tail, so each
        /// transmit queue holds at most 39 messages.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;

        /// <summary>
        /// These are passed as bWaitReply. A WAIT_REPLY message makes the writer hold back the next
        /// message until a frame arrives or the reply timeout expires.
        /// </summary>
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        public static bool _bLockThread = true;

        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;


        /// <summary>
        /// This is true while a reply is awaited. SendTxData sets it before writing a WAIT_REPLY
        /// message, ReadRxData clears it on any completed frame, and SendTxData also clears it once
        /// the timeout has fired.
        /// </summary>
        public static bool bRxEnable = false;

        /// <summary>
        /// This timeout state is shared with tmrMsgReplyTimeOut_Tick, which counts
        /// uiMsgReplyTimeOutTickCnt up past the tick limit uiMsgReplyTimeOut set by MsgReplyTimeout
        /// and then raises this flag.
        /// </summary>
        private static bool bMsgReplyTimeOuted = false;
        private static ushort uiMsgReplyTimeOutTickCnt = 0;
        private static ushort uiMsgReplyTimeOut = 0;

        /// <summary>
        /// The timer ticks every 10 ms on the application's dispatcher. Application.Current must
        /// exist when this class is first touched, and the timeout only advances while that
        /// dispatcher thread processes events.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 10), DispatcherPriority.Normal, tmrMsgReplyTimeOut_Tick, Application.Current.Dispatcher);
        public static DispatcherTimer tmrSerial = new DispatcherTimer();

        private static winMainWindow _winMain;

        /// <summary>
        /// Keeps EnableSerialCom from starting a second pair of threads or stopping twice.
        /// </summary>
        private static bool _bSerialComEnabled = false;
        public static bool bSerialComEnabled
        {
            get { return _bSerialComEnabled; }
            set { _bSerialComEnabled = value; }
        }

        public static winMainWindow winMain
        {
            get { return _winMain; }
            set { _winMain = value; }
        }


        //________________________________________________________________________
        public static bool EnableSerialCom(bool bEnable)
        {
            // Starting creates fresh reader and writer threads and sets their enable flags before
            // Start, because each loop checks its flag on entry and would return at once if the
            // flag were still false. The sendRepeatedly thread is only created here and is not
            // started. Stopping clears the flags so each loop ends on its next check, and the
            // threads are not joined. Every path returns true.
            if (bEnable && !bSerialComEnabled)
            {
                readThread = new Thread(ReadRxData);
                writeThread = new Thread(SendTxData);

                sendRepeatedly = new Thread(SendRepeatedly);

                bReadThreadEnable = true;
                // A thread just created is in the Unstarted state, so this test and the matching
                // one below always pass.
                if (readThread.ThreadState != System.Threading.ThreadState.Stopped)
                {
                    readThread.Start(); // 표준 시리얼 수신 스레드
                }
                bWriteThreadEnable = true;
                if (writeThread.ThreadState != System.Threading.ThreadState.Stopped)
                {
                    writeThread.Start();  // 표준 시리얼 송신 스레드
                }


                writeThread.Priority = ThreadPriority.Normal;
                readThread.Priority = ThreadPriority.Normal;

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

            return true;
        }


        /// <summary>
        /// The control word starts at 0x04 for an enabled output, then ORs in 0x01 to clear errors
        /// and 0x10 to save to EEPROM. An enabled output with saving gives 0x14.
        /// </summary>
        public static void TxMsg_SetOutputVoltage(byte bDevAddr, ushort uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            byte[] test;


            UInt16 uiControl = 0;

            if (bOutEnabled)
                uiControl = (0x04);
            else
                uiControl = (0x00);

            if (bClearErrors)
                uiControl |= 0x01;

            if (bSaveToEeprom)
                uiControl |= 0x10;


            // On the primary port the channel 3 payload is the code, 0x80, voltage high and low,
            // then control high and low, so the channel's write-argument length must be at least
            // 4. A voltage of 1200 (0x04B0) goes out as 0x04, 0xB0. The frame asks for a reply
            // with 0x01 but is queued as NO_REPLY, so the writer does not wait for it.
            if (!bSendOver2ndCOM)
            {
                byte[] TxdataBuf = new byte[0];
                byte[] baWriteBuf = new byte[Protocol_TCP3500_1048G.saChannels[3].bWriteArgsLengthInBytes + 2];

                baWriteBuf[0] = Protocol_TCP3500_1048G.saChannels[3].bChannel_code;
                baWriteBuf[1] = 0x80;
                baWriteBuf[2] = (byte)(uiVoltage >> 8);
                baWriteBuf[3] = (byte)(uiVoltage & 0xFF);

                baWriteBuf[4] = (byte)(uiControl >> 8);
                baWriteBuf[5] = (byte)(uiControl & 0xFF);

                SendMessage(CreateCompleteTxMessage(bDevAddr, baWriteBuf, 0x01), NO_REPLY);
            }
            else
            {

                // The second port gets a bare five-byte frame with no CreateCompleteTxMessage
                // header: the code, voltage high and low, only the low byte of the control word,
                // then a CRC8 of the first four bytes.
                test = new byte[5];

                test[0] = Protocol_TCP3500_1048G.saChannels[3].bChannel_code;


                test[1] = (byte)(uiVoltage >> 8);
                test[2] = (byte)(uiVoltage & 0xFF);
                test[3] = (byte)(uiControl & 0xFF);   //  상위 bytes 버림

                test[4] = (byte)Protocol_TCP3500_1048G.CRC8(test, test.Length - 1);
                SendMessage2ndCOM(test, NO_REPLY);
            }
        }

        /// <summary>
        /// Starts SendRepeatedly on a new highest-priority background thread, which does not keep
        /// the process alive. The thread exits at once unless _bsendRepeatedly is already true.
        /// </summary>
        public static void outputMessageEachMilisecondSetStart()
        {
            sendRepeatedly = new Thread(SendRepeatedly);
            sendRepeatedly.Priority = ThreadPriority.Highest;
            sendRepeatedly.IsBackground = true;
            sendRepeatedly.SetApartmentState(ApartmentState.MTA);
            sendRepeatedly.Start();
        }
        public static void SendToSecondPort()
        {

            {
                // Builds one fixed five-byte frame, whose last byte is a CRC8 of the first four,
                // and reuses it on every pass below.
                byte[] test = new byte[5];
                test[0] = Protocol_TCP3500_1048G.saChannels[3].bChannel_code;

                test[1] = 0x16;
                test[2] = 15;
                test[3] = 15;

                test[4] = (byte)Protocol_TCP3500_1048G.CRC8(test, test.Length - 1);

                // Enqueues the same frame on every pass for as long as the flag stays set; a full
                // queue drops it.
                while (_bsendRepeatedly)
                {
                    SendMessage2ndCOM(test, NO_REPLY);
                }

            }

        }
        //________________________________________________________________________
        public static void TxMsg_SetOutputVoltageGlobal(byte bDevAddr, ushort uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSaveToEeprom)
        {
            // Uses the same control word and channel 3 payload as the primary path of
            // TxMsg_SetOutputVoltage, except that the frame's reply-request byte is 0x00.
            UInt16 uiControl = 0;

            if (bOutEnabled)
                uiControl = (0x04);
            else
                uiControl = (0x00);

            if (bClearErrors)
                uiControl |= 0x01;

            if (bSaveToEeprom)
                uiControl |= 0x10;

            byte[] TxdataBuf = new byte[0];
            byte[] baWriteBuf = new byte[Protocol_TCP3500_1048G.saChannels[3].bWriteArgsLengthInBytes + 2];

            baWriteBuf[0] = Protocol_TCP3500_1048G.saChannels[3].bChannel_code;
            baWriteBuf[1] = 0x80;
            baWriteBuf[2] = (byte)(uiVoltage >> 8);
            baWriteBuf[3] = (byte)(uiVoltage & 0xFF);

            baWriteBuf[4] = (byte)(uiControl >> 8);
            baWriteBuf[5] = (byte)(uiControl & 0xFF);

            SendMessage(CreateCompleteTxMessage(bDevAddr, baWriteBuf, 0x00), NO_REPLY);
        }
        //________________________________________________________________________
        public static ushort[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, ushort uiData)
        {
            // The buffer is sized by the write-argument length alone, not plus 2, yet bytes up to
            // index 3 are written, so that length must be at least 4. An input of 0xFFFF sends
            // zeros in its place, and any other value goes big-endian, so 0x1234 is sent as 0x12,
            // 0x34. The method always returns null, and any reply comes in through ReadRxData.
            byte[] baWriteBuf = new byte[Protocol_TCP3500_1048G.saChannels[24].bWriteArgsLengthInBytes];
            byte[] TxdataBuf = new byte[0];

            baWriteBuf[0] = Protocol_TCP3500_1048G.saChannels[24].bChannel_code;
            baWriteBuf[1] = 0x80;

            if (uiData != 0xFFFF)
            {
                baWriteBuf[2] = (byte)(uiData >> 8);
                baWriteBuf[3] = (byte)(uiData & 0xFF);
            }
            else
            {
                baWriteBuf[2] = 0;
                baWriteBuf[3] = 0;
            }

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baWriteBuf, 0x01), WAIT_REPLY);

            return null;
        }
        //________________________________________________________________________
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber,byte[] baPacketData, bool bWaitReply)
        {
            // The payload is the code, 0x80, the low byte of uiBootControl, the packet number
            // big-endian, the packet bytes, and a CRC8 over everything before it. The CRC falls in
            // the final byte only when the channel's write-argument length is 5; a 64-byte packet
            // then makes a 70-byte payload with the CRC at index 69. The frame is always queued as
            // WAIT_REPLY whatever bWaitReply says, and true is returned even when the queue
            // refuses it.
            byte[] TxdataBuf = new byte[Protocol_TCP3500_1048G.saChannels[26].bWriteArgsLengthInBytes + baPacketData.Length + 1];
            byte[] baWriteBuf = new byte[0];

            TxdataBuf[0] = Protocol_TCP3500_1048G.saChannels[26].bChannel_code;
            TxdataBuf[1] = 0x80;
            TxdataBuf[2] = (byte)uiBootControl;

            TxdataBuf[3] = (byte)(uiPacketNumber >> 8);
            TxdataBuf[4] = (byte)(uiPacketNumber & 0xFF);

            for (int i = 0; i < baPacketData.Length; i++)
                TxdataBuf[5 + i] = baPacketData[i];

            TxdataBuf[5 + baPacketData.Length] = (byte)Protocol_TCP3500_1048G.CRC8(TxdataBuf, TxdataBuf.Length - 1);

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, TxdataBuf, 0x01), WAIT_REPLY);

            return true;
        }
        //________________________________________________________________________
        public static ushort[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData)
        {
            // bChannelID indexes saChannels directly. Byte 1 is 0x00 in every read request in this
            // class and 0x80 in every write request, and the argument bytes after it stay zero.
            byte[] baWriteBuf = new byte[Protocol_TCP3500_1048G.saChannels[bChannelID].bReadArgsLengthInBytes + 2];
            byte[] TxdataBuf = new byte[0];

            baWriteBuf[0] = Protocol_TCP3500_1048G.saChannels[bChannelID].bChannel_code;
            baWriteBuf[1] = 0x00;

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baWriteBuf, 0x01), WAIT_REPLY);

            return null;
        }
        //________________________________________________________________________
        public static ushort[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            // Copies exactly bWriteArgsLengthInBytes bytes of bData after the code and 0x80, so
            // bData must be at least that long. bResponseRequest becomes the frame's reply-request
            // byte, while the queue entry is always WAIT_REPLY.
            byte[] baWriteBuf = new byte[Protocol_TCP3500_1048G.saChannels[bChannelID].bWriteArgsLengthInBytes + 2];
            byte[] TxdataBuf = new byte[0];
            baWriteBuf[0] = Protocol_TCP3500_1048G.saChannels[bChannelID].bChannel_code;
            baWriteBuf[1] = 0x80;

            if (Protocol_TCP3500_1048G.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int i = 0; i < Protocol_TCP3500_1048G.saChannels[bChannelID].bWriteArgsLengthInBytes; i++)
                    baWriteBuf[2 + i] = bData[i];
            }

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baWriteBuf, bResponseRequest), WAIT_REPLY);

            return null;
        }
        //________________________________________________________________________
        public static ushort[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            // The buffer length is the data length plus channel 22's write-argument length plus 2,
            // even when channel 23 is chosen.
            byte[] TxdataBuf = new byte[baEepromData.Length + Protocol_TCP3500_1048G.saChannels[22].bWriteArgsLengthInBytes + 2];
            byte[] baWriteBuf = new byte[0];
            // Customer-only writes use channel 22 and all others use channel 23. With empty data
            // no code is written and byte 0 stays 0.
            if (bCustomerOnly == true)
            {
                if (baEepromData.Length > 0)
                    TxdataBuf[0] = Protocol_TCP3500_1048G.saChannels[22].bChannel_code;
            }
            else
            {
                if (baEepromData.Length > 0)
                    TxdataBuf[0] = Protocol_TCP3500_1048G.saChannels[23].bChannel_code;
            }
            TxdataBuf[1] = 0x80;
            // bDataPointer is a byte, so the shifted high byte is always 0 and the whole pointer
            // sits in byte 3. The data follows from index 4.
            TxdataBuf[2] = (byte)(bDataPointer >> 8);
            TxdataBuf[3] = (byte)(bDataPointer & 0xff);

            for (int i = 0; i < baEepromData.Length; i++)
                TxdataBuf[4 + i] = baEepromData[i];

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, TxdataBuf, 0x00), WAIT_REPLY);

            return null;
        }
        //________________________________________________________________________
        public static ushort[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, bool bCustomerOnly)
        {
            byte[] TxdataBuf = new byte[0];
            // Indexes up to 4 are written, so channel 22's read-argument length must be at least
            // 3. The channel 22 size is used for channel 23 requests too.
            byte[] baWriteBuf = new byte[Protocol_TCP3500_1048G.saChannels[22].bReadArgsLengthInBytes + 2];

            if (bCustomerOnly == true)
                baWriteBuf[0] = Protocol_TCP3500_1048G.saChannels[22].bChannel_code;
            else
                baWriteBuf[0] = Protocol_TCP3500_1048G.saChannels[23].bChannel_code;

            baWriteBuf[1] = 0x00;
            baWriteBuf[2] = (byte)(bDataPointer >> 8);
            baWriteBuf[3] = (byte)(bDataPointer & 0xff);
            // Only the low byte of uiLength is sent, so a length of 300 goes out as 44.
            baWriteBuf[4] = (byte)uiLength;

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baWriteBuf, 0x01), WAIT_REPLY);


            return null;
        }
        //________________________________________________________________________
        public static ushort[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] TxdataBuf = new byte[0];
            // The payload is the code, 0x00 and the calibration pointer in byte 2.
            byte[] baWriteBuf = new byte[Protocol_TCP3500_1048G.saChannels[25].bReadArgsLengthInBytes + 2];

            baWriteBuf[0] = Protocol_TCP3500_1048G.saChannels[25].bChannel_code;
            baWriteBuf[1] = 0x00;
            baWriteBuf[2] = bCalibPointer;

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baWriteBuf, 0x01), WAIT_REPLY);


            return null;
        }
        //________________________________________________________________________
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] TxdataBuf = new byte[0];
            // The payload is the code, 0x80, the pointer, then the value big-endian; pointer 5
            // with value 1000 (0x03E8) gives 5, 0x03, 0xE8. The reply-request byte is 0x00, but
            // the writer still waits for a reply.
            byte[] baWriteBuf = new byte[Protocol_TCP3500_1048G.saChannels[25].bWriteArgsLengthInBytes + 2];

            baWriteBuf[0] = Protocol_TCP3500_1048G.saChannels[25].bChannel_code;
            baWriteBuf[1] = 0x80;
            baWriteBuf[2] = bCalibPointer;
            baWriteBuf[3] = (byte)(uiData >> 8);
            baWriteBuf[4] = (byte)(uiData & 0xFF);

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baWriteBuf, 0x00), WAIT_REPLY);


            return true;
        }
        //________________________________________________________________________
        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Every RxMsg_ decoder in this class takes the control status from byte 7 and its data
            // from byte 8 onward.
            bCtrlStatus = baRxMsgData[7];

            // A value is read only when byte 1 is above 10 (the value comes before the checksum);
            // otherwise 0xFFFF is returned. Bytes 0x01, 0xF4 at [8],[9] give 500.
            if (baRxMsgData[1] > 10)
                return (UInt16)((baRxMsgData[8] << 8) + (UInt16)(baRxMsgData[9] & 0x00FF));
            else
                return 0xFFFF;
        }
        //________________________________________________________________________
        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Bytes 8 to 13 each print as at least two decimal digits, joined as a.b.c-d.e.f. The
            // bytes 1, 2, 3, 4, 5, 6 give "01.02.03-04.05.06", and 123 prints as "123". The frame
            // must hold at least 14 bytes.
            string tc = (baRxMsgData[8] & 0x00FF).ToString("00") + "." + (baRxMsgData[9] & 0x00FF).ToString("00") + "." + (baRxMsgData[10] & 0x00FF).ToString("00")
              + "-" + (baRxMsgData[11] & 0x00FF).ToString("00") + "." + (baRxMsgData[12] & 0x00FF).ToString("00") + "." + (baRxMsgData[13] & 0x00FF).ToString("00");

            bCtrlStatus = baRxMsgData[7];

            return tc;
        }
        //________________________________________________________________________
        public static ushort[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Reads four big-endian words from bytes 8 to 15; bytes 0x12, 0x34 at 8 and 9 give
            // 0x1234 in TmpWords[0]. The frame must hold at least 16 bytes.
            ushort[] TmpWords = new ushort[4];
            bCtrlStatus = baRxMsgData[7];

            TmpWords[0] = (UInt16)((UInt16)(baRxMsgData[9] & 0x00FF) + (baRxMsgData[8] << 8));
            TmpWords[1] = (UInt16)((UInt16)(baRxMsgData[11] & 0x00FF) + (baRxMsgData[10] << 8));
            TmpWords[2] = (UInt16)((UInt16)(baRxMsgData[13] & 0x00FF) + (baRxMsgData[12] << 8));
            TmpWords[3] = (UInt16)((UInt16)(baRxMsgData[15] & 0x00FF) + (baRxMsgData[14] << 8));

            return TmpWords;
        }
        //________________________________________________________________________
        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out ushort bEepromAddress)
        {

            byte[] baEepromData = null;

            bCtrlStatus = baRxMsgData[7];

            // The data length is the frame length less the 8 leading bytes, the 2 address bytes
            // and 1 trailing byte, so a 20-byte frame yields 9 data bytes copied from index 10. An
            // 11-byte frame yields an empty array, and a shorter one yields null with address 0.
            // Byte 7 is read before this test, so frames under 8 bytes throw.
            if (baRxMsgData.Length >= 11)
            {
                baEepromData = new byte[baRxMsgData.Length - 8 - 2 - 1];

                bEepromAddress = (UInt16)((baRxMsgData[8] << 8) + (UInt16)(baRxMsgData[9] & 0x00FF));
                Array.Copy(baRxMsgData, 10, baEepromData, 0, baEepromData.Length);
            }
            else
            {
                bEepromAddress = 0;
            }


            return baEepromData;
        }
        //________________________________________________________________________
        public static ushort RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            bCalibrPointer = 0;
            bCtrlStatus = baRxMsgData[7];

            // The calibration pointer is in byte 8, and the value is in bytes 9–10 big-endian,
            // read only when byte 1 is above 11.
            bCalibrPointer = (byte)(baRxMsgData[8] & 0x00FF);

            // With byte 1 at 12 and bytes 9 and 10 at 0x00, 0x64, the result is 100.
            if (baRxMsgData[1] > 11)
                return (UInt16)((baRxMsgData[9] << 8) + (UInt16)(baRxMsgData[10] & 0x00FF));
            else
                return 0xFFFF;
        }

        //________________________________________________________________________
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // The message is copied into the slot at the head, and the head wraps at
            // TX_MSG_BUF_SIZE. The queue is empty when head equals tail; a full queue refuses the message.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                return false;
            // The caller's bytes are copied into a new array, so the caller may reuse its buffer
            // after the call.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];

            for (int i = 0; i < baTxMessageData.Length; i++)
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;

            // The head moves only after the slot is filled, because SendTxData treats any slot
            // before the head as ready to send.
            bTxMessageBufHead++;
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
                bTxMessageBufHead = 0;

            return true;
        }
        //________________________________________________________________________
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {

            // This is the same ring-buffer rule for the second port, which is drained by
            // SendTxData without any reply wait of its own. A full queue refuses the message.
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
                return false;
            // The bytes are copied here too, so the repeated sends in SendToSecondPort can pass
            // the same array each time.
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];

            for (int i = 0; i < baTxMessageData.Length; i++)
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;

            bTxMessageBufHead2ndCOM++;
            if (bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE)
                bTxMessageBufHead2ndCOM = 0;

            return true;
        }
        //________________________________________________________________________
        public static void ResetTxBuffer()
        {
            // Drops every pending primary message by setting the tail to the head, and leaves the
            // second-port queue as it is. The lock matters when the writer is mid-send. With head
            // 7, tail 3 and slot 3 being written, the reset sets the tail to 7. The writer then
            // sees that the tail no longer equals 3 and leaves it, instead of moving it to 4 and
            // sending slots 4 to 6.
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }
        //________________________________________________________________________
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {

            // The frame is 255, the total length, the receiver, SenderAddress, the reply request,
            // 0x01, the payload, then the low byte of the sum of all earlier bytes. A 2-byte
            // payload makes a 9-byte frame whose byte 1 is 9. The ushort sum may wrap, but its low
            // byte is unaffected. A payload over 248 bytes wraps the length byte, so 249 gives 0.
            byte[] full_data = new byte[(bTxdata.Length + 6 + 1)];
            ushort chksum = 0;

            full_data[0] = 255;
            full_data[1] = (byte)(7 + bTxdata.Length);

            full_data[2] = bReceiverAddr;
            full_data[3] = Protocol_TCP3500_1048G.SenderAddress;

            full_data[4] = bReplyRequest;
            full_data[5] = 0x01;

            for (int i = 0; i < bTxdata.Length; i++)
                full_data[6 + i] = bTxdata[i];

            for (int i = 0; i < (full_data.Length - 1); i++)
                chksum += full_data[i];

            full_data[full_data.Length - 1] = (byte)(chksum & 0xFF);

            return full_data;
        }
        //________________________________________________________________________
        public static void SendTxData()
        {
            // This is cleared on entry so a new writer starts without waiting on a reply left over
            // from an older one.
            bRxEnable = false;

            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {
                // Once the reply timer has expired, the wait is dropped so the next queued message
                // can go out, and the unanswered request is not sent again.
                if (bMsgReplyTimeOuted == true && bRxEnable == true)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }


                // Nothing is sent on either port while a reply is awaited or the timeout timer is
                // still running.
                if (!bRxEnable && !tmrMsgReplyTimeOut.IsEnabled)
                {
                    //Send Mesage
                    byte bSentTail = bTxMessageBufTail;
                    // The tail was read once into bSentTail so that the lock below can tell
                    // whether ResetTxBuffer moved it during the write.
                    if (bTxMessageBufHead != bSentTail)
                    {
                        // The timeout is armed and bRxEnable set before the write, so that when
                        // ReadRxData completes a reply right after the write, its clearing of the
                        // flag is not overwritten. With a 10 ms tick, 20 ms gives a limit of 2
                        // ticks.
                        if (saTxMessageBuf[bSentTail].bWaitReply)
                        {
                            MsgReplyTimeout(TMR_TIMEOUT_EN , 20);
                            bRxEnable = true;
                        }

                        // After the write, the frame goes to the log held by DevList[0] together
                        // with the low seven bits of byte 2, the receiver address.
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);

                        ((Utility)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 0x7F), saTxMessageBuf[bSentTail].baTxMessage);

                        // The tail moves on only if ResetTxBuffer has not moved it meanwhile.
                        lock (oTxTailLock)
                        {
                            if (bTxMessageBufTail == bSentTail)
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                        }
                    }

                    //Second OutPort

                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        // At most one second-port message is written per pass.
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);

                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                            bTxMessageBufTail2ndCOM = 0;
                    }

                    // The 8 ms pause after each sending pass and the 2 ms poll below keep sends
                    // about 10 ms apart.
                    Thread.Sleep(8);
                }

                Thread.Sleep(2);
            }
        }

        public static void SendRepeatedly()
        {
            // Polls DateTime.Now without sleeping and calls Timer_Tick on this thread whenever at
            // least 50000 ticks (5 ms) have passed since the last call. It ends when
            // _bsendRepeatedly becomes false.
            DateTime clock = default(DateTime);
            TimeSpan clockCount = default(TimeSpan);
            clock = DateTime.Now;
            while (_bsendRepeatedly)
            {
                clockCount = DateTime.Now - clock;
                if (clockCount.Ticks >= 50000)
                {
                    clock = DateTime.Now;
                    Timer_Tick(null, null);
                }
            }

        }

        private static void Timer_Tick(object sender, EventArgs e)
        {
            // Writes a fixed five-byte frame straight to COMport2, bypassing saTxMessageBuf2ndCOM
            // and its ring indexes. sender and e are ignored, so it can be called with nulls.
            Protocol_TCP3500_1048G.TxMessage tx;
            tx = default(Protocol_TCP3500_1048G.TxMessage);
            byte[] test = new byte[5];

            test[0] = 0x84;
            test[1] = 0x4E;
            test[2] = 32;
            test[3] = 0x04;
            test[4] = 0xA0;


            tx.baTxMessage = test;
            COMport2.Write(tx.baTxMessage.Length, tx.baTxMessage);
        }
        //________________________________________________________________________
        public static void ReadRxData()
        {
            // Drains every byte that COMport's FIFO holds, hands each one to RxedMessageFrame, and
            // sleeps 1 ms once the FIFO is empty.
            byte b = 0;

            while((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                while(COMport.GetFifoByte(out b))
                {

                    Protocol_TCP3500_1048G.RxMessage rx;

                    if (Protocol_TCP3500_1048G.RxedMessageFrame(b, out rx))
                    {
                        // Any completed frame ends the reply wait and stops the timeout, whichever
                        // device sent it. The 500 is not used when disabling.
                        bRxEnable = false;
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);
                        
                        // Each frame is stored and dispatched at once, so
                        // SortRxedMessagesByAddress normally finds just this one frame waiting.
                        RxMessageBuf[bRxMessageBufHead]= rx;

                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                            bRxMessageBufHead = 0;

                        SortRxedMessagesByAddress();
                    }
                }
                Thread.Sleep(1);
            }
        }
        //________________________________________________________________________
        public static void SortRxedMessagesByAddress()
        {
            // Handles at most one frame per call, the one at the tail, and does nothing when the
            // ring is empty. bEventSubject is always 1 here.
            byte bEventSubject = 0;
            byte[] baRxMsgData = null;

            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                baRxMsgData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                bEventSubject = 1;

                // DevList[0] is the Utility log, and the entries from index 1 on are cast to
                // Device_TCP3500_1048G. A device with broadcast or search enabled gets every
                // frame, and any other device only gets frames whose sender address equals its
                // bDevAddr.
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    if (((Device_TCP3500_1048G)DeviceManager.DevList[i]).bBroadCastEnabled || ((Device_TCP3500_1048G)DeviceManager.DevList[i]).bSearchEnabled)
                    {
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bEventSubject, baRxMsgData);
                    }
                    else if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr)
                    {
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bEventSubject, baRxMsgData);
                    }
                }

                ((Utility)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, baRxMsgData);
                

                // The tail moves only after every matching device has been handed the frame.
                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                    bRxMessageBufTail = 0;
            }

        }
        //________________________________________________________________________
        private static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            // Enabling turns the timeout in milliseconds into a tick limit by dividing by the
            // timer interval's millisecond part, so 20 / 10 gives 2. It resets the count and the
            // timed-out flag before starting the timer.
            if (enable)
            {

                uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;

                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else
            {
                // Disabling acts only while the timer runs: it stops the timer and clears the
                // flag. uiTimeOut1Ms is not used on this path.
                if (!enable && tmrMsgReplyTimeOut.IsEnabled)
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;
                }
            }
        }
        //________________________________________________________________________
        static private void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {

            // This handler runs on the dispatcher thread once per interval. The count must exceed
            // the limit, so a limit of 2 fires on the third tick, about 30 ms after arming. The
            // timer then stops itself and sets the flag that SendTxData checks.
            uiMsgReplyTimeOutTickCnt++;

            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
            }
        }
        //________________________________________________________________________
        static private void tmrSerial_Tick(object sender, EventArgs e)
        {
        }

        static public bool NoMoreMessagesExpected()
        {
            // Returns true only when no timeout is counting, no reply is awaited and the primary
            // queue is empty. The second-port queue is not checked.
            if (tmrMsgReplyTimeOut.IsEnabled == false && bRxEnable == false && bTxMessageBufTail == bTxMessageBufHead)
                return true;
            else
                return false;
        }
    }


}
