/*
 * Drives a framed serial link from the host. TxMsg_ methods build payloads,
 * CreateCompleteTxMessage adds the header and checksum, and SendMessage queues frames in a ring
 * that the SendTxData thread writes to COMport one at a time. A frame queued to wait for a reply
 * sets bRxEnable and arms a 10 ms DispatcherTimer, and nothing more is sent until ReadRxData
 * assembles any incoming frame or the timer expires. ReadRxData reads COMport's FIFO byte by byte,
 * stores each completed frame and passes it to the device views by sender address. A second ring
 * feeds COMport2 without reply waits, and the RxMsg_ methods decode fields from received frames.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Automation;

using JalraRen;



namespace JalraRen.TCP3500_H048G
{
    public static class SerialCom_TCP3500_H048G
    {


        /// <summary>
        /// Loop conditions for ReadRxData and SendTxData. Clearing them makes each worker leave its
        /// loop at its next check; the threads are not joined.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;

        /// <summary>
        /// Each EnableSerialCom(true) replaces these with new threads. A worker whose Thread object
        /// is no longer the one stored here exits its loop, so only the newest pair keeps running.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;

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

        public static byte[] baDeviceAddressList;

        /// <summary>
        /// Receive ring. ReadRxData writes at bRxMessageBufHead and SortRxedMessagesByAddress
        /// consumes at bRxMessageBufTail, and both indices wrap at RX_MSG_BUF_SIZE.
        /// </summary>
        public static Protocol_TCP3500_H048G.RxMessage[] RxMessageBuf = new Protocol_TCP3500_H048G.RxMessage[RX_MSG_BUF_SIZE];
        /// <summary>
        /// Primary transmit ring. SendMessage fills at the head and SendTxData sends from the tail.
        /// One slot is always left empty so that head == tail means empty, which gives 39 usable
        /// entries.
        /// </summary>
        public static Protocol_TCP3500_H048G.TxMessage[] saTxMessageBuf = new Protocol_TCP3500_H048G.TxMessage[TX_MSG_BUF_SIZE];

        public static Byte bRxMessageBufTail = 0;
        public static Byte bRxMessageBufHead = 0;
        public static Byte bTxMessageBufTail = 0;
        public static Byte bTxMessageBufHead = 0;
        /// <summary>
        /// Guards only the primary tail, between ResetTxBuffer and the writer's tail advance;
        /// SendMessage does not take it.
        /// </summary>
        private static readonly object oTxBufLock = new object();

        /// <summary>
        /// Second-port ring with the same 40-slot layout, drained by SendTxData without reply
        /// waits.
        /// </summary>
        public static Protocol_TCP3500_H048G.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TCP3500_H048G.TxMessage[TX_MSG_BUF_SIZE];
        public static Byte bTxMessageBufTail2ndCOM = 0;
        public static Byte bTxMessageBufHead2ndCOM = 0;

        /// <summary>
        /// Head and tail indices are Bytes that are compared with these sizes after each increment,
        /// so the sizes must stay at most 255.
        /// </summary>
        public const Byte RX_MSG_BUF_SIZE = 40;
        public const Byte TX_MSG_BUF_SIZE = 40;

        public static bool _bLockThread = true;

        /// <summary>
        /// Set by the writer when a sent frame expects a reply. It is cleared by the reader when a
        /// frame completes, or by the writer on timeout, and while it is true SendTxData sends
        /// nothing.
        /// </summary>
        public static bool bRxEnable = false;
        /// <summary>
        /// Values for the bWaitReply argument of SendMessage and SendMessage2ndCOM.
        /// </summary>
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;

        /// <summary>
        /// Ticks every 10 ms on the application's UI dispatcher, so tmrMsgReplyTimeOut_Tick runs on
        /// that thread rather than on the workers. Building it needs
        /// System.Windows.Application.Current to exist when the class is first used.
        /// MsgReplyTimeout divides by this interval to turn milliseconds into ticks.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer(
                                    new TimeSpan(0, 0, 0, 0, 10),
                                    DispatcherPriority.Normal,
                                    new EventHandler(tmrMsgReplyTimeOut_Tick),
                                    System.Windows.Application.Current.Dispatcher);

        public static DispatcherTimer tmrSerial = new DispatcherTimer();

        /// <summary>
        /// Set by the tick handler when the reply wait has run out; SendTxData reads it to drop the
        /// wait.
        /// </summary>
        private static bool bMsgReplyTimeOuted = false;
        /// <summary>
        /// Ticks counted since the wait was armed, compared against uiMsgReplyTimeOut.
        /// </summary>
        private static UInt16 uiMsgReplyTimeOutTickCnt = 0;
        private static UInt16 uiMsgReplyTimeOut = 0;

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
        /// Starting creates a fresh read and write thread, because a Thread can be started only
        /// once, and raises both to highest priority after they start. A new Thread is Unstarted,
        /// so the Stopped checks pass and both threads start. Stopping only clears the flags, and
        /// the workers notice on their next loop pass. Asking for the current state does nothing,
        /// and every branch returns true.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            if (bEnable && (bSerialComEnabled == false))
            {
                readThread = new Thread(ReadRxData);
                writeThread = new Thread(SendTxData);

                bReadThreadEnable = true;    // Set the read worker flag to true.
                if (readThread.ThreadState != ThreadState.Stopped)
                    readThread.Start();

                bWriteThreadEnable = true;    // Set the write worker flag to true.
                if (writeThread.ThreadState != ThreadState.Stopped)
                    writeThread.Start();

                writeThread.Priority = ThreadPriority.Highest;
                readThread.Priority = ThreadPriority.Highest;

                bSerialComEnabled = true;

                return true;
            }
            else if ((bEnable == false) && (bSerialComEnabled == true))
            {
                bReadThreadEnable = false;    // Set the read worker flag to false.
                bWriteThreadEnable = false;    // Set the write worker flag to false.

                bSerialComEnabled = false;

                return true;
            }
            else
                return true;
        }


#region  Msg Send Procedures
        /// <summary>
        /// Control word: 0x04 when the output is enabled, 0x01 to clear errors, 0x10 to save;
        /// enabled plus save gives 0x14. On the primary port the payload is channel 3's code, write
        /// flag 0x80, the big-endian voltage and the big-endian control word, so channel 3's
        /// write-argument length must be at least 4. A voltage of 0x1234 goes out as 0x12, 0x34.
        /// The frame asks for a reply in its flags byte but is queued with NO_REPLY, so the writer
        /// does not wait.
        /// </summary>
        public static void TxMsg_SetOutputVoltage(Byte bDevAddr, UInt16 uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            UInt16 uiCtrlWord;

            if (bOutEnabled == true)
                uiCtrlWord = 0x04;
            else
                uiCtrlWord = 0;

            if (bClearErrors)
                uiCtrlWord |= 0x01;

            if (bSaveToEeprom)
                uiCtrlWord |= 0x10;     // Write Setting to EEPROM

            if (!bSendOver2ndCOM)
            {
                Byte[] baTxMsg = new byte[0];
                Byte[] baDataBuff = new Byte[Protocol_TCP3500_H048G.saChannels[3].bWriteArgsLengthInBytes + 2];


                baDataBuff[0] = (Byte)Protocol_TCP3500_H048G.saChannels[3].bChannel_code;
                baDataBuff[1] = (Byte)0x80;
                baDataBuff[2] = (Byte)(uiVoltage >> 8);
                baDataBuff[3] = (Byte)(uiVoltage & 0xFF);
                baDataBuff[4] = (Byte)(uiCtrlWord >> 8);
                baDataBuff[5] = (Byte)(uiCtrlWord & 0xFF);

                baTxMsg = CreateCompleteTxMessage(bDevAddr, baDataBuff, 1);
                SendMessage(baTxMsg, NO_REPLY);
            }
            else
            {
                // The second port gets a bare 5-byte frame with no start byte, addresses or sum:
                // the channel code, the voltage high and low bytes, only the control word's low
                // byte, then a CRC8 from Protocol_TCP3500_H048G passed a count of 4, one less than
                // the buffer length.
                Byte[] baTxMsg = new byte[5];

                baTxMsg[0] = (Byte)Protocol_TCP3500_H048G.saChannels[3].bChannel_code;
                baTxMsg[1] = (Byte)(uiVoltage >> 8);
                baTxMsg[2] = (Byte)(uiVoltage & 0xFF);
                baTxMsg[3] = (Byte)(uiCtrlWord & 0xFF);
                baTxMsg[4] = (Byte)Protocol_TCP3500_H048G.CRC8(baTxMsg, baTxMsg.Length - 1);

                SendMessage2ndCOM(baTxMsg, NO_REPLY);
            }
        }


        /// <summary>
        /// Builds the same payload as the primary-port path of TxMsg_SetOutputVoltage. It is framed
        /// with reply request 0, has no second-port option and uses bDevAddr unchanged as the
        /// receiver address.
        /// </summary>
        public static void TxMsg_SetOutputVoltageGlobal(Byte bDevAddr, UInt16 uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSaveToEeprom)
        {
            UInt16 uiCtrlWord;

            if (bOutEnabled == true)
                uiCtrlWord = 0x04;
            else
                uiCtrlWord = 0;

            if (bClearErrors)
                uiCtrlWord |= 0x01;

            if (bSaveToEeprom)
                uiCtrlWord |= 0x10;     // Write Setting to EEPROM

            {
                Byte[] baTxMsg = new byte[0];
                Byte[] baDataBuff = new Byte[Protocol_TCP3500_H048G.saChannels[3].bWriteArgsLengthInBytes + 2];

                baDataBuff[0] = (Byte)Protocol_TCP3500_H048G.saChannels[3].bChannel_code;
                baDataBuff[1] = 0x80;
                baDataBuff[2] = (Byte)(uiVoltage >> 8);
                baDataBuff[3] = (Byte)(uiVoltage & 0xFF);
                baDataBuff[4] = (Byte)(uiCtrlWord >> 8);
                baDataBuff[5] = (Byte)(uiCtrlWord & 0xFF);

                baTxMsg = CreateCompleteTxMessage(bDevAddr, baDataBuff, 0);
                SendMessage(baTxMsg, NO_REPLY);
            }
        }


        /// <summary>
        /// Unlike the other writers, the payload is sized to the channel's write-argument length
        /// without the extra 2, so that length must be at least 4 for the four bytes set here. An
        /// argument of 0xFFFF is sent as 0x0000. The frame is queued to wait for a reply, and the
        /// method returns null.
        /// </summary>
        public static UInt16[] TxMsg_WriteDebugStatusWord(Byte bReceiverAddress, UInt16 uiData)
        {
            Byte[] baDataBuf = new Byte[Protocol_TCP3500_H048G.saChannels[(int)Protocol_TCP3500_H048G.CHANNELS.DEBUG_STATUS_WORD_CHANNEL].bWriteArgsLengthInBytes];
            Byte[] baTxMsg = new byte[0];

            baDataBuf[0] = (Byte)Protocol_TCP3500_H048G.saChannels[(int)Protocol_TCP3500_H048G.CHANNELS.DEBUG_STATUS_WORD_CHANNEL].bChannel_code;
            baDataBuf[1] = (Byte)0x80;
            if (uiData != 0xFFFF)
            {
                baDataBuf[2] = (Byte)(uiData >> 8);
                baDataBuf[3] = (Byte)(uiData & 0xFF);
            }
            else
            {
                baDataBuf[2] = 0;
                baDataBuf[3] = 0;
            }
            baTxMsg = CreateCompleteTxMessage(bReceiverAddress, baDataBuf, 1);
            SendMessage(baTxMsg, true);

            return null;
        }

        public static Boolean TxMsg_WriteBootloader(Byte bReceiverAddress, UInt16 uiBootControl, UInt16 uiPacketNumber, Byte[] baPacketData, Boolean bWaitReply)
        {
            // Layout: channel code, 0x80, the low byte of uiBootControl, the big-endian packet
            // number, the packet bytes from index 5, then a CRC8 over everything before it. The
            // buffer holds write-argument length + packet length + 1 bytes, so the CRC index 5 +
            // packet length is the last element only when the write-argument length is 5. With
            // that length and a 64-byte packet, the buffer is 70 bytes and the CRC goes to index
            // 69.
            Byte[] baDataBuf = new Byte[Protocol_TCP3500_H048G.saChannels[(int)Protocol_TCP3500_H048G.CHANNELS.BOOT_LOADER_CHANNEL].bWriteArgsLengthInBytes + baPacketData.Length + 1];
            Byte[] baTxMsg = new byte[0];


            baDataBuf[0] = (Byte)Protocol_TCP3500_H048G.saChannels[(int)Protocol_TCP3500_H048G.CHANNELS.BOOT_LOADER_CHANNEL].bChannel_code;
            baDataBuf[1] = (Byte)0x80;
            baDataBuf[2] = (Byte)(uiBootControl);
            baDataBuf[3] = (Byte)(uiPacketNumber >> 8);
            baDataBuf[4] = (Byte)(uiPacketNumber & 0xFF);

            for (int n = 0; n < baPacketData.Length; n++)
            {
                baDataBuf[5 + n] = (Byte)(baPacketData[n]);
            }
            baDataBuf[5 + baPacketData.Length] = (Byte)Protocol_TCP3500_H048G.CRC8(baDataBuf, baDataBuf.Length - 1);

            baTxMsg = CreateCompleteTxMessage(bReceiverAddress, baDataBuf, 1);
            SendMessage(baTxMsg, true);

            return true;
        }


        /// <summary>
        /// bChannelID indexes saChannels directly. The payload is the channel code, read flag 0,
        /// then zeroed read-argument bytes. The frame requests a reply, the writer waits for it,
        /// and the method returns null.
        /// </summary>
        public static UInt16[] TxMsg_ReadChnannelVal(Byte bReceiverAddress, Byte bChannelID, UInt16 uiData)
        {
            Byte[] baDataBuf = new Byte[Protocol_TCP3500_H048G.saChannels[bChannelID].bReadArgsLengthInBytes + 2];


            Byte[] baTxMsg = new byte[0];

            baDataBuf[0] = (Byte)Protocol_TCP3500_H048G.saChannels[bChannelID].bChannel_code;
            baDataBuf[1] = (Byte)0;  // Read Flag

            baTxMsg = CreateCompleteTxMessage(bReceiverAddress, baDataBuf, 1);
            SendMessage(baTxMsg, true);

            return null;
        }

        /// <summary>
        /// Copies exactly the channel's write-argument count of bytes from bData after the code and
        /// the 0x80 flag, so bData must hold at least that many. bResponseRequest becomes frame
        /// byte 4 as given, while the queue entry always waits for a reply.
        /// </summary>
        public static UInt16[] TxMsg_WriteChnannelVal(Byte bReceiverAddress, Byte bChannelID, Byte[] bData, Byte bResponseRequest)
        {
            Byte[] baDataBuf = new Byte[Protocol_TCP3500_H048G.saChannels[bChannelID].bWriteArgsLengthInBytes + 2];
            Byte[] baTxMsg = new byte[0];

            baDataBuf[0] = (Byte)Protocol_TCP3500_H048G.saChannels[bChannelID].bChannel_code;
            baDataBuf[1] = (Byte)0x80;

            if (Protocol_TCP3500_H048G.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int n = 0; n < Protocol_TCP3500_H048G.saChannels[bChannelID].bWriteArgsLengthInBytes; n++)
                {
                    baDataBuf[2 + n] = (Byte)(bData[n]);
                }
            }


            baTxMsg = CreateCompleteTxMessage(bReceiverAddress, baDataBuf, bResponseRequest);
            SendMessage(baTxMsg, true);

            return null;
        }


        /// <summary>
        /// Payload: channel code, 0x80, the pointer as two bytes, then the data. Because
        /// bDataPointer is a Byte, the high byte written is always 0 and the pointer spans only 0
        /// to 255. With empty data, byte 0 stays 0 instead of a channel code. Bytes after the data
        /// stay zero.
        /// </summary>
        public static UInt16[] TxMsg_WriteEepromData(Byte bReceiverAddress, Byte bDataPointer, UInt16 uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            Byte[] baDataBuf = new Byte[baEepromData.Length + Protocol_TCP3500_H048G.saChannels[(int)Protocol_TCP3500_H048G.CHANNELS.CUSTOM_DATA_EEPROM_CHANNEL].bWriteArgsLengthInBytes + 2];
            Byte[] baTxMsg = new byte[0];

            if (bCustomerOnly)
            {
                if (baEepromData.Length != 0)
                    baDataBuf[0] = (Byte)Protocol_TCP3500_H048G.saChannels[(int)Protocol_TCP3500_H048G.CHANNELS.CUSTOM_DATA_EEPROM_CHANNEL].bChannel_code; // Data_Eeprom write channel
            }
            else
            {
                if (baEepromData.Length != 0)
                    baDataBuf[0] = (Byte)Protocol_TCP3500_H048G.saChannels[(int)Protocol_TCP3500_H048G.CHANNELS.DATA_EEPROM_CHANNEL].bChannel_code; // Data_Eeprom write channel
            }
            baDataBuf[1] = (Byte)0x80;
            baDataBuf[2] = (Byte)(bDataPointer >> 8);
            baDataBuf[3] = (Byte)(bDataPointer & 0xFF);

            for (int n = 0; n < baEepromData.Length; n++)
            {
                baDataBuf[4 + n] = (Byte)(baEepromData[n]);
            }

            // The frame's reply-request byte is 0, yet the entry is queued to wait, so the writer
            // holds until a frame arrives or the reply timer expires.
            baTxMsg = CreateCompleteTxMessage(bReceiverAddress, baDataBuf, 0);
            SendMessage(baTxMsg, true);

            return null;
        }


        /// <summary>
        /// The buffer is sized from the customer channel's read-argument length in both branches
        /// and must hold at least 5 bytes. Byte 4 carries only the low byte of uiLength, so 300 is
        /// sent as 44. As in the write, the pointer's high byte is always 0.
        /// </summary>
        public static UInt16[] TxMsg_ReadEepromData(Byte bReceiverAddress, Byte bDataPointer, UInt16 uiLength, bool bCustomerOnly)
        {
            Byte[] baDataBuf = new Byte[Protocol_TCP3500_H048G.saChannels[(int)Protocol_TCP3500_H048G.CHANNELS.CUSTOM_DATA_EEPROM_CHANNEL].bReadArgsLengthInBytes + 2];
            Byte[] baTxMsg = new byte[0];

            if (bCustomerOnly)
                baDataBuf[0] = (Byte)Protocol_TCP3500_H048G.saChannels[(int)Protocol_TCP3500_H048G.CHANNELS.CUSTOM_DATA_EEPROM_CHANNEL].bChannel_code; // Data_Eeprom read channel
            else
                baDataBuf[0] = (Byte)Protocol_TCP3500_H048G.saChannels[(int)Protocol_TCP3500_H048G.CHANNELS.DATA_EEPROM_CHANNEL].bChannel_code; // Data_Eeprom read channel
            baDataBuf[1] = (Byte)0;
            baDataBuf[2] = (Byte)(bDataPointer >> 8);
            baDataBuf[3] = (Byte)(bDataPointer & 0xFF);
            baDataBuf[4] = (Byte)(uiLength);

            baTxMsg = CreateCompleteTxMessage(bReceiverAddress, baDataBuf, 1);
            SendMessage(baTxMsg, true);

            return null;
        }


        /// <summary>
        /// Read request: channel code, read flag 0, then the pointer byte. It waits for a reply and
        /// returns null.
        /// </summary>
        public static UInt16[] TxMsg_ReadCalibrationData(Byte bReceiverAddress, Byte bCalibPointer, UInt16 uiData)
        {
            Byte[] baDataBuf = new Byte[Protocol_TCP3500_H048G.saChannels[(int)Protocol_TCP3500_H048G.CHANNELS.CALIBRATION_DATA_CHANNEL].bReadArgsLengthInBytes + 2];
            Byte[] baTxMsg = new byte[0];


            baDataBuf[0] = (Byte)Protocol_TCP3500_H048G.saChannels[(int)Protocol_TCP3500_H048G.CHANNELS.CALIBRATION_DATA_CHANNEL].bChannel_code; // Calibration data channel
            baDataBuf[1] = (Byte)0;
            baDataBuf[2] = (Byte)bCalibPointer;

            baTxMsg = CreateCompleteTxMessage(bReceiverAddress, baDataBuf, 1);
            SendMessage(baTxMsg, true);

            return null;
        }


        /// <summary>
        /// Writes one 16-bit value big-endian after the pointer, so 1000 goes out as 0x03, 0xE8.
        /// The flags byte asks for no reply, but the entry is queued to wait.
        /// </summary>
        public static Boolean TxMsg_WriteCalibrationData(Byte bReceiverAddress, Byte bCalibPointer, UInt16 uiData)
        {
            Byte[] baDataBuf = new Byte[Protocol_TCP3500_H048G.saChannels[(int)Protocol_TCP3500_H048G.CHANNELS.CALIBRATION_DATA_CHANNEL].bWriteArgsLengthInBytes + 2];
            Byte[] baTxMsg = new byte[0];



            baDataBuf[0] = (Byte)Protocol_TCP3500_H048G.saChannels[(int)Protocol_TCP3500_H048G.CHANNELS.CALIBRATION_DATA_CHANNEL].bChannel_code; // Calibration data channel
            baDataBuf[1] = (Byte)0x80;
            baDataBuf[2] = (Byte)bCalibPointer;
            baDataBuf[3] = (Byte)(uiData >> 8);
            baDataBuf[4] = (Byte)(uiData & 0xFF);

            baTxMsg = CreateCompleteTxMessage(bReceiverAddress, baDataBuf, 0);
            SendMessage(baTxMsg, true);

            return true;
        }
#endregion


#region Msg Reception Procedures
        /// <summary>
        /// Byte 7 comes back as the control status. The value is big-endian in bytes 8 and 9, so
        /// 0x01, 0xF4 gives 500.
        /// </summary>
        public static UInt16 RxMsg_SendChannelValue(Byte[] baRxMsgData, out Byte bCtrlStatus)
        {
            bCtrlStatus = baRxMsgData[7];

            // Byte 1 is the frame length. Frames of 10 bytes or fewer carry no value before the
            // checksum and return 0xFFFF, so 0xFFFF cannot be told apart from a real reading.
            if (baRxMsgData[1] > 10)
            {
                UInt16 uiVotage = (UInt16)((((UInt16)(baRxMsgData[9] & 0xFF)) + (baRxMsgData[8] << 8)));
                return uiVotage;
            }
            else
            {
                return 0xFFFF;
            }
        }

        /// <summary>
        /// Formats bytes 8 to 13 as two-digit decimal groups joined as a.b.c-d.e.f, so 1,2,3,4,5,6
        /// gives 01.02.03-04.05.06. The array must hold at least 14 bytes.
        /// </summary>
        public static String RxMsg_SendFwValue(Byte[] baRxMsgData, out Byte bCtrlStatus)
        {
            String sFwVersioin = (baRxMsgData[8] & 0xFF).ToString("00") + "." + (baRxMsgData[9] & 0xFF).ToString("00") + "." + (baRxMsgData[10] & 0xFF).ToString("00") + "-" +
                                (baRxMsgData[11] & 0xFF).ToString("00") + "." + (baRxMsgData[12] & 0xFF).ToString("00") + "." + (baRxMsgData[13] & 0xFF).ToString("00");

            bCtrlStatus = baRxMsgData[7];

            return sFwVersioin;

        }

        /// <summary>
        /// Reads four big-endian words from bytes 8-9, 10-11, 12-13 and 14-15. There is no length
        /// check, so the array must hold at least 16 bytes.
        /// </summary>
        public static UInt16[] RxMsg_ReadDebugStatusWordValue(Byte[] baRxMsgData, out Byte bCtrlStatus)
        {
            UInt16[] uiVotage = new UInt16[4];

            bCtrlStatus = baRxMsgData[7];

            uiVotage[0] = (UInt16)((((UInt16)(baRxMsgData[9] & 0xFF)) + (baRxMsgData[8] << 8)));
            uiVotage[1] = (UInt16)((((UInt16)(baRxMsgData[11] & 0xFF)) + (baRxMsgData[10] << 8)));
            uiVotage[2] = (UInt16)((((UInt16)(baRxMsgData[13] & 0xFF)) + (baRxMsgData[12] << 8)));
            uiVotage[3] = (UInt16)((((UInt16)(baRxMsgData[15] & 0xFF)) + (baRxMsgData[14] << 8)));

            return uiVotage;
        }

        /// <summary>
        /// Byte 7 is read before the length test, so the array needs at least 8 bytes. From 11
        /// bytes up, bytes 8 and 9 are the big-endian address and the data runs from index 10 up
        /// to, not including, the last byte; a 15-byte frame yields 4 data bytes. Shorter frames
        /// return null and address 0.
        /// </summary>
        public static Byte[] RxMsg_ReadEepromData(Byte[] baRxMsgData, out Byte bCtrlStatus, out UInt16 bEepromAddress)
        {
            Byte[] baEeprom = null;
            bCtrlStatus = baRxMsgData[7];

            if (baRxMsgData.Length >= 11)
            {
                baEeprom = new Byte[baRxMsgData.Length - 8 - 2 - 1];
                bEepromAddress = (UInt16)((baRxMsgData[8 ] << 8) + (UInt16)(baRxMsgData[9] & 0xFF));
                Array.Copy(baRxMsgData, 10, baEeprom, 0, baEeprom.Length);
            }
            else
                bEepromAddress = 0;

            return baEeprom;
        }

        /// <summary>
        /// Byte 8 is always returned as the pointer. When frame length byte 1 exceeds 11, the value
        /// comes big-endian from bytes 9 and 10; otherwise the result is 0xFFFF, which cannot be
        /// told apart from a real 0xFFFF.
        /// </summary>
        public static UInt16 RxMsg_ReadCalibrationData(Byte[] baRxMsgData, out Byte bCtrlStatus, out Byte bCalibrPointer)
        {
            UInt16 uiData = 0;
            bCalibrPointer = 0;

            bCtrlStatus = baRxMsgData[7];
            bCalibrPointer = (Byte)(baRxMsgData[8] & 0xFF);
            if (baRxMsgData[1] > 11)
            {
                uiData = (UInt16)(((UInt16)(baRxMsgData[10] & 0xFF)) + (baRxMsgData[9] << 8));
                return uiData;
            }
            else
            {
                return 0xFFFF;
            }
        }


#endregion


#region Create Protocol Messages
        /// <summary>
        /// Queues a copy of the frame for SendTxData. When 39 frames are unsent the queue is full
        /// and the new frame is refused with false. Head and tail are plain static bytes shared
        /// with the writer thread.
        /// </summary>
        public static bool SendMessage(Byte[] baTxMessageData, Boolean bWaitReply)
        {
            // The ring is full when advancing the head would land on the tail. With head 39 and
            // tail 0, (39+1)%40 is 0, so the frame is refused.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                return false;
            // The frame is copied, so the caller may reuse its array. The head is advanced only
            // after the slot is filled, since SendTxData treats any slot before the head as ready
            // to send.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new Byte[baTxMessageData.Length];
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
        /// Uses the same ring logic as SendMessage, for COMport2. SendTxData does not consult the
        /// stored bWaitReply for this ring.
        /// </summary>
        public static bool SendMessage2ndCOM(Byte[] baTxMessageData, Boolean bWaitReply)
        {
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
                return false;
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new Byte[baTxMessageData.Length];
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
        /// Drops every unsent primary frame by moving the tail to the head. A frame the writer is
        /// already sending still goes out, and the lock plus the writer's tail check stop it from
        /// advancing the tail past the head afterwards. The second-port ring and any running reply
        /// wait are left as they are.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxBufLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }


        /// <summary>
        /// Frame layout: 0xFF, total length, receiver, sender, reply request, 0x01, payload, then
        /// the low byte of the sum of all earlier bytes. A 4-byte payload gives an 11-byte frame
        /// with byte 1 = 11 and the sum taken over bytes 0 to 9. The 16-bit sum may wrap, which
        /// leaves its low byte unchanged.
        /// </summary>
        public static Byte[] CreateCompleteTxMessage(Byte bReceiverAddr, Byte[] bTxdata, Byte bReplyRequest)
        {
            Byte[] btemp = new Byte[bTxdata.Length + 6 + 1];        // bTxampdat.length + msg_start_byte + bus_addr + msg_length + bus_addr + bFlags + checksum
            UInt16 uiCheckSum = 0;

            btemp[0] = (Byte)0xFF;
            btemp[1] = (Byte)(7 + (Byte)bTxdata.Length); // bus_addr(s) + flags(r), channel code index(1) + channel data (TxData.Length)
            btemp[2] = bReceiverAddr;
            btemp[3] = (Byte)Protocol_TCP3500_H048G.SenderAddress;
            btemp[4] = bReplyRequest;           
            btemp[5] = (Byte)0x1;

            for (int i = 0; i < bTxdata.Length; i++)
            {
                btemp[6 + i] = bTxdata[i];
            }

            for (int i = 0; i < btemp.Length - 1; i++)
            {
                uiCheckSum += btemp[i];
            }
            btemp[btemp.Length - 1] = (Byte)(uiCheckSum & 0xFF);
            
            return btemp;
        }
#endregion



#region  Receive & Transmit Data Recieved from Serial Translation Process
        /***********************************************************************************************************/
        /*                                       Transmitter Process(HOST-->SCB)                                   */
        /***********************************************************************************************************/
        public static void SendTxData()
        {
            // Starts with no reply pending, so the first queued frame can go out at once.
            bRxEnable = false;

            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {

                // A wait that ran out without a reply is abandoned here, so the next frame can go.
                if (bMsgReplyTimeOuted && bRxEnable)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }

                // Nothing is sent while a reply is awaited or while the timer is still running.
                if ((bRxEnable == false) && (tmrMsgReplyTimeOut.IsEnabled == false))
                {
                    // The tail is read once, so the later advance can tell whether ResetTxBuffer
                    // moved it in the meantime.
                    Byte bSentTail = bTxMessageBufTail;
                    if ((bTxMessageBufHead != bSentTail))
                    {
                        if (saTxMessageBuf[bSentTail].bWaitReply == true)
                        {
                            // The wait is armed before the write, so a fast reply, which clears
                            // bRxEnable in ReadRxData, finds the flag already set rather than
                            // having it set again afterwards. 20 ms over the 10 ms interval is 2
                            // ticks, so the wait ends on the third tick.
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 20);
                            bRxEnable = true;
                        }

                        // After the write, the frame is logged to the Utility view at DevList[0],
                        // with the receiver address from byte 2 masked to 7 bits.
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);

                        // Add Msg to Raw Message Window
                        ((Utility)DeviceManager.DevList[0]).AddMessage(false, (Byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 0x7F), saTxMessageBuf[bSentTail].baTxMessage);

                        lock (oTxBufLock)
                        {
                            // If ResetTxBuffer moved the tail while this frame was being written,
                            // the tail is left alone; advancing it would step past the head.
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


                    // Second-port frames go out one per pass with no reply wait, but only while
                    // the primary side is not waiting.
                    if ((bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM))
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);

                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                        {
                            bTxMessageBufTail2ndCOM = 0;
                        }
                    }
                    // The 8 ms pause after each send attempt, plus 2 ms on every pass, spaces
                    // frames apart and keeps the loop from spinning while a reply is awaited.
                    Thread.Sleep(8);
                }
                Thread.Sleep(2);
            }
        }



        /***********************************************************************************************************/
        /*                                       Receive Process (HOST<--SCB)                                      */
        /***********************************************************************************************************/
        public static void ReadRxData()
        {
            //The while-block that polls the received bytes of the FIFO.
            Byte byEv = 0;

            // Exits when disabled, or when EnableSerialCom has started a newer reader.
            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                while (COMport.GetFifoByte(out byEv))         // Is rxd data in the FIFO?
                {
                    Protocol_TCP3500_H048G.RxMessage OneRawMsg;

                    // RxedMessageFrame is fed one byte at a time and returns true once a whole
                    // frame has been assembled into OneRawMsg.
                    if (Protocol_TCP3500_H048G.RxedMessageFrame((Byte)byEv, out OneRawMsg) == true)
                    {
                        // Any complete frame, from any sender, ends the reply wait and lets
                        // SendTxData send the next frame. The 500 is not used when disabling.
                        bRxEnable = false;
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);

                        // There is no full check; each stored frame is dispatched at once by
                        // SortRxedMessagesByAddress on this thread, which consumes one entry per
                        // call.
                        RxMessageBuf[bRxMessageBufHead] = OneRawMsg;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                            bRxMessageBufHead = 0;

                        SortRxedMessagesByAddress();
                    }

                }
                Thread.Sleep(1);    // let all other process run a while
            }
        }


        /// <summary>
        /// Hands the oldest queued reply to device views, starting at index 1. Views in broadcast
        /// or search mode get every frame; the others get only frames whose sender address equals
        /// their bDevAddr. Index 0 is the Utility view and gets a raw-log copy.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            // bPidData is always 1 here.
            Byte bPidData = 0;
            Byte[] baDataBuff = null;

            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                baDataBuff = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                bPidData = 1;
                // Entries after index 0 are cast to Device_TCP3500_H048G, so every view past the
                // Utility one must be of that type. All views and the log receive the same array
                // reference.
                for (Int16 n = 1; n < DeviceManager.DevList.Count; n++)
                {
                    if (((Device_TCP3500_H048G)DeviceManager.DevList[n]).bBroadCastEnabled || ((Device_TCP3500_H048G)DeviceManager.DevList[n]).bSearchEnabled)
                    {
                        DeviceManager.DevList[n].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bPidData, baDataBuff);
                    }
                    else
                    {
                        if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[n].bDevAddr)
                        {
                            DeviceManager.DevList[n].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bPidData, baDataBuff);
                        }
                    }
                }

                // Add Msg to Raw Message Window
                ((Utility)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, baDataBuff);

                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                    bRxMessageBufTail = 0;
            }
        }

        #endregion

#region Timer Interval Procedures
        /// <summary>
        /// Arming converts milliseconds to ticks by integer division by the 10 ms interval, so 20
        /// gives 2, while values under 10 give 0, which still waits one tick. Arming also resets
        /// the count and clears the expired flag. Disarming stops a running timer and clears the
        /// flag, and uiTimeOut1Ms is ignored then.
        /// </summary>
        private static void MsgReplyTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable == true)
            {
                uiMsgReplyTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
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
        /// Runs on the UI dispatcher. The wait expires on the first tick where the count exceeds
        /// the limit, so a limit of 2 expires on tick 3, about 30 ms after arming. The timer then
        /// stops itself and raises bMsgReplyTimeOuted for SendTxData.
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
#endregion

        /// <summary>
        /// True only when no reply is awaited, the reply timer is off and the primary queue is
        /// empty; the second-port ring is not checked.
        /// </summary>
        public static bool NoMoreMessagesExpected()
        {
            if (!tmrMsgReplyTimeOut.IsEnabled && (bRxEnable==false) && (bTxMessageBufTail==bTxMessageBufHead))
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
