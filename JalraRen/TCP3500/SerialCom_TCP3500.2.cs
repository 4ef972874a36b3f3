/*
 * Drives request and reply traffic to TCP3500 devices over two serial ports. TxMsg_ methods pack a
 * command's payload, CreateCompleteTxMessage wraps it with the command code, a word count and a
 * CRC16, and SendMessage or SendMessage2ndCOM copies the frame into a 40-slot ring. A write thread
 * started by EnableSerialCom drains both rings to COMport and COMport2, and for frames that expect
 * a reply it arms a timeout driven by a DispatcherTimer on winMain's dispatcher. A read thread
 * pulls byte pairs from COMport and passes them to Protocol_TCP3500.RxedMessageFrame; each
 * completed message goes to SortRxedMessagesByAddress, which routes it to the devices in
 * DeviceManager.DevList. All state is static and shared between the UI thread and the two worker
 * threads.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Threading;


namespace JalraRen.TCP3500
{
    public static class SerialCom_TCP3500
    {
        /// <summary>
        /// Each member's value is the index of its entry in saCmds, and CMDID_TOTAL_CMD_COUNT (15)
        /// equals the number of entries, so this order and the order of saCmds must change
        /// together.
        /// </summary>
        public enum eCmdID
        {
            CMDID_SET_VOUT,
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
        }
        /// <summary>
        /// Values are implicit and count up from 0. The reserved names spell out their own values
        /// (CHNID_RSVD_0x0C is 12), so adding or removing a member shifts the value of every later
        /// one.
        /// </summary>
        public enum eChannelID
        {
            CHNID_RSVD0,
            CHNID_VOUT,
            CHNID_IOUT,
            CHNID_POUT,
            CHNID_VREF,
            CHNID_VIN_L1,
            CHNID_VIN_L2,
            CHNID_VIN_L3,
            CHNID_FREQ_L1,
            CHNID_FREQ_L2,
            CHNID_FREQ_L3,
            CHNID_VINT,
            CHNID_RSVD_0x0C,
            CHNID_RSVD_0x0D,
            CHNID_RSVD_0x0E,
            CHNID_RSVD_0x0F,
            CHNID_ERROR_INDICATOR1,
            CHNID_ERROR_INDICATOR2,
            CHNID_WARNING_INDICATOR,
            CHNID_PSU_ADDRESS_ASSIGNMENT,
            CHNID_PSU_ADDRESS_RESET,
            CHNID_FW_REV,
            CHNID_PSU_CONTROL,
            CHNID_RSVD_0x17,
            CHNID_RSVD_0x18,
            CHNID_RSVD_0x19,
            CHNID_RSVD_0x1A,
            CHNID_RSVD_0x1B,
            CHNID_RSVD_0x1C,
            CHNID_RSVD_0x1D,
            CHNID_RSVD_0x1E,
            CHNID_RSVD_TEST,
            CHNID_TEMP_SENSOR0_AMBIENT,
            CHNID_TEMP_SENSOR1_PRIMARY,
            CHNID_TEMP_SENSOR2_SECONDARY,
        }

        /// <summary>
        /// Both flags start true, so EnableSerialCom(true) refuses to start threads until
        /// EnableSerialCom(false) has cleared them. The worker loops re-check their flag on each
        /// pass and leave once it is false.
        /// </summary>
        public static Boolean _bReadThreadEnable = true;
        public static Boolean _bWriteThreadEnable = true;
        public static bool bReadThreadEnable
        {
            get { return _bReadThreadEnable; }
            set {
                _bReadThreadEnable = value;
            }
        }	 
        public static bool bWriteThreadEnable
        {
            get { return _bWriteThreadEnable; }
            set {
                _bWriteThreadEnable = value;
            }
        }

        /// <summary>
        /// The worker loops compare Thread.CurrentThread with these references. Replacing them on a
        /// restart makes any older thread leave its loop, even when its flag is true again.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;
        public static byte[] baDeviceAddressList;
        /// <summary>
        /// Ring of received messages: ReadRxData writes at the head and SortRxedMessagesByAddress
        /// consumes at the tail, both wrapping at RX_MSG_BUF_SIZE.
        /// </summary>
        public static Protocol_TCP3500.RxMessage[] RxMessageBuf = new Protocol_TCP3500.RxMessage[RX_MSG_BUF_SIZE];
        /// <summary>
        /// Ring of frames for COMport: SendMessage fills the slot at the head and SendTxData sends
        /// from the tail. Head equal to tail means empty, and one slot is always left free, so at
        /// most 39 frames can wait.
        /// </summary>
        public static Protocol_TCP3500.TxMessage[] saTxMessageBuf = new Protocol_TCP3500.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Guards the tail updates that ResetTxBuffer and the write thread make to the first ring.
        /// The head is written without it.
        /// </summary>
        private static readonly object oTxTailLock = new object();
        /// <summary>
        /// Second ring with the same rules. SendMessage2ndCOM fills it and the write thread sends
        /// it to COMport2. ResetTxBuffer does not touch it.
        /// </summary>
        public static Protocol_TCP3500.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TCP3500.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;

        public static Boolean _bLockThread = true;

        /// <summary>
        /// Set true by the write thread when it sends a frame that expects a reply. Set false when
        /// a frame is received or when the reply timeout fires.
        /// </summary>
        public static Boolean bRxEnable = false;

        /// <summary>
        /// Ticks every 100 ms once SendTxData has set it up. MsgReplyTimeout arms and disarms it,
        /// and tmrMsgReplyTimeOut_Tick counts its ticks.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer();
        public static DispatcherTimer tmrSerial = new DispatcherTimer();

        public const Boolean WAIT_REPLY = true;
        public const Boolean NO_REPLY = false;
        
        private const Boolean TMR_TIMEOUT_EN = true;
        private const Boolean TMR_TIMEOUT_DIS = false;

        /// <summary>
        /// uiMsgReplyTimeOut is the allowed number of ticks and uiMsgReplyTimeOutTickCnt the ticks
        /// seen since arming. bMsgReplyTimeOuted becomes true once the count passes the limit.
        /// </summary>
        private static Boolean bMsgReplyTimeOuted = false;
        private static ushort uiMsgReplyTimeOutTickCnt = 0;
        private static ushort uiMsgReplyTimeOut = 0;

        private static Boolean _bSerialComEnabled = false;
        private static winMainWindow _winMain;	 
        public static bool bSerialComEnabled
        {
            get { return _bSerialComEnabled; }
            set { _bSerialComEnabled = value; }
        }
        /// <summary>
        /// SendTxData sets up its timer through this window's Dispatcher, so this must be set
        /// before EnableSerialCom(true) starts the write thread.
        /// </summary>
        public static winMainWindow winMain
        {
            get { return _winMain; }
            set { _winMain = value; }
        }

        /// <summary>
        /// Starting creates fresh read and write threads only when both enable flags are false. It
        /// sets each flag true before the matching Start, so the loops do not exit on their first
        /// check, and then returns true. If either flag is still set, it returns false and starts
        /// nothing. Stopping only clears the flags; each thread ends after its current pass, so the
        /// call returns before the threads have exited.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            if (bEnable)
            {
                if (!(bReadThreadEnable ||
                      bWriteThreadEnable))
                {
                    readThread = new Thread(ReadRxData);
                    writeThread = new Thread(SendTxData);
                    bReadThreadEnable = true;
                    // A thread built by new Thread is in the Unstarted state, so this test passes
                    // and Start is always reached here.
                    if (readThread.ThreadState != ThreadState.Stopped)
                    {
                        readThread.Start();
                    }
                    bWriteThreadEnable = true;
                    if (writeThread.ThreadState != ThreadState.Stopped)
                    {
                        writeThread.Start();
                    }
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

        /// <summary>
        /// Describes one command: its code byte and bLengthInWords, the number of 16-bit words in
        /// its fixed payload, which the builders double to size their byte buffers. bBitRW and
        /// bChannel are 0xFF in every saCmds entry.
        /// </summary>
        public struct sCommand
        {
            public byte bCmd_id;
            public byte bCmd_code;
            public byte bLengthInWords;
            public byte bBitRW;
            public ushort bChannel;

            public sCommand(byte _bCmd_id ,byte _bCmd_code, byte _bLengthInWords, byte _bBitRW, ushort _bChannel)
            {
                bCmd_code = _bCmd_code;
                bLengthInWords = _bLengthInWords;
                bBitRW = _bBitRW;
                bChannel = _bChannel;
                bCmd_id = _bCmd_id;
            }
        }

        //SERIAL COMMUNICATION COMMANDS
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
        /// Indexed by eCmdID, with bCmd_id equal to the index. Entries 5 and 6 share
        /// CMD_CODE_BLD_REPLY with lengths of 4 and 3 words. For the bootloader write and EEPROM
        /// commands the length covers only the header, and the caller's data is appended after it.
        /// </summary>
        public static sCommand[] saCmds = new sCommand[] { new sCommand(0,CMD_CODE_SET_VOUT, 0x02, 0xFF, 0xFF),
                                                    new sCommand(1, CMD_CODE_GET_VOUT, 0x02, 0xFF, 0xFF),   
                                                    new sCommand(2, CMD_CODE_GET_CHANNEL_VAL, 0x03, 0xFF, 0xFF),
                                                    new sCommand(3, CMD_CODE_SEND_CHANNEL_VAL, 0x03, 0xFF, 0xFF),
                                                    new sCommand(4, CMD_CODE_BLD_WRITE, 0x03, 0xFF, 0xFF),
                                                    new sCommand(5, CMD_CODE_BLD_REPLY, 0x04, 0xFF, 0xFF),
                                                    new sCommand(6, CMD_CODE_BLD_REPLY, 0x03, 0xFF, 0xFF),
                                                    new sCommand(7, CMD_CODE_GET_STATUS_WORD, 0x02, 0xFF, 0xFF),    
                                                    new sCommand(8, CMD_CODE_SEND_STATUS_WORD, 0x06, 0xFF, 0xFF),
                                                    new sCommand(9, CMD_CODE_GET_CALIBRATION_DATA, 0x03, 0xFF, 0xFF),        
                                                    new sCommand(10, CMD_CODE_SEND_CALIBRATION_DATA, 0x03, 0xFF, 0xFF),       
                                                    new sCommand(11, CMD_CODE_GET_EEPROM_DATA_CUSTOMER, 0x02, 0xFF, 0xFF),
                                                    new sCommand(12, CMD_CODE_SEND_EEPROM_DATA_CUSTOMER, 0x006, 0xFF, 0xFF),      
                                                    new sCommand(13, CMD_CODE_GET_EEPROM_DATA_INTERNAL, 0x02, 0xFF, 0xFF),   
                                                    new sCommand(14, CMD_CODE_SEND_EEPROM_DATA_INTERNAL, 0x006, 0xFF, 0xFF),      
                                                  };

        /// <summary>
        /// Members are numbered 0 to 15 in order, and each NA name carries its own value.
        /// </summary>
        public enum ePSControlWord {
            PSCTRL_STANDBY, 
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
            PSCTRL_SAVE
        };
        /// <summary>
        /// Also numbered 0 to 15 in declaration order, so moving a member changes its value.
        /// </summary>
        public enum ePSStatusWord {
            PSSTS_ERROR, 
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
            PSSTS_STATUSID 
        };

        //Common Global Control Bits
        public const byte GLOBAL_CONTROL_SET_STANDBY  = 0x00;
        /// <summary>
        /// TxMsg_SetOutputVoltage ORs OUT_ENABLED and CLEAR_ERRORS into its control word.
        /// SET_STANDBY is zero, so the word holds it when neither flag is requested.
        /// </summary>
        public const byte GLOBAL_CONTROL_OUT_ENABLED  = 0x04;
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = 0x01;

        public const ushort CHN_VOUT_UNITS_EXP = 1000;
        public const ushort CHN_VINT_UNITS_EXP = 1000;
        public const ushort CHN_IOUT_UNITS_EXP = 100;

        /// <summary>
        /// CALIBID_COUNT (17) counts the constants before it. CALIBID_WRITE_TO_EEPROM is set apart
        /// at 0xFF, outside that range, and still fits the one-byte pointer that
        /// TxMsg_GetCalibrationData sends.
        /// </summary>
        public enum eCalibConstID
        {
            CALIBID_GAIN_L1,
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

        /// <summary>
        /// Builds the two-word set-voltage payload: the control flags, then the voltage, each high
        /// byte first. With both flags set and uiVoltage 12000 (0x2EE0), the payload is 00 05 2E
        /// E0. The frame has no address byte and is queued without waiting for a reply.
        /// bSendOver2ndCOM selects the first or second port's ring.
        /// </summary>
        public static void TxMsg_SetOutputVoltage(ushort uiVoltage, Boolean bOutEnabled, Boolean bClearErrors, Boolean bSendOver2ndCOM)
        {
            sCommand sCmd = saCmds[(int)eCmdID.CMDID_SET_VOUT];
            byte[] baTxMsgData = new byte[sCmd.bLengthInWords * 2];
            byte[] txData = new byte[0];
            ushort uiControlProcFlags = 0x0000;
            if(bOutEnabled){
                uiControlProcFlags |= GLOBAL_CONTROL_OUT_ENABLED;
            }
            if (bClearErrors)
            {
                uiControlProcFlags |= GLOBAL_CONTROL_CLEAR_ERRORS;
            }
            baTxMsgData[0] = (byte)(uiControlProcFlags >> 8);
            baTxMsgData[1] = (byte)(uiControlProcFlags & 0xFFu);
            baTxMsgData[2] = (byte)(uiVoltage >> 8);
            baTxMsgData[3] = (byte)(uiVoltage & 0xFFu);
            txData = CreateCompleteTxMessage(sCmd, baTxMsgData);
            if (!bSendOver2ndCOM)
            {
                SendMessage(txData, NO_REPLY);
            }  
            else 
            {
                SendMessage2ndCOM(txData, NO_REPLY);
            }
        }

        /// <summary>
        /// Queues a status-word request that expects a reply. uiData 0xFFFF selects the plain form:
        /// the address with bit 7 clear and three zero bytes. Any other value sets bit 7 of the
        /// address and sends uiData high byte first. The method always returns null; the reply
        /// arrives later through ReadRxData and SortRxedMessagesByAddress.
        /// </summary>
        public static ushort[] TxMsg_GetStatusWord(byte bReceiverAddress, ushort uiData)
        {
            sCommand sCmd = saCmds[(int)eCmdID.CMDID_GET_STATUS_WORD];
            byte[] baTxMsgData = new byte[sCmd.bLengthInWords * 2];
            byte[] txData = new byte[0];
            if (uiData != 0xFFFF)
            {
                baTxMsgData[0] = (byte)(((bReceiverAddress & 0x7F) | 0x80));
                baTxMsgData[1] = 0x00;
                baTxMsgData[2] = (byte)(uiData >> 8);
                baTxMsgData[3] = (byte)(uiData & 0xFF);
            }
            else
            {
                baTxMsgData[0] = (byte)(bReceiverAddress & 0x7F);
                baTxMsgData[1] = 0x00;
                baTxMsgData[2] = 0x00;
                baTxMsgData[3] = 0x00;
            }
            txData = CreateCompleteTxMessage(sCmd, baTxMsgData);
            SendMessage(txData, WAIT_REPLY);
            return null;
        }

        /// <summary>
        /// The payload is a six-byte header followed by the packet, padded to an even length. The
        /// header holds the address with bit 7 set, a zero byte, then uiBootControl and
        /// uiPacketNumber, each high byte first. A 7-byte packet gives 6 + 7 + 1 = 14 bytes, so the
        /// frame's word count is 7. The method returns true whatever SendMessage returns.
        /// </summary>
        public static Boolean TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, Boolean bWaitReply)
        {
            sCommand sCmd = saCmds[(int)eCmdID.CMDID_BLD_WRITE];
            byte[] baTxMsgData = new byte[sCmd.bLengthInWords * 2 + baPacketData.Length + (baPacketData.Length % 2)];
            byte[] txData = new byte[0];
            // The pad byte is the last element and stays zero. For an even-length packet, the loop
            // below overwrites it with the last packet byte.
            baTxMsgData[baTxMsgData.Length - 1] = 0x00;
            baTxMsgData[0] = (byte)(((bReceiverAddress & 0x7F) | 0x80));
            baTxMsgData[1] = 0x00;
            baTxMsgData[2] = (byte)(uiBootControl >> 8);
            baTxMsgData[3] = (byte)(uiBootControl & 0xFF);
            baTxMsgData[4] = (byte)(uiPacketNumber >> 8);
            baTxMsgData[5] = (byte)(uiPacketNumber & 0xFF);
            for (int i = 0; i < baPacketData.Length; i++)
            {
                baTxMsgData[i + 6] = baPacketData[i];
            }
            txData = CreateCompleteTxMessage(sCmd, baTxMsgData);
            SendMessage(txData, bWaitReply);
            return true;
        }

        /// <summary>
        /// Builds a three-word request: the address ORed with uiRW, the channel number, uiData high
        /// byte first, and two zero bytes. Unlike the other builders, the address is not masked to
        /// 7 bits, so the caller's value and uiRW decide bit 7 together. Always returns null; the
        /// read thread handles the reply.
        /// </summary>
        public static ushort[] TxMsg_GetChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData, byte uiRW)
        {
            sCommand sCmd = saCmds[(int)eCmdID.CMDID_GET_CHANNEL_VAL];
            byte[] baTxMsgData = new byte[sCmd.bLengthInWords * 2];
            byte[] txData = new byte[0];
            baTxMsgData[0] = (byte)(bReceiverAddress | uiRW);
            baTxMsgData[1] = bChannelID;
            baTxMsgData[2] = (byte)(uiData >> 8);
            baTxMsgData[3] = (byte)(uiData & 0xFF);
            baTxMsgData[4] = 0x00;
            baTxMsgData[5] = 0x00;
            txData = CreateCompleteTxMessage(sCmd, baTxMsgData);
            SendMessage(txData, WAIT_REPLY);
            return null;
        }

        /// <summary>
        /// The length is the two-word header of the customer or internal command plus baEepromData.
        /// When data is present, the address gets bit 7 set and the data follows the header. With
        /// an empty array, bit 7 stays clear and only the pointer and uiLength are sent. uiLength
        /// is sent as given and is not derived from baEepromData. Returns null.
        /// </summary>
        public static ushort[] TxMsg_GetEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, Boolean bCustomerOnly)
        {
            byte[] baTxMsgData;
            if (bCustomerOnly)
            {
                baTxMsgData = new byte[saCmds[(int)eCmdID.CMDID_GET_EEPROM_DATA_CUSTOMER].bLengthInWords * 2 + baEepromData.Length];
            }
            else
            {
                baTxMsgData = new byte[saCmds[(int)eCmdID.CMDID_GET_EEPROM_DATA_INTERNAL].bLengthInWords * 2 + baEepromData.Length];
            }
            byte[] txData = new byte[0];
            if (baEepromData.Length != 0)
            {
                baTxMsgData[0] = (byte)(((bReceiverAddress & 0x7F) | 0x80));
                baTxMsgData[1] = bDataPointer;
                baTxMsgData[2] = (byte)(uiLength >> 8);
                baTxMsgData[3] = (byte)(uiLength & 0xFF);
                for (int i = 0; i < baEepromData.Length; i++)
                {
                    baTxMsgData[4 + i] = baEepromData[i];
                }
            }
            else
            {
                baTxMsgData[0] = (byte)(bReceiverAddress & 0x7F);
                baTxMsgData[1] = bDataPointer;
                baTxMsgData[2] = (byte)(uiLength >> 8);
                baTxMsgData[3] = (byte)(uiLength & 0xFF);
            }
            if (bCustomerOnly)
            {
                txData = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_GET_EEPROM_DATA_CUSTOMER], baTxMsgData);
            }
            else
            {
                txData = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_GET_EEPROM_DATA_INTERNAL], baTxMsgData);
            }
            SendMessage(txData, WAIT_REPLY);
            
            return null;
        }

        /// <summary>
        /// Two-word request: the address masked to 7 bits and ORed with bWrite, the one-byte
        /// calibration pointer, and uiData high byte first. It expects a reply and returns null.
        /// </summary>
        public static ushort[] TxMsg_GetCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData, byte bWrite)
        {
            sCommand sCmd = saCmds[(int)eCmdID.CMDID_GET_CALIBRATION_DATA];
            byte[] baTxMsgData = new byte[sCmd.bLengthInWords * 2];
            byte[] txData = new byte[0];
            baTxMsgData[0] = (byte)(((bReceiverAddress & 0x7F) | bWrite));
            baTxMsgData[1] = bCalibPointer;
            baTxMsgData[2] = (byte)(uiData >> 8);
            baTxMsgData[3] = (byte)(uiData & 0xFF);
            txData = CreateCompleteTxMessage(sCmd, baTxMsgData);
            SendMessage(txData, WAIT_REPLY);
            return null;
        }

        /// <summary>
        /// Reads the status from bytes 0 and 1, high byte first. It then copies 8 bytes from offset
        /// 4 into a 9-byte array (6 words * 2 - 3), whose last byte stays zero. baRxMsgData must
        /// hold at least 12 bytes, or Array.Copy throws.
        /// </summary>
        public static byte[] RxMsg_SendStatusWord(byte[] baRxMsgData, out ushort uiStatus)
        {
            sCommand sCmd = saCmds[(int)eCmdID.CMDID_SEND_STATUS_WORD];
            byte[] baTxMsgData = new byte[sCmd.bLengthInWords * 2 - 3];
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            System.Array.Copy(baRxMsgData, 4, baTxMsgData, 0, sCmd.bLengthInWords * 2 - 3 - 1);
            return baTxMsgData;
        }

        /// <summary>
        /// The status is in bytes 0 and 1, the channel in byte 3 and the value in bytes 4 and 5,
        /// each pair high byte first; byte 2 is not read. Bytes 01 00 xx 05 0B B8 give status
        /// 0x0100, channel 5 and value 3000.
        /// </summary>
        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out ushort uiStatus, out byte bChannel)
        {
            ushort uiChannelValue;
            sCommand sCmd = saCmds[(int)eCmdID.CMDID_SEND_CHANNEL_VAL];
            byte[] baTxMsgData = new byte[sCmd.bLengthInWords * 2 - 3];
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bChannel = baRxMsgData[3];
            uiChannelValue = (ushort) ((baRxMsgData[4] << 8) + baRxMsgData[5]);
            return uiChannelValue;
        }

        /// <summary>
        /// The status comes from bytes 0 and 1 and the EEPROM address from byte 3. Everything from
        /// offset 6 to the end is returned, so a 14-byte message yields 8 data bytes. With fewer
        /// than 6 bytes the array size is negative and the allocation throws.
        /// </summary>
        public static byte[] RxMsg_SendEepromData(byte[] baRxMsgData, out ushort uiStatus, out byte bEepromAddress)
        {
            byte[] data = new byte[baRxMsgData.Length - 3 - 1 - 2];
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bEepromAddress = baRxMsgData[3];
            System.Array.Copy(baRxMsgData, 6, data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// Same layout as RxMsg_SendChannelValue, with byte 3 read as the calibration pointer and
        /// bytes 4 and 5 as the value.
        /// </summary>
        public static ushort RxMsg_SendCalibrationData(byte[] baRxMsgData, out ushort uiStatus, out byte bCalibrPointer)
        {
            ushort data;
            sCommand sCmd = saCmds[(int)eCmdID.CMDID_SEND_CHANNEL_VAL];
            byte[] baTxMsgData = new byte[sCmd.bLengthInWords * 2 - 3];
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bCalibrPointer = baRxMsgData[3];
            data = (ushort)((baRxMsgData[4] << 8) + baRxMsgData[5]);
            return data;
        }

        /// <summary>
        /// Copies the frame into the next transmit slot and advances the head. The write thread
        /// sends it later, so the caller is never blocked. A full ring refuses the frame.
        /// </summary>
        public static Boolean SendMessage(byte[] baTxMessageData, Boolean bWaitReply)
        {
            // The ring is full when advancing the head would meet the tail. With head 39 and tail
            // 0, (39 + 1) % 40 is 0, so the frame is refused.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
            {
                return false;
            }
            // The bytes are copied into a new array, so the caller may reuse its buffer once this
            // returns.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            }
            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;
            // The head moves only after the slot is filled, because the write thread treats any
            // slot between tail and head as ready to send.
            bTxMessageBufHead++;
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead = 0;
            }
            return true;
        }

        /// <summary>
        /// Same ring logic as SendMessage, applied to the second port's ring. The write thread
        /// never arms the reply timeout for these frames, so bWaitReply is stored but does not
        /// affect their timing.
        /// </summary>
        public static Boolean SendMessage2ndCOM(byte[] baTxMessageData, Boolean bWaitReply)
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
        /// Drops every queued COMport frame by moving the tail to the head. A frame already being
        /// written still finishes. The compare in SendTxData keeps the write thread from moving the
        /// tail again after this reset.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        /// <summary>
        /// Frame layout: command code, payload length in 16-bit words, payload, then a two-byte
        /// CRC16. In little-endian mode, each byte pair of code, count and payload is swapped
        /// before the CRC is taken, and the CRC is stored low byte first; otherwise it is stored
        /// high byte first. Payload 00 05 2E E0 becomes 81 02 00 05 2E E0 before the CRC, or 02 81
        /// 05 00 E0 2E in little-endian mode.
        /// </summary>
        public static byte[] CreateCompleteTxMessage(sCommand sCmd, byte[] bTxdata)
        {
            byte[] txdata = new byte[bTxdata.Length + 2 + 2];

            ushort uiCrc = 0;

            txdata[0] = sCmd.bCmd_code;
            // The count is the payload length halved, rounded down for odd lengths.
            txdata[1] = (byte)(bTxdata.Length / 2);

            for (int i = 0; i < bTxdata.Length; i++)
            {
                txdata[2 + i] = bTxdata[i];
            }
           
            if (Protocol_TCP3500.bLittleEndian)
            {
                byte temp;
                for (int i = 0; i < (bTxdata.Length + 2) / 2; i++)
                {
                    temp = txdata[i * 2];
                    txdata[i * 2] = txdata[i * 2 + 1];
                    txdata[i * 2 + 1] = temp;
                }
            }

            // The CRC covers code, count and payload. The length is cast to byte, so it matches
            // the data only for payloads of up to 253 bytes.
            uiCrc = Protocol_TCP3500.CRC16(txdata, (byte)(bTxdata.Length + 2));  
            if (Protocol_TCP3500.bLittleEndian)
            {
                txdata[txdata.Length - 2] = (byte)(uiCrc & 0xFF);
                txdata[txdata.Length - 1] = (byte)(uiCrc >> 8);
            }
            else
            {
                txdata[txdata.Length - 1] = (byte)(uiCrc & 0xFF);
                txdata[txdata.Length - 2] = (byte)(uiCrc >> 8);
            }
            return txdata;
        }
        
        public static ushort CalcCRC(byte[] data, byte data_len)
        {
            return 0;
        }

        public static void AddMessageTxBuff()
        {

        }

        //##########################################################################################
        //Function		: SendTxData
        //Purpose		: Send Tx Data
        //Parameters	: void
        //Return Value	: void
        //##########################################################################################
        public static void SendTxData()
        {
            // Before the send loop, the UI dispatcher attaches the tick handler, sets a 100 ms
            // interval, and starts and then disables the reply timer. The timer therefore stays
            // idle until MsgReplyTimeout arms it. Each Invoke blocks until the dispatcher has run
            // it.
            winMain.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate()
                {
                    // The handler is removed before it is added, so after a restart it runs once per tick.
                    tmrMsgReplyTimeOut.Tick -= new EventHandler(tmrMsgReplyTimeOut_Tick);
                    tmrMsgReplyTimeOut.Tick += new EventHandler(tmrMsgReplyTimeOut_Tick);
                }));
            winMain.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                 delegate()
                                 {
                                     tmrMsgReplyTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
                                 }));
            winMain.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                 delegate()
                                 {	 
                                     tmrMsgReplyTimeOut.Start();
                                 }));
            winMain.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate() { tmrMsgReplyTimeOut.IsEnabled = false; }));
            // No reply is expected before the first frame goes out.
            bRxEnable = false;

            // Each pass sends at most one frame from each ring and then sleeps about 10 ms.
            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {
                         // The tail is read once into bSentTail so the write, the AddMessage call
                         // and the later compare all refer to the same slot, even if ResetTxBuffer
                         // moves the tail in the meantime.
                         byte bSentTail = bTxMessageBufTail;
                         if (bTxMessageBufHead != bSentTail)
                         {
                             // Byte 2 of the frame is the first payload byte, which the
                             // address-carrying builders fill with the receiver address. Bit 7 is
                             // masked off before it goes to AddMessage of the Utility at
                             // DevList[0]; false here and true in SortRxedMessagesByAddress
                             // separate sent frames from received ones.
                             COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                             ((Utility)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 0x7F), saTxMessageBuf[bSentTail].baTxMessage);
                             // A frame that expects a reply arms a 500 ms timeout (5 ticks). The
                             // loop does not hold back later frames while that reply is pending.
                             if (saTxMessageBuf[bSentTail].bWaitReply)
                             {
                                 bRxEnable = true;
                                 MsgReplyTimeout(TMR_TIMEOUT_EN, 500);
                             }
                             // The tail advances only if ResetTxBuffer has not moved it since it
                             // was read. Otherwise the reset position is kept.
                             lock (oTxTailLock)
                             {
                                 if (bTxMessageBufTail == bSentTail)
                                 {
                                     bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                                 }
                             }
                         }
                         // The second port's ring is drained without a lock, an AddMessage call or
                         // a reply timeout.
                         if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                         {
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
        /// Read thread: takes byte pairs from COMport's FIFO and feeds byData1, then byData2, to
        /// the frame parser. Each completed frame clears bRxEnable, disarms the reply timeout and
        /// is stored at the RX head. SortRxedMessagesByAddress then dispatches it at once, so here
        /// a message stays in the ring only until that call returns.
        /// </summary>
        public static void ReadRxData()
        {
            byte byData2 = 0;
            byte byData1 = 0;
            Protocol_TCP3500.RxMessage rxedMsg = new Protocol_TCP3500.RxMessage();
            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                //Always read 2 bytes
                while (COMport.GetFifoWord(out byData2, out byData1))
                {
                    if (Protocol_TCP3500.RxedMessageFrame(byData1, out rxedMsg) == true)
                    {
                        bRxEnable = false;
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);  
                        RxMessageBuf[bRxMessageBufHead] = rxedMsg;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE) bRxMessageBufHead = 0;  
                        SortRxedMessagesByAddress();
                    }
                    if (Protocol_TCP3500.RxedMessageFrame(byData2, out rxedMsg) == true)
                    {
                        bRxEnable = false;
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);
                        RxMessageBuf[bRxMessageBufHead] = rxedMsg;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE) bRxMessageBufHead = 0;
                        SortRxedMessagesByAddress();
                    }                              
                }
                // Sleeps only once the FIFO yields no more byte pairs.
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Arming converts the timeout into a tick count using the timer's interval: 500 / 100
        /// gives 5. Interval.Milliseconds is only the millisecond component of the TimeSpan, so the
        /// conversion needs an interval above zero and below one second. Disarming stops the timer
        /// only if it is running, and clears the timed-out flag.
        /// </summary>
        private static void MsgReplyTimeout(Boolean enable, ushort uiTimeOut1Ms)
        {            
                   if (enable)
                   {
                       uiMsgReplyTimeOut = (ushort)((uiTimeOut1Ms) / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                       bMsgReplyTimeOuted = false;
                       uiMsgReplyTimeOutTickCnt = 0;
                       tmrMsgReplyTimeOut.IsEnabled = true;
                   }
                   else if (!enable)
                   {
                       if (tmrMsgReplyTimeOut.IsEnabled == true)
                       {
                           tmrMsgReplyTimeOut.IsEnabled = false;
                           bMsgReplyTimeOuted = false;
                       }
                   }
        }

        /// <summary>
        /// Runs on the timer's dispatcher at every tick while armed. The count must exceed the
        /// limit, so with a limit of 5 the timeout fires on the sixth tick, about 600 ms after
        /// arming. It then disarms the timer, resets the count, clears bRxEnable and calls
        /// COMport.InitFifo.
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

        private static void tmrSerial_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Dispatches the single message at the RX tail, if there is one, and then advances the
        /// tail. The command code selects a message ID for the devices: 1 channel value, 2 status
        /// word, 4 bootloader reply, 5 either EEPROM reply, 6 calibration data. Any other code
        /// leaves ID 0 and null data.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte bMsgID = 0;
            byte[] baData = null;
            byte bTempReceiverAddress = 0;
            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                
                switch (RxMessageBuf[bRxMessageBufTail].bCmd_code)
                {
                    case CMD_CODE_SEND_STATUS_WORD:
                        baData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bMsgID = 2;
                        break;
                    case CMD_CODE_SEND_CHANNEL_VAL:
                        baData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bMsgID = 1;
                        break;
                    case CMD_CODE_BLD_REPLY:
                        baData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bMsgID = 4;
                        bTempReceiverAddress = RxMessageBuf[bRxMessageBufTail].bReceiverAddress;
                        break;
                    case CMD_CODE_SEND_EEPROM_DATA_INTERNAL:
                        baData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bMsgID = 5;
                        break;
                    case CMD_CODE_SEND_EEPROM_DATA_CUSTOMER:
                        baData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bMsgID = 5;
                        break;
                    case CMD_CODE_SEND_CALIBRATION_DATA:
                        baData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bMsgID = 6;
                        break;
                }
     
                // Index 0 holds the Utility used for AddMessage, so routing starts at 1, and every
                // later entry is cast to Device_TCP3500. A device with broadcast enabled receives
                // every message; any other device receives only messages whose receiver address
                // equals its bDevAddr.
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    if (((Device_TCP3500)DeviceManager.DevList[i]).bBroadCastEnabled)
                    {
                        DeviceManager.DevList[i].AddRxedEvent(
                                                                RxMessageBuf[bRxMessageBufTail].bReceiverAddress,
                                                                bMsgID,
                                                                baData);
                    }
                    else
                    {
                        if (RxMessageBuf[bRxMessageBufTail].bReceiverAddress == DeviceManager.DevList[i].bDevAddr)
                        {
                            DeviceManager.DevList[i].AddRxedEvent(
                                                                    RxMessageBuf[bRxMessageBufTail].bReceiverAddress,
                                                                    bMsgID,
                                                                    baData);
                        }
                    }
                }
                ((Utility)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bReceiverAddress, baData);
                // The tail moves only after every device and AddMessage have been given the
                // message.
                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE) bRxMessageBufTail = 0;
            }
        }
    }
}
