/*
 * Queues, frames and exchanges binary messages with instruments over a primary serial port, and
 * sends bare frames over a second port. The TxMsg_ methods build a payload from a channel entry in
 * Protocol_LORVOVEL_01. CreateCompleteTxMessage wraps that payload in an addressed header with a
 * checksum, and SendMessage pushes it onto a ring queue. A writer thread drains both queues. After
 * a message marked WAIT_REPLY it pauses until a frame arrives or a 10 ms dispatcher timer runs
 * out. A reader thread assembles incoming bytes into frames and passes each one to the matching
 * devices in DeviceManager.DevList. The RxMsg_ methods decode fixed byte offsets of those frames.
 */
using MelroLio;
using GardeRex_Devices;
using JalraRen.LORVOVEL_01;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace JalraRen.LORVOVEL_01
{
    public static class SerialCom_LORVOVEL_01
    {

        /// <summary>
        /// Worker threads created by EnableSerialCom. Each loop keeps running only while the
        /// current thread is the one stored here, so replacing these fields makes any older pair
        /// exit on its next pass.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;
        /// <summary>
        /// Loop flags polled by ReadRxData and SendTxData. Clearing them lets each thread finish
        /// its current pass and return; nothing aborts the threads.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;

        public static byte[] baDeviceAddressList;
        
        /// <summary>
        /// Both rings have 40 slots. SendMessage keeps one slot empty so that full can be told
        /// apart from empty, which leaves at most 39 messages waiting in a TX queue.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        /// <summary>
        /// Completed frames from the primary port. ReadRxData stores at the head, and
        /// SortRxedMessagesByAddress consumes at the tail.
        /// </summary>
        public static Protocol_LORVOVEL_01.RxMessage[] RxMessageBuf = new Protocol_LORVOVEL_01.RxMessage[RX_MSG_BUF_SIZE];
        public const byte TX_MSG_BUF_SIZE = 40;
        public static Protocol_LORVOVEL_01.TxMessage[] saTxMessageBuf = new Protocol_LORVOVEL_01.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;

        /// <summary>
        /// Primary TX queue. SendMessage advances the head; only the writer thread and
        /// ResetTxBuffer move the tail. Head equal to tail means the queue is empty.
        /// </summary>
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Serializes ResetTxBuffer against the writer thread's tail advance, so the two cannot
        /// interleave on the tail.
        /// </summary>
        private static readonly object oTxTailLock = new object();

        /// <summary>
        /// Second queue for bare frames that go to COMport2. It is never reset here and never waits
        /// for replies.
        /// </summary>
        public static Protocol_LORVOVEL_01.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_LORVOVEL_01.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;

        public static bool _bLockThread = true;
        /// <summary>
        /// True while the writer thread waits for a reply to a WAIT_REPLY message. ReadRxData
        /// clears it on any complete frame, and SendTxData clears it once the timeout flag is set.
        /// </summary>
        public static bool bRxEnable = false;
        
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;
        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;

        /// <summary>
        /// Created on the application dispatcher, so Application.Current must exist when this class
        /// is first used. Its 10 ms interval is the unit that MsgReplyTimeout divides by, and its
        /// ticks run on the UI thread, not on the worker threads.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, (int)10), DispatcherPriority.Normal, new EventHandler(tmrMsgReplyTimeOut_Tick), Application.Current.Dispatcher);
        public static DispatcherTimer tmrSerial = new DispatcherTimer();

        /// <summary>
        /// Set by the timer tick when a reply is overdue, and consumed by SendTxData, which then
        /// stops waiting and sends the next message.
        /// </summary>
        private static bool bMsgReplyTimeOuted = false;
        /// <summary>
        /// Ticks counted since the current wait began; compared against uiMsgReplyTimeOut on every
        /// tick.
        /// </summary>
        private static ushort uiMsgReplyTimeOutTickCnt = 0;
        private static ushort uiMsgReplyTimeOut = 0; //10 ms tick times

        public static bool bReadThreadEnable { get => _bReadThreadEnable; set => _bReadThreadEnable = value; }
        public static bool bWriteThreadEnable { get => _bWriteThreadEnable; set => _bWriteThreadEnable = value; }

        public static bool bSerialComEnabled { get => _bSerialComEnabled; set => _bSerialComEnabled = value; }

        public static winMainWindow winMain
        {
            get => _winMain;
            set => _winMain = value;
        }

        private static bool _bSerialComEnabled = false;

        private static winMainWindow _winMain;


        /// <summary>
        /// Enabling creates and starts a fresh reader and writer. Disabling only clears the loop
        /// flags, so both threads end after their current pass. A request that matches the current
        /// state does nothing, and every path returns true.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {

            if (bEnable && !bSerialComEnabled)
            {
                // Com port init
                readThread = new Thread(ReadRxData);
                writeThread = new Thread(SendTxData);

                bReadThreadEnable = true;
                // A thread that has just been constructed is Unstarted, so this test lets Start
                // run. Priority is raised only after both threads are already running.
                if (readThread.ThreadState != ThreadState.Stopped)
                    readThread.Start(); //Start serial communication

                bWriteThreadEnable = true;
                if (writeThread.ThreadState != ThreadState.Stopped)
                    writeThread.Start(); //Start serial communication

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


        /// <summary>
        /// Builds the control word from the flags. For example, output on plus clear errors gives
        /// PS_OUTPUT_ON | CLR_ERRORS. The voltage field is dVoltage / 10 truncated to an integer,
        /// so 1234.5 gives 123 (0x007B).
        /// </summary>
        public static void TxMsg_SetOutputVoltage(byte bDevAddr, double dVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            ushort wPsCtrl;

            if (bOutEnabled) wPsCtrl = Convert.ToUInt16(Protocol_LORVOVEL_01.Control_Bits.PS_OUTPUT_ON); //set output on
            else wPsCtrl = 0;
            if (bClearErrors) wPsCtrl |= Convert.ToUInt16(Protocol_LORVOVEL_01.Control_Bits.CLR_ERRORS); //clear errors

            if (bSaveToEeprom) wPsCtrl |= Convert.ToUInt16(Protocol_LORVOVEL_01.Control_Bits.SAVE_FACT_EEPROM); //save to eeprom

            UInt16 uiDigVoltage = (UInt16)(dVoltage / 10.0);//Convert output voltage  to DAC DN

            if (!bSendOver2ndCOM)
            {
                byte[] baData = new byte[] { };

                // Payload order is channel code, write type, voltage high and low, then control
                // high and low. The channel's write-argument length must be at least 4, or writing
                // index 5 throws. The header asks for a reply, but the frame is queued as
                // NO_REPLY, so the writer does not pause for it.
                byte[] baTemp = new byte[Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.ps_setting_channel)].bWriteArgsLengthInBytes + 2];
                baTemp[0] = Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.ps_setting_channel)].bChannel_code;
                baTemp[1] = Convert.ToByte((int)Protocol_LORVOVEL_01.Messeage_Type.WriteValue);
                baTemp[2] = Convert.ToByte((UInt16)(uiDigVoltage >> 8));
                baTemp[3] = Convert.ToByte((UInt16)(uiDigVoltage & 0x00FF));
                baTemp[4] = Convert.ToByte((UInt16)(wPsCtrl >> 8));
                baTemp[5] = Convert.ToByte((UInt16)(wPsCtrl & 0x00FF));
                SendMessage(CreateCompleteTxMessage(bDevAddr, baTemp, Convert.ToByte((int)Protocol_LORVOVEL_01.Reply_Request_Types.YES)), NO_REPLY);//bDevAddr
            }
            else
            {
                // The second port gets a bare 5-byte frame with no addressed header: channel code,
                // voltage high and low, only the low byte of the control word, then the CRC8
                // result. CRC8 is called with the array and a count of 4.
                var baTemp = new byte[5];
                baTemp[0] = Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.ps_setting_channel)].bChannel_code;
                baTemp[1] = Convert.ToByte((UInt16)(uiDigVoltage >> 8));
                baTemp[2] = Convert.ToByte((UInt16)(uiDigVoltage & 0x00FF));
                baTemp[3] = Convert.ToByte((UInt16)(wPsCtrl & 0x00FF));
                baTemp[4] = (byte)Protocol_LORVOVEL_01.CRC8(baTemp, baTemp.Length - 1);
                SendMessage2ndCOM(baTemp, NO_REPLY);//send message to 2nd COM port 
            }

        }

        /// <summary>
        /// Sends the same payload as the primary-port branch of TxMsg_SetOutputVoltage, but the
        /// header's reply-request byte is NO. It is also queued as NO_REPLY, so nothing waits on
        /// it.
        /// </summary>
        public static void TxMsg_SetOutputVoltageGlobal(byte bDevAddr, double dVoltage, bool bOutEnabled, bool bClearErrors, bool bSaveToEeprom)
        {
            UInt16 uiPsCtrl;

            if (bOutEnabled) uiPsCtrl = Convert.ToUInt16(Protocol_LORVOVEL_01.Control_Bits.PS_OUTPUT_ON); //set output on
            else uiPsCtrl = 0;
            if (bClearErrors) uiPsCtrl |= Convert.ToUInt16(Protocol_LORVOVEL_01.Control_Bits.CLR_ERRORS); //clear errors

            if (bSaveToEeprom) uiPsCtrl |= Convert.ToUInt16(Protocol_LORVOVEL_01.Control_Bits.SAVE_FACT_EEPROM); //save to eeprom

            UInt16 uiDigVoltage = (UInt16)(dVoltage / 10.0);//Convert output voltage  to DAC DN

            byte[] baData = new byte[] { };

            byte[] baTemp = new byte[Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.ps_setting_channel)].bWriteArgsLengthInBytes + 2];
            baTemp[0] = Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.ps_setting_channel)].bChannel_code;
            baTemp[1] = Convert.ToByte((int)Protocol_LORVOVEL_01.Messeage_Type.WriteValue);
            baTemp[2] = Convert.ToByte((UInt16)(uiDigVoltage >> 8));
            baTemp[3] = Convert.ToByte((UInt16)(uiDigVoltage & 0x00FF));
            baTemp[4] = Convert.ToByte((UInt16)(uiPsCtrl >> 8));
            baTemp[5] = Convert.ToByte((UInt16)(uiPsCtrl & 0x00FF));
            SendMessage(CreateCompleteTxMessage(bDevAddr, baTemp, Convert.ToByte((int)Protocol_LORVOVEL_01.Reply_Request_Types.NO)), NO_REPLY);//send broadcast to all instruments

        }

        //All GPIO pins OnOff
        public static UInt16[] TxMsg_Write_GPIOs_Status(byte bReceiverAddress, UInt16 uiData)
        {
            // Sends the word big-endian, so 0x0A05 goes out as 0x0A then 0x05. The channel's
            // write-argument length must be at least 2. Queued with WAIT_REPLY, this frame holds
            // back both queues until a frame arrives or the timeout ends. The method always
            // returns null; any reply reaches devices through ReadRxData.
            byte[] baTemp = new byte[Convert.ToInt32(Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.gpio_status_channel)].bWriteArgsLengthInBytes) + 2];
            baTemp[0] = Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.gpio_status_channel)].bChannel_code;
            baTemp[1] = Convert.ToByte((int)Protocol_LORVOVEL_01.Messeage_Type.WriteValue);
            baTemp[2] =Convert.ToByte(uiData >>8);
            baTemp[3] =Convert.ToByte(uiData &0x00FF);

            byte[] baData = new byte[] { };

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTemp, Convert.ToByte(Protocol_LORVOVEL_01.Reply_Request_Types.YES)), WAIT_REPLY);

            return null;
        }

        public static UInt16[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, UInt16 uiData)
        {
            byte[] baData = new byte[] { };
            // Code and type, then the write-argument bytes.
            byte[] baTemp = new byte[Convert.ToInt32(Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.debug_status_channel)].bWriteArgsLengthInBytes) + 2];
            baTemp[0] = Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.debug_status_channel)].bChannel_code;
            baTemp[1] = Convert.ToByte((int)Protocol_LORVOVEL_01.Messeage_Type.WriteValue);

            // 0xFFFF is sent as two zero bytes. Any other value goes big-endian, so 0x1234 becomes
            // 0x12, 0x34.
            if (uiData != 0xFFFF)
            {
                baTemp[2] = Convert.ToByte((UInt16)(uiData >> 8));
                baTemp[3] = Convert.ToByte((UInt16)(uiData & 0x00FF));
            }
            else
            {
                baTemp[2] = 0;
                baTemp[3] = 0;
            }

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTemp, Convert.ToByte((int)Protocol_LORVOVEL_01.Reply_Request_Types.YES)), WAIT_REPLY);

            return null;
        }

        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            byte[] baData = new byte[] { };
            // The buffer is write-argument length + packet length + 1. Bytes 0 to 4 hold the code,
            // the type, the low byte of uiBootControl and the packet number big-endian; packet
            // data starts at 5. Writing the CRC at 5 + packet length needs a write-argument length
            // of at least 5. With exactly 5, a 64-byte packet gives a 70-byte array whose CRC sits
            // at index 69, the last byte.
            byte[] baTemp = new byte[Convert.ToInt32(Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.ps_bootloader_channel)].bWriteArgsLengthInBytes) + baPacketData.Length + 1];
            baTemp[0] = Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.ps_bootloader_channel)].bChannel_code;
            baTemp[1] = Convert.ToByte((int)Protocol_LORVOVEL_01.Messeage_Type.WriteValue);
            baTemp[2] = (byte)uiBootControl;
            baTemp[3] = Convert.ToByte((UInt16)(uiPacketNumber >> 8));
            baTemp[4] = Convert.ToByte((UInt16)(uiPacketNumber & 0x00FF));
            for (int i = 0; i < baPacketData.Length; i++)
            {
                baTemp[5 + i] = baPacketData[i];
            }
            // CRC8 receives the array and Length - 1, which with a write-argument length of 5 is
            // the CRC's own index. This inner checksum is separate from the additive one that
            // CreateCompleteTxMessage appends.
            baTemp[5 + baPacketData.Length] = (byte)Protocol_LORVOVEL_01.CRC8(baTemp, baTemp.Length - 1);

            // The frame is always queued with WAIT_REPLY, and the method returns true whether or
            // not the queue accepted it.
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTemp, Convert.ToByte((int)Protocol_LORVOVEL_01.Reply_Request_Types.YES)), WAIT_REPLY);

            return true;
        }

        public static UInt16[] TxMsg_ReadChnannelVal(byte bReceiverAddress, UInt16 bChannelID, UInt16 uiData)
        {
            byte[] baData = new byte[] { };

            // bChannelID indexes saChannels directly, so it must be a valid index there. Only the
            // code and the read type are filled in; any further read-argument bytes stay 0.
            byte[] baTemp = new byte[Convert.ToInt32(Protocol_LORVOVEL_01.saChannels[bChannelID].bReadArgsLengthInBytes) + 2];
            baTemp[0] = Protocol_LORVOVEL_01.saChannels[bChannelID].bChannel_code;
            baTemp[1] = Convert.ToByte((int)Protocol_LORVOVEL_01.Messeage_Type.ReadValue);

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTemp, Convert.ToByte((int)Protocol_LORVOVEL_01.Reply_Request_Types.YES)), WAIT_REPLY);

            return null;
        }

        public static UInt16[] TxMsg_WriteChnannelVal(byte bReceiverAddress, UInt16 bChannelID, byte[] bData, byte bResponseRequest)
        {
            byte[] baData = new byte[] { };

            // Copies exactly the channel's write-argument count from bData, so bData must hold at
            // least that many bytes. The caller picks the reply-request byte, but the writer
            // always waits as for WAIT_REPLY.
            byte[] baTemp = new byte[Convert.ToInt32(Protocol_LORVOVEL_01.saChannels[bChannelID].bWriteArgsLengthInBytes) + 2];
            baTemp[0] = Protocol_LORVOVEL_01.saChannels[bChannelID].bChannel_code;
            baTemp[1] = Convert.ToByte((int)Protocol_LORVOVEL_01.Messeage_Type.WriteValue);
            if (Protocol_LORVOVEL_01.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int i = 0; i < Protocol_LORVOVEL_01.saChannels[bChannelID].bWriteArgsLengthInBytes; i++)
                {
                    baTemp[2 + i] = bData[i];
                }
            }
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTemp, bResponseRequest), WAIT_REPLY);

            return null;
        }

        public static UInt16[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            byte[] baData = new byte[] { };
            // Sized as data length + write-argument length + 2. Data starts at index 4, so the
            // write-argument length must be at least 2 for the data to fit.
            byte[] baTemp = new byte[baEepromData.Length + Convert.ToInt32(Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.eeprom_data_channel)].bWriteArgsLengthInBytes) + 2];
            // bCustomerOnly picks the data channel code, otherwise the factory channel code. With
            // empty data, byte 0 is left at 0 instead.
            if (bCustomerOnly)
            {
                if (baEepromData.Length > 0)
                    baTemp[0] = Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.eeprom_data_channel)].bChannel_code;
            }
            else
            {
                if (baEepromData.Length > 0)
                    baTemp[0] = Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.eeprom_factory_channel)].bChannel_code;
            }
            baTemp[1] = Convert.ToByte((int)Protocol_LORVOVEL_01.Messeage_Type.WriteValue);
            // bDataPointer is a byte, so shifting it right by 8 always yields 0. The address goes
            // out as 0x00 followed by the pointer.
            baTemp[2] = Convert.ToByte((UInt16)(bDataPointer >> 8));
            baTemp[3] = Convert.ToByte((UInt16)(bDataPointer & 0x00FF));
            for (int i = 0; i < baEepromData.Length; i++)
            {
                baTemp[4 + i] = baEepromData[i];
            }
            // The header asks for no reply, yet the frame is queued with WAIT_REPLY. The writer
            // therefore pauses until a frame arrives or the roughly 30 ms timeout passes.
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTemp, Convert.ToByte((int)Protocol_LORVOVEL_01.Reply_Request_Types.NO)), WAIT_REPLY);

            return null;
        }
        public static UInt16[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, bool bCustomerOnly)
        {
            byte[] baData = new byte[] { };
            // Needs a read-argument length of at least 3 for bytes 2 to 4. As in the write, the
            // high address byte is always 0.
            byte[] baTemp = new byte[Convert.ToInt32(Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.eeprom_data_channel)].bReadArgsLengthInBytes) + 2];
            if (bCustomerOnly)
                baTemp[0] = Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.eeprom_data_channel)].bChannel_code;
            else
                baTemp[0] = Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.eeprom_factory_channel)].bChannel_code;
            baTemp[1] = Convert.ToByte((int)Protocol_LORVOVEL_01.Messeage_Type.ReadValue);
            baTemp[2] = Convert.ToByte((UInt16)(bDataPointer >> 8));
            baTemp[3] = Convert.ToByte((UInt16)(bDataPointer & 0x00FF));
            // Only the low byte of uiLength is sent, so a length of 300 goes out as 44.
            baTemp[4] = (byte)uiLength;
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTemp, Convert.ToByte((int)Protocol_LORVOVEL_01.Reply_Request_Types.YES)), WAIT_REPLY);

            return null;
        }
        public static UInt16[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {
            byte[] baData = new byte[] { };

            // Needs a read-argument length of at least 1. The pointer selects the calibration
            // entry, and uiData is not placed in the frame.
            byte[] baTemp = new byte[Convert.ToInt32(Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.calibration_data_channel)].bReadArgsLengthInBytes) + 2];
            baTemp[0] = Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.calibration_data_channel)].bChannel_code;
            baTemp[1] = Convert.ToByte((int)Protocol_LORVOVEL_01.Messeage_Type.ReadValue);
            baTemp[2] = bCalibPointer;
            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTemp, Convert.ToByte((int)Protocol_LORVOVEL_01.Reply_Request_Types.YES)), WAIT_REPLY);

            return null;
        }


        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {
            byte[] baData = new byte[] { };

            // Needs a write-argument length of at least 3: the pointer, then the value big-endian.
            // For example, pointer 4 with 0x0190 gives 0x04, 0x01, 0x90. The header requests no
            // reply, but the frame is queued with WAIT_REPLY.
            byte[] baTemp = new byte[Convert.ToInt32(Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.calibration_data_channel)].bWriteArgsLengthInBytes) + 2];
            baTemp[0] = Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.calibration_data_channel)].bChannel_code;
            baTemp[1] = Convert.ToByte((int)Protocol_LORVOVEL_01.Messeage_Type.WriteValue);
            baTemp[2] = bCalibPointer;
            baTemp[3] = Convert.ToByte((UInt16)(uiData >> 8));
            baTemp[4] = Convert.ToByte((UInt16)(uiData & 0x00FF));

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTemp, Convert.ToByte((int)Protocol_LORVOVEL_01.Reply_Request_Types.NO)), WAIT_REPLY);


            return true;
        }

        public static bool TxMsg_WriteGpioStatusWordValue(byte bReceiverAddress, UInt16 uiState, UInt16 uiPin)
        {
            byte[] baData = new byte[] { };

            // Uses the GPIO channel with the pin in byte 2 and the state in byte 3, each cut to
            // its low byte. It needs a write-argument length of at least 2 and is sent without
            // waiting for a reply.
            byte[] baTemp = new byte[Convert.ToInt32(Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.gpio_status_channel)].bWriteArgsLengthInBytes) + 2];
            baTemp[0] = Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.gpio_status_channel)].bChannel_code;
            baTemp[1] = Convert.ToByte((int)Protocol_LORVOVEL_01.Messeage_Type.WriteValue);
            baTemp[2] = (byte)uiPin;
            baTemp[3] = (byte)uiState;

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTemp, Convert.ToByte(Protocol_LORVOVEL_01.Reply_Request_Types.NO)), NO_REPLY);


            return true;
        }

        public static bool TxMsg_DebugEnable (byte bReceiverAddress, bool flag)
        {
            var baData = new byte[] { };
            // Reuses the GPIO status channel with a fixed 0xFF in the pin position. The flag only
            // chooses the state byte: 0x00 when true, 0x5A when false.
            var baTemp = new byte[Convert.ToInt32(Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.gpio_status_channel)].bWriteArgsLengthInBytes) + 2];
            baTemp[0] = Protocol_LORVOVEL_01.saChannels[Convert.ToUInt16((int)Protocol_LORVOVEL_01.Channel_Codes.gpio_status_channel)].bChannel_code;
            baTemp[1] = Convert.ToByte((int)Protocol_LORVOVEL_01.Messeage_Type.WriteValue);
            baTemp[2] = (byte)0xff;
            if (flag)
                baTemp[3] =(byte)0x00;
            else
                baTemp[3] = (byte)0x5a;

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTemp, Convert.ToByte(Protocol_LORVOVEL_01.Reply_Request_Types.NO)), NO_REPLY);

            return true;

        }
     
  
        /// <summary>
        /// Byte 7 is the status. Bytes 8 and 9 hold a big-endian value only when the length field
        /// in byte 1 exceeds 10 (the value comes before the checksum): 0x01 and 0x2C give 300.
        /// Otherwise 0xFFFF is returned.
        /// </summary>
        public static UInt16 RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            UInt16 uiRetValue;
            bCtrlStatus = baRxMsgData[7];
            if (baRxMsgData[1] > 10)
                uiRetValue = (UInt16)((UInt16)(baRxMsgData[9] & 0x00FF) + (baRxMsgData[8] << 8));
            else
                uiRetValue = 0xffff;

            return (uiRetValue);
        }


        public static UInt16[] TxMsg_ReadGPIOStatusWordValue(byte bReceiverAddress, UInt16 bChannelID, UInt16 uiData)
        {
            byte[] baData = new byte[] { };

            // The same request shape as TxMsg_ReadChnannelVal: bChannelID indexes saChannels
            // directly, and only the code and read type are set.
            byte[] baTemp = new byte[Convert.ToInt32(Protocol_LORVOVEL_01.saChannels[bChannelID].bReadArgsLengthInBytes) + 2];
            baTemp[0] = Protocol_LORVOVEL_01.saChannels[bChannelID].bChannel_code;
            baTemp[1] = Convert.ToByte((int)Protocol_LORVOVEL_01.Messeage_Type.ReadValue);

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTemp, Convert.ToByte((int)Protocol_LORVOVEL_01.Reply_Request_Types.YES)), WAIT_REPLY);

            return null;
        }

        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Bytes 8 to 13 are each printed with at least two digits and joined as a.b.c-d.e.f.
            // For example, 1, 2, 3, 4, 5, 6 gives "01.02.03-04.05.06", and a byte of 100 or more
            // prints three digits. The frame must hold at least 14 bytes.
            var UiFwVersion = (baRxMsgData[8] & 0x00FF).ToString("00") + "." +
                              (baRxMsgData[9] & 0x00FF).ToString("00") + "." +
                              (baRxMsgData[10] & 0x00FF).ToString("00") + "-" +
                              (baRxMsgData[11] & 0x00FF).ToString("00") + "." +
                              (baRxMsgData[12] & 0x00FF).ToString("00") + "." +
                              (baRxMsgData[13] & 0x00FF).ToString("00");

            bCtrlStatus = baRxMsgData[7];
            return (UiFwVersion);
        }

        public static UInt16[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Decodes four big-endian words from bytes 8 to 15, so 0x12 at byte 8 and 0x34 at byte
            // 9 give 0x1234 in the first word. The frame must hold at least 16 bytes; the status
            // byte is byte 7.
            UInt16[] uiRetValue = new UInt16[4];

            bCtrlStatus = baRxMsgData[7];
            uiRetValue[0] = (UInt16)((UInt16)(baRxMsgData[9] & 0x00FF) + (baRxMsgData[8] << 8));
            uiRetValue[1] = (UInt16)((UInt16)(baRxMsgData[11] & 0x00FF) + (baRxMsgData[10] << 8));
            uiRetValue[2] = (UInt16)((UInt16)(baRxMsgData[13] & 0x00FF) + (baRxMsgData[12] << 8));
            uiRetValue[3] = (UInt16)((UInt16)(baRxMsgData[15] & 0x00FF) + (baRxMsgData[14] << 8));

            return (uiRetValue);
        }

        public static UInt16[] RxMsg_ReadGPIOStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // The same layout as RxMsg_ReadDebugStatusWordValue: four big-endian words from bytes
            // 8 to 15, status in byte 7, and at least 16 bytes required.
            UInt16[] uiRetValue = new UInt16[4];

            bCtrlStatus = baRxMsgData[7];
            uiRetValue[0] = (UInt16)((UInt16)(baRxMsgData[9] & 0x00FF) + (baRxMsgData[8] << 8));
            uiRetValue[1] = (UInt16)((UInt16)(baRxMsgData[11] & 0x00FF) + (baRxMsgData[10] << 8));
            uiRetValue[2] = (UInt16)((UInt16)(baRxMsgData[13] & 0x00FF) + (baRxMsgData[12] << 8));
            uiRetValue[3] = (UInt16)((UInt16)(baRxMsgData[15] & 0x00FF) + (baRxMsgData[14] << 8));

            return (uiRetValue);
        }

        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out UInt16 bEepromAddress)
        {
            byte[] baRetVal = null;
            bCtrlStatus = baRxMsgData[7];
            // Frames shorter than 11 bytes return null with address 0. Otherwise the result skips
            // 8 header bytes and 2 address bytes and drops the final checksum byte: a 16-byte
            // frame yields the 5 bytes at indexes 10 to 14.
            if (baRxMsgData.Length >= 11)
            {
                baRetVal = new byte[baRxMsgData.Length - 8 - 2 - 1];
                bEepromAddress = (UInt16)((baRxMsgData[8] << 8) + (baRxMsgData[9] & 0x00FF));
                Array.Copy(baRxMsgData, 10, baRetVal, 0, baRetVal.Length); 
            }
            else
            { 
                bEepromAddress = 0;
            }

            return (baRetVal);
        }

        public static UInt16 RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
           
            bCalibrPointer = 0;
            bCtrlStatus = baRxMsgData[7];
            bCalibrPointer = Convert.ToByte(baRxMsgData[8] & 0x00FF);

            UInt16 uiRetValue;
            // The pointer is in byte 8 and the value is big-endian in bytes 9 and 10, read only
            // when the length field exceeds 11 (the value comes before the checksum).
            if (baRxMsgData[1] > 11)
                uiRetValue = (UInt16)((UInt16)(baRxMsgData[10] & 0x00FF) + (baRxMsgData[9] << 8));
            else
                uiRetValue = 0xffff;

            return (uiRetValue);
        }
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // With head 39 and tail 0, (39 + 1) % 40 is 0, so the queue counts as full and the
            // message is dropped. Every caller in this class ignores the false result.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                return false; //queue full, keep pending messages
            // The bytes are copied into a new array, so the caller's buffer is not kept. The head
            // moves only after the slot is filled, because the writer treats head != tail as a
            // ready message.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;

            bTxMessageBufHead++;
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE) bTxMessageBufHead = 0;

            return true;
        }

        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            // The same one-slot-empty rule as SendMessage, applied to the second-port ring.
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
                return false; //queue full, keep pending messages
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;

            bTxMessageBufHead2ndCOM++;
            if (bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE) bTxMessageBufHead2ndCOM = 0;

            return true;
        }

        /// <summary>
        /// Discards every pending primary-port message by setting the tail to the head. Messages
        /// already handed to COMport.Write are not recalled.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        /// <summary>
        /// Header layout is: start marker, length field, receiver, sender, reply request,
        /// instrument-command type. The payload starts at index 6 and one checksum byte ends the
        /// frame. MSG_CONTROL_LENGHT must be at least 6, or the checksum overwrites the last
        /// payload byte.
        /// </summary>
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            byte[] baTxMessage = new byte[bTxdata.Length + Protocol_LORVOVEL_01.MSG_CONTROL_LENGHT + 1];
            UInt16 wCrcCalc = 0x0000;
            //prepare message to transmit
            baTxMessage[0] = Convert.ToByte((UInt16)Protocol_LORVOVEL_01.MsgHeader.BEG_OF_MESSAGE); //preaambula 1

            // The length field is the header length without the checksum plus the payload length,
            // cast to a byte. A sum above 255 wraps around.
            baTxMessage[1] = (byte)(Protocol_LORVOVEL_01.MSG_HEADER_LENGHT_WITHOUT_CRC + (byte)bTxdata.Length);
            baTxMessage[2] = bReceiverAddr;
            baTxMessage[3] = Protocol_LORVOVEL_01.SenderAddress;
            baTxMessage[4] = Convert.ToByte(bReplyRequest);
            baTxMessage[5] = Convert.ToByte((int)Protocol_LORVOVEL_01.MessageType.InstrumentCommand);

            for (int i = 0; i < bTxdata.Length; i++)
            {
                baTxMessage[6 + i] = bTxdata[i];
            }
            // Checksum = sum of all previous bytes
            for (int i = 0; i < baTxMessage.Length - 1; i++)
            {
                wCrcCalc += baTxMessage[i];
            }
            //CRC field
            baTxMessage[baTxMessage.Length - 1] = (byte)wCrcCalc;
            return baTxMessage;

        }

        /// <summary>
        /// Sends at most one message per queue each pass, and only when no reply is awaited and the
        /// timeout timer is idle. A WAIT_REPLY message blocks both queues until ReadRxData sees a
        /// frame or the timer sets bMsgReplyTimeOuted.
        /// </summary>
        public static void SendTxData()
        {
            bRxEnable = false;

            while (bWriteThreadEnable && Thread.CurrentThread == writeThread)
            {
                // A timeout during a wait ends the wait, so the next pass can send again. A
                // timeout with no wait pending stays flagged until the next WAIT_REPLY send resets
                // it.
                if (bMsgReplyTimeOuted && bRxEnable)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }

                if (!bRxEnable && !tmrMsgReplyTimeOut.IsEnabled)
                {
                    //check all TX Buffers
                    if (bTxMessageBufHead != bTxMessageBufTail) //we have new data to transmit first comport
                    {
                        // The index is remembered before the write, so the tail advance below can
                        // detect a ResetTxBuffer that ran meanwhile.
                        byte bSentTail = bTxMessageBufTail;
                        if (saTxMessageBuf[bTxMessageBufTail].bWaitReply == true)
                        {
                            // The timer starts before the write, so a reply that arrives very
                            // quickly still finds the timer running and ReadRxData can stop it.
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 20);
                            bRxEnable = true;
                        }
                        // Entry 0 of DevList must be a Utility. It logs the outgoing frame as
                        // transmitted, with byte 2 (the receiver) masked to its low 7 bits.
                        COMport.Write(saTxMessageBuf[bTxMessageBufTail].baTxMessage.Length, saTxMessageBuf[bTxMessageBufTail].baTxMessage);
                        ((Utility)DeviceManager.DevList[0]).AddMessage(false, Convert.ToByte(saTxMessageBuf[bTxMessageBufTail].baTxMessage[2] & 0x7f),
                            saTxMessageBuf[bTxMessageBufTail].baTxMessage);

                        // The tail moves on only if ResetTxBuffer has not moved it meanwhile.
                        lock (oTxTailLock)
                        {
                            // If ResetTxBuffer set tail 5 to match head 5 while slot 3 was being
                            // sent, the test 5 == 3 fails and the tail stays at 5. Advancing it to
                            // 6 would run ahead of the head, and the writer would resend stale
                            // slots around the ring.
                            if (bTxMessageBufTail == bSentTail)
                            {
                                bTxMessageBufTail++;
                                if (bTxMessageBufTail == TX_MSG_BUF_SIZE) bTxMessageBufTail = 0; //move pointer
                            }
                        }
                        COMport.ComBinding.bComActivity = !COMport.ComBinding.bComActivity;
                    }

                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM) //we have new data to transmit
                    {
                        // Second-port frames never start the reply timer and are not logged. They
                        // are only sent when no primary-port reply is pending.
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);

                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE) bTxMessageBufTail2ndCOM = 0; //move pointer
                    }
                    // After each send pass the loop sleeps 8 ms plus the 2 ms below, which spaces
                    // frames about 10 ms apart when no reply is awaited.
                    Thread.Sleep(8);
                }

                Thread.Sleep(2);
            }

        }


        /// <summary>
        /// Drains every byte the primary port's FIFO holds, then sleeps 1 ms. Each complete frame
        /// ends any reply wait and is routed at once, whichever device sent it.
        /// </summary>
        static public void ReadRxData()
        {
            byte bByteToProcess = 0; //symbol to flow handler
            Protocol_LORVOVEL_01.RxMessage rxTmp;

            //check RX fifo for count of symbols
            while (bReadThreadEnable && Thread.CurrentThread == readThread)
            {
                while (COMport.GetFifoByte(out bByteToProcess))
                {
                    // RxedMessageFrame is fed one byte at a time and reports true only when that
                    // byte completes a frame, which it returns in rxTmp.
                    if (Protocol_LORVOVEL_01.RxedMessageFrame(bByteToProcess, out rxTmp)) //Received Complete message, means added to the buffer
                    {
                        bRxEnable = false;
                        // Any complete frame stops the reply timeout. Disabling ignores the 500
                        // value and only acts on a running timer.
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);
                        RxMessageBuf[bRxMessageBufHead] = rxTmp;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE) bRxMessageBufHead = 0; //move pointer

                        // Called once per stored frame, so within this loop each frame is routed
                        // and removed right after it is stored.
                        SortRxedMessagesByAddress(); //sort messages to the appropriate device
                    }
                }
                Thread.Sleep(1);
            }

        }


        /// <summary>
        /// Hands the oldest received frame to every device in broadcast or search mode, and
        /// otherwise only to the device whose address matches, then logs it through entry 0.
        /// Entries from index 1 on must be Device_LORVOVEL_01, or the cast throws.
        /// </summary>
        static public void SortRxedMessagesByAddress()
        {
            byte bSortedReceiverAddr = 0;
            byte[] baBytes = null;

            if (bRxMessageBufHead != bRxMessageBufTail) //new data received
            {
                baBytes = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                // The same value 1 is passed to every device; it is not the loop index.
                bSortedReceiverAddr = 1; //start from device #1, because #0 is COM port
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {

                    if (((Device_LORVOVEL_01)DeviceManager.DevList[i]).bBroadCastEnabled ||
                        ((Device_LORVOVEL_01)DeviceManager.DevList[i]).bSearchEnabled)
                    {
                        // A device with broadcast or search enabled receives every frame, whatever
                        // its sender address. The other devices only receive frames whose sender
                        // matches their bDevAddr.
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bSortedReceiverAddr, baBytes);

                    }
                    else if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr)
                    {
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bSortedReceiverAddr, baBytes);
                    }
                   
                }
                ((Utility)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, baBytes);

                // The tail advances only after every device and the logger have been given the
                // frame.
                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE) bRxMessageBufTail = 0; //move pointer

            }

        }

        // enable or disable timeout with value in 1mS (10mS accuracy)
        static private void MsgReplyTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            // The limit is in 10 ms ticks, so 20 ms gives 20 / 10 = 2. The tick handler fires once
            // the count exceeds the limit, so the wait ends on the third tick, about 30 ms.
            // Restarting resets both the count and the timed-out flag.
            if (enable)  //enable timeout
            {
                uiMsgReplyTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else if (!enable && tmrMsgReplyTimeOut.IsEnabled)  //stop tmr timeout counting... reply received
            {
                // Stopping here also clears the timed-out flag, so a stale timeout cannot end the
                // next wait early.
                tmrMsgReplyTimeOut.IsEnabled = false;
                bMsgReplyTimeOuted = false;
            }

        }

        /// <summary>
        /// Runs on the dispatcher thread every 10 ms while enabled. Once past the limit, it stops
        /// itself and raises bMsgReplyTimeOuted for SendTxData to pick up.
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


        public static bool NoMoreMessagesExpected()
        {
            // True only when no reply is awaited, the timeout timer is idle and the primary queue
            // is empty. The second-port queue is not checked.
            if (!tmrMsgReplyTimeOut.IsEnabled && (!bRxEnable) && (bTxMessageBufTail == bTxMessageBufHead))
                return true;
            else
                return false;
        }
    }

}
