/*
 * Defines the constants, channel table and enums of a framed byte protocol, and rebuilds packets
 * from a received byte stream one byte at a time. RxedMessageFrame takes each received byte in
 * order. It keeps its progress in the static eEvtMng state and the static sRxedMessage struct, so
 * all callers share one parser and bytes from two streams must not be mixed into it. A packet is
 * accepted when its last byte equals the low byte of the sum of all bytes before it, and
 * ResetRxedMessageFrame abandons a partial packet. CRC8 and CRC16 are separate checksum helpers
 * that the parser does not call.
 */
using System;
using System.Linq;

namespace JalraRen.TCP3500_1048G
{
    public static class Protocol_TCP3500_1048G
    {
        /// <summary>
        /// Header layout: start byte, length, receiver address, sender address, status and token,
        /// followed by the data bytes and a 1-byte checksum.
        /// </summary>
        public const byte HEADER_LENGTH = (byte)6;
        public const byte CRC_LENGTH = (byte)1;
        public const byte WORD_LENGTH = (byte)2;
        public const byte CHANNEL_CTRL_LENGTH = (byte)2;
        public const byte BOOTLOADER_CRC8_LENGTH = (byte)1;
        public const byte WRITE = 0x80;
        public const byte READ = 0x00;
        public const byte NO_RESPONSE_REQUEST = 0x00;
        public const byte RESPONSE_REQUEST = 0x01;
        public const UInt16 DEV_ADDRESS_RESET_KEY = 0x3355;
        /// <summary>
        /// RxedMessageFrame also uses this value as the start byte: it drops every byte until it
        /// sees 0xFF.
        /// </summary>
        public const byte GLOBAL_ADDRESS = 0xFF;
        /// <summary>
        /// Equals HEADER_LENGTH + CRC_LENGTH (6 + 1). When the length byte holds this value,
        /// RxedMessageFrame goes from the token straight to the checksum byte.
        /// </summary>
        public const int PACKET_LENGTH_NODATA = 7;

        #region Control Commands
        /// <summary>
        /// The first four codes also serve as the channel codes of the first four saChannels rows.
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
        /// Bit masks for a control byte. Standby is the value with no bits set, and the others are
        /// 0x01 (clear errors), 0x04 (output enabled) and 0x10 (save), so several can be ORed
        /// together.
        /// </summary>
        public const byte GLOBAL_CONTROL_SET_STANDBY = (byte)(0);
        public const byte GLOBAL_CONTROL_OUT_ENABLED = (byte)(1 << 2);
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = (byte)(1 << 0);
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = (byte)(1 << 4);
        /// <summary>
        /// These values go into the uiUnit column of saChannels: the VOUT and VINT rows carry 1000,
        /// the IOUT row 100, and every other row 1 or 0.
        /// </summary>
        public const UInt16 CHN_VOUT_UNITS_EXP = 1000;
        public const UInt16 CHN_VINT_UNITS_EXP = 1000;
        public const UInt16 CHN_IOUT_UNITS_EXP = 100;
        #endregion
        /// <summary>
        /// To hold bytes of a packet exchanged
        /// containing commands and responses with the device
        /// </summary>

        private static byte[] RxMessageBuffer = new byte[255];
        public static bool bLittleEndian = true;
        /// <summary>
        /// Packet being assembled by RxedMessageFrame. As a static struct field its members are
        /// updated in place. The packet handed out is a copy of the struct, but its baRxMessageData
        /// refers to the same array.
        /// </summary>
        private static RxMessage sRxedMessage;

        #region Addresses and receive state
        /// <summary>
        /// Defaults are 0x00 and 0x80. The property setters store any byte, and RxedMessageFrame
        /// records the received addresses without comparing them with these values.
        /// </summary>
        private static byte _receiverAddress = (byte)0x00;
        private static byte _senderAddress = (byte)0x80;


        public static byte ReceiverAddress
        {
            get { return _receiverAddress; }

            set { _receiverAddress = value; }

        }

        public static byte SenderAddress
        {
            get { return _senderAddress; }

            set { _senderAddress = value; }

        }

        /// <summary>
        /// Current RxedMessageFrame state, held as the byte value of an RxMessageEvt member.
        /// Anything that writes this field changes what the next received byte is taken to be.
        /// </summary>
        public static byte eEvtMng = (byte)(RxMessageEvt.eEvtStartByte);
        #endregion
        public struct sChannel
        {
            public byte bChannel_id;
            public byte bChannel_code;
            public byte bWriteArgsLengthInBytes;
            public byte bReadArgsLengthInBytes;
            public byte bResponseLengthInBytes;
            public byte bRW;
            public UInt16 uiUnit;
            public sChannel(byte _bChannel_id, byte _bChannel_code, byte _bWriteArgsLengthInBytes, byte _bReadArgsLengthInBytes, byte _bResponseLengthInBytes, byte _bRW, UInt16 _uiUnit)
            {
                this.bChannel_id = _bChannel_id;
                this.bChannel_code = _bChannel_code;
                this.bWriteArgsLengthInBytes = _bWriteArgsLengthInBytes;
                this.bReadArgsLengthInBytes = _bReadArgsLengthInBytes;
                this.bResponseLengthInBytes = _bResponseLengthInBytes;
                this.bRW = _bRW;
                this.uiUnit = _uiUnit;
            }
        }

        /// <summary>
        /// Rows are in eChannelID order, so saChannels[(int)id] is the row whose bChannel_id is id
        /// for every id from 0 to 26, and the 27 rows match CHNID_COUNT. A new row has to go at the
        /// position of its id to keep that indexing. Every row has permissions 0xFF.
        /// </summary>
        public static sChannel[] saChannels =
        {
            //  channel_id          channel_code                    write args, read args                                               response_size_bytes     permissions     unit
            new sChannel((byte)(eChannelID.CHNID_VOUT),                                     CMD_CODE_SET_VOUT,              0,  0,                                              2,      0xFF,  CHN_VOUT_UNITS_EXP),
            new sChannel((byte)(eChannelID.CHNID_IOUT),                                     CMD_CODE_GET_VOUT,              0,  0,                                              2,      0xFF,  CHN_IOUT_UNITS_EXP),
            new sChannel((byte)(eChannelID.CHNID_POUT),                                     CMD_CODE_GET_CHANNEL_VAL,       0,  0,                                              2,      0xFF, 1),
            new sChannel((byte)(eChannelID.CHNID_VOUTSET),                                  CMD_CODE_SEND_CHANNEL_VAL,      4,  0,                                              2,      0xFF, 1),
            new sChannel((byte)(eChannelID.CHNID_VIN_L1),                                   0x85,                           0,  0,                                              2,      0xFF, 1),
            new sChannel((byte)(eChannelID.CHNID_VIN_L2),                                   0x86,                           0,  0,                                              2,      0xFF, 1),
            new sChannel((byte)(eChannelID.CHNID_VIN_L3),                                   0x87,                           0,  0,                                              2,      0xFF, 1),
            new sChannel((byte)(eChannelID.CHNID_FREQ_L1),                                  0x88,                           0,  0,                                              2,      0xFF, 1),
            new sChannel((byte)(eChannelID.CHNID_FREQ_L2),                                  0x89,                           0,  0,                                              2,      0xFF, 1),
            new sChannel((byte)(eChannelID.CHNID_FREQ_L3),                                  0x8A,                           0,  0,                                              2,      0xFF, 1),
            new sChannel((byte)(eChannelID.CHNID_VINT),                                     0x8B,                           0,  0,                                              2,      0xFF, CHN_VINT_UNITS_EXP),
            new sChannel((byte)(eChannelID.CHNID_ERROR_INDICATOR1),                         0x90,                           0,  0,                                              2,      0xFF, 0),
            new sChannel((byte)(eChannelID.CHNID_ERROR_INDICATOR2),                         0x91,                           0,  0,                                              2,      0xFF, 0),
            new sChannel((byte)(eChannelID.CHNID_WARNING_INDICATOR),                        0x92,                           0,  0,                                              2,      0xFF, 0),
            new sChannel((byte)(eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT),                   0x93,                           2,  0,                                              2,      0xFF, 0),
            new sChannel((byte)(eChannelID.CHNID_PSU_ADDRESS_RESET),                        0x94,                           2,  0,                                              0,      0xFF, 0),
            new sChannel((byte)(eChannelID.CHNID_FW_REV),                                   0x95,                           0,  0,                                              6,      0xFF, 0),
            new sChannel((byte)(eChannelID.CHNID_PSU_CONTROL),                              0x96,                           2,  0,                                              2,      0xFF, 0),
            new sChannel((byte)(eChannelID.CHNID_PSU_CONTROL1),                             0x97,                           2,  0,                                              0,      0xFF, 0),
            new sChannel((byte)(eChannelID.CHNID_PSU_STATUS),                               0x98,                           0,  0,                                              2,      0xFF, 0),
            new sChannel((byte)(eChannelID.CHNID_TEMPSENSOR0_AMBIENT),                      0xA0,                           0,  0,                                              2,      0xFF, 1),
            new sChannel((byte)(eChannelID.CHNID_TEMPSENSOR2_SEC),                          0xA2,                           0,  0,                                              2,      0xFF, 1),
            new sChannel((byte)(eChannelID.CHNID_RW_EEPROM_CUSTOM),                         0xE6,                           2,  3,                                              0,      0xFF, 0),
            new sChannel((byte)(eChannelID.CHNID_RW_EEPROM_STATIC),                         0xE7,                           2,  0,                                              0,      0xFF, 0),
            new sChannel((byte)(eChannelID.CHNID_DEBUG_STATUS_WORDS),                       0xE8,                           2,  0,                                              8,      0xFF, 0),
            new sChannel((byte)(eChannelID.CHNID_CALIBRATION_DATA),                         0xE9,                           3,  1,                                              3,      0xFF, 0),
            new sChannel((byte)(eChannelID.CHNID_BOOTLOAD_MODE),                            0xEA,                           5,  5,                                              6,      0xFF, 0),
        };


        /// <summary>
        /// Holds one packet as RxedMessageFrame builds it. bReceiverAddress, bSenderAddress and
        /// bStatus are also copied into baRxMessageData at indices 2, 3 and 4.
        /// </summary>
        public struct RxMessage
        {
            public byte bChannel_id;
            public byte bChannel_code;
            public byte bLength;                             /*byte count of the packet, including headers, data bytes and crc */
            public byte bReceiverAddress;
            public byte bSenderAddress;
            public byte[] baRxMessageData;  /*bytes of the packet as received, starting with the start byte */
            public byte bRxMessageDataByteCount; /*number of bytes stored so far in baRxMessageData */
            public byte bStatus;
            public UInt16 uiCRC;   /* the sum of all the elements of the packet from start byte until before the CRC */
        }

        public struct TxMessage
        {
            public bool bWaitReply;
            public byte[] baTxMessage;
        }



        /// <summary>
        /// Consumes one received byte and advances the packet state machine. Returns true only for
        /// the byte that completes a packet whose checksum matches, with sFinalRxMsg holding that
        /// packet. For every other byte it returns false, and sFinalRxMsg is a copy of the partial
        /// packet, not a finished one.
        /// </summary>
        public static bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {
            try
            {
                switch (eEvtMng)
                {
                    case (byte)(RxMessageEvt.eEvtStartByte):
                        // Bytes other than 0xFF are dropped here without touching the sum, which
                        // is how the parser resynchronises after noise or a rejected packet.
                        if (rxbyte == (byte)(GLOBAL_ADDRESS))
                        {
                            eEvtMng = (byte)(RxMessageEvt.eEvtLength);
                            sRxedMessage.uiCRC += (UInt16)rxbyte;
                        }
                        break;
                    case (byte)(RxMessageEvt.eEvtLength):
                        // The length byte counts every byte of the packet, from the start byte
                        // through the checksum, so the buffer is sized for the whole packet. A
                        // length of 0 or 1 makes the stores below throw, and the catch block
                        // resets the parser.
                        sRxedMessage.baRxMessageData = new byte[(byte)(rxbyte)];
                        sRxedMessage.bLength = rxbyte;
                        eEvtMng = ((byte)RxMessageEvt.eEvtReceiverAddress);
                        sRxedMessage.uiCRC += (UInt16)rxbyte;
                        sRxedMessage.bRxMessageDataByteCount = 0;
                        // A fresh array per packet means an array handed out with an earlier
                        // packet is never written again once the next length byte arrives.
                        sRxedMessage.baRxMessageData = new byte[sRxedMessage.bLength];
                        /*insert GLOBAL_ADDRESS manually here which was ignored*/
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = (byte)(GLOBAL_ADDRESS);
                        sRxedMessage.bRxMessageDataByteCount++;
                        /*insert rxbyte which is length manually here which was ignored*/
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = (byte)(rxbyte);
                        sRxedMessage.bRxMessageDataByteCount += 1;
                        break;
                    case ((byte)RxMessageEvt.eEvtSenderAddress):
                        // The byte right after the length is stored as the receiver address, and the
                        // one after that as the sender address.
                        sRxedMessage.bSenderAddress = (byte)(rxbyte);
                        eEvtMng = ((byte)RxMessageEvt.eEvtStatus);
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = (byte)(rxbyte);
                        sRxedMessage.bRxMessageDataByteCount += 1;
                        break;

                    case ((byte)RxMessageEvt.eEvtReceiverAddress):
                        sRxedMessage.bReceiverAddress = (byte)(rxbyte);
                        eEvtMng = ((byte)RxMessageEvt.eEvtSenderAddress);
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = (byte)(rxbyte);
                        sRxedMessage.bRxMessageDataByteCount += 1;
                        break;

                    case ((byte)RxMessageEvt.eEvtStatus):
                        sRxedMessage.bStatus = (byte)(rxbyte);
                        eEvtMng = ((byte)RxMessageEvt.eEvtToken);
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = (byte)(rxbyte);
                        sRxedMessage.bRxMessageDataByteCount += 1;
                        break;

                    case ((byte)RxMessageEvt.eEvtToken):
                        // Only a token of RESPONSE_REQUEST (0x01) is accepted; any other value
                        // drops the packet and waits for a new 0xFF. The token is the sixth stored
                        // byte, so the count becomes 6.
                        if (rxbyte == (byte)(RESPONSE_REQUEST))
                        {
                            // Example: a length of 7 leaves no room for data, so the next byte is
                            // the checksum. A length of 9 goes to the data state for two bytes.
                            eEvtMng = (sRxedMessage.bLength == PACKET_LENGTH_NODATA) ? ((byte)RxMessageEvt.eEvtCRCByte) : ((byte)RxMessageEvt.eEvtData);
                            sRxedMessage.uiCRC += rxbyte;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = (byte)(rxbyte);
                            sRxedMessage.bRxMessageDataByteCount += 1;
                        }
                        else
                        {
                            eEvtMng = ((byte)RxMessageEvt.eEvtStartByte);
                            sRxedMessage.uiCRC = 0x0;
                        }
                        break;

                    case ((byte)RxMessageEvt.eEvtData):
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = (byte)(rxbyte);
                        sRxedMessage.bRxMessageDataByteCount++;
                        sRxedMessage.uiCRC += (byte)rxbyte;

                        // Data stops one slot short of the length, leaving the last slot for the
                        // checksum. Example: with length 9, data goes to indices 6 and 7, the
                        // count reaches 8 = 9 - 1, and the next byte is checked as the checksum.
                        if (sRxedMessage.bRxMessageDataByteCount == ((sRxedMessage.bLength - 1)))
                        {
                            eEvtMng = ((byte)RxMessageEvt.eEvtCRCByte);
                        }

                        break;

                    case ((byte)RxMessageEvt.eEvtCRCByte):
                        // Only the low byte of the running sum is compared, so carries past 8 bits
                        // and any 16-bit wrap have no effect. Example: FF 07 80 00 00 01 sums to
                        // 0x187, so the checksum byte must be 0x87.
                        if (rxbyte == (byte)(sRxedMessage.uiCRC & 0xFF))
                        {
                            // The struct is copied before the checksum byte is stored and counted.
                            // The returned copy shares the array, so the checksum does appear at
                            // index bLength - 1. Its bRxMessageDataByteCount, however, is bLength
                            // - 1, and its uiCRC still holds the sum.
                            sFinalRxMsg = sRxedMessage;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = (byte)(rxbyte);
                            sRxedMessage.bRxMessageDataByteCount++;
                            eEvtMng = ((byte)RxMessageEvt.eEvtStartByte);
                            sRxedMessage.uiCRC = 0x0;
                            return (true);
                        }
                        else
                        {
                            // A bad checksum drops the whole packet without telling the caller;
                            // the parser then waits for the next 0xFF.
                            eEvtMng = ((byte)RxMessageEvt.eEvtStartByte);
                            sRxedMessage.uiCRC = 0x0;
                        }
                        break;
                }
                // Reached for every byte that does not finish a packet, dropped bytes included.
                sFinalRxMsg = sRxedMessage;
                return false;
            }
            catch
            {
                // Reached when the length byte is too small for the bytes that follow. Any length
                // below 7 ends in a store past the end of the buffer: the six header bytes fill
                // indices 0 to 5, and a length of 6 goes on to the data state and writes index 6.
                // The parser resets just as for a bad checksum.
                eEvtMng = ((byte)RxMessageEvt.eEvtStartByte);
                sRxedMessage.uiCRC = 0x0;
                sFinalRxMsg = sRxedMessage;
                return false;
            }




        }

        /// <summary>
        /// States in the order their bytes arrive. The switch matches them by value, so the order
        /// of the cases in RxedMessageFrame does not matter.
        /// </summary>
        private enum RxMessageEvt
        {
            eEvtStartByte = 0,
            eEvtLength = 1,
            eEvtReceiverAddress = 2,
            eEvtSenderAddress = 3,
            eEvtStatus = 4,
            eEvtToken = 5,
            eEvtData = 6,
            eEvtCRCByte = 7,
        }

        /// <summary>
        /// Byte positions within a packet buffer. The first six match the indices where
        /// RxedMessageFrame stores the header, and data starts at index 6.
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
            PACKET_DATABYTE1,
        }

        /// <summary>
        /// Uses the same header positions as eFrameData, with names for indices 6 to 11.
        /// </summary>
        public enum eBldFrameData
        {
            BLD_PACKET_STARTBYTE,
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
            BLD_LAST_PACKET_BYTE2,
        }

        /// <summary>
        /// CALIBID_COUNT is 17, the number of members before it. CALIBID_WRITE_TO_EEPROM is set to
        /// 255 so it sits outside that range and does not change the count.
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
            CALIBID_OFFSET_VINT, //7
            CALIBID_GAIN_VOUT,
            CALIBID_OFFSET_VOUT,
            CALIBID_GAIN_IOUT, //10
            CALIBID_OFFSET_IOUT,
            CALIBID_IOUT_PWM,
            CALIBID_VOUT_PWM,
            CALIBID_GAIN_VOUT_SET_2,
            CALIBID_OFFSET_VOUT_SET_2,
            CALIBID_CRC,
            CALIBID_COUNT,  //17
            CALIBID_WRITE_TO_EEPROM = 255,

        }

        /// <summary>
        /// Values 0 to 26 are also the row indices of saChannels, and CHNID_COUNT is 27, the number
        /// of rows. The explicit values from 22 on equal what implicit numbering would give.
        /// </summary>
        public enum eChannelID
        {
            CHNID_VOUT,
            CHNID_IOUT,
            CHNID_POUT,
            CHNID_VOUTSET,      //3
            CHNID_VIN_L1,
            CHNID_VIN_L2,
            CHNID_VIN_L3,
            CHNID_FREQ_L1,
            CHNID_FREQ_L2,
            CHNID_FREQ_L3,
            CHNID_VINT, //10
            CHNID_ERROR_INDICATOR1,
            CHNID_ERROR_INDICATOR2,
            CHNID_WARNING_INDICATOR,
            CHNID_PSU_ADDRESS_ASSIGNMENT,
            CHNID_PSU_ADDRESS_RESET,	//15
            CHNID_FW_REV,   //16
            CHNID_PSU_CONTROL,  //17
            CHNID_PSU_CONTROL1, //18
            CHNID_PSU_STATUS,   //19
            CHNID_TEMPSENSOR0_AMBIENT,  //20
            CHNID_TEMPSENSOR2_SEC,      //21
            CHNID_RW_EEPROM_CUSTOM = 22,
            CHNID_RW_EEPROM_STATIC = 23,
            CHNID_DEBUG_STATUS_WORDS = 24,
            CHNID_CALIBRATION_DATA = 25,
            CHNID_BOOTLOAD_MODE = 26,
            CHNID_COUNT
        }

        /// <summary>
        /// Values are positions 0 to 14, not the CMD_CODE bytes. CMDID_BLD_REPLY_STATUS and
        /// CMDID_BLD_REPLY_PACKET share the single CMD_CODE_BLD_REPLY byte, and the customer and
        /// internal EEPROM entries appear in the opposite order to the constants.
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
        /// Values run 0 to 15 with no gaps, so each member's value fits as a shift count within a
        /// UInt16.
        /// </summary>
        public enum ePSControlWord
        {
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
            PSCTRL_SAVE,
        }

        /// <summary>
        /// Values likewise run 0 to 15 with no gaps.
        /// </summary>
        public enum ePSStatusWord
        {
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
            PSSTS_STATUSID,
        }

        /// <summary>
        /// Computes an 8-bit CRC over the first datalength bytes, most significant bit first, with
        /// polynomial 0x07 and no final XOR. The start value 0xFFFF acts like 0xFF: bits above bit
        /// 7 only move further up, and the mask after each byte drops them. Example: the single
        /// byte 0x00 gives 0xF3. With datalength 0 the loop never runs and 0xFFFF is returned, and
        /// a datalength larger than data.Length throws.
        /// </summary>
        public static int CRC8(byte[] data, int datalength)
        {
            int crc = 0xFFFF;
            for (int byteCtr = 0; byteCtr < datalength; byteCtr++)
            {
                crc ^= ((int)data[byteCtr] & 0xFF);
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x07;
                    }
                    else
                        crc <<= 1;
                }
                // Keeps crc within one byte before the next input byte is XORed in.
                crc &= 0xFF;
            }
            return crc;
        }

        /// <summary>
        /// Computes a 16-bit CRC, most significant bit first, with polynomial 0x1021, start value
        /// 0xFFFF and no final XOR. Each byte is XORed into the high half, then eight shifts fold
        /// it in, and the UInt16 assignments drop bits above 16. With datalength 0 the result is
        /// 0xFFFF.
        /// </summary>
        public static UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 crc = 0xFFFF;
            for (int byteCtr = 0; byteCtr < datalength; byteCtr++)
            {
                crc = (UInt16)(crc ^ ((UInt16)(data[byteCtr] & 0xFF) << 8));
                for (int i = 0; i < 8; i++)
                {
                    // 32768 is 0x8000, the top bit of the 16-bit value.
                    if ((crc & 32768) != 0)
                    {
                        crc <<= 1;
                        crc ^= (0x1021);
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }
            return crc;
        }

        /// <summary>
        /// Sends the parser back to waiting for a start byte and clears the running sum. It does
        /// not clear the buffered bytes; the next length byte allocates a new buffer.
        /// </summary>
        public static void ResetRxedMessageFrame()
        {
            eEvtMng = ((byte)RxMessageEvt.eEvtStartByte);
            sRxedMessage.uiCRC = 0x0;
        }
    }
}
