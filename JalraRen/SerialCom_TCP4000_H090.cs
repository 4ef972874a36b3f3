/*
 * Queues outgoing command frames for serial-connected devices, sends them from a background
 * thread, and hands received frames to the device objects. The TxMsg_ methods build a payload: a
 * channel code, a control byte (0x80 for a write, 0x00 for a read) and the arguments.
 * CreateCompleteTxMessage wraps that payload in a header with an 8-bit sum, and SendMessage stores
 * the frame in a 40-slot ring. EnableSerialCom starts two threads. SendTxData writes queued frames
 * to COMport and, when a frame wants a reply, holds later frames until ReadRxData completes a
 * reply frame or the dispatcher timer reports a timeout. ReadRxData stores each completed frame in
 * a receive ring, and SortRxedMessagesByAddress forwards it to devices; a second ring feeds
 * COMport2 with compact CRC8 frames and never waits for a reply.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;


namespace JalraRen
{
    namespace TCP4000_H090
    {
        /// <summary>
        /// All members are static, so the process has one set of queues, one reply timer and one
        /// pair of worker threads.
        /// </summary>
        public static class SerialCom_TCP4000_H090
        {
            #region Thread Definitions
            //Serial Communication Read/Write Data Threads

            public static Thread readThread;
            /// <summary>
            /// Both loops compare Thread.CurrentThread with these fields, so a thread whose field
            /// has been replaced by a newer EnableSerialCom call leaves its loop on its next check.
            /// </summary>
            public static Thread writeThread;
            //************Enable & Lock Threads Flags *********************************************
            public static bool _bReadThreadEnable = false;            //Read Thread set/reset flag
            /// <summary>
            /// EnableSerialCom(false) clears this flag; ReadRxData checks it once per pass, so the
            /// read thread ends after its current FIFO drain and 1 ms sleep.
            /// </summary>
            public static bool bReadThreadEnable                      //property definitions
            {
                get { return _bReadThreadEnable; }
                set { _bReadThreadEnable = value; }
            }
            //-------------------------------------------------
            public static bool _bWriteThreadEnable = false;           //Write Thread set/reset flag
            /// <summary>
            /// EnableSerialCom(false) clears this flag; SendTxData checks it at the top of each
            /// pass, so a frame already being written finishes first.
            /// </summary>
            public static bool bWriteThreadEnable                    //property definitions
            {
                get { return _bWriteThreadEnable; }
                set { _bWriteThreadEnable = value; }
            }
            public static bool _bLockThread = true;                    //Semaphore on communication for both threads
            //----------------------------------------------------------
            #endregion

            #region GENERAL DEVICE defines
            public static byte[] baDeviceAddressList;
            /// <summary>
            /// The receive ring's indices wrap to 0 when they reach this size.
            /// </summary>
            public const byte RX_MSG_BUF_SIZE = 40;
            /// <summary>
            /// SendMessage keeps one slot empty so that head == tail can mean empty, so at most 39
            /// frames can wait in each transmit ring.
            /// </summary>
            public const byte TX_MSG_BUF_SIZE = 40;
            /// <summary>
            /// Named values for the bWaitReply argument of SendMessage.
            /// </summary>
            public const bool WAIT_REPLY = true;
            public const bool NO_REPLY = false;
            #endregion

            #region SERIAL COM READ/WRITE relative declarations
            //Message Transmit/Received Data Definitions
            public static Protocol_TCP4000_H090.RxMessage[] RxMessageBuf = new Protocol_TCP4000_H090.RxMessage[RX_MSG_BUF_SIZE];
            /// <summary>
            /// SendMessage fills the slot at the head and SendTxData drains the slot at the tail;
            /// head equal to tail means nothing is queued.
            /// </summary>
            public static Protocol_TCP4000_H090.TxMessage[] saTxMessageBuf = new Protocol_TCP4000_H090.TxMessage[TX_MSG_BUF_SIZE];
            /// <summary>
            /// Only SortRxedMessagesByAddress advances this index, by one slot per call.
            /// </summary>
            public static byte bRxMessageBufTail = 0;
            /// <summary>
            /// ReadRxData advances this index after storing each completed frame.
            /// </summary>
            public static byte bRxMessageBufHead = 0;
            /// <summary>
            /// The write thread advances this index after each send, and ResetTxBuffer moves it up
            /// to the head; both changes happen under oTxBufLock.
            /// </summary>
            public static byte bTxMessageBufTail = 0;
            /// <summary>
            /// SendMessage advances this index, wrapping to 0 at TX_MSG_BUF_SIZE.
            /// </summary>
            public static byte bTxMessageBufHead = 0;
            /// <summary>
            /// Guards only the moves of the transmit tail, so a ResetTxBuffer call made while a
            /// frame is on the wire is not undone by the tail step that follows the send.
            /// </summary>
            private static readonly object oTxBufLock = new object();

            //Message Transmit/Received Data for 2nd COM port
            public static Protocol_TCP4000_H090.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TCP4000_H090.TxMessage[TX_MSG_BUF_SIZE];
            /// <summary>
            /// Same ring rules as the main transmit ring, but no lock is taken and no frame waits
            /// for a reply.
            /// </summary>
            public static byte bTxMessageBufTail2ndCOM = 0;
            public static byte bTxMessageBufHead2ndCOM = 0;

            /// <summary>
            /// Values for the enable argument of MsgReplyTimeout.
            /// </summary>
            private const bool TMR_TIMEOUT_EN = true;
            private const bool TMR_TIMEOUT_DIS = false;


            /// <summary>
            /// True while a reply is awaited. SendTxData sends nothing while it is set. A completed
            /// frame in ReadRxData clears it, and so does the write thread when it sees a timeout.
            /// </summary>
            public static bool bRxEnable = false;

            //delays in multiple of 10ms
            public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 10), DispatcherPriority.Normal,
                                      new EventHandler(tmrMsgReplyTimeOut_Tick), Application.Current.Dispatcher);
            public static DispatcherTimer tmrSerial = new DispatcherTimer();
            /// <summary>
            /// The tick handler sets this flag on the dispatcher thread and SendTxData consumes it
            /// on the write thread.
            /// </summary>
            private static bool bMsgReplyTimeOuted = false;
            /// <summary>
            /// Counts 10 ms ticks since the timer was started; it is compared with
            /// uiMsgReplyTimeOut.
            /// </summary>
            private static ushort uiMsgReplyTimeOutTickCnt = 0;
            /// <summary>
            /// Reply limit expressed in ticks, not milliseconds; MsgReplyTimeout converts the
            /// value.
            /// </summary>
            private static ushort uiMsgReplyTimeOut = 0;


            private static winMainWindow _winMain;
            public static winMainWindow winMain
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

            #endregion




            #region Thread CONTROL METHODS

            //********************************************************************************************
            // EnableSerialCom Function - starts reading and writing Serial Data
            // Inputs: True/False Enable/Disable
            // Returns: True
            //********************************************************************************************
            private static bool _bSerialComEnabled = false;
            /// <summary>
            /// Prevents a second enable from creating another pair of threads while the first pair
            /// is running.
            /// </summary>
            public static bool bSerialComEnabled
            {
                set { _bSerialComEnabled = value; }
                get { return _bSerialComEnabled; }
            }



            /// <summary>
            /// Enabling while disabled creates and starts both threads and raises them to highest
            /// priority. Disabling while enabled only clears the flags, and each thread then leaves
            /// its own loop. Every other combination does nothing, and every path returns true.
            /// </summary>
            public static bool EnableSerialCom(bool bEnable)
            {
                if (bEnable && (!bSerialComEnabled))
                {

                    readThread = new Thread(ReadRxData);
                    writeThread = new Thread(SendTxData);

                    bReadThreadEnable = true;
                    // A Thread that has just been constructed is in the Unstarted state, so this
                    // test passes and Start runs.
                    if (readThread.ThreadState != ThreadState.Stopped)
                    {
                        readThread.Start();
                    }

                    bWriteThreadEnable = true;
                    if (writeThread.ThreadState != ThreadState.Stopped)
                    {
                        writeThread.Start();
                    }

                    // Priorities are set after Start, so each thread may run briefly at normal
                    // priority.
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

                return true;

            }
            #endregion


            #region Create Messages Transmit  Methods
            /// <summary>
            /// Status bits are 0x0004 for output on, 0x0001 for clearing errors and 0x0010 for
            /// saving to EEPROM. Main-port frames request a reply in the header but are queued
            /// without waiting for one. Second-port frames are 5 raw bytes with only the low status
            /// byte and a CRC8, with no address header.
            /// </summary>
            public static void TxMsg_SetOutputVoltage(byte bDevAddr, double dVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
            {
                ushort uiStatus = 0x0000;

                byte[] baTxData;
                if (bOutEnabled == true)
                {
                    uiStatus = (ushort)(uiStatus | (ushort)0x0004);
                }
                else
                {
                    // ORing with zero leaves the word unchanged, so output off simply means bit
                    // 0x0004 stays clear.
                    uiStatus = (ushort)(uiStatus | (ushort)0x0000);
                }
                if (bClearErrors == true)
                {
                    uiStatus = (ushort)(uiStatus | (ushort)0x0001);
                }

                if (bSaveToEeprom == true)
                {
                    uiStatus = (ushort)(uiStatus | (ushort)0x0010);
                }

                // The value is divided by 10 and truncated: for example, 12345 becomes 1234
                // (0x04D2), which is sent as 0x04 then 0xD2.
                ushort uiVoltage = (ushort)(dVoltage / 10d);


                if (!bSendOver2ndCOM)
                {
                    // Bytes 2 to 5 are written, so channel 3 must declare at least 4
                    // write-argument bytes or the indexing throws.
                    baTxData = new byte[Protocol_TCP4000_H090.saChannels[3].bWriteArgsLengthInBytes + 2];
                    baTxData[0] = Protocol_TCP4000_H090.saChannels[3].bChannel_code;
                    baTxData[1] = 0x80;
                    baTxData[2] = (byte)(uiVoltage >> 8);      //Voltage setting
                    baTxData[3] = (byte)(uiVoltage & 0x00FF);
                    baTxData[4] = (byte)(uiStatus >> 8);      //Control
                    baTxData[5] = (byte)(uiStatus & 0x00FF);
                    SendMessage(CreateCompleteTxMessage(bDevAddr, baTxData, 1), false);
                }
                else
                {
                    byte[] baTxData2 = new byte[5];
                    baTxData2[0] = Protocol_TCP4000_H090.saChannels[3].bChannel_code;
                    baTxData2[1] = (byte)(uiVoltage >> 8);      //Voltage setting
                    baTxData2[2] = (byte)(uiVoltage & 0x00FF);
                    baTxData2[3] = (byte)(uiStatus & 0x00FF);
                    // The CRC8 covers the first 4 bytes: channel code, voltage high byte, voltage
                    // low byte and status low byte.
                    baTxData2[4] = (byte)Protocol_TCP4000_H090.CRC8(baTxData2, baTxData2.Length - 1);

                    SendMessage2ndCOM(baTxData2, false);
                }
            }

            /// <summary>
            /// Builds the same channel 3 payload as the main-port path of TxMsg_SetOutputVoltage,
            /// but with reply request 0 and no second-port option.
            /// </summary>
            public static void TxMsg_SetOutputVoltageGlobal(byte bDevAddr, double dVoltage, bool bOutEnabled, bool bClearErrors, bool bSaveToEeprom)
            {
                ushort uiStatus = 0x0000;

                byte[] baTxData;
                if (bOutEnabled == true)
                {
                    uiStatus = (ushort)(uiStatus | (ushort)0x0004);
                }
                else
                {
                    uiStatus = (ushort)(uiStatus | (ushort)0x0000);
                }
                if (bClearErrors == true)
                {
                    uiStatus = (ushort)(uiStatus | (ushort)0x0001);
                }

                if (bSaveToEeprom == true)
                {
                    uiStatus = (ushort)(uiStatus | (ushort)0x0010);
                }

                ushort uiVoltage = (ushort)(dVoltage / 10d);


                baTxData = new byte[Protocol_TCP4000_H090.saChannels[3].bWriteArgsLengthInBytes + 2];
                baTxData[0] = Protocol_TCP4000_H090.saChannels[3].bChannel_code;
                baTxData[1] = 0x80;
                baTxData[2] = (byte)(uiVoltage >> 8);      //Voltage setting
                baTxData[3] = (byte)(uiVoltage & 0x00FF);
                baTxData[4] = (byte)(uiStatus >> 8);      //Control
                baTxData[5] = (byte)(uiStatus & 0x00FF);
                // Reply request 0 is written into the header byte; the frame is still queued
                // without waiting.
                SendMessage(CreateCompleteTxMessage(bDevAddr, baTxData, 0), false);
            }

            

            /// <summary>
            /// The buffer has no +2, unlike the other writers, so channel 24 must declare at least
            /// 4 write-argument bytes for index 3 to exist. The frame is queued to wait for a
            /// reply, and the method returns null.
            /// </summary>
            public static ushort[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, ushort uiData)
            {
                ushort[] uiWriteArgs;
                byte[] baTxData;

                uiWriteArgs = null;

                baTxData = new byte[Protocol_TCP4000_H090.saChannels[24].bWriteArgsLengthInBytes];
                baTxData[0] = Protocol_TCP4000_H090.saChannels[24].bChannel_code;
                baTxData[1] = 0x80;

                // 0xFFFF is sent as two zero bytes; any other value goes big-endian, so 0x1234 is
                // sent as 0x12, 0x34.
                if (uiData != 0xFFFF)
                {
                    baTxData[2] = ((byte)(uiData >> 8));       //MSB
                    baTxData[3] = ((byte)(uiData & 0xFF));     //LSB
                }
                else
                {
                    baTxData[2] = 0x00;    //MSB
                    baTxData[3] = 0x00;    //LSB
                }

                SendMessage(SerialCom_TCP4000_H090.CreateCompleteTxMessage(bReceiverAddress, baTxData, 1), true);

                return uiWriteArgs;
            }


            /// <summary>
            /// The buffer holds the channel 26 arguments, the packet and one CRC8 byte. The CRC
            /// lands in the last byte only when channel 26 declares exactly 5 write-argument bytes.
            /// The frame then also receives the outer header and sum from CreateCompleteTxMessage,
            /// is queued to wait for a reply, and the method returns true.
            /// </summary>
            public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, bool bWaitReply)
            {
                byte[] baTxData;

                //          |Channel ID  |   Control    | BootCtrl|PktNumb(msb)|PktNumb(lsb)|packetdata(8 x64)| crc8 |
                //Overall= 1 + 1 = 2 + 1 + 2 + 64 + 1 = 71
                baTxData = new byte[Protocol_TCP4000_H090.saChannels[26].bWriteArgsLengthInBytes + (int)baPacketData.Length + 1];

                baTxData[0] = Protocol_TCP4000_H090.saChannels[26].bChannel_code;
                baTxData[1] = 0x80;
                // Only the low byte of uiBootControl is sent.
                baTxData[2] = ((byte)uiBootControl);       //uiBootControl

                // Packet number goes big-endian: 0x0102 is sent as 0x01, 0x02.
                baTxData[3] = ((byte)(uiPacketNumber >> 8));       //MSB
                baTxData[4] = ((byte)(uiPacketNumber & 0xFF));     //LSB

                for (int i = 0; i < baPacketData.Length; i++)
                {
                    baTxData[5 + i] = baPacketData[i];
                }

                // The CRC8 covers every byte before it, including the channel code and control
                // byte.
                baTxData[5 + baPacketData.Length] = (byte)Protocol_TCP4000_H090.CRC8(baTxData, baTxData.Length - 1);

                SendMessage(SerialCom_TCP4000_H090.CreateCompleteTxMessage( bReceiverAddress, baTxData, 1), true);

                return true;
            }
            




            /// <summary>
            /// bChannelID indexes saChannels directly, so it must be a valid index. Argument bytes
            /// after the control byte stay zero. The frame waits for a reply, and the method
            /// returns null.
            /// </summary>
            public static ushort[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData)
            {
                byte[] baTxData;
                ushort[] uiReadArgs;

                uiReadArgs = null;

                baTxData = new byte[Protocol_TCP4000_H090.saChannels[bChannelID].bReadArgsLengthInBytes + 2];

                //Format Transmit packet
                baTxData[0] = Protocol_TCP4000_H090.saChannels[bChannelID].bChannel_code;
                baTxData[1] = 0x00;

                SerialCom_TCP4000_H090.SendMessage(SerialCom_TCP4000_H090.CreateCompleteTxMessage(bReceiverAddress, baTxData, 1), true);

                return uiReadArgs;
            }

            /// <summary>
            /// Copies bWriteArgsLengthInBytes bytes from bData, so bData must be at least that
            /// long. bResponseRequest becomes the header reply byte, while the queue entry always
            /// waits.
            /// </summary>
            public static ushort[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
            {
                ushort[] uiWriteArgs;
                byte[] baTxData;

                uiWriteArgs = null;

                baTxData = new byte[Protocol_TCP4000_H090.saChannels[bChannelID].bWriteArgsLengthInBytes + 2];
                baTxData[0] = Protocol_TCP4000_H090.saChannels[bChannelID].bChannel_code;
                baTxData[1] = 0x80;

                if (Protocol_TCP4000_H090.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
                {
                    for (int i = 0; i < Protocol_TCP4000_H090.saChannels[bChannelID].bWriteArgsLengthInBytes; i++)
                    {
                        baTxData[2 + i] = bData[i];
                    }
                }

                SendMessage(SerialCom_TCP4000_H090.CreateCompleteTxMessage(bReceiverAddress, baTxData, bResponseRequest), true);

                return uiWriteArgs;
            }



            /// <summary>
            /// Uses the channel 22 code when bCustomerOnly is true and channel 23 otherwise. The
            /// buffer is always sized from channel 22, and data is copied from index 4. The header
            /// reply request is 0, but the frame is queued to wait.
            /// </summary>
            public static ushort[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
            {

                byte[] baTxData;

                baTxData = new byte[baEepromData.Length + Protocol_TCP4000_H090.saChannels[22].bWriteArgsLengthInBytes + 2];

                if(bCustomerOnly == true)
                {
                    // With empty data the channel code is not written, so byte 0 stays 0.
                    if (baEepromData.Length > 0)
                    {
                        baTxData[0] = Protocol_TCP4000_H090.saChannels[22].bChannel_code;
                    }
                }
                else
                {
                    if (baEepromData.Length > 0)
                    {
                        baTxData[0] = Protocol_TCP4000_H090.saChannels[23].bChannel_code;
                    }
                }
                baTxData[1] = 0x80;
                // bDataPointer is a byte, so the shift yields 0: pointer 0x3A is sent as 0x00,
                // 0x3A.
                baTxData[2] = (byte)(bDataPointer >> 8);
                baTxData[3] = (byte)(bDataPointer & 0x00FF);

                for (Int32 i = 0; i < baEepromData.Length; i++)
                {
                    baTxData[4 + i] = baEepromData[i];
                }

                SendMessage(SerialCom_TCP4000_H090.CreateCompleteTxMessage(bReceiverAddress, baTxData, 0), true);

                return null;
            }

            /// <summary>
            /// Index 4 is written, so channel 22 must declare at least 3 read-argument bytes.
            /// Channel selection follows the same rule as the EEPROM writer.
            /// </summary>
            public static ushort[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, bool bCustomerOnly)
            {
                byte[] baTxData;

                baTxData = new byte[Protocol_TCP4000_H090.saChannels[22].bReadArgsLengthInBytes + 2];
                
                if (bCustomerOnly == true)
                {
                    baTxData[0] = Protocol_TCP4000_H090.saChannels[22].bChannel_code;
                }
                else
                {
                    baTxData[0] = Protocol_TCP4000_H090.saChannels[23].bChannel_code;
                }
                 baTxData[1] = 0x00;
                baTxData[2] = (byte)(bDataPointer >> 8);
                baTxData[3] = (byte)(bDataPointer & 0x00FF);
                // Only the low byte of uiLength is sent: 300 is sent as 44.
                baTxData[4] = (byte)uiLength;

                SendMessage(SerialCom_TCP4000_H090.CreateCompleteTxMessage(bReceiverAddress, baTxData, 1), true);

                return null;
            }

            /// <summary>
            /// Sends a read of channel 25 for the calibration entry bCalibPointer, queues it to
            /// wait for a reply, and returns null.
            /// </summary>
            public static ushort[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
            {
                ushort[] uiReadArgs;
                byte[] baTxData;

                uiReadArgs = null;
                baTxData = new byte[Protocol_TCP4000_H090.saChannels[25].bReadArgsLengthInBytes + 2];
                
                baTxData[0] = Protocol_TCP4000_H090.saChannels[25].bChannel_code;
                baTxData[1] = 0x00;
                baTxData[2] = bCalibPointer;
               
                SendMessage(SerialCom_TCP4000_H090.CreateCompleteTxMessage(bReceiverAddress, baTxData, 1), true);

                return uiReadArgs;
            }

            /// <summary>
            /// Sends the pointer followed by the value big-endian: 0x0A0B is sent as 0x0A, 0x0B.
            /// The header reply request is 0, but the frame is queued to wait.
            /// </summary>
            public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
            {
                byte[] baTxData;

                baTxData = new byte[Protocol_TCP4000_H090.saChannels[25].bWriteArgsLengthInBytes + 2];
                
                baTxData[0] = Protocol_TCP4000_H090.saChannels[25].bChannel_code;
                baTxData[1] = 0x80;
                baTxData[2] = bCalibPointer;
                baTxData[3] = ((byte)(uiData >> 8));
                baTxData[4] = ((byte)(uiData & 0xFF));

                SendMessage(SerialCom_TCP4000_H090.CreateCompleteTxMessage(bReceiverAddress, baTxData, 0), true);

                return true;
            }


            //******************************************** Read Format METHODS *******************************************************
            
            public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData,out byte bCtrlStatus)
            {
              
                // Received frames carry the control status in byte 7, and the payload starts at
                // byte 8.
                bCtrlStatus = baRxMsgData[7];
                // Frames with a length byte of 10 or less return 0xFFFF, which cannot be told apart
                // from a real 0xFFFF value.
                if ((baRxMsgData[1] > 10))
                {
                    // Big-endian: bytes 8 = 0x01 and 9 = 0x2C give 300.
                    return (ushort)(((UInt16)baRxMsgData[9] & 0xFF) + ((UInt16)baRxMsgData[8] << 8));
                }
                return 0xFFFF;
            }

            /// <summary>
            /// Reads six bytes from index 8 and formats each as at least two decimal digits:
            /// 1,2,3,4,5,6 becomes "01.02.03-04.05.06". The frame needs at least 14 bytes.
            /// </summary>
            public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
            {
                string sCVersion;
                sCVersion = ((byte)(baRxMsgData[8] & 0xFF)).ToString("00") + "." +
                                 ((byte)(baRxMsgData[9] & 0xFF)).ToString("00") + "." +
                                 ((byte)(baRxMsgData[10] & 0xFF)).ToString("00") + "-" +
                                 ((byte)(baRxMsgData[11] & 0xFF)).ToString("00") + "." +
                                 ((byte)(baRxMsgData[12] & 0xFF)).ToString("00") + "." +
                                 ((byte)(baRxMsgData[13] & 0xFF)).ToString("00");
                bCtrlStatus = baRxMsgData[7];
                return sCVersion;
            }

            /// <summary>
            /// Returns four big-endian words from bytes 8 to 15, so the frame must be at least 16
            /// bytes long.
            /// </summary>
            public static ushort[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
            {
                ushort[] uiStatusWords = new ushort[4];

                bCtrlStatus = baRxMsgData[7];
                uiStatusWords[0] = ((ushort)(((UInt16)baRxMsgData[9] & 0xFF) + ((UInt16)baRxMsgData[8] << 8)));
                uiStatusWords[1] = ((ushort)(((UInt16)baRxMsgData[11] & 0xff) + ((UInt16)baRxMsgData[10] << 8)));
                uiStatusWords[2] = ((ushort)(((UInt16)baRxMsgData[13] & 0xff) + ((UInt16)baRxMsgData[12] << 8)));
                uiStatusWords[3] = ((ushort)(((UInt16)baRxMsgData[15] & 0xff) + ((UInt16)baRxMsgData[14] << 8)));

                return uiStatusWords;
            }

            /// <summary>
            /// The address is taken from bytes 8 and 9. The data runs from byte 10 up to, but not
            /// including, the last byte. For a 15-byte frame that means 4 data bytes at indexes 10
            /// to 13. Frames shorter than 11 bytes give null and address 0, and an 11-byte frame
            /// gives an empty array.
            /// </summary>
            public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out ushort bEepromAddress)
            {
                byte[] baArgs = null;

                bCtrlStatus = (byte)baRxMsgData[7];

                if (baRxMsgData.Length >= 11)
                {
                    baArgs = new byte[(baRxMsgData.Length - 8 - 2 - 1)];
                    bEepromAddress = (ushort)(((UInt16)baRxMsgData[8] << 8) + ((UInt16)baRxMsgData[9] & 0xFF));
                    Array.Copy(baRxMsgData, 10, baArgs, 0, baArgs.Length);
                }
                else
                {
                    bEepromAddress = 0;
                }

                return baArgs;
            }

            /// <summary>
            /// The pointer comes from byte 8 and the value from bytes 9 and 10, big-endian. A
            /// length byte of 11 or less returns 0xFFFF.
            /// </summary>
            public static ushort RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus,out byte bCalibrPointer)
            {

                bCalibrPointer = 0;
                bCtrlStatus = baRxMsgData[7];
                bCalibrPointer = (byte)(baRxMsgData[8] & 0xFF);
                if ((baRxMsgData[1] > 11))
                {
                    return (ushort)(((UInt16)baRxMsgData[10] & 0xFF) + ((UInt16)baRxMsgData[9] << 8));
                }
                return 0xFFFF;
            }

            //********************************************************************************************
            // SendMessage Function: - Creates a data in Tx format and puts it to head of Tx buffer
            // Inputs: Transmits message:    Address, Format_Typ, Channel#,Control,  Data1...Data n
            // Returns: True, or false when the buffer is full
            //********************************************************************************************
            public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)        //Slave Address is part of the data
            {
                //---Put a new message to the buffer, refuse it if the buffer is full
                if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail) return false;
                // Copies the caller's bytes into a new array, so the caller may reuse its buffer.
                // When the ring is full (for example, head 39 and tail 0, since 40 % 40 is 0), the
                // frame is refused before this point.
                saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
                for (int i = 0; i < baTxMessageData.Length; i++)
                {
                    saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
                }
                saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;

                //---Move to a new head position, reset it if over max
                bTxMessageBufHead++;
                // Head writes have no lock; the write thread only reads the head.
                if (bTxMessageBufHead == TX_MSG_BUF_SIZE) bTxMessageBufHead = 0;
                return true;
            }

            /// <summary>
            /// Adds no framing, so callers pass a complete second-port frame, as
            /// TxMsg_SetOutputVoltage does.
            /// </summary>
            public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)        //Slave Address is part of the data
            {
                //---Put a new message to the buffer, refuse it if the buffer is full
                if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM) return false;
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];
                for (int i = 0; i < baTxMessageData.Length; i++)
                {
                    saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];
                }
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;

                //---Move to a new head position, reset it if over max
                bTxMessageBufHead2ndCOM++;
                if (bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE) bTxMessageBufHead2ndCOM = 0;
                return true;
            }

            /// <summary>
            /// Discards every queued main-port frame by moving the tail up to the head. A frame
            /// already being written still goes out, and the write thread then leaves the tail
            /// where the reset put it.
            /// </summary>
            public static void ResetTxBuffer()
            {
                lock (oTxBufLock)
                {
                    bTxMessageBufTail = bTxMessageBufHead;
                }
            }
            //********************************************************************************************
            // CreateCompleteTxMessage Function: - Creates a complete formatted message out of the Byte Array togheter with ID and Status
            // Inputs: Byte Array with arguments
            // Returns: Byte Array containing entire transmit message
            //********************************************************************************************
            public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
            {
                //          |Start Marker|Length|Recr Addr|     Sender Address|Rep Req|Proto_Ver|     N           |  chk  |
                byte[] baTxMsg = new byte[bTxdata.Length + 6 + 1];
                // Only the low byte of the sum is used, so wrap-around of this 16-bit total does
                // not change the result.
                UInt16 s = 0;                   //Sum
                int i;

                baTxMsg[0] = 0xFF;       //Marker
                // The value equals the whole frame length, header and sum byte included: a 6-byte
                // payload gives 13.
                baTxMsg[1] = ((Byte)(7 + (byte)bTxdata.Length));                                   //Length
                baTxMsg[2] = bReceiverAddr;                                                       //Receiver Address
                baTxMsg[3] = Protocol_TCP4000_H090.SenderAddress;
                baTxMsg[4] = bReplyRequest;                                                        //Replay Request 
                baTxMsg[5] = 1;                                                                   //protocol version
                for (int k = 0; k < bTxdata.Length; k++)
                {
                    baTxMsg[6 + k] = bTxdata[k];
                }

                // The sum includes the 0xFF marker and every byte except the final sum slot:
                // marker 0xFF plus bytes totalling 0x20 gives 0x11F, and 0x1F is stored.
                for (i = 0; i < baTxMsg.Length - 1; i++)                    //CheckSum
                {
                    s = (UInt16)(s + baTxMsg[i]);

                }

                baTxMsg[baTxMsg.Length - 1] = (byte)(s & 0xFF);
                return baTxMsg;
            }


            #endregion

            //-------------------------------------------------------------------
            #region THREAD FUNCTIONS
            public static void SendTxData()
            {
                // Starts in the not-waiting state, so the first queued frame can go out at once.
                bRxEnable = false;
                while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
                {
                    // A timeout counts only while a reply is awaited; consuming it releases the
                    // queue for the next frame.
                    if (bMsgReplyTimeOuted == true && bRxEnable == true)
                    {
                        bRxEnable = false;
                        bMsgReplyTimeOuted = false;
                    }

                    // Sends only when no reply is awaited and the timer is stopped, so at most one
                    // reply is outstanding.
                    if (!bRxEnable && (!tmrMsgReplyTimeOut.IsEnabled))
                    {
                        if (bTxMessageBufHead != bTxMessageBufTail)
                        {
                            // Remembers the slot so that a ResetTxBuffer call during the write can
                            // be detected afterwards.
                            byte bSentTail = bTxMessageBufTail;
                            if (saTxMessageBuf[bTxMessageBufTail].bWaitReply == true)
                            {
                                // The wait state is set before the write so that a fast reply
                                // clears it afterwards instead of being overwritten. 20 ms becomes
                                // 2 ticks, and the tick handler reports the timeout on the third
                                // tick, about 30 ms.
                                MsgReplyTimeout(TMR_TIMEOUT_EN, 20);
                                bRxEnable = true;
                            }

                            // After the write, the frame is logged to DevList[0] as outgoing,
                            // using the receiver address byte with its top bit masked off.
                            COMport.Write(saTxMessageBuf[bTxMessageBufTail].baTxMessage.Length, saTxMessageBuf[bTxMessageBufTail].baTxMessage);
                            ((Utility)DeviceManager.DevList[0]).AddMessage( false, (byte)(saTxMessageBuf[bTxMessageBufTail].baTxMessage[2] & 0b_0111_1111), saTxMessageBuf[bTxMessageBufTail].baTxMessage);
                            //---Move it to a new tail position, reset it if over max
                            lock (oTxBufLock)
                            {
                                // Steps forward only if no reset moved the tail meanwhile, so no
                                // later frame is skipped.
                                if (bTxMessageBufTail == bSentTail)
                                {
                                    bTxMessageBufTail++;
                                    if (bTxMessageBufTail == TX_MSG_BUF_SIZE) bTxMessageBufTail = 0;
                                }
                            }
                        }

                        //---Check the Transmit buffer for new requests
                        if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                        {
                            // Sends one second-port frame per pass, without waiting and without a
                            // lock.
                            COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);
                            //---Move it to a new tail position, reset it if over max
                            bTxMessageBufTail2ndCOM++;
                            if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE) bTxMessageBufTail2ndCOM = 0;
                        }
                        // After each send attempt the loop pauses 8 ms; with the 2 ms below, a
                        // waiting loop polls every 2 ms.
                        Thread.Sleep(8);
                    }
                    Thread.Sleep(2);
                }
            }


            /// <summary>
            /// Feeds every byte in the COM FIFO to the protocol framer, which returns true once a
            /// whole frame has been assembled.
            /// </summary>
            public static void ReadRxData()
            {
                byte bRxChar = 0;
                //---Check if the first Delimiter (start byte) was received
                Protocol_TCP4000_H090.RxMessage RxMsg;


                while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
                {
                    //-----Check if there are Bytes available in the Rx FIFO-Buffer
                    while (COMport.GetFifoByte(out bRxChar))    // Received any data in the Rx FIFO-Buffer?   
                    {
                        if (Protocol_TCP4000_H090.RxedMessageFrame(bRxChar, out RxMsg))
                        {
                            // Any completed frame ends the wait and stops the timer, whatever its
                            // address; the 500 is ignored when disabling.
                            bRxEnable = false;
                            MsgReplyTimeout(false, 500);
                            RxMessageBuf[bRxMessageBufHead] = RxMsg;
                            //---Move it to a new head position, reset it if over max
                            bRxMessageBufHead++;
                            if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                                bRxMessageBufHead = 0;

                            // Called once per stored frame and consuming one frame per call, so
                            // the receive tail keeps pace with the head.
                            SortRxedMessagesByAddress();
                        }
                    }                   //COM FIFO loop
                    // Yields 1 ms once the FIFO is empty.
                    Thread.Sleep(1);
                } //while(bREadThreadEnable)                                           
            }

            /// <summary>
            /// Takes the oldest received frame and casts every device after index 0 to
            /// Device_TCP4000_H090. Devices in broadcast or search mode get every frame, and the
            /// others get only frames whose address matches bDevAddr. The frame is then logged to
            /// DevList[0] as incoming, and the tail advances; an empty ring does nothing.
            /// </summary>
            public static void SortRxedMessagesByAddress()
            {
                byte bChannel = 0;
                byte[] baData = null;
                if (bRxMessageBufHead != bRxMessageBufTail)
                {

                    baData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                    // The channel passed to AddRxedEvent is fixed at 1.
                    bChannel = 0x01;       //Always 1st Channel

                    #region NEW SORTING
                    // DeviceManager.DevList     is list of ALL created devices in the programs
                    //   DevList[0] is always MASTER .

                    for (int i = 1; i < DeviceManager.DevList.Count; i++)
                    {


                        if (((Device_TCP4000_H090)DeviceManager.DevList[i]).bBroadCastEnabled || ((Device_TCP4000_H090)DeviceManager.DevList[i]).bSearchEnabled)
                        {
                            DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bReceiverAddress, bChannel, baData);
                        }
                        else
                        {
                            if (RxMessageBuf[bRxMessageBufTail].bReceiverAddress == DeviceManager.DevList[i].bDevAddr)
                            {
                                DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bReceiverAddress, bChannel, baData);
                            }
                        }
                    }



                    #endregion
                    ((Utility)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bReceiverAddress, baData);
                    bRxMessageBufTail++;
                    if (bRxMessageBufTail == RX_MSG_BUF_SIZE) bRxMessageBufTail = 0;
                }
            }


            /// <summary>
            /// Enabling converts milliseconds to ticks by dividing by the timer interval, so 20 ms
            /// at 10 ms gives 2, resets the count and flag, and starts the timer. Disabling acts
            /// only if the timer is running, and it also clears any pending timeout flag.
            /// </summary>
            private static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
            {

                if (enable)
                {
                    // Uses the Milliseconds component of the interval, which is 10 for this timer.
                    uiMsgReplyTimeOut = (ushort)((uiTimeOut1Ms) / (Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds)));
                    bMsgReplyTimeOuted = false;
                    uiMsgReplyTimeOutTickCnt = 0;
                    tmrMsgReplyTimeOut.IsEnabled = true;
                }
                else
                {
                    if (!enable && (tmrMsgReplyTimeOut.IsEnabled))
                    {
                        tmrMsgReplyTimeOut.IsEnabled = false;
                        bMsgReplyTimeOuted = false;
                    }
                }
            }

            /// <summary>
            /// Runs on the application dispatcher, since the timer was created with it. It stops
            /// the timer and raises the flag once the count exceeds the limit.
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
            /// True only when the timer is stopped, no reply is awaited and the main transmit ring
            /// is empty; the second-port ring is not checked.
            /// </summary>
            public static bool NoMoreMessagesExpected()
            {
                if ((!tmrMsgReplyTimeOut.IsEnabled) && (!bRxEnable) && (bTxMessageBufTail == bTxMessageBufHead))
                {
                    return true;
                }
                else
                {

                    return false;
                }
            }



            #endregion
        }

    }


}
