/*
 * Sends command frames to addressed devices over a serial port and passes their replies back to
 * the device list. Each TxMsg routine builds a channel payload, and CreateCompleteTxMessage wraps
 * it into a frame with a header and checksum. SendMessage then queues the frame in a ring buffer,
 * which a writer thread drains. The writer holds back further sends while a reply is awaited. A
 * reader thread builds incoming bytes into frames, stores them in a receive ring and hands each
 * one to SortRxedMessagesByAddress. Two DispatcherTimer watchdogs end a stalled reply wait or a
 * half-received frame, and EnableSerialCom must run first because it sets their intervals and
 * starts both threads.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using GardeRex_API;

namespace JalraRen.BPEU2510
{
    static public class SerialCom_BPEU2510
    {
        #region Header file

        /// <summary>
        /// Each worker loop runs only while it is the thread stored here, so a thread that has been
        /// replaced leaves its loop.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;

        public static byte[] baDeviceAddressList;

        /// <summary>
        /// Both rings keep one slot empty so that a full ring can be told apart from an empty one,
        /// so each holds at most 39 entries.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;

        /// <summary>
        /// These flags mark a queue entry for the writer thread, which decides from them whether to
        /// wait for a reply. They are separate from the reply-request byte written into the frame
        /// header.
        /// </summary>
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        const bool TMR_TIMEOUT_EN = true;
        const bool TMR_TIMEOUT_DIS = false;


        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;
        public static bool bReadThreadEnable { get { return _bReadThreadEnable; } set { _bReadThreadEnable = value; } }
        public static bool bWriteThreadEnable { get { return _bWriteThreadEnable; } set { _bWriteThreadEnable = value; } }

        /// <summary>
        /// Receive ring: the reader thread writes at bRxMessageBufHead, and
        /// SortRxedMessagesByAddress consumes at bRxMessageBufTail.
        /// </summary>
        public static Protocol_BPEU2510.RxMessage[] RxMessageBuf = new Protocol_BPEU2510.RxMessage[RX_MSG_BUF_SIZE];
        public static Protocol_BPEU2510.TxMessage[] saTxMessageBuf = new Protocol_BPEU2510.TxMessage[TX_MSG_BUF_SIZE];

        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;

        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Guards the transmit tail so that ResetTxBuffer and the writer thread's tail advance
        /// cannot interleave.
        /// </summary>
        private static readonly object oTxTailLock = new object();

        /// <summary>
        /// A second transmit queue, sent on COMport2 by the same writer thread without any reply
        /// wait.
        /// </summary>
        public static Protocol_BPEU2510.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_BPEU2510.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;

        public static bool _bLockThread = true;
        /// <summary>
        /// True while a reply is awaited. While it is true the writer thread sends nothing, and it
        /// is cleared when a frame arrives or the reply watchdog fires.
        /// </summary>
        public static bool bRxEnable = false;

        /// <summary>
        /// Both timers tick every 100 ms once EnableSerialCom has run. The tick handlers run on the
        /// dispatcher the timers were created on, not on the worker threads.
        /// </summary>
        public static System.Windows.Threading.DispatcherTimer tmrMsgReplyTimeOut = new System.Windows.Threading.DispatcherTimer();
        public static System.Windows.Threading.DispatcherTimer tmrMsgRxTimeout = new System.Windows.Threading.DispatcherTimer();

        static bool _bSerialComEnabled = false;

        #endregion

        #region Readonly Script
        public static bool bSerialComEnabled
        {
            get { return _bSerialComEnabled; }
            set { _bSerialComEnabled = value; }
        }

        static private winMainWindow _winMain;

        public static winMainWindow winMain {
            get { return _winMain; }
            set { _winMain = value; }
        }
        #endregion Readonly Script




        #region  initial routines for Communication Thread
        /// <summary>
        /// Enable / disable the serial communication threads
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            // enable serial communication
            if ((bEnable == true) && (bSerialComEnabled == false))
            {
                // Either flag still set means worker threads from an earlier enable are still
                // marked as running, so the call returns false and starts nothing.
                if ((bReadThreadEnable == false) && (bWriteThreadEnable == false))
                {
                    // ReadRxDataThread
                    readThread = new Thread(ReadRxData);
                    writeThread = new Thread(SendTxData);

                    // The enable flag is set before Start, or the new loop would see false on its
                    // first check and exit at once.
                    bReadThreadEnable = true;
                    // A freshly created thread is Unstarted, not Stopped, so Start always runs
                    // here.
                    if (readThread.ThreadState != System.Threading.ThreadState.Stopped)
                    {
                        readThread.Start();
                    }
                    bWriteThreadEnable = true;
                    if (writeThread.ThreadState != System.Threading.ThreadState.Stopped)
                    {
                        writeThread.Start();
                    }
                    writeThread.Priority = ThreadPriority.Highest;
                    readThread.Priority = ThreadPriority.Highest;
                    bSerialComEnabled = true;


                    //set up tmrMsgRxTimeout
                    tmrMsgRxTimeout.Tick -= new EventHandler(tmrMsgRxTimeout_Tick);
                    tmrMsgRxTimeout.Tick += new EventHandler(tmrMsgRxTimeout_Tick);
                    tmrMsgRxTimeout.Interval = new System.TimeSpan(0, 0, 0, 0, 100);
                    // Start turns the timer on, and setting IsEnabled to false turns it straight
                    // back off. The interval is now set, and MsgRxTimeout turns the timer on when
                    // bytes arrive.
                    tmrMsgRxTimeout.Start();
                    tmrMsgRxTimeout.IsEnabled = false;

                    // set up tmrMsgReplyTimeOut
                    tmrMsgReplyTimeOut.Tick -= new EventHandler(tmrMsgReplyTimeOut_Tick);
                    tmrMsgReplyTimeOut.Tick += new EventHandler(tmrMsgReplyTimeOut_Tick);
                    tmrMsgReplyTimeOut.Interval = new System.TimeSpan(0, 0, 0, 0, 100);
                    tmrMsgReplyTimeOut.Start();
                    tmrMsgReplyTimeOut.IsEnabled = false;

                    //is communications busy no
                    return true;
                }
                else
                {
                    //is communications busy yes
                    return false;
                }
            }
            // disable serial communication
            else if ((bEnable == false) && (bSerialComEnabled == true))
            {
                // Clearing the flags makes both loops exit on their next check. Queued transmit
                // and receive entries are kept.
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;
                return true;
            }
            // A request that matches the current state changes nothing and still reports true.
            return true;
        }

        #endregion

        #region Transmit routines

        #region Application routines

        /// <summary>
        /// This routine set PWM Motor Duty
        /// </summary>
        /// <param name="uiDuty">motor duty (0 ~ 100)</param>
        /// <param name="bReverseDirection">reverse direction of motor</param>
        /// <param name="bEnable">enable/disable Motor</param>
        public static void TxMsg_SetPwmDuty(byte bDevAddr, ushort uiDuty, Boolean bReverseDirection, Boolean bEnable)
        {
            // A duty above 100 sends nothing.
            if (uiDuty <= 100)
            {
                byte[] baRxMessageData = new byte[0];
                byte[] baTxMessageData = new byte[Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channels.eSetPWMDuty].bWriteArgsLengthInBytes + 2];

                baTxMessageData[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channels.eSetPWMDuty].bChannel_code;
                baTxMessageData[1] = (byte)Protocol_BPEU2510.Write_cmd;
                // The low 7 bits hold the duty and bit 7 holds the direction, for example duty 50
                // reversed gives 0x32 | 0x80 = 0xB2.
                baTxMessageData[2] = (byte)((uiDuty & 0x7F) | (Convert.ToByte(bReverseDirection) << 7));
                baTxMessageData[3] = (byte)(Convert.ToByte(bEnable));
                SendMessage(SerialCom_BPEU2510.CreateCompleteTxMessage(bDevAddr, baTxMessageData, Protocol_BPEU2510.NO_REPLY), NO_REPLY);
            }
        }


        /// <summary>
        /// This routine Set Debug Word
        /// </summary>
        /// <param name="bDebugWord">debug word to set</param>
        public static void TxMsg_SetDebugWord(byte bDevAddr, byte bDebugWord)
        {
            byte[] baRxMessageData = new byte[0];
            byte[] baTxMessageData = new byte[Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channels.eControlDebugWord].bWriteArgsLengthInBytes + 2];

            baTxMessageData[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channels.eControlDebugWord].bChannel_code;
            baTxMessageData[1] = (byte)Protocol_BPEU2510.Write_cmd;
            // Index 3 is used here, so this channel's write-argument length must be at least 2.
            baTxMessageData[2] = (byte)(0xA5); // Control access password
            baTxMessageData[3] = (byte)(bDebugWord); // Control access debug word

            SendMessage(SerialCom_BPEU2510.CreateCompleteTxMessage(bDevAddr, baTxMessageData, Protocol_BPEU2510.NO_REPLY), NO_REPLY);
        }


        public static void TxMsg_SetOutputVoltage(byte bDevAddr, ushort uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            // The control word is built by OR-ing flag bits: 0x01 clears errors, 0x04 enables
            // output and 0x10 saves to EEPROM. All three together give 0x15.
            ushort uiCtrlWord = 0;
            if (bOutEnabled == true)
            {
                uiCtrlWord |= 0x04;
            }
            if (bClearErrors == true)
            {
                uiCtrlWord |= 0x01;
            }
            if (bSaveToEeprom == true)
            {
                uiCtrlWord |= 0x10;
            }
        }




        /// <summary>
        /// This routine write debug status word
        /// </summary>
        public static ushort[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, ushort uiData)
        {
            byte[] baTxMessageData = new byte[Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channels.eWriteDebugStsWord].bWriteArgsLengthInBytes + 2];

            byte[] baRxMessageData = new byte[0];

            baTxMessageData[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channels.eWriteDebugStsWord].bChannel_code;
            baTxMessageData[1] = (byte)Protocol_BPEU2510.Write_cmd;
            // The value 0xFFFF is sent as two zero bytes. Any other value goes out high byte
            // first, for example 0x1234 as 0x12, 0x34.
            if (uiData != 0xFFFF)
            {
                baTxMessageData[2] = (byte)(uiData >> 8);
                baTxMessageData[3] = (byte)(uiData & 0xFF);
            }
            else
            {
                baTxMessageData[2] = 0;
                baTxMessageData[3] = 0;
            }

            // The method returns null. Any reply reaches the devices later, through the reader
            // thread and SortRxedMessagesByAddress.
            SendMessage(SerialCom_BPEU2510.CreateCompleteTxMessage(bReceiverAddress, baTxMessageData, Protocol_BPEU2510.WAIT_REPLY), WAIT_REPLY);

            return null;
        }

        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // Payload layout: channel code, write command, the low byte of uiBootControl, the
            // packet number high byte first, the packet data from index 5, and then a CRC8 byte.
            // The CRC slot at index 5 plus the packet length must be the array's last index.
            byte[] baTxMessageData = new byte[Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channels.eWriteBoot].bWriteArgsLengthInBytes + baPacketData.Length + 1];

            byte[] baRxMessageData = new byte[0];

            baTxMessageData[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channels.eWriteBoot].bChannel_code;
            baTxMessageData[1] = (byte)Protocol_BPEU2510.Write_cmd;
            baTxMessageData[2] = (byte)(uiBootControl);
            baTxMessageData[3] = (byte)(uiPacketNumber >> 8);
            baTxMessageData[4] = (byte)(uiPacketNumber & 0xFF);
            for (int i = 0; i < baPacketData.Length; i++)
            {
                baTxMessageData[5 + i] = (byte)(baPacketData[i]);
            }
            // CRC8 is given the length minus one, which is the number of bytes before the CRC
            // slot. The CRC is then wrapped again by the frame checksum in
            // CreateCompleteTxMessage.
            baTxMessageData[(5 + baPacketData.Length)] = (byte)(Protocol_BPEU2510.CRC8(baTxMessageData, baTxMessageData.Length - 1));
            SendMessage(SerialCom_BPEU2510.CreateCompleteTxMessage(bReceiverAddress, baTxMessageData, Protocol_BPEU2510.WAIT_REPLY), WAIT_REPLY);

            // Returns true even when the queue was full and the message was dropped.
            return true;
        }


        /// <summary>
        /// This routine read channel value
        /// </summary>
        public static ushort[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData)
        {
            // bChannelID indexes saChannels directly, so it must be a valid channel index. Any
            // read-argument bytes after the command stay zero.
            byte[] baTxMessageData = new byte[Protocol_BPEU2510.saChannels[bChannelID].bReadArgsLengthInBytes + 2];

            byte[] baRxMessageData = new byte[0];

            baTxMessageData[0] = Protocol_BPEU2510.saChannels[bChannelID].bChannel_code;
            baTxMessageData[1] = (byte)Protocol_BPEU2510.Read_cmd;
            SendMessage(SerialCom_BPEU2510.CreateCompleteTxMessage(bReceiverAddress, baTxMessageData, Protocol_BPEU2510.WAIT_REPLY), WAIT_REPLY);
            return null;
        }


        /// <summary>
        /// This routine write channel value
        /// </summary>
        /// <param name="bReceiverAddress"> Receiver address</param>
        /// <param name="bChannelID"> Channel ID</param>
        /// <param name="bData"> Channel data</param>
        /// <param name="bResponseRequest"> Reply request</param>

        public static ushort[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            byte[] baTxMessageData = new byte[Protocol_BPEU2510.saChannels[bChannelID].bWriteArgsLengthInBytes + 2];
            byte[] baRxMessageData = new byte[0];

            baTxMessageData[0] = Protocol_BPEU2510.saChannels[bChannelID].bChannel_code;
            baTxMessageData[1] = (byte)Protocol_BPEU2510.Write_cmd;


            if ((Protocol_BPEU2510.saChannels[bChannelID].bWriteArgsLengthInBytes) > 0)
            {
                // bData must hold at least as many bytes as the channel's write-argument length,
                // because exactly that many are copied.
                for (byte i = 0x00; i < Protocol_BPEU2510.saChannels[bChannelID].bWriteArgsLengthInBytes; i++)
                {
                    baTxMessageData[2 + i] = (byte)(bData[(int)i]);
                }
            }
            // bResponseRequest goes into the frame header, but the queue entry is always
            // WAIT_REPLY. The writer thread therefore waits for a reply whatever the header asks
            // for.
            SendMessage(SerialCom_BPEU2510.CreateCompleteTxMessage(bReceiverAddress, baTxMessageData, bResponseRequest), WAIT_REPLY);
            return null;
        }

        /// <summary>
        /// This routine write eeprom value
        /// </summary>
        public static ushort[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            byte[] baRxMessageData = new byte[0];
            byte[] baTxMessageData = new byte[baEepromData.Length + Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channels.eEeprom].bWriteArgsLengthInBytes + 2];

            // bCustomerOnly selects the customer EEPROM channel code, otherwise the factory one.
            // With empty data, byte 0 keeps its default 0.
            if (bCustomerOnly == true)
            {
                if (baEepromData.Length != 0)
                {
                    baTxMessageData[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channels.eEeprom].bChannel_code;
                }
            }
            else
            {
                if (baEepromData.Length != 0)
                {
                    baTxMessageData[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channels.eFactoryEeprom].bChannel_code;
                }
            }
            baTxMessageData[1] = (byte)Protocol_BPEU2510.Write_cmd;
            // The pointer goes out high byte first. Because the pointer is a byte, the high byte
            // is 0, so 0x3C is sent as 0x00, 0x3C.
            baTxMessageData[2] = (byte)(bDataPointer >> 8);
            baTxMessageData[3] = (byte)(bDataPointer & 0xFF);
            for (int i = 0; i < baEepromData.Length; i++)
            {
                baTxMessageData[4 + i] = (byte)(baEepromData[i]);
            }

            // The frame header asks for no reply, while the queue entry is marked WAIT_REPLY, so
            // sending still pauses for the reply timeout.
            SendMessage(SerialCom_BPEU2510.CreateCompleteTxMessage(bReceiverAddress, baTxMessageData, Protocol_BPEU2510.NO_REPLY), WAIT_REPLY);

            return null;
        }



        /// <summary>
        /// This routine read eeprom value
        /// </summary>
        public static ushort[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, bool bCustomerOnly)
        {
            byte[] baTxMessageData = new byte[Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channels.eEeprom].bReadArgsLengthInBytes + 2];

            byte[] baRxMessageData = new byte[0];

            if (bCustomerOnly == true)
            {
                baTxMessageData[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channels.eEeprom].bChannel_code;
            }
            else
            {
                baTxMessageData[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channels.eFactoryEeprom].bChannel_code;
            }
            baTxMessageData[1] = (byte)Protocol_BPEU2510.Read_cmd;
            baTxMessageData[2] = (byte)(bDataPointer >> 8);
            baTxMessageData[3] = (byte)(bDataPointer & 0xFF);
            // The requested length is cut to one byte, so 300 is sent as 44.
            baTxMessageData[4] = (byte)uiLength;

            SendMessage(SerialCom_BPEU2510.CreateCompleteTxMessage(bReceiverAddress, baTxMessageData, Protocol_BPEU2510.WAIT_REPLY), WAIT_REPLY);
            return null;
        }



        /// <summary>
        /// This routine read Calibration Register
        /// </summary>
        public static ushort[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] baTxMessageData = new byte[Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channels.eCalibration].bReadArgsLengthInBytes + 2];

            byte[] baRxMessageData = new byte[0];

            baTxMessageData[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channels.eCalibration].bChannel_code;
            baTxMessageData[1] = (byte)Protocol_BPEU2510.Read_cmd;
            baTxMessageData[2] = (byte)(bCalibPointer);
            SendMessage(SerialCom_BPEU2510.CreateCompleteTxMessage(bReceiverAddress, baTxMessageData, Protocol_BPEU2510.WAIT_REPLY), WAIT_REPLY);
            return null;
        }

        /// <summary>
        /// This routine Write Calibration Register
        /// </summary>
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] baTxMessageData = new byte[Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channels.eCalibration].bWriteArgsLengthInBytes + 2];

            byte[] baRxMessageData = new byte[0];

            baTxMessageData[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channels.eCalibration].bChannel_code;
            baTxMessageData[1] = (byte)Protocol_BPEU2510.Write_cmd;
            baTxMessageData[2] = (byte)(bCalibPointer);
            baTxMessageData[3] = (byte)(uiData >> 8);
            baTxMessageData[4] = (byte)(uiData & 0xFF);
            // Queued without a reply wait, so the writer thread can send the next message straight
            // after it.
            SendMessage(SerialCom_BPEU2510.CreateCompleteTxMessage(bReceiverAddress, baTxMessageData, Protocol_BPEU2510.NO_REPLY), NO_REPLY);

            return true;
        }


        #endregion




        #region Receive routines

        /// <summary>
        /// Received frames carry the control status at byte 7, and it is returned through the out
        /// parameter before anything else is checked. For example, bytes 8 and 9 of 0x01, 0xF4 give
        /// 500.
        /// </summary>
        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            bCtrlStatus = baRxMsgData[7];
            // The value bytes are read only when byte 1 exceeds 10, so both come before the
            // checksum; otherwise the result is 0xFFFF.
            // A real reading of 0xFFFF cannot be told apart from this.
            if (baRxMsgData[1] > 10)
            {
                return (ushort)(((ushort)(baRxMsgData[8] << 8) & 0xFF00) + ((ushort)(0x00FF & baRxMsgData[9])));
            }
            else
            {
                return 0xFFFF;
            }
        }

        /// <summary>
        /// Nine bytes from index 8 to 16 each print as at least two digits, grouped in threes.
        /// Bytes 1 to 9 give "01.02.03-04.05.06-07.08.09", and a value over 99 prints three digits.
        /// The frame must be at least 17 bytes long.
        /// </summary>
        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            string istr = baRxMsgData[8].ToString("00") + "." + baRxMsgData[9].ToString("00") + "." + baRxMsgData[10].ToString("00") + "-" + baRxMsgData[11].ToString("00") + "." + baRxMsgData[12].ToString("00") + "." + baRxMsgData[13].ToString("00") + "-" + baRxMsgData[14].ToString("00") + "." + baRxMsgData[15].ToString("00") + "." + baRxMsgData[16].ToString("00");

            bCtrlStatus = baRxMsgData[7];
            return istr;
        }

        /// <summary>
        /// Four words are read from bytes 8 to 15, each high byte first, so the frame must be at
        /// least 16 bytes long.
        /// </summary>
        public static ushort[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            ushort[] uiStsWord = new ushort[4];

            bCtrlStatus = baRxMsgData[7];
            uiStsWord[0] = (ushort)(((ushort)(baRxMsgData[8] << 8) & 0xFF00) + ((ushort)(0x00FF & baRxMsgData[9])));
            uiStsWord[1] = (ushort)(((ushort)(baRxMsgData[10] << 8) & 0xFF00) + ((ushort)(0x00FF & baRxMsgData[11])));
            uiStsWord[2] = (ushort)(((ushort)(baRxMsgData[12] << 8) & 0xFF00) + ((ushort)(0x00FF & baRxMsgData[13])));
            uiStsWord[3] = (ushort)(((ushort)(baRxMsgData[14] << 8) & 0xFF00) + ((ushort)(0x00FF & baRxMsgData[15])));

            return uiStsWord;
        }

        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out ushort bEepromAddress)
        {
            byte[] baEepromData = null;

            bCtrlStatus = baRxMsgData[7];
            if (baRxMsgData.Length >= 11)
            {
                // The data length is the frame length minus 8 header bytes, 2 address bytes and 1
                // checksum byte. For example, a 16-byte frame gives 5 data bytes, copied from
                // index 10.
                baEepromData = new byte[baRxMsgData.Length - 8 - 2 - 1];
                bEepromAddress = (ushort)((baRxMsgData[8] << 8) + (ushort)(0x00FF & baRxMsgData[9]));

                Array.Copy(baRxMsgData, 10, baEepromData, 0, baEepromData.Length);
            }
            else
            {
                // A frame shorter than 11 bytes returns null data and address 0.
                bEepromAddress = 0;
            }
            return baEepromData;
        }

        /// <summary>
        /// For example, bytes 8 to 10 of 0x05, 0x12, 0x34 with byte 1 above 11 give pointer 5 and
        /// value 0x1234.
        /// </summary>
        public static ushort RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            bCalibrPointer = 0;
            bCtrlStatus = baRxMsgData[7];
            // The pointer is at byte 8 and the value at bytes 9 and 10, high byte first. The value
            // is read only when byte 1 exceeds 11, so both come before the checksum.
            bCalibrPointer = (byte)(0x00FF & baRxMsgData[8]);

            if (baRxMsgData[1] > 11)
            {
                return (ushort)(((ushort)(baRxMsgData[9] << 8) & 0xFF00) + ((ushort)(0x00FF & baRxMsgData[10])));
            }
            else
            {
                return 0xFFFF;
            }

        }
        #endregion


        #region Low level TX routines

        /// <summary>
        /// Enqueues a copy of the frame, so the caller may reuse its array. When the ring is full
        /// the message is dropped and false is returned.
        /// </summary>
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // The ring is full when advancing the head would land on the tail, for example head 39
            // with tail 0.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
            {
                return false;
            }
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];

            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            }
            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;

            // The head moves only after the slot is filled, so the writer thread never sees a
            // half-written entry.
            bTxMessageBufHead++;
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead = 0;
            }
            return true;
        }

        /// <summary>
        /// Works the same way as SendMessage, but on the second-port ring. The reply flag is stored
        /// there but not used when that ring is sent.
        /// </summary>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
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



        /// <summary>
        /// Drops every queued, unsent message by moving the tail up to the head. A message already
        /// being written still goes out, but the writer thread will not move the tail past this
        /// reset.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            // The frame size is the payload plus MSG_FRAME_SIZE plus one checksum byte, and the
            // header fills indices 0 to 5 ahead of the payload.
            byte[] baTxMessageData = new byte[bTxdata.Length + Protocol_BPEU2510.MSG_FRAME_SIZE + 1];
            ushort iChecksum = 0;

            baTxMessageData[0] = Protocol_BPEU2510.SYNC;
            baTxMessageData[1] = (byte)(Protocol_BPEU2510.MSG_BODY_MIN_SIZE + (byte)bTxdata.Length);
            baTxMessageData[2] = bReceiverAddr;
            baTxMessageData[3] = (Protocol_BPEU2510.SenderAddress);
            baTxMessageData[4] = (byte)bReplyRequest;
            baTxMessageData[5] = (Protocol_BPEU2510.MSG_RESERVED);
            for (int i = 0; i < bTxdata.Length; i++)
            {
                baTxMessageData[6 + i] = bTxdata[i];
            }

            // The checksum is the low byte of the sum of every byte before the last, for example a
            // sum of 0x01A3 gives 0xA3. If the ushort sum wraps, the low byte is unchanged.
            for (int i = 0; i < (baTxMessageData.Length - 1); i++)
            {
                iChecksum += baTxMessageData[i];
            }
            baTxMessageData[baTxMessageData.Length - 1] = (byte)((iChecksum) & 0x00FF);

            return baTxMessageData;
        }




        public static void SendTxData()
        {
            bRxEnable = false;
            // The loop runs until disabling or a newer writeThread replaces this one.
            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {
                // After a reply timeout the wait flag is cleared, letting the queue resume. The
                // tick handler has normally cleared it already.
                if (bMsgReplyTimeOuted == true)
                {
                    if (bRxEnable == true)
                    {
                        bRxEnable = false;
                        bMsgReplyTimeOuted = false;
                    }
                }
                // Sending happens only when no reply is awaited and the reply watchdog is idle, so
                // at most one reply-expecting message is outstanding.
                if ((bRxEnable == false) && (tmrMsgReplyTimeOut.IsEnabled == false))
                {
                    // The tail is copied once so that the whole send uses one slot, even if
                    // ResetTxBuffer moves the tail meanwhile.
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        if (saTxMessageBuf[bSentTail].bWaitReply == WAIT_REPLY)
                        {
                            // 20 ms divided by the 100 ms interval is 0 ticks, so the watchdog
                            // fires on its first tick, about 100 ms later. The timer is armed
                            // before writing, so a fast reply cannot arrive before the wait
                            // starts.
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 20);
                            bRxEnable = true;
                        }

                        // The sent frame is logged through list entry 0, with the receiver address
                        // taken from the header and masked to 7 bits.
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                        ((Utility)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[(byte)Protocol_BPEU2510.MessageRxChar.RECEIVER_ADDRESS] & (0x7F)), saTxMessageBuf[bSentTail].baTxMessage);

                        lock (oTxTailLock)
                        {
                            // The tail advances only if it is still the slot just sent. If
                            // ResetTxBuffer moved it, the reset position is kept.
                            if (bTxMessageBufTail == bSentTail)
                            {
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                            }
                        }

                        // indicate comm. activity
                        COMport.ComBinding.bComActivity = !(COMport.ComBinding.bComActivity);
                    }
                    // The second port sends at most one message per pass and never waits for a
                    // reply.
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);
                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                        {
                            bTxMessageBufTail2ndCOM = 0;
                        }
                    }
                    // Once the gate is open, each pass sleeps 8 ms plus the 2 ms below.
                    Thread.Sleep(8);
                }
                Thread.Sleep(2);
            }
        }

        public static void ReadRxData()
        {
            byte bRxByte = 0;

            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                // The FIFO is drained one byte at a time, and each byte restarts the frame
                // watchdog. 200 ms gives 2 ticks, so a gap of about 300 ms discards a partial
                // frame.
                while (COMport.GetFifoByte(out bRxByte) == true)
                {
                    MsgRxTimeout(TMR_TIMEOUT_EN, 200);
                    Protocol_BPEU2510.RxMessage RxMsg;

                    // RxedMessageFrame gathers bytes and returns true only when a whole frame is
                    // complete in RxMsg.
                    if (Protocol_BPEU2510.RxedMessageFrame(bRxByte, out RxMsg) == true)
                    {
                        bRxEnable = false;
                        // Receiving any complete frame ends the reply wait, which reopens the
                        // writer thread's gate. The timeout value is ignored when disabling.
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);

                        // mark Rxed message into Rx buffer
                        RxMessageBuf[bRxMessageBufHead] = RxMsg;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                        {
                            bRxMessageBufHead = 0;
                        }

                        MsgRxTimeout(TMR_TIMEOUT_DIS, 200);
                        // One frame is dispatched per completed frame, so the receive tail keeps
                        // pace with the head.
                        SortRxedMessagesByAddress();
                    }
                }
                Thread.Sleep(1);
            }
        }
        #endregion

        #endregion

        #region Rx message manipulation



        /// <summary>
        /// Passes the oldest unhandled frame to every device whose address matches its sender
        /// address and whose broadcast mode is off, then logs it. Entry 0 is the logging utility,
        /// so devices start at index 1. Every later entry must be a Device_BPEU2510 or the cast
        /// throws.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte bMsgIndex = 0;
            byte[] baRxMsgData = null;

            if (bRxMessageBufHead != bRxMessageBufTail)
            {

                baRxMsgData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                // Every device is given the index of the CODE field, so it reads the frame from
                // that position.
                bMsgIndex = (byte)Protocol_BPEU2510.MessageRxChar.CODE;
                for (int j = 1; j < DeviceManager.DevList.Count; j++)
                {
                    if (((Device_BPEU2510)DeviceManager.DevList[j]).bBroadCastEnabled == false)
                    {
                        if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[j].bDevAddr)
                        {
                            DeviceManager.DevList[j].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bMsgIndex, baRxMsgData);
                        }
                    }
                }
                // log message even though the sender is not at the list
                ((Utility)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, baRxMsgData);

                // The slot is consumed whether or not any device matched.
                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                {
                    bRxMessageBufTail = 0;
                }
            }
        }

        #endregion

        #region Rx/Tx Timeout watchdog
        /// <summary>
        /// Reply watchdog state: a flag set on expiry, the ticks counted so far and the limit in
        /// ticks.
        /// </summary>
        static bool bMsgReplyTimeOuted = false;
        static ushort uiMsgReplyTimeOutTickCnt = 0;
        static ushort uiMsgReplyTimeOut = 0;

        /// <summary>
        /// Frame watchdog state, set up the same way as the reply watchdog's.
        /// </summary>
        static bool bMsgRxTimeOuted = false;
        static ushort uiMsgRxTimeOutTickCnt = 0;
        static ushort uiMsgRxTimeOut = 0;



        /// <summary>
        /// MsgReplyTimeOut
        /// </summary>
        private static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable == TMR_TIMEOUT_EN)
            {
                // Milliseconds become ticks by integer division by the 100 ms interval, so 20
                // gives 0 and 500 gives 5. The interval must have been set by EnableSerialCom,
                // otherwise this divides by zero.
                uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else if ((enable == false) && (tmrMsgReplyTimeOut.IsEnabled == true))
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                bMsgReplyTimeOuted = false;
            }
        }

        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {

            uiMsgReplyTimeOutTickCnt++;
            // Expiry needs the count to exceed the limit, so a limit of n takes n+1 ticks. For
            // example, a limit of 5 expires on the sixth tick, about 600 ms after arming.
            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;

                //if waiting of Message into Rxed Message Frame is timeout, need to reset RxedMessageFrame.
                bRxEnable = false;
                // reset FIFO for receiving
                COMport.InitFifo();
            }
        }
        /// Receiver frame complete Timeout timer
        /// <summary>
        /// The timeout watchdog for incomplete Rxed Message Frame
        /// </summary>
        private static void MsgRxTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable == true)
            {
                // This uses the same conversion as the reply watchdog: 200 ms gives 2 ticks, and
                // expiry comes on the third tick.
                uiMsgRxTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgRxTimeout.Interval.Milliseconds));
                bMsgRxTimeOuted = false;
                uiMsgRxTimeOutTickCnt = 0;
                tmrMsgRxTimeout.IsEnabled = true;
            }
            else if ((enable == false) && (tmrMsgRxTimeout.IsEnabled == true))
            {
                tmrMsgRxTimeout.IsEnabled = false;
                bMsgRxTimeOuted = false;
            }
        }

        private static void tmrMsgRxTimeout_Tick(object sender, EventArgs e)
        {

            uiMsgRxTimeOutTickCnt++;
            // On expiry the partly built frame is reset, so the next byte starts a new frame.
            if (uiMsgRxTimeOutTickCnt > uiMsgRxTimeOut)
            {
                tmrMsgRxTimeout.IsEnabled = false;
                uiMsgRxTimeOutTickCnt = 0;
                bMsgRxTimeOuted = true;

                //if waiting of Message into Rxed Message Frame is timeout, need to reset RxedMessageFrame.
                Protocol_BPEU2510.ResetRxedMessageFrame();
            }
        }
        #endregion
    }

}
