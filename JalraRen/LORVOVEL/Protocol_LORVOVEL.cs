/*
 * Defines the constants, enums and channel table of a framed serial protocol, and parses incoming
 * frames one byte at a time. RxedMessageFrame is a state machine whose state (eEvtMng) and partly
 * built frame (sRxedMessage) live in static fields, so each call continues the same frame. It
 * returns true only once a whole frame has passed the token and checksum checks. The offsets in
 * eFrameData match the indices at which the parser copies bytes into baRxMessageData, so callers
 * can read fields by those offsets. ResetRxedMessageFrame drops any partial frame, and CRC8 and
 * CRC16 are standalone checksum routines over a byte array.
 */
namespace JalraRen.LORVOVEL {
    using System;
    using System.IO.Ports;

    public static class Protocol_LORVOVEL  {
        public const byte HEADER_LENGTH = 6;
        public const byte CRC_LENGTH = 1;
        public const byte WORD_LENGTH = 2;
        public const byte CHANNEL_CTRL_LENGTH = 2;
        public const byte BOOTLOADER_CRC8_LENGTH = 1;
        /// <summary>
        /// WRITE is 0x80, which is bit 7 alone, and READ is zero.
        /// </summary>
        public const byte WRITE = 128;
        public const byte READ = 0;
        public const byte NO_RESPONSE_REQUEST = 0;
        public const byte RESPONSE_REQUEST = 1;
        /// <summary>
        /// ReceiverAddress and SenderAddress wrap the static fields _receiverAddress and
        /// _senderAddress, which start at 0x00 and 0x80. Because they are static, every caller in
        /// the process shares them.
        /// </summary>
        public static byte ReceiverAddress { get=> _receiverAddress; set => _receiverAddress = value; }
        public static byte SenderAddress { get => _senderAddress; set => _senderAddress = value; }
        public const ushort DEV_ADDRESS_RESET_KEY = 0x3355;
        public const byte GLOBAL_ADDRESS = 0xFF;
        /// <summary>
        /// A frame length counts every byte from the start byte through the checksum, so the
        /// smallest frame is HEADER_LENGTH plus CRC_LENGTH, 6 + 1 = 7. The parser uses this value
        /// to jump from the token straight to the checksum.
        /// </summary>
        public const int PACKET_LENGTH_NODATA = 0x07;
        public const ushort VOUT_MIN = 9500;
        public const ushort VOUT_MAX = 36500;
        public const ushort VOUT_SET_UNIT_MV = 10;
        public const ushort CONVERT_TO_MILIVOLT = 1000;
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
        public const byte GLOBAL_CONTROL_SET_STANDBY = 0x00;
        public const byte GLOBAL_CONTROL_OUT_ENABLED = 0x04;
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = 0x01;
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = 0x10;
        public const ushort CHN_VOUT_UNITS_EXP = 100;
        public const ushort CHN_VINT_UNITS_EXP = 100;
        public const ushort CHN_IOUT_UNITS_EXP = 100;
        /// <summary>
        /// Each value is the row of that channel in saChannels and equals that row's bChannel_id.
        /// CHNID_COUNT comes out as 28, the number of rows in the table.
        /// </summary>
        public enum eChannelID {
            CHNID_VOUT,
            CHNID_IOUT,
            CHNID_POUT,
            CHNID_VOUTSET,
            CHNID_VIN_L1,
            CHNID_VIN_L2,
            CHNID_VIN_L3,
            CHNID_FREQ_L1,
            CHNID_FREQ_L2,
            CHNID_FREQ_L3,
            CHNID_VINT,
            CHNID_ERROR_INDICATOR1,
            CHNID_ERROR_INDICATOR2,
            CHNID_WARNING_INDICATOR,
            CHNID_PSU_ADDRESS_ASSIGNMENT,
            CHNID_PSU_ADDRESS_RESET,
            CHNID_FW_REV,
            CHNID_PSU_CONTROL,
            CHNID_PSU_CONTROL1,
            CHNID_PSU_STATUS,
            CHNID_TEMPSENSOR0_AMBIENT,
            CHNID_TEMPSENSOR2_SEC,
            CHNID_RW_EEPROM_CUSTOM,
            CHNID_RW_EEPROM_STATIC,
            CHNID_DEBUG_STATUS_WORDS,
            CHNID_CALIBRATION_DATA,
            CHNID_BOOTLOAD_MODE,
            CHNID_GPIO_STAT_MODE,
            // This should always be at the end.
            CHNID_COUNT,
        };

        /// <summary>
        /// Both word enums have 16 members valued 0 to 15, so each value fits a bit position of a
        /// two-byte word (WORD_LENGTH).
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

        /// <summary>
        /// CMDID_TOTAL_CMD_COUNT is 15. The bootloader reply has two IDs here but only one CMD_CODE
        /// constant, so an eCmdID value is not the position of a CMD_CODE constant.
        /// </summary>
        public enum eCmdID {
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
        };

        /// <summary>
        /// CALIBID_COUNT is 17, the number of members before it. CALIBID_WRITE_TO_EEPROM is pinned
        /// to 0xFF so it stays out of that count.
        /// </summary>
        public enum eCalibConstID {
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
            CALIBID_WRITE_TO_EEPROM = 0xFF
        };

        /// <summary>
        /// These are byte offsets within a frame. The header takes offsets 0 to 5, which is
        /// HEADER_LENGTH, and the parser stores each received byte at its offset in
        /// baRxMessageData, so the data channel, control and first data byte sit at 6, 7 and 8.
        /// </summary>
        public enum eFrameData
        {
            PACKET_STARTBYTE,
            PACKET_LENGTH,
            PACKET_RECEIVER_ADDR,
            PACKET_SENDER_ADDR,
            PACKET_STATUS,
            PACKET_TOKEN,
            PACKET_DATA_CHANNEL,
            PACKET_CONTROL_STAT,
            PACKET_DATABYTE1
        };

        /// <summary>
        /// Shares offsets 0 to 7 with eFrameData and names offsets 8 to 11 for bootloader frames.
        /// </summary>
        public enum eBldFrameData {
            BLD_PACKET_STARTBYTE = 0,
            BLD_PACKET_LENGTH,
            BLD_PACKET_RECEIVER_ADDR,
            BLD_PACKET_SENDER_ADDR,
            BLD_PACKET_STATUS,
            BLD_PACKET_TOKEN,
            BLD_PACKET_DATA_CHANNEL,
            BLD_PACKET_CONTROL_STAT,
            BLD_PACKET_STATUS1,
            BLD_PACKET_STATUS2,
            BLD_LAST_PACKET_BYTE1,
            BLD_LAST_PACKET_BYTE2
        }

        /// <summary>
        /// One row of the channel table holds the code sent for the channel, the write, read and
        /// reply lengths in bytes, the read/write byte and a scale value.
        /// </summary>
        public struct sChannel
        {
            public byte bChannel_id;
            public byte bChannel_code;
            public byte bWriteArgsLengthInBytes;
            public byte bReadArgsLengthInBytes;
            public byte bResponseLengthInBytes;
            public byte bRW;
            public ushort uiUnit;  
        
            public  sChannel(byte _bChannel_id, byte _bChannel_code, byte _bWriteArgsLengthInBytes,
            byte _bReadArgsLengthInBytes, byte _bResponseLengthInBytes, byte _bRW, ushort _uiUnit) {
                bChannel_id = _bChannel_id;
                bChannel_code = _bChannel_code;
                bWriteArgsLengthInBytes = _bWriteArgsLengthInBytes;
                bReadArgsLengthInBytes = _bReadArgsLengthInBytes;
                bResponseLengthInBytes = _bResponseLengthInBytes;
                bRW = _bRW;
                uiUnit = _uiUnit;
            }
        }

        /// <summary>
        /// Row order must match eChannelID, because each row's bChannel_id equals both its index
        /// and its enum value. Inserting a row means renumbering every later ID and the enum
        /// together. Every row currently has bRW set to 0xFF, and the scale column is 100 only for
        /// VOUT, IOUT, VOUTSET and VINT.
        /// </summary>
        public static sChannel[] saChannels = new sChannel[]
        {
            //                  Channel Id,Code, WrLen   ,      RdLen,   Reply,   R/W,    Exp
            new sChannel(        0,         0x81,0x00,        0x00,     0x02,     0xFF, CHN_VOUT_UNITS_EXP ),       // channel VOUT
            new sChannel(        1,         0x82,0x00,        0x00,     0x02,     0xFF, CHN_IOUT_UNITS_EXP ),       // channel IOUT
            new sChannel(        2,         0x83,0x00,        0x00,     0x02,     0xFF,1 ),       // channel POUT
            new sChannel(        3,         0x84,0x04,        0x00,     0x02,     0xFF, CHN_VOUT_UNITS_EXP ),       // channel VOUTSET
            new sChannel(        4,         0x85,0x00,        0x00,     0x02,     0xFF,1 ),       // channel VIN_L1
            new sChannel(        5,         0x86,0x00,        0x00,     0x02,     0xFF,1 ),       // channel VIN_L2
            new sChannel(        6,         0x87,0x00,        0x00,     0x02,     0xFF,1 ),       // channel VIN_L3
            new sChannel(        7,         0x88,0x00,        0x00,     0x02,     0xFF,1 ),       // channel FREQ_L1
            new sChannel(        8,         0x89,0x00,        0x00,     0x02,     0xFF,1 ),       // channel FREQ_L2
            new sChannel(        9,         0x8A,0x00,        0x00,     0x02,     0xFF,1 ),       // channel FREQ_L3
            new sChannel(       10,         0x8B,0x00,        0x00,     0x02,     0xFF, CHN_VINT_UNITS_EXP ),     // channel VINT
            new sChannel(       11,         0x90,0x00,        0x00,     0x02,     0xFF,0 ),       // channel ERROR_INDICATOR1
            new sChannel(       12,         0x91,0x00,        0x00,     0x02,     0xFF,0 ),       // channel ERROR_INDICATOR2
            new sChannel(       13,         0x92,0x00,        0x00,     0x02,     0xFF,0 ),       // channel WARNING_INDICATOR
            new sChannel(       14,         0x93,0x02,        0x00,     0x02,     0xFF,0 ),       // channel PSU_ADDRESS_ASSIGNMENT
            new sChannel(       15,         0x94,0x02,        0x00,     0x00,    0xFF,0 ),       // channel PSU_ADDRESS_RESET
            new sChannel(       16,         0x95,0x00,        0x00,     0x06,     0xFF,0 ),       // channel FW_REV
            new sChannel(       17,         0x96,0x02,        0x00,     0x02,     0xFF,0 ),       // channel PSU_CONTROL
            new sChannel(       18,         0x97,0x02,        0x00,     0x00,     0xFF,0 ),       // channel PSU_CONTROL1
            new sChannel(       19,         0x98,0x00,        0x00,     0x02,     0xFF,0 ),       // channel PSU_STATUS
            new sChannel(       20,        0xA0,0x00,        0x00,     0x02,     0xFF,1 ),         // channel TEMPSENSOR0_AMBIENT
            new sChannel(       21,        0xA2,0x00,        0x00,     0x02,     0xFF,1 ),         // channel TEMPSENSOR2_SEC
            new sChannel(       22,        0xE6,0x02,        0x03,     0x00,     0xFF, 0 ),         // channel RW_EEPROM_CUSTOM
            new sChannel(       23,        0xE7,0x02,        0x00,     0x00,     0xFF, 0 ),         // channel RW_EEPROM_STATIC
            new sChannel(       24,        0xE8,0x02,        0x00,     0x08,     0xFF, 0 ),         // channel DEBUG_STATUS_WORDS
            new sChannel(       25,        0xE9,0x03,        0x01,     0x03,     0xFF, 0 ),        // channel CALIBRATION_DATA
            new sChannel(       26,        0xEA,0x05,        0x05,     0x06,     0xFF, 0 ),         // channel BOOTLOAD_MODE
            new sChannel(       27,        0xEB,0x02,        0x00,     0x08,     0xFF, 0 )         // channel GPIO_STAT_MODE
        };

        public enum eFirmwareModes {
            FW_NA,
            FW_PFC,
            FW_CONV,
            FW_PRIMARY,
            FW_SECONDARY,
            FW_BOOT
        }

        /// <summary>
        /// 255 bytes is the largest value a length byte can hold.
        /// </summary>
        static byte[] RxMessageBuffer = new byte[255] ;
        public static bool bLittleEndian = true;

        /// <summary>
        /// Parser states listed in the order a frame arrives; eEvtMng holds one of these as a byte.
        /// </summary>
        private enum RxMessageEvt {
            eEvtStartByte,
            eEvtLength,
            eEvtReceiverAddress,
            eEvtSenderAddress,
            eEvtStatus,
            eEvtToken,
            eEvtData,
            eEvtCRCByte,
        };

        public struct TxMessage {
            public bool bWaitReply;
            public byte[] baTxMessage;
        };

        /// <summary>
        /// Snapshot of a parsed frame. baRxMessageData holds the whole frame from the start byte
        /// on, bRxMessageDataByteCount counts the bytes stored, and uiCRC is the running byte sum
        /// the parser builds, not a CRC.
        /// </summary>
        public struct RxMessage {
            public byte bChannel_id;
            public byte bChannel_code;
            public byte bLength;
            public byte bReceiverAddress;
            public byte bSenderAddress;
            public byte[] baRxMessageData;
            public byte bRxMessageDataByteCount;
            public byte bStatus;
            public UInt16 uiCRC;
        };

        static byte _receiverAddress = 0x00;

        static byte _senderAddress = 0x80;
        /// <summary>
        /// The frame being assembled across calls. Its baRxMessageData is replaced at each length
        /// byte.
        /// </summary>
        private static RxMessage sRxedMessage;
        /// <summary>
        /// This is public so callers can see where the parser is. A value outside RxMessageEvt
        /// falls to the default case, where bytes are ignored until the state is reset.
        /// </summary>
        public static byte eEvtMng = (byte)RxMessageEvt.eEvtStartByte;

        /// <summary>
        /// Feed one received byte per call. It returns true with the complete frame in sFinalRxMsg
        /// when the byte is a matching checksum. Otherwise it returns false, and sFinalRxMsg is
        /// only a copy of the frame still being built. Because all state is static, bytes from two
        /// streams must not be interleaved through this method.
        /// </summary>
        public static bool RxedMessageFrame(byte rxbyte , out RxMessage sFinalRxMsg) 
        {
            try
            {
                // The order of the cases below does not matter; only the next state each case
                // assigns decides the order in which frame fields are read.
                switch (eEvtMng)
                {   
                    case (byte)RxMessageEvt.eEvtStartByte:
                        // While hunting for a frame, any byte other than 0xFF is dropped without
                        // touching the sum.
                        if (rxbyte == 0xFF) {
                            eEvtMng = (byte)RxMessageEvt.eEvtLength;
                            sRxedMessage.uiCRC += rxbyte;
                        }
                        break;
                    // The length byte sets both the array size and the point at which data ends.
                    case (byte)RxMessageEvt.eEvtLength:
                        sRxedMessage.baRxMessageData = new byte[rxbyte];
                        sRxedMessage.bLength = rxbyte;
                        // After the length byte, the third frame byte is stored as the receiver
                        // address and the fourth as the sender address.
                        eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;
                        sRxedMessage.uiCRC += rxbyte;
                        /*copy start_byte (0xFF) and length to rxmessage buffer for debugging*/
                        sRxedMessage.bRxMessageDataByteCount = 0;
                        // A fresh array per frame means a frame already handed out keeps its own
                        // bytes when the next frame starts. The array is sized by the length byte,
                        // so a length too small for the bytes that follow makes a later store
                        // throw, and the catch turns that into a reset.
                        sRxedMessage.baRxMessageData = new byte[sRxedMessage.bLength];
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = 0xFF;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        break;
                    case (byte)RxMessageEvt.eEvtSenderAddress:
                        sRxedMessage.bSenderAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                        sRxedMessage.uiCRC += rxbyte;
                        /*reply rx-ing packet for debugging*/
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        break;
                    case (byte)RxMessageEvt.eEvtReceiverAddress:
                        sRxedMessage.bReceiverAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtSenderAddress;
                        sRxedMessage.uiCRC += rxbyte;
                        /*reply rx-ing packet for debugging*/
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        break;
                    case (byte)RxMessageEvt.eEvtStatus:
                        sRxedMessage.bStatus = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtToken;
                        sRxedMessage.uiCRC += rxbyte;
                        /*reply rx-ing packet for debugging*/
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        break;
                    case (byte)RxMessageEvt.eEvtToken:
                        // Only token 0x01 is accepted. Any other value drops the frame and clears
                        // the sum, and the parser then waits for the next 0xFF.
                        if(rxbyte== 0x01) {
                            // A frame without data bytes goes straight to the checksum.
                            eEvtMng = (sRxedMessage.bLength == PACKET_LENGTH_NODATA) ? (byte)RxMessageEvt.eEvtCRCByte : (byte)RxMessageEvt.eEvtData;
                            sRxedMessage.uiCRC += rxbyte;
                            /*reply rx-ing packet for debugging*/
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        }else {
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;
                        }
                        break;
                    case (byte)RxMessageEvt.eEvtData:
                        /*reply rx-ing packet for debugging*/
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        sRxedMessage.uiCRC += rxbyte;
                        // Data stops one byte short of bLength because the last byte is the
                        // checksum. For example, with length 9 the count is 6 after the token, two
                        // data bytes raise it to 8 = 9 - 1, and the next byte is checked as the
                        // checksum.
                        if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength - Protocol_LORVOVEL.CRC_LENGTH))
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                        }
                        break;
                    case (byte)RxMessageEvt.eEvtCRCByte:
                        // The checksum is the low byte of the sum of every earlier frame byte. For
                        // example, FF 07 00 80 00 01 sums to 391 = 0x187, so the expected byte is
                        // 0x87. The 16-bit sum may wrap, but 65536 is a multiple of 256, so its
                        // low byte stays correct.
                        if (rxbyte == (sRxedMessage.uiCRC & 0x00FF)) {
                            // sFinalRxMsg is a struct copy but shares the same array, so the
                            // checksum stored next also appears in the caller's array. The
                            // caller's byte count stays one lower, at bLength - 1.
                            sFinalRxMsg = sRxedMessage;
                            /*reply rx-ing packet for debugging*/
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;
                            return true;
                        } else {
                            // A mismatch drops the frame silently, and the parser hunts for a new
                            // start byte.
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;
                        }
                        break;
                    default:
                        break;
                }
                // Every path that does not complete a frame ends here and returns false.
                sFinalRxMsg = sRxedMessage;
                return false;
            }catch(Exception)
            {
                // Any exception, such as a store past the end of the frame array, resets the
                // parser so the next 0xFF can start a fresh frame.
                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                sRxedMessage.uiCRC = 0;
                sFinalRxMsg = sRxedMessage;
                return false;
            }
        }

        /// <summary>
        /// Resets the state and the running sum.
        /// </summary>
        public static void ResetRxedMessageFrame() {
            // Without this, a frame cut off midway leaves the parser in its old state, and it
            // treats the next bytes as the rest of that frame.
            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
            sRxedMessage.uiCRC = 0;
        }


        /// <summary>
        /// Computes a bitwise CRC-8 with polynomial 0x07, most significant bit first, over the
        /// first datalength bytes. Only bit 0x80 is tested and the value is masked to 8 bits after
        /// each byte, so the upper bits of the 0xFFFF start never matter and the result equals one
        /// started at 0xFF. With datalength 0 the loop never runs and 0xFFFF is returned. A
        /// datalength above data.Length throws.
        /// </summary>
        public static int CRC8(byte[] data, int datalength) {
            int wCrc = 0xFFFF;
            for (int i = 0; i < datalength; i++) {
                wCrc ^= data[i] & 0xFF;
                for (int j = 0; j < 8; j++) {
                    if ((wCrc & 0x80) != 0) {
                        wCrc <<= 1;
                        wCrc ^= 0x07;

                    } else
                        wCrc <<= 1;
                }
                wCrc &= 0xFF;
            }

            return wCrc;
        }


        /// <summary>
        /// Computes a bitwise CRC-16 with polynomial 0x1021, start value 0xFFFF, most significant
        /// bit first and no final XOR. Each byte is XORed into the high byte, then eight shifts
        /// apply the polynomial whenever bit 15 is set. The ushort type drops any bits shifted past
        /// 16, so no mask is needed. With datalength 0 the result is 0xFFFF.
        /// </summary>
        public static ushort CRC16(byte[] data, int datalength)//generates a 16-bit CRC
        {
            ushort wCrc = 0xFFFF;
            for (int i = 0; i < datalength; i++) {
                wCrc ^= (ushort)((data[i] & 0xFF) << 8);
                for (int j = 0; j < 8; j++) {
                    if ((wCrc & 0x8000) != 0) {
                        wCrc <<= 1;
                        wCrc ^= 0x1021;

                    } else
                        wCrc <<= 1;
                }
            }

            return wCrc;
        }
    }
}
