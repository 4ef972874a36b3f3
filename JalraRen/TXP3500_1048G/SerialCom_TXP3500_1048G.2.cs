/*
 * Runs the PC side of a framed serial link to device modules. The TxMsg methods build command
 * payloads, CreateCompleteTxMessage wraps each one in a header and an 8-bit sum, and SendMessage
 * puts it in a 40-slot ring that the SendTxData thread empties one frame at a time. The writer
 * sends only while no reply is pending and the reply timer is stopped, so at most one request
 * waits for an answer. ReadRxData passes received bytes to the protocol parser, stores each
 * finished frame in a receive ring, and at once dispatches it to matching devices and to the
 * logging entry at DevList index 0. Two 100 ms DispatcherTimers bound the reply wait and the gap
 * between received bytes, and a second port has its own queue of short CRC8 frames that are sent
 * without waiting. EnableSerialCom must run first, because it starts both threads and wires up the
 * timers.
 */
using System;
using System.Windows;
using System.Threading;
using System.IO.Ports;
using System.Windows.Threading;
using JalraRen.TXP3500_1048G;

namespace JalraRen.TXP3500_1048G
{
    public static class SerialCom_TXP3500_1048G
    {
        #region Global Declarations

        /// <summary>
        /// Loop condition of the ReadRxData thread. Clearing it makes the thread leave its loop
        /// after the current pass.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static Thread readThread;

        /// <summary>
        /// Loop condition of the SendTxData thread. Clearing it makes the thread leave its loop
        /// after the current pass.
        /// </summary>
        public static bool _bWriteThreadEnable = false;
        public static Thread writeThread;

        /// <summary>
        /// Size of the receive ring. Head and tail wrap to 0 when they reach this value.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        /// <summary>
        /// Ring of completed received frames. ReadRxData writes at bRxMessageBufHead and
        /// SortRxedMessagesByAddress reads at bRxMessageBufTail, so head equal to tail means empty.
        /// </summary>
        public static Protocol_TXP3500_1048G.RxMessage[] RxMessageBuf = new Protocol_TXP3500_1048G.RxMessage[RX_MSG_BUF_SIZE];
        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;

        /// <summary>
        /// Size of both transmit rings. One slot is always left free, so each ring holds at most 39
        /// queued frames.
        /// </summary>
        public const byte TX_MSG_BUF_SIZE = 40;
        public static Protocol_TXP3500_1048G.TxMessage[] saTxMessageBuf = new Protocol_TXP3500_1048G.TxMessage[TX_MSG_BUF_SIZE];

        /// <summary>
        /// Producers advance the head in SendMessage. The writer thread advances the tail and
        /// ResetTxBuffer jumps it to the head, and both of these tail updates happen under
        /// oTxTailLock.
        /// </summary>
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Guards only the tail of the first transmit ring, so that a reset and the writer's tail
        /// advance cannot interleave.
        /// </summary>
        private static readonly object oTxTailLock = new object();

        /// <summary>
        /// Queue for the second port. SendMessage2ndCOM fills it and SendTxData drains it with no
        /// reply handling.
        /// </summary>
        public static Protocol_TXP3500_1048G.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TXP3500_1048G.TxMessage[TX_MSG_BUF_SIZE];

        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;

        public static byte[] baDeviceAddressList;

        public static bool _bLockThread = true;

        /// <summary>
        /// True while a sent frame is waiting for its reply. SendTxData sends nothing while it is
        /// set. ReadRxData clears it on a completed frame, and the reply timeout clears it when the
        /// time runs out.
        /// </summary>
        public static bool bRxEnable = false;

        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;

        #endregion Global Declarations

        private static winMainWindow _winMain;

        public static winMainWindow winMain
        {
            get { return _winMain; }
            set { _winMain = value; }
        }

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

        /// <summary>
        ///  Set/Clear reply timeout Timer
        /// </summary>
        /// <param name="enable"> enable=true -> timer start, enable<>true -> Stop </param>
        private static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            // The timeout is stored as a tick count, so the requested milliseconds are divided by
            // the timer interval. With 500 ms and the 100 ms interval set in EnableSerialCom,
            // uiMsgReplyTimeOut becomes 5. Interval.Milliseconds is only the millisecond part of
            // the TimeSpan, so the interval must have a non-zero millisecond part.
            if (enable == TMR_TIMEOUT_EN)
            {
                // Calling this again while the timer runs restarts the count from zero instead of
                // adding to it.
                uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else if (enable == TMR_TIMEOUT_DIS)
            {
                // Stopping clears the timed-out flag only when the timer was actually running. A
                // flag set by an earlier expiry stays set until SendTxData consumes it.
                if (tmrMsgReplyTimeOut.IsEnabled)
                {
                    tmrMsgReplyTimeOut.IsEnabled = false; //Stop timer
                    bMsgReplyTimeOuted = false;
                }
            }
        }

        /// <summary>
        /// Reply timer, enabled and disabled from the writer and reader threads through
        /// MsgReplyTimeout. SendTxData also reads IsEnabled as part of its gate for sending.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer();
        private static bool bMsgReplyTimeOuted = false;
        private static ushort uiMsgReplyTimeOutTickCnt = 0;
        private static ushort uiMsgReplyTimeOut = 0;

        /// <summary>
        /// Device Message reply em event timer
        /// </summary>
        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {
            // A count of 5 expires on the tick where the counter reaches 6, which is about 600 ms
            // after start at a 100 ms interval.
            uiMsgReplyTimeOutTickCnt++;

            // Check Reply Timeout
            if (uiMsgReplyTimeOutTickCnt > (uiMsgReplyTimeOut))
            {
                // On expiry the writer is released: the timer stops and bRxEnable is cleared, so
                // SendTxData may send the next frame. COMport.InitFifo is called before that
                // happens.
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
                bRxEnable = false;
                COMport.InitFifo();
            }
        }
        /// <summary>
        /// Gap timer for incoming bytes. ReadRxData restarts it on every byte, so it expires only
        /// when no byte has arrived within the window.
        /// </summary>
        public static DispatcherTimer tmrMsgRxTimeout = new DispatcherTimer();
        private static bool bMsgRxTimeOuted = false;
        private static ushort uiMsgRxTimeOutTickCnt = 0;
        private static ushort uiMsgRxTimeOut = 0;

        private static void MsgRxTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable == TMR_TIMEOUT_EN)
            {
                // Same tick conversion as the reply timer. The 200 ms used by ReadRxData becomes 2
                // ticks, so expiry comes on the third tick, about 300 ms after the last byte.
                uiMsgRxTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgRxTimeout.Interval.Milliseconds));
                bMsgRxTimeOuted = false;
                uiMsgRxTimeOutTickCnt = 0;
                tmrMsgRxTimeout.IsEnabled = true;
            }
            else if (enable == TMR_TIMEOUT_DIS)
            {
                if (tmrMsgRxTimeout.IsEnabled)
                {
                    tmrMsgRxTimeout.IsEnabled = false; //명확하게 정지시킨다. 2020.07.14
                    bMsgRxTimeOuted = false;
                }
            }
        }
        private static void tmrMsgRxTimeout_Tick(object sender, EventArgs e)
        {
            uiMsgRxTimeOutTickCnt++;

            // Check Rx Timeout
            if (uiMsgRxTimeOutTickCnt > (uiMsgRxTimeOut))
            {
                // On expiry, a frame that stopped arriving is handed to
                // Protocol_TXP3500_1048G.ResetRxedMessageFrame, so the next byte is parsed against
                // a fresh frame state.
                tmrMsgRxTimeout.IsEnabled = false;

                uiMsgRxTimeOutTickCnt = 0;
                bMsgRxTimeOuted = true;

                Protocol_TXP3500_1048G.ResetRxedMessageFrame();
            }
        }

        /// <summary>
        /// Set only by EnableSerialCom. It records whether the threads and timers have been
        /// started.
        /// </summary>
        private static bool _bSerialComEnabled = false;

        /// <summary>
        ///  serial port가 오픈되어 Tx/Rx 가 정상적으로 이루어질수 있는 상태 정보
        /// </summary>
        /// <returns></returns>
        public static bool bSerialComEnabled
        {
            get { return _bSerialComEnabled; }
            set { _bSerialComEnabled = value; }
        }

        ///////////////////////////////////////// PC/Instrument Communication I/F Functions
        #region PC / Instrument

        ////////////////////////		계기별 Protocol 구현 통신 명령 포맷		/////////////////////////////////////////
        ////  Tx :	[ FF ][ Length ][ Dest_Addr ][ Send_Addr ][ ACK_req ][ CH ][ Data ][ CS ]
        ////  Rx :	[ FF ][ Length ][ Dest_Addr ][ Send_Addr ][ ACK_req ][ CH ][ Data ][ CS ]

        /// <summary>
        /// Serial port enable
        /// </summary>
        /// <param name="bEnable"></param>
        public static bool EnableSerialCom(bool bEnable)
        {
            // Create Thread
            if ((bEnable) && (!bSerialComEnabled))
            {
                // Threads are created only when both loop flags are already clear. After a disable
                // this refuses a restart until the flags are cleared, and the method then returns
                // false.
                if ((!bReadThreadEnable) && (!bWriteThreadEnable))
                {
                    readThread = new Thread(ReadRxData);
                    writeThread = new Thread(SendTxData);

                    bReadThreadEnable = true;
                    // A newly created Thread is Unstarted, never Stopped, so this check passes and
                    // Start runs.
                    if (readThread.ThreadState != ThreadState.Stopped)
                        readThread.Start();

                    bWriteThreadEnable = true;
                    if (writeThread.ThreadState != ThreadState.Stopped)
                        writeThread.Start();

                    // The priority is raised after Start, which is valid because setting it does
                    // not require an unstarted thread.
                    writeThread.Priority = ThreadPriority.Highest;
                    readThread.Priority = ThreadPriority.Highest;

                    // Each thread's loop also checks that it is still the thread stored in
                    // readThread or writeThread. Threads left over from an earlier enable
                    // therefore exit once these fields are replaced.
                    bSerialComEnabled = true;

                    // tmr init //
                    // Rx Reply Timeout 관련
                    tmrMsgRxTimeout.Tick -= new EventHandler(tmrMsgRxTimeout_Tick);
                    // The handler is removed before it is added, so repeated enables attach
                    // exactly one handler instead of stacking duplicates.
                    tmrMsgRxTimeout.Tick += new EventHandler(tmrMsgRxTimeout_Tick);
                    tmrMsgRxTimeout.Interval = new TimeSpan(0, 0, 0, 0, 100);		//설정은 100ms단위로 처리되도록 설정한다.
                    // Start followed by IsEnabled = false leaves the timer configured but idle.
                    // MsgRxTimeout later arms it by setting IsEnabled.
                    tmrMsgRxTimeout.Start();
                    tmrMsgRxTimeout.IsEnabled = false;

                    // Tx Reply Timeout 관련
                    tmrMsgReplyTimeOut.Tick -= new EventHandler(tmrMsgReplyTimeOut_Tick);
                    tmrMsgReplyTimeOut.Tick += new EventHandler(tmrMsgReplyTimeOut_Tick);
                    tmrMsgReplyTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    tmrMsgReplyTimeOut.Start();
                    tmrMsgReplyTimeOut.IsEnabled = false;

                    return true;
                }
                else
                {
                    return false;
                }
            }
            // Uninit
            else if (!bEnable && bSerialComEnabled)
            {
                // Disabling only clears the flags. The threads stop on their own at their next
                // loop check and are not joined here, and the timers are left as they are.
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// UI를 통한 Digital Power Module - Set Output Voltage 명령에 대한 Tx packet 조립 및 송신 처리 
        /// </summary>
        /// <param name="bDevAddr"></param>
        /// <param name="uiVoltage"></param>
        /// <param name="bOutEnabled"></param>
        /// <param name="bClearErrors"></param>
        public static void TxMsg_SetOutputVoltage(byte bDevAddr, ushort uiVoltage, bool bOutEnabled, bool bClearErrors
                                                  , bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            ushort uiCmdSet = 0;

            // The control word is built from flags that are ORed together. For example, output
            // enabled with alarm clear gives OUTPUT_ENABLE | ALARM_CLEAR.
            if (bOutEnabled)
                uiCmdSet = (ushort)EnDevCtrlWord.OUTPUT_ENABLE;
            else
                uiCmdSet = (ushort)EnDevCtrlWord.OUTPUT_DISABLE;

            if (bClearErrors)
                uiCmdSet = (ushort)((ushort)uiCmdSet | (ushort)EnDevCtrlWord.ALARM_CLEAR);

            if (bSaveToEeprom)
                uiCmdSet = (ushort)((ushort)uiCmdSet | (ushort)EnDevCtrlWord.SAVE_TO_EEPROM);

            if (!bSendOver2ndCOM)
            {
                //				Tx :	[ FF ][ Length ][ Dest_Addr ][ Send_Addr ][ ACK_req ][ CH ][ Data ][ CS ]
                byte[] baTxMsgData = new byte[0];

                // The buffer is sized from channel 3's write argument length plus 2 for the
                // channel code and the write marker. It must hold at least 6 bytes for the indices
                // filled below.
                byte[] baMsgBuf = new byte[(int)Protocol_TXP3500_1048G.saChannels[3].bWriteArgsLengthInBytes + ((int)2)];

                baMsgBuf[0] = Protocol_TXP3500_1048G.saChannels[3].bChannel_code;
                // Write commands in this class put 0x80 in byte 1 and read commands put 0x00.
                baMsgBuf[1] = 0x80;
                // The voltage is sent high byte first. For example, 0x0BB8 becomes 0x0B followed
                // by 0xB8.
                baMsgBuf[2] = (byte)((ushort)uiVoltage >> 8);
                baMsgBuf[3] = (byte)((ushort)uiVoltage & 0xFF);
                baMsgBuf[4] = (byte)((ushort)uiCmdSet >> 8);
                baMsgBuf[5] = (byte)((ushort)uiCmdSet);

                baTxMsgData = CreateCompleteTxMessage(bDevAddr, baMsgBuf, (byte)Protocol_TXP3500_1048G.EnMsg_RequestFlag.REQUEST);
                SendMessage(baTxMsgData, false);
            }
            else
            {
                // The second-port frame is a fixed 5 bytes: the channel code, the voltage high and
                // low bytes, only the low byte of the control word, and a CRC8 over the first 4
                // bytes. CreateCompleteTxMessage is not used for it.
                byte[] baMsgBuf = new byte[5];

                baMsgBuf[0] = Protocol_TXP3500_1048G.saChannels[3].bChannel_code;
                baMsgBuf[1] = (byte)((ushort)uiVoltage >> 8);
                baMsgBuf[2] = (byte)((ushort)uiVoltage & 0xFF);
                baMsgBuf[3] = (byte)((ushort)uiCmdSet);
                baMsgBuf[4] = (byte)Protocol_TXP3500_1048G.CRC8(baMsgBuf, baMsgBuf.Length - 1);

                SendMessage2ndCOM(baMsgBuf, false);
            }
        }

        /// <summary>
        /// UI를 통한 Digital Power Module - Set Debug Status 명령에 대한 Tx packet 조립 및 송신 처리 
        /// </summary>
        //		[AP ch = 0x1B, wr+/rd-] [readback status word 주소 = 0x00]
        public static ushort[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, ushort uiData)
        {            
            // The status word channel's write argument length sets the buffer size. Bytes 0 to 3
            // are filled below, so that length must be at least 4.
            byte[] baWriteArgs = new byte[Protocol_TXP3500_1048G.saChannels[(int)Protocol_TXP3500_1048G.enChannel_ID.STATUS_WORD].bWriteArgsLengthInBytes];
            byte[] baTxMsgData = new byte[0];

            baWriteArgs[0] = Protocol_TXP3500_1048G.saChannels[(int)Protocol_TXP3500_1048G.enChannel_ID.STATUS_WORD].bChannel_code;
            baWriteArgs[1] = 0x80;
            // A value of 0xFFFF is sent as 0x0000 instead of its own bytes.
            if ( uiData != 0xFFFF )
            {
                baWriteArgs[2] = (byte)(uiData >> 8);
                baWriteArgs[3] = (byte)(uiData & 0xFF);
            }
            else
            {
                baWriteArgs[2] = (byte)(0x00);
                baWriteArgs[3] = (byte)(0x00);
            }
            baTxMsgData = CreateCompleteTxMessage(bReceiverAddress, baWriteArgs, (byte)Protocol_TXP3500_1048G.EnMsg_RequestFlag.REQUEST);
            SendMessage(baTxMsgData, true);

            // Always returns null. The reply arrives later through the receive thread and is
            // decoded by RxMsg_ReadDebugStatusWordValue.
            return null;
        }

        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber,
                                                                byte[] baPacketData, bool bWaitReply)
        {

            // The payload is laid out as the channel code, 0x80, the boot control low byte, the
            // packet number high and low bytes, the packet data from index 5, and a trailing CRC8.
            byte[] baWriteArgs = new byte[Protocol_TXP3500_1048G.saChannels[(int)Protocol_TXP3500_1048G.enChannel_ID.BOOT_CONTROL].bWriteArgsLengthInBytes
                                            + baPacketData.Length + 1];
            byte[] baTxMsgData = new byte[0];

            baWriteArgs[0] = Protocol_TXP3500_1048G.saChannels[(int)Protocol_TXP3500_1048G.enChannel_ID.BOOT_CONTROL].bChannel_code;
            baWriteArgs[1] = 0x80;
            baWriteArgs[2] = (byte)uiBootControl;

            baWriteArgs[3] = (byte)(uiPacketNumber >> 8);
            baWriteArgs[4] = (byte)(uiPacketNumber & 0x00FF);

            for (int i = 0; i < baPacketData.Length; i++)
            {
                baWriteArgs[i + 5] = baPacketData[i];
            }

            // The CRC covers every byte before the last one. It is written at index 5 plus the
            // data length, while the CRC call covers the buffer length minus 1, so the two agree
            // only when the sizing above makes them equal.
            baWriteArgs[5 + baPacketData.Length] = (byte)Protocol_TXP3500_1048G.CRC8(baWriteArgs, baWriteArgs.Length - 1);
            baTxMsgData = CreateCompleteTxMessage(bReceiverAddress, baWriteArgs, (byte)Protocol_TXP3500_1048G.EnMsg_RequestFlag.REQUEST);
            SendMessage(baTxMsgData, true);

            // Always returns true. Whether the frame was actually queued is not reported.
            return true;
        }

        /// <summary>
        /// UI를 통한 Digital Power Module - Read Channel Voltage 명령에 대한 Tx packet 조립 및 송신 처리
        /// </summary>
        /// <param name="bReceiverAddress"></param>
        /// <param name="bChannelID"></param>
        /// <param name="uiData"></param>
        public static ushort[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData)
        {
            // A read carries only the channel code and 0x00 in bytes 0 and 1. The remaining read
            // argument bytes are left at zero.
            byte[] baReadArgs = new byte[Protocol_TXP3500_1048G.saChannels[(int)bChannelID].bReadArgsLengthInBytes + ((int)2)];
            byte[] baTxMsgData = new byte[0];

            baReadArgs[0] = Protocol_TXP3500_1048G.saChannels[(int)bChannelID].bChannel_code;
            baReadArgs[1] = 0x00;

            baTxMsgData = CreateCompleteTxMessage(bReceiverAddress, baReadArgs, (byte)Protocol_TXP3500_1048G.EnMsg_RequestFlag.REQUEST);
            SendMessage(baTxMsgData, true);

            return null;
        }

        
        /// <summary>
        /// UI를 통한 Digital Power Module - Write Channel Voltage 명령에 대한 Tx packet 조립 및 송신 처리
        /// </summary>
        /// <param name="bReceiverAddress"></param>
        /// <param name="bChannelID"></param>
        /// <param name="bData"></param>
        public static ushort[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            // Exactly bWriteArgsLengthInBytes bytes are copied from bData after the two header
            // bytes, so bData must be at least that long.
            byte[] baWriteArgs = new byte[Protocol_TXP3500_1048G.saChannels[(int)bChannelID].bWriteArgsLengthInBytes + ((int)2)];
            byte[] baTxMsgData = new byte[0];

            baWriteArgs[0] = Protocol_TXP3500_1048G.saChannels[(int)bChannelID].bChannel_code;
            baWriteArgs[1] = 0x80;

            if (Protocol_TXP3500_1048G.saChannels[(int)bChannelID].bWriteArgsLengthInBytes  > 0)
            {
                for (int iData = 0; iData < Protocol_TXP3500_1048G.saChannels[(int)bChannelID].bWriteArgsLengthInBytes; iData++)
                {
                    baWriteArgs[2 + iData] = bData[iData];
                }
            }

            // Unlike the other writers, the caller passes in the ACK byte, which selects whether
            // the device is asked to reply. The local queue still marks the frame as waiting for a
            // reply.
            baTxMsgData = CreateCompleteTxMessage(bReceiverAddress, baWriteArgs,bResponseRequest);
            SendMessage(baTxMsgData, true);

            return null;
        }
        /// <summary>
        /// UI를 통한 Digital Power Module -  Eeprom Data Write 명령 command 송신 함수
        /// </summary>
        /// <returns></returns>
        public static ushort[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            // The buffer holds the EEPROM bytes plus the channel's write argument length plus 2.
            // The EEPROM data is copied from index 4, after the channel code, 0x80 and the two
            // pointer bytes.
            byte[] baWriteArgs = new byte[baEepromData.Length + Protocol_TXP3500_1048G.saChannels[(int)Protocol_TXP3500_1048G.enChannel_ID.USER_EEPROM].bWriteArgsLengthInBytes + ((int)2)];
            byte[] baTxMsgData = new byte[0];
            // The channel code is written only when there is EEPROM data to send. With an empty
            // array, byte 0 stays zero.
            if (bCustomerOnly)
            {
                if(baEepromData.Length != 0)
                {
                    baWriteArgs[0] = Protocol_TXP3500_1048G.saChannels[(int)Protocol_TXP3500_1048G.enChannel_ID.USER_EEPROM].bChannel_code;
                }
            }
            else
            {
                if (baEepromData.Length != 0)
                {
                    baWriteArgs[0] = Protocol_TXP3500_1048G.saChannels[(int)Protocol_TXP3500_1048G.enChannel_ID.USER_EEPROM_ALL].bChannel_code;
                }
            }
            baWriteArgs[1] = 0x80;
            baWriteArgs[2] = (byte)(bDataPointer >> 8);
            baWriteArgs[3] = (byte)(bDataPointer & 0xFF);

            for (int i = 0; i < baEepromData.Length; i++)
            {
                baWriteArgs[i + 4] = baEepromData[i];
            }
            // The frame is sent with the NO_REUQEST flag while still being queued as waiting for a
            // reply, so the writer holds further sends until a frame arrives or the reply timeout
            // expires.
            baTxMsgData = CreateCompleteTxMessage(bReceiverAddress, baWriteArgs, (byte)Protocol_TXP3500_1048G.EnMsg_RequestFlag.NO_REUQEST);
            SendMessage(baTxMsgData, true);
            return null;
        }

        /// <summary>
        /// UI를 통한 Digital Power Module -  Eeprom Data Read 명령 command 송신 함수
        /// </summary>
        /// <returns></returns>
        public static ushort[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, bool bCustomerOnly)
        {
            byte[] baWriteArgs = new byte[Protocol_TXP3500_1048G.saChannels[(int)Protocol_TXP3500_1048G.enChannel_ID.USER_EEPROM].bReadArgsLengthInBytes + ((int)2)];
            byte[] baTxMsgData = new byte[0];

            if (bCustomerOnly)
            {
                baWriteArgs[0] = Protocol_TXP3500_1048G.saChannels[(int)Protocol_TXP3500_1048G.enChannel_ID.USER_EEPROM].bChannel_code;
            }
            else
            {
                baWriteArgs[0] = Protocol_TXP3500_1048G.saChannels[(int)Protocol_TXP3500_1048G.enChannel_ID.USER_EEPROM_ALL].bChannel_code;
            }
            baWriteArgs[1] = 0x00;
            // The pointer goes in bytes 2 and 3, and byte 4 carries only the low byte of uiLength.
            baWriteArgs[2] = (byte)(bDataPointer >> 8);
            baWriteArgs[3] = (byte)(bDataPointer & 0xFF);
            baWriteArgs[4] = (byte)uiLength;
            baTxMsgData = CreateCompleteTxMessage(bReceiverAddress, baWriteArgs, (byte)Protocol_TXP3500_1048G.EnMsg_RequestFlag.REQUEST);
            SendMessage(baTxMsgData, true);
            return null;
        }

        public static ushort[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            // The buffer is sized from the calibration log channel's read argument length plus 2,
            // and the calibration pointer goes in byte 2.
            byte[] baWriteArgs = new byte[Protocol_TXP3500_1048G.saChannels[(int)Protocol_TXP3500_1048G.enChannel_ID.CALIBRATION_LOG].bReadArgsLengthInBytes + ((int)2)];
            byte[] baTxMsgData = new byte[0];
            baWriteArgs[0] = Protocol_TXP3500_1048G.saChannels[(int)Protocol_TXP3500_1048G.enChannel_ID.CALIBRATION_LOG].bChannel_code;
            baWriteArgs[1] = 0x00;

            baWriteArgs[2] = bCalibPointer;

            baTxMsgData = CreateCompleteTxMessage(bReceiverAddress, baWriteArgs, (byte)Protocol_TXP3500_1048G.EnMsg_RequestFlag.REQUEST);
            SendMessage(baTxMsgData, true);
            
            return null;
        }

        /// <summary>
        /// UI를 통한 Digital Power Module - Write Calibration Data 명령에 대한 Tx packet 조립 및 송신 처리 
        /// </summary>
        /// <param name="bReceiverAddress"></param>
        /// <param name="bCalibPointer"></param>
        /// <param name="uiData"></param>
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
           
            // The frame carries the channel code, 0x80, the calibration pointer, and then the
            // value high byte first in bytes 3 and 4.
            byte[] baWriteArgs = new byte[Protocol_TXP3500_1048G.saChannels[(int)Protocol_TXP3500_1048G.enChannel_ID.CALIBRATION_LOG].bWriteArgsLengthInBytes + ((int)2)];
            byte[] baTxMsgData = new byte[0];
            baWriteArgs[0] = Protocol_TXP3500_1048G.saChannels[(int)Protocol_TXP3500_1048G.enChannel_ID.CALIBRATION_LOG].bChannel_code;
            baWriteArgs[1] = 0x80;
            baWriteArgs[2] = (byte)(bCalibPointer);
            baWriteArgs[3] = (byte)(uiData >> 8);
            baWriteArgs[4] = (byte)(uiData & 0xFF);

            // This frame is neither flagged for a reply nor queued as waiting for one, so
            // bRxEnable is not set for it. The reply timer is still armed when it is sent,
            // however.
            baTxMsgData = CreateCompleteTxMessage(bReceiverAddress, baWriteArgs, (byte)Protocol_TXP3500_1048G.EnMsg_RequestFlag.NO_REUQEST);
            SendMessage(baTxMsgData, false);

            return true;
        }

        /// <summary>
        /// Parsed Rxed Command - Send voltage requested reply message 
        /// </summary>
        /// <returns></returns>
        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Byte 7 of every reply decoded in this class is returned as the control/status byte.
            bCtrlStatus = baRxMsgData[7];
            // A length byte above 10 means the frame carries the 2 byte value at bytes 8 and 9
            // before the checksum. Otherwise 0xFFFF is returned, which a caller cannot tell apart
            // from a real value of 0xFFFF.
            if (baRxMsgData[1] > 10)  // write noreply 시에는 data length는 0xFF(CS)가 된다.
            {
                ushort uiValue = (ushort)(baRxMsgData[9] & 0x00FF);
                uiValue += (ushort)(baRxMsgData[8] << 8);
                return (ushort)uiValue;
            }
            else
            {
                return 0xFFFF;
            }
        }

        /// <summary>
        /// Parsed Rxed Command - Send fw revision requested reply message 
        /// </summary>
        /// <returns></returns>
        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Bytes 8 to 13 are each printed as two decimal digits. For example, bytes 1, 2, 3, 4,
            // 5, 6 give "01.02.03-04.05.06".
            string strValue = ((byte)(baRxMsgData[8] & 0x00FF)).ToString(("00")) + "." + ((byte)(baRxMsgData[9] & 0x00FF)).ToString("00")
                             + "." + ((byte)(baRxMsgData[10] & 0x00FF)).ToString("00") + "-" + ((byte)(baRxMsgData[11] & 0x00FF)).ToString("00")
                             + "." + ((byte)(baRxMsgData[12] & 0x00FF)).ToString("00") + "." + ((byte)(baRxMsgData[13] & 0x00FF)).ToString("00");

            bCtrlStatus = baRxMsgData[7];
            return strValue;
        }
        /// <summary>
        /// Parsed Rxed Command - Send Debug Status  requested reply message 
        /// </summary>
        /// <returns></returns>
        public static ushort[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Four words are read high byte first from bytes 8 to 15, so the frame must be at
            // least 16 bytes long.
            ushort[] uiValue = new ushort[4];

            bCtrlStatus = baRxMsgData[7];           
            uiValue[0] = (ushort)(baRxMsgData[9] & 0x00FF);
            uiValue[0] += (ushort)(baRxMsgData[8] << 8);

            uiValue[1] = (ushort)(baRxMsgData[11] & 0x00FF);
            uiValue[1] += (ushort)(baRxMsgData[10] << 8);

            uiValue[2] = (ushort)(baRxMsgData[13] & 0x00FF);
            uiValue[2] += (ushort)(baRxMsgData[12] << 8);

            uiValue[3] = (ushort)(baRxMsgData[15] & 0x00FF);
            uiValue[3] += (ushort)(baRxMsgData[14] << 8);
            return uiValue;
        }

        /// <summary>
        /// Parsed Rxed Command - Send Eeprom Data requested reply message 
        /// </summary>
        /// <returns></returns>
        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out ushort bEepromAddress)
        {
            byte[] baEepromData = null;

            bCtrlStatus = baRxMsgData[7];
            // The data length is the total length minus 11: 8 bytes up to the status byte, 2
            // address bytes, and 1 checksum. For example, a 15-byte frame yields 4 data bytes
            // starting at index 10.
            if (baRxMsgData.Length >= 11)
            {
                baEepromData = new byte[baRxMsgData.Length - 8 - 2 - 1];
                bEepromAddress = (ushort)((baRxMsgData[8] << 8) + (ushort)(baRxMsgData[9] & 0x00FF));
                Array.Copy(baRxMsgData, 10, baEepromData, 0, baEepromData.Length);
            }
            else
            {
                // Frames shorter than 11 bytes return null data and an address of 0.
                bEepromAddress = 0x0000;
            }
            return baEepromData;
        }

        public static ushort RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            ushort uiValue = 0;
            bCalibrPointer = 0x00;
            bCtrlStatus = baRxMsgData[7];

            // The calibration pointer always comes from byte 8, even when no value follows it.
            bCalibrPointer = (byte)((byte)baRxMsgData[8] & 0x00FF);

            // The value is present only when the length byte is above 11. It is read high byte
            // first from bytes 9 and 10, and otherwise 0xFFFF is returned.
            if (baRxMsgData[1] > 11)  // write noreply 시에는 data length는 0xFF(CS)가 된다.
            {
                uiValue = (ushort)(baRxMsgData[10] & 0x00FF);
                uiValue += (ushort)(baRxMsgData[9] << 8);
                return (ushort)uiValue;
            }
            else
            {
                return 0xFFFF;
            }
        }
     #endregion PC / Instrument

    //////////////////////		Serial Port Function 		////////////////////////////////////////////////
    #region Serial Port Function

        /// <summary>
        /// Serial port Tx Message 전송 명령 처리
        /// </summary>
        /// <returns></returns>
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // The ring counts as full when one more write would make head equal tail, so 39 frames
            // fit. A full ring drops the frame and returns false.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                return false;
            // The frame is copied into a new array, so the caller may reuse its own buffer after
            // this returns.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];

            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            }
            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;

            // The head moves only after the slot is filled. The writer thread compares head and
            // tail to find work.
            bTxMessageBufHead++;

            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
                bTxMessageBufHead = 0;

            return true;
        }

        /// <summary>
        /// Serial port Tx Message 전송 명령 처리 - 2nd COM
        /// </summary>
        /// <returns></returns>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            // Same one-slot-free ring as SendMessage, but it keeps its own head and tail. The
            // bWaitReply value is stored but SendTxData does not read it for this queue.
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
                bTxMessageBufHead2ndCOM = 0;

            return true;
        }

        /// <summary>
        /// Serial port Tx 송신 버퍼 clear, 현재 전송중인 message까지 완료하고 , 포인터 값 초기화 처리 , 전체 메시지의 전송 완료는 보장 못함 2020.07
        /// </summary>
        public static void ResetTxBuffer()
        {
            // Jumping the tail to the head discards every queued frame. A frame the writer has
            // already started still completes, and its tail advance is skipped by the check in
            // SendTxData.
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        /// <summary>
        /// Serial port로 전송될 Tx data packet 조립
        /// </summary>
        /// <param name="bReceiverAddr"></param>
        /// <param name="bTxdata"></param>
        /// <param name="bReplyRequest"></param>
        /// <returns></returns>
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            // The frame is 6 header bytes plus the payload plus 1 checksum byte, so a 6-byte
            // payload gives a 13-byte frame.
            byte[] baTxMessage = new byte[bTxdata.Length + 6 + 1];
            UInt16 uiCheckSum = 0;

            baTxMessage[0] = (byte)Protocol_TXP3500_1048G.EnMsg_SOP.SOP_CODE;                                                         // SOP
            // The length byte equals the total frame size including SOP and checksum. It is a
            // byte, so payloads longer than 248 bytes wrap it.
            baTxMessage[1] = (byte)(7 + (byte)bTxdata.Length);                      // Length : 7 (Dest_Addr + send_addr + ack_req + CH + length + CS) + data
            baTxMessage[2] = bReceiverAddr;                                         // Receiver address
            baTxMessage[3] = Protocol_TXP3500_1048G.SenderAddress;                  // Sender address
            baTxMessage[4] = bReplyRequest;                     // ACK : (0x00) -without reply, (0x01) -with reply
            baTxMessage[5] = (byte)Protocol_TXP3500_1048G.EnMsg_PayloadFlag.RX_TX;  // CH : RxTx MSG : 0x01
                                                                                   // Txed data

            for (int iData = 0; iData < bTxdata.Length; iData++)
            {
                baTxMessage[6 + iData] = bTxdata[iData];
            }

            // The checksum is the sum of every byte before it, kept as its low 8 bits. For
            // example, a sum of 0x1A3 becomes 0xA3.
            for (int iLength = 0; iLength < (baTxMessage.Length - 1); iLength++)
            {
                uiCheckSum = (ushort)(uiCheckSum + baTxMessage[iLength]);
            }

            baTxMessage[baTxMessage.Length - 1] = (byte)(uiCheckSum & 0x00FF);

            return baTxMessage;
        }

        
        /// <summary>
        /// Serial port Tx 메시지 송신 thread
        /// </summary>
        public static void SendTxData()
        {
            // Sending starts with no reply pending, so the first queued frame can go out
            // immediately.
            bRxEnable = false;

            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {
                // A timeout that was flagged while a reply was still marked as pending clears
                // both, which reopens the send gate below.
                if (bMsgReplyTimeOuted  && bRxEnable)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }

                // wait response condition
                 if (!bRxEnable && !tmrMsgReplyTimeOut.IsEnabled)
                    {
                    // The tail is read once so that the send, the log entry and the later tail
                    // advance all refer to the same slot, even if ResetTxBuffer moves the tail
                    // meanwhile.
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        MsgReplyTimeout(TMR_TIMEOUT_EN, 500); 

                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length
                                                    , saTxMessageBuf[bSentTail].baTxMessage);

                        ((Utility)(DeviceManager.DevList[0])).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 0x7F),
                                                    saTxMessageBuf[bSentTail].baTxMessage);
                        if( saTxMessageBuf[bSentTail].bWaitReply )
                        {
                            // For frames that expect a reply, the timer is restarted from zero
                            // after the write, and bRxEnable blocks further sends until the reply
                            // or the timeout.
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 500);
                            bRxEnable = true;
                        }

                        // The tail moves on only if ResetTxBuffer has not moved it meanwhile.
                        lock (oTxTailLock)
                        {
                            if (bTxMessageBufTail == bSentTail)
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                        }

                        //	Tx/Rx Activity LED Control - ON/OFF
                        COMport.ComBinding.bComActivity = !COMport.ComBinding.bComActivity;
                    }

                    //888888888888888888888888888888888888888888888888888888888
                    // 2nd Serial Com Channel
                    //888888888888888888888888888888888888888888888888888888888
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length
                                            , saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);

                        // The second port sends at most one frame per pass and never waits for
                        // replies. It is serviced only inside the same gate as the first port, so
                        // it also pauses while a reply is pending.
                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                            bTxMessageBufTail2ndCOM = 0;
                    }
                    // 2nd Serial Com Channel
                    //888888888888888888888888888888888888888888888888888888888
                    Thread.Sleep(8);
                }
                Thread.Sleep(2);
            }
        }

        public static void ReadRxData()
        {
            byte bData = 0;

            // Exits when the flag is cleared or when EnableSerialCom has replaced readThread with
            // a newer thread.
            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                // The FIFO is drained completely before sleeping, and the gap timer is restarted
                // for each byte taken.
                while (COMport.GetFifoByte(out bData))
                {
                    MsgRxTimeout(TMR_TIMEOUT_EN, 200);

                    Protocol_TXP3500_1048G.RxMessage tempRxMsg;

                    // Bytes are fed one at a time, and only a completed frame produces tempRxMsg.
                    if (Protocol_TXP3500_1048G.RxedMessageFrame(bData, out tempRxMsg))
                    {
                        // Any completed frame ends the wait for a reply: bRxEnable is cleared and
                        // the reply timer is stopped, which lets SendTxData send its next queued
                        // frame.
                        bRxEnable = false; //임시!!

                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);
                        RxMessageBuf[bRxMessageBufHead] = tempRxMsg;

                        bRxMessageBufHead++;

                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                            bRxMessageBufHead = 0;


                        MsgRxTimeout(TMR_TIMEOUT_DIS, 200);

                        // Each stored frame is dispatched immediately, so the receive ring
                        // normally holds at most one undelivered frame.
                        SortRxedMessagesByAddress();
                    }
                }
                System.Threading.Thread.Sleep(1);	// Ver.4.0008.01
            }
        }

        /// <summary>
        /// Handles only the single frame at the tail per call and then advances the tail. An empty
        /// ring does nothing.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte bCastMessage = 0;
            byte[] baTemp = null;

            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                // The same data array reference goes to every matching device and to the log
                // entry, and bCastMessage is always 1 here.
                baTemp = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                bCastMessage = 1;

                //		only inspect from index number 1
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    // Devices with broadcast enabled receive nothing from this loop. Only the
                    // other devices whose bDevAddr equals the sender address get the frame.
                    if (((Device_TXP3500_1048G)DeviceManager.DevList[i]).bBroadCastEnabled)
                    {
                    }
                    else
                    {
                        if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr )
                        {
                            DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bCastMessage, baTemp);
                        }
                    }
                }
                
                ((Utility)(DeviceManager.DevList[0])).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, baTemp);

                // The tail advances after delivery, whether or not any device matched, so
                // unmatched frames are logged and then dropped.
                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                    bRxMessageBufTail = 0;
          }
        }

        #endregion Serial Port Function
    }
}
