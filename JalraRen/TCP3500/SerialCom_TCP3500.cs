/*
 * Drives the TCP3500 serial link with two background threads and two fixed ring buffers. Callers
 * build frames with the TxMsg_ builders. Each builder fills a word-aligned payload, wraps it
 * through CreateCompleteTxMessage with the command code, word count and CRC, and queues it with
 * SendMessage. The write thread sends queued frames over COMport, logs them through DevList[0],
 * and arms a reply timeout that ticks on the winMain dispatcher when a reply is expected. The read
 * thread feeds received bytes to Protocol_TCP3500.RxedMessageFrame, stores each finished frame in
 * the RX ring, cancels the timeout, and has SortRxedMessagesByAddress hand the frame to matching
 * devices. winMain must be set before EnableSerialCom starts the threads, and saCmds must stay in
 * eCmdID order.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Threading;
using System.Timers;
using System.Windows.Threading;

using System.Diagnostics;

namespace JalraRen.TCP3500
{
    /// <summary>
    /// All state is static and shared by the calling threads, the write thread, the read thread and
    /// the UI dispatcher. Only the TX tail is guarded by a lock.
    /// </summary>
    public static class SerialCom_TCP3500
    {
        /// <summary>
        /// The loops in ReadRxData and SendTxData compare the running thread with these fields.
        /// When EnableSerialCom replaces them, any earlier thread leaves its loop at its next
        /// check.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;
        public static byte[] baDeviceAddressList = null;
        
        /// <summary>
        /// These are the ring sizes. Head and tail indices are bytes, so a size must stay at or
        /// below 255. One TX slot always stays empty, leaving 39 usable entries.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;
        /// <summary>
        /// These are the named values for the bWaitReply argument of SendMessage.
        /// </summary>
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;
        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;
        /// <summary>
        /// Both flags start true, so EnableSerialCom(true) refuses to start threads until a call
        /// with false has cleared them.
        /// </summary>
        public static bool _bReadThreadEnable = true;
        public static bool _bWriteThreadEnable = true;
        
        /// <summary>
        /// Clearing this ends ReadRxData at its next loop check. Nothing interrupts a running sleep
        /// or joins the thread.
        /// </summary>
        public static bool bReadThreadEnable
        {
            get
            {
                return _bReadThreadEnable;
            }
            set
            {
                _bReadThreadEnable = value;
            }
        }
        public static bool bWriteThreadEnable
        {
            get
            {
                return _bWriteThreadEnable;
            }
            set
            {
                _bWriteThreadEnable = value;
            }
        }

        /// <summary>
        /// In the RX ring, ReadRxData writes at bRxMessageBufHead and SortRxedMessagesByAddress
        /// consumes at bRxMessageBufTail, both on the read thread. In the TX ring, SendMessage
        /// writes at the head and SendTxData reads at the tail.
        /// </summary>
        public static Protocol_TCP3500.RxMessage[] RxMessageBuf = new Protocol_TCP3500.RxMessage[RX_MSG_BUF_SIZE];
        public static Protocol_TCP3500.TxMessage[] saTxMessageBuf = new Protocol_TCP3500.TxMessage[TX_MSG_BUF_SIZE];

        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Guards only bTxMessageBufTail, which both ResetTxBuffer and the write thread change. The
        /// head is updated without it.
        /// </summary>
        private static readonly object oTxTailLock = new object();

        //Test Code for 2nd COM port
        public static Protocol_TCP3500.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TCP3500.TxMessage[TX_MSG_BUF_SIZE];
        /// <summary>
        /// Ring indices for the second-port queue, advanced by SendMessage2ndCOM and by the write
        /// loop without any lock.
        /// </summary>
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;

        public static bool _bLockThread = true;
        /// <summary>
        /// The write thread sets this when a sent frame expects a reply. It is cleared when a frame
        /// arrives or the reply timeout fires, and the write loop never waits on it.
        /// </summary>
        public static bool bRxEnable = false;
        /// <summary>
        /// SendTxData sets the interval and tick handler on the winMain dispatcher. MsgReplyTimeout
        /// arms and clears the timer.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer();
        public static DispatcherTimer tmrSerial = new DispatcherTimer();
        private static bool bMsgReplyTimeOuted = false;
        /// <summary>
        /// Holds the tick count since the timeout was armed, next to the tick limit computed from
        /// the requested milliseconds.
        /// </summary>
        private static ushort uiMsgReplyTimeOutTickCnt = 0;
        private static ushort uiMsgReplyTimeOut = 0;

        static winMainWindow _winMain;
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
        /// <summary>
        /// With true, creates fresh read and write threads and returns true, but only when both
        /// enable flags were false; otherwise it returns false and leaves running threads alone.
        /// With false, clears the flags and returns true at once, and the threads end by themselves
        /// at their next loop check.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            if (bEnable)
            {
                if ((bReadThreadEnable == false) && (bWriteThreadEnable == false))
                {
                        readThread = new Thread(ReadRxData);
                        writeThread = new Thread(SendTxData);
                        
                        bReadThreadEnable = true;
                        // A newly constructed thread is Unstarted, so these checks pass here and
                        // Start runs.
                        if (readThread.ThreadState != System.Threading.ThreadState.Stopped)
                        {
                            readThread.Start();
                        }
                        bWriteThreadEnable = true;
                        if (writeThread.ThreadState != System.Threading.ThreadState.Stopped)
                        {
                            writeThread.Start();
                        }
                        // Priority is raised only after Start, so each thread may run briefly at
                        // normal priority first.
                        writeThread.Priority = ThreadPriority.Highest;
                        readThread.Priority = ThreadPriority.Highest;
                        bSerialComEnabled = true;
                        return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;
                return true;
            }           
        }



        #region TX Routines



        /// <summary>
        /// Command codes are written as byte 0 of every frame before any byte swap.
        /// SortRxedMessagesByAddress matches received frames against these same values.
        /// </summary>
        public const byte CMD_CODE_SET_VOUT = 0x81;
        public const byte CMD_CODE_GET_VOUT = 0x82;
        public const byte CMD_CODE_GET_CHANNEL_VAL = 0x83;
        public const byte CMD_CODE_SEND_CHANNEL_VAL = 0x84;
        public const byte CMD_CODE_BLD_WRITE = 0xF0;
        public const byte CMD_CODE_BLD_REPLY = 0xF1;
        public const byte CMD_CODE_GET_STATUS_WORD = 0xE0;
        public const byte CMD_CODE_SEND_STATUS_WORD = 0xE1;
        public const byte CMD_CODE_GET_CALIBRATION_DATA = 0xE4;
        public const byte CMD_CODE_SEND_CALIBRATION_DATA = 0xE5;
        public const byte CMD_CODE_GET_EEPROM_DATA_INTERNAL = 0xE8;
        public const byte CMD_CODE_SEND_EEPROM_DATA_INTERNAL = 0xE9;
        public const byte CMD_CODE_GET_EEPROM_DATA_CUSTOMER = 0xE6;
        public const byte CMD_CODE_SEND_EEPROM_DATA_CUSTOMER = 0xE7;

        /// <summary>
        /// Bits of the first data word in the SET_VOUT frame. 0x04 or 0x00 chooses output on or
        /// standby, and 0x01 may be ORed in.
        /// </summary>
        public const byte GLOBAL_CONTROL_SET_STANDBY = 0x00;
        public const byte GLOBAL_CONTROL_OUT_ENABLED = 0x04;
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = 0x01;

        public const ushort CHN_VOUT_UNITS_EXP = 1000;
        public const ushort CHN_VINT_UNITS_EXP = 1000;
        public const ushort CHN_IOUT_UNITS_EXP = 100;

        /// <summary>
        /// One row of the command table, holding the code sent on the wire and the payload size in
        /// 16-bit words. The builders multiply that size by 2 to size their data arrays. bBitRW and
        /// bChannel are 0xFF in every row.
        /// </summary>
        public struct sCommand
        {
            public sCommand(byte _bCmd_id, byte _bCmd_code, byte _bLengthInWords, byte _bBitRW, ushort _bChannel)
            {
                bCmd_code = _bCmd_code;
                bLengthInWords = _bLengthInWords;
                bBitRW = _bBitRW;
                bChannel = _bChannel;
                bCmd_id = _bCmd_id;
            }
            public byte bCmd_id;
            public byte bCmd_code;
            public byte bLengthInWords;
            public byte bBitRW;
            public ushort bChannel;
        }

        /// <summary>
        /// Rows are looked up by (int)eCmdID, so their order must match the enum. BLD_REPLY_STATUS
        /// and BLD_REPLY_PACKET share code 0xF1 with different lengths.
        /// </summary>
        public static sCommand[] saCmds = new sCommand[]{
            new sCommand((byte)eCmdID.CMDID_SET_VOUT,CMD_CODE_SET_VOUT ,2,0xFF,0xFF),
            new sCommand((byte)eCmdID.CMDID_GET_VOUT,CMD_CODE_GET_VOUT ,2,0xFF,0xFF),
            new sCommand((byte)eCmdID.CMDID_GET_CHANNEL_VAL,CMD_CODE_GET_CHANNEL_VAL ,3,0xFF,0xFF),
            new sCommand((byte)eCmdID.CMDID_SEND_CHANNEL_VAL,CMD_CODE_SEND_CHANNEL_VAL ,3,0xFF,0xFF),
            new sCommand((byte)eCmdID.CMDID_BLD_WRITE,CMD_CODE_BLD_WRITE ,3,0xFF,0xFF),
            new sCommand((byte)eCmdID.CMDID_BLD_REPLY_STATUS,CMD_CODE_BLD_REPLY ,4,0xFF,0xFF),
            new sCommand((byte)eCmdID.CMDID_BLD_REPLY_PACKET,CMD_CODE_BLD_REPLY ,3,0xFF,0xFF),
            new sCommand((byte)eCmdID.CMDID_GET_STATUS_WORD,CMD_CODE_GET_STATUS_WORD ,2,0xFF,0xFF),
            new sCommand((byte)eCmdID.CMDID_SEND_STATUS_WORD,CMD_CODE_SEND_STATUS_WORD ,0x06,0xFF,0xFF),
            new sCommand((byte)eCmdID.CMDID_GET_CALIBRATION_DATA,CMD_CODE_GET_CALIBRATION_DATA ,3,0xFF,0xFF),
            new sCommand((byte)eCmdID.CMDID_SEND_CALIBRATION_DATA,CMD_CODE_SEND_CALIBRATION_DATA ,3,0xFF,0xFF),
            new sCommand((byte)eCmdID.CMDID_GET_EEPROM_DATA_CUSTOMER,CMD_CODE_GET_EEPROM_DATA_CUSTOMER ,2,0xFF,0xFF),
            new sCommand((byte)eCmdID.CMDID_SEND_EEPROM_DATA_CUSTOMER,CMD_CODE_SEND_EEPROM_DATA_CUSTOMER ,0x06,0xFF,0xFF),
            new sCommand((byte)eCmdID.CMDID_GET_EEPROM_DATA_INTERNAL,CMD_CODE_GET_EEPROM_DATA_INTERNAL ,2,0xFF,0xFF),
            new sCommand((byte)eCmdID.CMDID_SEND_EEPROM_DATA_INTERNAL,CMD_CODE_SEND_EEPROM_DATA_INTERNAL ,0X06,0xFF,0xFF)
        };
        /// <summary>
        /// CMDID_TOTAL_CMD_COUNT equals the number of rows in saCmds, which is 15.
        /// </summary>
        public enum eCmdID : int
        {
            CMDID_SET_VOUT = 0,
            CMDID_GET_VOUT,
            CMDID_GET_CHANNEL_VAL,
            CMDID_SEND_CHANNEL_VAL,
            CMDID_BLD_WRITE,
            CMDID_BLD_REPLY_STATUS,
            CMDID_BLD_REPLY_PACKET,
            CMDID_GET_STATUS_WORD,
            CMDID_SEND_STATUS_WORD,
            CMDID_GET_CALIBRATION_DATA,
            CMDID_SEND_CALIBRATION_DATA,
            CMDID_GET_EEPROM_DATA_CUSTOMER,
            CMDID_SEND_EEPROM_DATA_CUSTOMER,
            CMDID_GET_EEPROM_DATA_INTERNAL,
            CMDID_SEND_EEPROM_DATA_INTERNAL,
            CMDID_TOTAL_CMD_COUNT
        };
        public enum eChannelID : int
        {
            CHNID_RSVD0 = 0,//0
            CHNID_VOUT, //1
            CHNID_IOUT, //2
            CHNID_POUT, //3
            CHNID_VREF, //4
            CHNID_VIN_L1, //5
            CHNID_VIN_L2, //6
            CHNID_VIN_L3, //7
            CHNID_FREQ_L1, //8
            CHNID_FREQ_L2, //9
            CHNID_FREQ_L3, //A
            CHNID_VINT, //B
            CHNID_RSVD_0x0C, //C
            CHNID_RSVD_0x0D, //D
            CHNID_RSVD_0x0E, //E
            CHNID_RSVD_0x0F, //F
            CHNID_ERROR_INDICATOR1, //10     
            CHNID_ERROR_INDICATOR2, //11
            CHNID_WARNING_INDICATOR, // 12
            CHNID_PSU_ADDRESS_ASSIGNMENT, // 13
            CHNID_PSU_ADDRESS_RESET, //14
            CHNID_FW_REV, // 15
            CHNID_PSU_CONTROL, //16
            CHNID_RSVD_0x17, //17
            CHNID_RSVD_0x18, //18
            CHNID_RSVD_0x19, //19
            CHNID_RSVD_0x1A, //1A
            CHNID_RSVD_0x1B, //1B
            CHNID_RSVD_0x1C, //1C
            CHNID_RSVD_0x1D, //1D
            CHNID_RSVD_0x1E, //1E
            CHNID_RSVD_TEST, //1F
            CHNID_TEMP_SENSOR0_AMBIENT,
            CHNID_TEMP_SENSOR1_PRIMARY,
            CHNID_TEMP_SENSOR2_SECONDARY,
        };

        /// <summary>
        /// Values are bit positions, not masks, so the mask for an entry is 1 &lt;&lt; value.
        /// </summary>
        public enum ePSControlWord : int
        {	//Writeable ; Bit #
            PSCTRL_STANDBY = 0,
            PSCTRL_INHIBIT,
            PSCTRL_2PHASE_OP,
            PSCTRL_3PHASE_OP,
            PSCTRL_OVP_EN,
            PSCTRL_NA5,
            PSCTRL_NA6,
            PSCTRL_NA7,
            PSCTRL_NA8,
            PSCTRL_NA9,
            PSCTRL_NA10,
            PSCTRL_NA11,
            PSCTRL_NA12,
            PSCTRL_NA13,
            PSCTRL_NA14,
            PSCTRL_SAVE,
        }

        public enum ePSStatusWord : int
        {	//Readonly ; Bit #
            PSSTS_ERROR = 0,
            PSSTS_WARNING,
            PSSTS_ENABLE,
            PSSTS_INHIBIT_HW,
            PSSTS_PRESENT,
            PSSTS_INHIBIT_SW,
            PSSTS_STANDBY,
            PSSTS_2PHASE,
            PSSTS_NA8,
            PSSTS_NA9,
            PSSTS_NA10,
            PSSTS_NA11,
            PSSTS_NA12,
            PSSTS_NA13,
            PSSTS_NA14,
            PSSTS_STATUSID,
        }

        /// <summary>
        /// CALIBID_COUNT comes out as 17, while CALIBID_WRITE_TO_EEPROM stands apart at 0xFF.
        /// </summary>
        public enum eCalibConstID : int
        {
            CALIBID_GAIN_L1 = 0,
            CALIBID_GAIN_L2,
            CALIBID_GAIN_L3,
            CALIBID_PRIM_CURR_LIMIT,
            CALIBID_GAIN_VOUT_SET_1,
            CALIBID_OFFSET_VOUT_SET_1,
            CALIBID_GAIN_VINT,
            CALIBID_OFFSET_VINT,
            CALIBID_GAIN_VOUT,
            CALIBID_OFFSET_VOUT,
            CALIBID_GAIN_IOUT,
            CALIBID_OFFSET_IOUT,
            CALIBID_IOUT_PWM,
            CALIBID_VOUT_PWM,
            CALIBID_GAIN_VOUT_SET_2,
            CALIBID_OFFSET_VOUT_SET_2,
            CALIBID_CRC,
            CALIBID_COUNT,
            CALIBID_WRITE_TO_EEPROM = 0xFF,
        }



        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // The data is copied, so the caller may reuse its array. Head equal to tail means
            // empty; a full queue (39 pending) refuses the message.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                return false;
            // The slot is filled before the head moves. The write thread sends whenever head
            // differs from tail, so this order keeps it from reading a half-filled entry.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            }
            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;

            // Example: head 39 becomes 40 here and wraps to 0.
            bTxMessageBufHead++;
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
                bTxMessageBufHead = 0;
            return true;
        }

        //Test Code for 2nd COM port
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            // Uses the same ring logic as SendMessage, for the second-port queue drained by the
            // same write loop.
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
        /// Drops every pending TX message by moving the tail up to the head. Because this runs
        /// under the lock, the write thread cannot undo it, since it advances the tail only if it
        /// still points at the slot just sent.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        //add a 'length' field and compute 16bit CRC for CRC entry
        public static byte[] CreateCompleteTxMessage(sCommand sCmd, byte[] bTxdata)
        {
            // The frame is the command code, the payload length in words, the payload, then two
            // CRC bytes. For SET_VOUT, the 4-byte payload gives an 8-byte frame with length byte
            // 2.
            byte[] baRetTxMessage = new byte[bTxdata.Length + 2 + 2];
            ushort uiCRC16 = 0;

            baRetTxMessage[0] = sCmd.bCmd_code;                     //CMD_CODE
            // Integer division leaves an odd trailing byte out of the count, which is why the
            // builders pad their payloads to whole words.
            baRetTxMessage[1] = (byte)(bTxdata.Length / 2);         //LENGTH
            for (int i = 0; i < bTxdata.Length; i++)
            {
                baRetTxMessage[2 + i] = bTxdata[i];                 //Cmd DATA
            }

            // When bLittleEndian is set, each byte pair of header and payload is swapped, so the
            // command code and length byte also trade places. For a 4-byte payload, pairs 0-1, 2-3
            // and 4-5 swap, and an odd last byte stays put.
            if (Protocol_TCP3500.bLittleEndian)
            {
                //Convert to BIG ENDIAN format
                for (int i = 0; i < ((bTxdata.Length + 2) / 2); i++)
                {
                    byte temp = baRetTxMessage[i * 2];
                    baRetTxMessage[2 * i] = baRetTxMessage[2 * i + 1];
                    baRetTxMessage[2 * i + 1] = temp;
                }
            }

            // The CRC covers the header and payload, that is payload length plus 2 bytes, after
            // any swap. The length is cast to byte, so it wraps for payloads over 253 bytes.
            uiCRC16 = Protocol_TCP3500.CRC16(baRetTxMessage, (byte)(bTxdata.Length + 2));
            // Little-endian puts the low CRC byte first; big-endian puts the high byte first.
            if (Protocol_TCP3500.bLittleEndian) //Little Endian
            {   //CRC-Lo first !!
                baRetTxMessage[baRetTxMessage.Length - 2] = (byte)(uiCRC16 & 0xFF);     //CRC Lo
                baRetTxMessage[baRetTxMessage.Length - 1] = (byte)(uiCRC16 >> 8);       //CRC Hi
            }
            else //Big Endian
            {
                baRetTxMessage[baRetTxMessage.Length - 1] = (byte)(uiCRC16 & 0xFF);     //CRC Lo
                baRetTxMessage[baRetTxMessage.Length - 2] = (byte)(uiCRC16 >> 8);       //CRC Hi
            }
            return baRetTxMessage;
        }

        public static ushort CalcCRC(byte[] data, byte data_len)
        {
            return 0;
        }

        public static void AddMessageTxBuff()
        {
        }

        #region DeviceMsgHandlers

        //SET command recognized by all devices on bus
        public static void TxMsg_SetOutputVoltage(ushort uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM)
        {
            // The payload is two words, the control word then the voltage, each written high byte
            // first.
            byte[] baTxdata = new byte[saCmds[(int)eCmdID.CMDID_SET_VOUT].bLengthInWords * 2];
            byte[] baTxMessageData = new byte[0];
            ushort uiWord;

            // Example: bOutEnabled true and bClearErrors true give 0x04 | 0x01 = 0x05, sent as
            // bytes 0x00 and 0x05.
            if (bOutEnabled)
            {
                uiWord = GLOBAL_CONTROL_OUT_ENABLED;
            }
            else
            {
                uiWord = GLOBAL_CONTROL_SET_STANDBY;
            }

            if (bClearErrors)
            {
                uiWord |= GLOBAL_CONTROL_CLEAR_ERRORS;
            }
                

            baTxdata[0] = (byte)(uiWord >> 8);         //Global control 0x04=Out enabled, 0x00=Out disabled 
            baTxdata[1] = (byte)(uiWord & 0xFF);
            baTxdata[2] = (byte)(uiVoltage >> 8);    //Set Voltage 
            baTxdata[3] = (byte)(uiVoltage & 0xFF);

            // The frame is queued without waiting for a reply, so no timeout is armed. The bool
            // returned by SendMessage is ignored.
            baTxMessageData = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_SET_VOUT], baTxdata);
            if (!bSendOver2ndCOM)
            {
                SendMessage(baTxMessageData, false);
            }
            else
            {
                SendMessage2ndCOM(baTxMessageData, false);
            }
        }

        /// <summary>
        /// Queues a two-word request to one address and always returns null. Any reply arrives
        /// later through the read thread.
        /// </summary>
        public static ushort[] TxMsg_GetStatusWord(byte bReceiverAddress, ushort uiData)
        {
            byte[] baTxdata = new byte[saCmds[(int)eCmdID.CMDID_GET_STATUS_WORD].bLengthInWords * 2];
            byte[] baTxMessageData = new byte[0];

            // 0xFFFF selects the form with bit 7 of the address byte clear and a zero data word.
            // Any other value sets bit 7 and is sent high byte first.
            if (uiData != 0xFFFF)
            {
                baTxdata[0] = (byte)((bReceiverAddress & 0x7F) | 0x80);
                baTxdata[1] = 0x00;                 //Reserved
                baTxdata[2] = (byte)(uiData >> 8);
                baTxdata[3] = (byte)(uiData & 0xFF);

            }
            else
            {
                baTxdata[0] = (byte)(bReceiverAddress & 0x7F);
                baTxdata[1] = 0x00;                 //Reserved
                baTxdata[2] = 0;
                baTxdata[3] = 0;
            }

            baTxMessageData = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_GET_STATUS_WORD], baTxdata);
            SendMessage(baTxMessageData, true);
            return null;
        }

        //WRITE command recognized by all devices on bus

        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // The payload is the 6-byte header (address, reserved, boot control, packet number)
            // plus the packet, padded by one byte when the packet length is odd. Example: a 5-byte
            // packet gives 6 + 5 + 1 = 12 bytes, so the frame's length byte reads 6 words.
            byte[] baTxdata = new byte[saCmds[(int)eCmdID.CMDID_BLD_WRITE].bLengthInWords * 2 + (baPacketData.Length) + (baPacketData.Length % 2)];    //+2 packet word requires alignment! pad to an 2bytes if required
            byte[] baTxMessageData = new byte[0];
            // The new array is already zeroed, so this only restates that the pad byte is zero.
            baTxdata[baTxdata.Length-1] = 0x00;//Reserved set is at a word plus 1 byte!

            baTxdata[0] = (byte)((bReceiverAddress & 0x7F)| 0x80);
            baTxdata[1] = 0x00; //Reserved
            baTxdata[2] = (byte)(uiBootControl >> 8);
            baTxdata[3] = (byte)(uiBootControl & 0xFF);
            baTxdata[4] = (byte)(uiPacketNumber >> 8);
            baTxdata[5] = (byte)(uiPacketNumber & 0xFF);

            // Packet bytes start at offset 6, right after the three header words.
            for (int i = 0; i < baPacketData.Length; i++)
            {
                baTxdata[(i + ((saCmds[(int)eCmdID.CMDID_BLD_WRITE].bLengthInWords * 2)))] = baPacketData[i];
            }
            baTxMessageData = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_BLD_WRITE], baTxdata);
            SendMessage(baTxMessageData, bWaitReply);
            return true;
        }

        //GET_CHN command sent to any unit on bus based on address

        public static ushort[] TxMsg_GetChnannelVal(byte bReceiverAddress, byte bChannelID,ushort uiData, byte uiRW)
        {
            byte[] baTxdata = new byte[saCmds[(int)eCmdID.CMDID_GET_CHANNEL_VAL].bLengthInWords * 2];
            byte[] baTxMessageData = new byte[0];
            //Get VOut  : [ADDRESS+RW][CHANNEL ID][RESERVED     ] +[CMD_DATA]+[CMD_DATA_LENGTH]+[CRC] TOTAL 8byte
            //Set Vout  : [ADDRESS+RW][CHANNEL ID][RESERVED(2B)                                ] TOTAL 4byte
            baTxdata[0] = (byte)(bReceiverAddress |uiRW);          //WRITE Destination Address
            baTxdata[1] = bChannelID;       //Channel ID
            baTxdata[2] = (byte)(uiData >> 8);     //Reserved, or set to desired value
            baTxdata[3] = (byte)(uiData & 0xFF);   //Reserved, or set to desired value
            baTxdata[4] = 0x00;                      //Reserved 2byte field (word aligned to CRC)
            baTxdata[5] = 0x00;

            baTxMessageData = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_GET_CHANNEL_VAL], baTxdata);
            SendMessage(baTxMessageData, true);
            return null;
        }

        /// <summary>
        /// The payload is two header words plus baEepromData, copied from offset 4. A non-empty
        /// array sets bit 7 of the address byte; an empty one sends only the header with bit 7
        /// clear. bCustomerOnly picks code 0xE6 or 0xE8, and both rows are two words long.
        /// </summary>
        public static ushort[] TxMsg_GetEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            byte[] baTxdata;
            if (bCustomerOnly)
            {
                baTxdata = new byte[saCmds[(int)eCmdID.CMDID_GET_EEPROM_DATA_CUSTOMER].bLengthInWords * 2 + baEepromData.Length];
            }
            else
            {
                baTxdata = new byte[saCmds[(int)eCmdID.CMDID_GET_EEPROM_DATA_INTERNAL].bLengthInWords * 2 + baEepromData.Length];
            }
            byte[] baTxMessageData = new byte[0];

            if (baEepromData.Length != 0)
            {
                baTxdata[0] = (byte)((bReceiverAddress & 0x7F) | 0x80);
                baTxdata[1] = bDataPointer;
                baTxdata[2] = (byte)(uiLength >> 8);
                baTxdata[3] = (byte)(uiLength & 0xFF);

                // The data is not padded, so an odd length leaves its last byte outside the word
                // count in byte 1.
                for (int i = 0; i < baEepromData.Length; i++)
                {
                    baTxdata[(0x02*2)+i] = baEepromData[i];
                }
            }
            else
            {
                baTxdata[0] = (byte)(bReceiverAddress & 0x7F);
                baTxdata[1] = bDataPointer;
                baTxdata[2] = (byte)(uiLength >> 8);
                baTxdata[3] = (byte)(uiLength & 0xFF);
            }

            if (bCustomerOnly)
            {
                baTxMessageData = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_GET_EEPROM_DATA_CUSTOMER], baTxdata);
            }
            else
            {
                baTxMessageData = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_GET_EEPROM_DATA_INTERNAL], baTxdata);
            }
            
            SendMessage(baTxMessageData, true);
            return null;
        }

        /// <summary>
        /// Three words are allocated but only the first two are filled, so bytes 4 and 5 stay zero.
        /// The address is masked to 7 bits before bWrite is ORed in.
        /// </summary>
        public static ushort[] TxMsg_GetCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData, byte bWrite) 
        {
            byte[] baTxdata = new byte[saCmds[(int)eCmdID.CMDID_GET_CALIBRATION_DATA].bLengthInWords * 2];
            byte[] baTxMessageData = new byte[0];


            baTxdata[0] = (byte)((bReceiverAddress & 0x7F) | bWrite);          //WRITE Destination Address
            baTxdata[1] = bCalibPointer;       //Calibration pointer
            baTxdata[2] = (byte)(uiData >> 8);     //Reserved, or set to desired value
            baTxdata[3] = (byte)(uiData & 0xFF);   //Reserved, or set to desired value

            baTxMessageData = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_GET_CALIBRATION_DATA], baTxdata);
            SendMessage(baTxMessageData, true);
            return null;
        }
        #endregion
        #endregion

        #region RX Routines

        /// <summary>
        /// Reads the status from bytes 0-1, high byte first. The return array is 6*2-3 = 9 bytes
        /// and receives 8 bytes copied from offset 4, so its last byte stays zero. The input needs
        /// at least 12 bytes or Array.Copy throws.
        /// </summary>
        public static byte[] RxMsg_SendStatusWord(byte[] baRxMsgData, out ushort uiStatus)
        {
            byte[] baRetData = new byte[saCmds[(int)eCmdID.CMDID_SEND_STATUS_WORD].bLengthInWords * 2 - 3];//4 bytes used for header and CRC, only copy payload
            
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            Array.Copy(baRxMsgData, 4, baRetData, 0, (saCmds[(int)eCmdID.CMDID_SEND_STATUS_WORD].bLengthInWords * 2 - 3) - 1);
            return (baRetData);
        }

        /// <summary>
        /// Decodes status from bytes 0-1, the channel ID from byte 3 and the value from bytes 4-5,
        /// all high byte first. For example, bytes 4-5 of 0x01 and 0xF4 return 500, and the input
        /// needs at least 6 bytes.
        /// </summary>
        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out ushort uiStatus, out byte bChannel)
        {
            byte[] baRetData = new byte[saCmds[(int)eCmdID.CMDID_SEND_CHANNEL_VAL].bLengthInWords * 2 - 3];//4 bytes used for header and CRC, only copy payload
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bChannel = baRxMsgData[3];
            return ((ushort)((baRxMsgData[4] << 8) + baRxMsgData[5]));
        }

        /// <summary>
        /// Returns everything from offset 6 onward, so a 20-byte input yields 14 bytes. An input
        /// shorter than 6 bytes gives a negative array size, which throws.
        /// </summary>
        public static byte[] RxMsg_SendEepromData(byte[] baRxMsgData, out ushort uiStatus, out byte bEepromAddress)
        {
            byte[] baRetData = new byte[(baRxMsgData.Length - 3 - 1 - 2)];//4 bytes used for header, and CRC, 1byte alignment, word)
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bEepromAddress = baRxMsgData[3];

            Array.Copy(baRxMsgData, 6, baRetData, 0, baRetData.Length);
            return (baRetData);
        }

        /// <summary>
        /// Uses the same layout as RxMsg_SendChannelValue, reading byte 3 as the calibration
        /// pointer.
        /// </summary>
        public static ushort RxMsg_SendCalibrationData(byte[] baRxMsgData, out ushort uiStatus, out byte bCalibrPointer)
        {
            byte[] baRetData = new byte[saCmds[(int)eCmdID.CMDID_SEND_CHANNEL_VAL].bLengthInWords * 2 - 3];//4 bytes used for header and CRC, only copy payload

            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bCalibrPointer = baRxMsgData[3];
            return ((ushort)((baRxMsgData[4] << 8) + baRxMsgData[5]));
        }



        #endregion

        /// <summary>
        /// Arming converts the milliseconds into ticks of the timer interval. With the 100 ms
        /// interval from SendTxData, 500 gives 5 ticks, and the timeout fires on the sixth tick,
        /// about 600 ms after arming. Interval.Milliseconds is only the millisecond component, so
        /// the interval must be nonzero and under one second.
        /// </summary>
        private static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable)
            {   // Need to time out
                 
                uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                // start sequence
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else 
            {   // Clear
                // Clearing acts only on a running timer, so a timeout that already fired keeps
                // bMsgReplyTimeOuted set.
                if ((enable == false) && (tmrMsgReplyTimeOut.IsEnabled == true))
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;
                }
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread. Rearming through MsgReplyTimeout resets the count, so
        /// each frame that expects a reply restarts the full wait.
        /// </summary>
        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {
            uiMsgReplyTimeOutTickCnt++;
            // Once the limit is passed the wait is abandoned: the timer stops, the flags are
            // updated, and COMport.InitFifo is called.
            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
                bRxEnable = false;
                COMport.InitFifo();
                
            }
        }

        private static void tmrSerial_Tick(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Write thread body. Timer setup is marshalled to the winMain dispatcher through
        /// synchronous Invoke calls, so winMain must be set and its dispatcher pumping, or the
        /// thread fails or blocks here.
        /// </summary>
        public static void SendTxData()
        {
            winMain.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
            delegate ()
               {
                   // Removing the handler before adding it keeps a single subscription when the
                   // write thread is started again.
                   tmrMsgReplyTimeOut.Tick -= tmrMsgReplyTimeOut_Tick;
                   tmrMsgReplyTimeOut.Tick += tmrMsgReplyTimeOut_Tick;
               }));
            
            winMain.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
            delegate ()
               {
                   tmrMsgReplyTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
               }));
            
            winMain.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
            delegate ()
               {
                   // Starting and then disabling leaves the timer configured but stopped until
                   // MsgReplyTimeout arms it.
                   tmrMsgReplyTimeOut.Start();
               }));
            
            winMain.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
            delegate ()
               {
                   tmrMsgReplyTimeOut.IsEnabled = false;
               }));
            
            bRxEnable = false;
        // Each pass sends at most one frame per queue and sleeps 10 ms in all, so each port sends
        // at best about one frame every 10 ms.
        while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
        {
            // The tail is read once, so the send, the log and the advance all use the same slot
            // even if ResetTxBuffer moves the tail meanwhile.
            byte bSentTail = bTxMessageBufTail;
            if (bTxMessageBufHead != bSentTail)
            {
                // After the write, the frame is logged as outgoing through DevList[0], with byte 2
                // masked to 7 bits passed as the address.
                COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                ((Utility)DeviceManager.DevList[0]).AddMessage(
                      false,
                      (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 0x7F ),
                      saTxMessageBuf[bSentTail].baTxMessage);
                // Only frames queued with bWaitReply arm the 500 ms reply timeout. The loop then
                // goes on to the next frame without waiting for the reply.
                if (saTxMessageBuf[bSentTail].bWaitReply)
                {
                    bRxEnable = true;
                    MsgReplyTimeout(true, 500);
                }
                lock (oTxTailLock)
                {
                    // If ResetTxBuffer moved the tail during the send, the tail stays where the
                    // reset put it.
                    if (bTxMessageBufTail == bSentTail)
                    {
                        bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                    }
                }
            }
        //Test Code for 2nd port
            if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
            {
                // The second-port queue has no lock and no logging, and its tail advances right
                // after the write.
                COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);
                bTxMessageBufTail2ndCOM++;
                if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                {
                    bTxMessageBufTail2ndCOM = 0;
                }
            }
                        Thread.Sleep(8);
                    Thread.Sleep(2);
                }
        }

        /// <summary>
        /// Read thread body. Each FIFO word yields two bytes, and the broadcast byte goes to the
        /// frame parser before the master byte. Every parser call that reports a finished frame
        /// stores that frame and dispatches it at once.
        /// </summary>
        public static void ReadRxData()
        {
            byte bMXMasterByte = 0;
            byte bMXBroadcastByte = 0;
            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                while (COMport.GetFifoWord(out bMXMasterByte, out bMXBroadcastByte))
                {
                    Protocol_TCP3500.RxMessage rxMessage;

                    if (Protocol_TCP3500.RxedMessageFrame(bMXBroadcastByte, out rxMessage))
                    {
                        // Any finished frame counts as the reply: receiving is cleared and the
                        // timeout cancelled, whatever frame it is.
                        bRxEnable = false;
                        MsgReplyTimeout(false, 500);
                        // Each stored frame is followed by one SortRxedMessagesByAddress call on
                        // this same thread, which consumes one entry, so the ring normally holds
                        // at most one frame.
                        RxMessageBuf[bRxMessageBufHead] = rxMessage;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                        {
                            bRxMessageBufHead = 0;
                        }
                        SortRxedMessagesByAddress();
                    }
                    if (Protocol_TCP3500.RxedMessageFrame(bMXMasterByte, out rxMessage))
                    {
                        bRxEnable = false;
                        MsgReplyTimeout(false, 500);
                        RxMessageBuf[bRxMessageBufHead] = rxMessage;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                        {
                            bRxMessageBufHead = 0;
                        }
                        SortRxedMessagesByAddress();
                    }
                }
                // The 1 ms sleep runs only once the FIFO has no more words.
                Thread.Sleep(1);
            }
        }



        /// <summary>
        /// Takes the frame at the tail, maps its command code to a device event, and hands it out.
        /// A code outside the switch leaves action 0 and a null payload, but the frame is still
        /// delivered and logged.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte bRxedAction = 0;
            byte[] baDataPayload = default;

            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                switch (RxMessageBuf[bRxMessageBufTail].bCmd_code)
                {
                    case CMD_CODE_SEND_STATUS_WORD: //0xE1
                        baDataPayload = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bRxedAction = (byte)Device_TCP3500.eRxMsgEvents.eEvtSendStatusWord;                        
                        break;

                    case CMD_CODE_SEND_CHANNEL_VAL: //0x84:
                        baDataPayload = (byte[])RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bRxedAction = (byte)Device_TCP3500.eRxMsgEvents.eEvtSendChannelVal;
                        break;

                    case CMD_CODE_BLD_REPLY: //0xF1              
                        baDataPayload = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bRxedAction = (byte)Device_TCP3500.eRxMsgEvents.eEvtBldReply;
                        break;

                    // Internal and customer EEPROM replies raise the same event.
                    case CMD_CODE_SEND_EEPROM_DATA_INTERNAL:
                        baDataPayload = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bRxedAction = (byte)Device_TCP3500.eRxMsgEvents.eEvtSendEepromData;
                        break;

                    case CMD_CODE_SEND_EEPROM_DATA_CUSTOMER:
                        baDataPayload = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bRxedAction = (byte)Device_TCP3500.eRxMsgEvents.eEvtSendEepromData;
                        break;

                    case CMD_CODE_SEND_CALIBRATION_DATA:
                        baDataPayload = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bRxedAction = (byte)Device_TCP3500.eRxMsgEvents.eEvtSendCalibrationData;
                        break;
                }

                // Index 0 is the Utility logger, so devices start at 1, and every later entry is
                // cast to Device_TCP3500. A device with broadcast enabled receives every frame;
                // the others receive only frames whose address matches bDevAddr.
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    if (((Device_TCP3500)DeviceManager.DevList[i]).bBroadCastEnabled)
                    {
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bReceiverAddress,
                                                bRxedAction,
                                                baDataPayload);
                    }
                    else if (RxMessageBuf[bRxMessageBufTail].bReceiverAddress == DeviceManager.DevList[i].bDevAddr)
                    {
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bReceiverAddress,
                                                bRxedAction,
                                                baDataPayload);
                    }
                }
                ((Utility)DeviceManager.DevList[0]).AddMessage(true,
                           RxMessageBuf[bRxMessageBufTail].bReceiverAddress, baDataPayload);

                // The tail advances only after the devices and the log have been given the
                // payload, wrapping from 39 to 0.
                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                {
                    bRxMessageBufTail = 0;
                }
            }
        }
    }

}
