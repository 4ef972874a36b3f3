/*
 * Defines the frame layout, command and channel codes and checksum routines for a byte-oriented
 * serial protocol, and parses incoming frames one byte at a time. A caller passes each received
 * byte to RxedMessageFrame, which moves a state machine through start byte, length, receiver,
 * sender, status, token, data and checksum, and copies every frame byte into baRxMessageData. That
 * state lives in static fields (eEvtMng and sRxedMessage), so all callers share one frame in
 * progress, and ResetRxedMessageFrame restarts it. A frame is accepted only when its last byte
 * equals the low byte of the sum of all earlier bytes; any mismatch or exception drops back to
 * waiting for a start byte. saChannels gives each channel's code, argument and response lengths,
 * one row per eChannelID value, and CRC8 and CRC16 compute checksums the parser itself does not
 * use.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TXP4000_1110G
{
    public static class Protocol_TXP4000_1110G
    {

        #region Constants and Static Variables

        /* Configuration constants */
        public const byte HEADER_LENGTH = 6;
        /// <summary>
        /// The six header bytes above plus this one trailing checksum byte make seven, the value of
        /// PACKET_LENGTH_NODATA for a frame that carries no data.
        /// </summary>
        public const byte CRC_LENGTH = 1;
        public const byte WORD_LENGTH = 2;
        public const byte CHANNEL_CTRL_LENGTH = 2;
        public const byte BOOTLOADER_CRC8_LENGTH = 1;

        public const byte WRITE = 0b10000000;
        public const byte READ = 0;
        public const byte NO_RESPONSE_REQUEST = 0;
        public const byte RESPONSE_REQUEST = 1;
        public const UInt16 DEV_ADDRESS_RESET_KEY = 0x3355;
        public const byte GLOBAL_ADDRESS = 0xFF;

        /// <summary>
        /// The parser compares this with the frame's length byte: a length of exactly 7 sends the
        /// byte after the token straight to the checksum check.
        /// </summary>
        public const int PACKET_LENGTH_NODATA = 7;   //Length in bytes excluding data

        /* Protocol definitions */

        #region Command Codes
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
        #endregion

        #region Control constants
        /// <summary>
        /// Apart from standby, which is zero, each of these values has a single bit set.
        /// </summary>
        public const byte GLOBAL_CONTROL_SET_STANDBY = 0x00;
        public const byte GLOBAL_CONTROL_OUT_ENABLED = 0x04;
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = 0x01;
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = 0x10;
        #endregion

        #region Units conversion
        public const UInt16 CHN_VOUT_UNITS_EXP = 1000;
        public const UInt16 CHN_VINT_UNITS_EXP = 1000; 
        public const UInt16 CHN_IOUT_UNITS_EXP = 100;
        #endregion

        /// <summary>
        /// Byte offsets inside a frame as the parser stores it in baRxMessageData: start byte at 0,
        /// length at 1, receiver at 2, sender at 3, status at 4, token at 5, then the first data
        /// bytes from offset 6 on.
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
        /// The first eight offsets match eFrameData; offsets 8 to 11 follow for the bootloader
        /// frame's extra fields.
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
        /// Sixteen members numbered 0 to 15, one for each bit of a WORD_LENGTH (two-byte) word.
        /// </summary>
        public enum ePSStatusWord
        {
            PSSTS_ERROR = 0,
            PSSTS_WARNING = 1,
            PSSTS_ENABLE = 2,
            PSSTS_INHIBIT_HW = 3,
            PSSTS_PRESENT = 4,
            PSSTS_INHIBIT_SW = 5,
            PSSTS_STANDBY = 6,
            PSSTS_2PHASE = 7,
            PSSTS_NA8 = 8,
            PSSTS_NA9 = 9,
            PSSTS_NA10 = 10,
            PSSTS_NA11 = 11,
            PSSTS_NA12 = 12,
            PSSTS_NA13 = 13,
            PSSTS_NA14 = 14,
            PSSTS_STATUSID = 15
        }

        public enum ePSControlWord
        {
            PSCTRL_STANDBY = 0,
            PSCTRL_INHIBIT = 1,
            PSCTRL_2PHASE_OP = 2,
            PSCTRL_3PHASE_OP = 3,
            PSCTRL_OVP_EN = 4,
            PSCTRL_FCD = 5,
            PSCTRL_NA6 = 6,
            PSCTRL_NA7 = 7,
            PSCTRL_NA8 = 8,
            PSCTRL_NA9 = 9,
            PSCTRL_NA10 = 10,
            PSCTRL_NA11 = 11,
            PSCTRL_NA12 = 12,
            PSCTRL_NA13 = 13,
            PSCTRL_NA14 = 14,
            PSCTRL_SAVE = 15
        }

        #endregion

        #region Structs/Enumerations

        /// <summary>
        /// Numbered consecutively from 0, so CALIBID_CRC is 18 and CALIBID_COUNT is 19;
        /// CALIBID_WRITE_TO_EEPROM is set apart at 0xFF, outside the counted range.
        /// </summary>
        public enum eCalibConstID
        {
            CALIBID_GAIN_L1 = 0x00,   // STEP 1.0 dev
            CALIBID_GAIN_L2,       // STEP 1.0 dev
            CALIBID_GAIN_L3,       // STEP 1.0 dev      //2
            CALIBID_PRIM_CURR_LIMIT,   // STEP 1.0 dev
            CALIBID_GAIN_VOUT_SET_1,   // STEP 1.0 dev
            CALIBID_OFFSET_VOUT_SET_1,////////////////////////////6
            CALIBID_GAIN_VINT,         // STEP 1.0 dev
            CALIBID_OFFSET_VINT,       // STEP 1.0 dev
            CALIBID_GAIN_VOUT,         // STEP 1.0 dev
            CALIBID_OFFSET_VOUT,       // STEP 1.0 dev
            CALIBID_GAIN_IOUT,         // STEP 1.0 dev  /////////////10
            CALIBID_OFFSET_IOUT,       // STEP 1.0 dev
            CALIBID_IOUT_PWM,          // STEP 1.0 dev
            CALIBID_VOUT_PWM,          // STEP 1.0 dev
            CALIBID_GAIN_VOUT_SET_2,////////////////////////////////14
            CALIBID_OFFSET_VOUT_SET_2,////////////////////////////// 15
            CALIBID_GAIN_VMARGIN,    ////////////////////////////////16
            CALIBID_OFFSET_VMARGIN,
            CALIBID_CRC,            ////////////////////////////////18
            CALIBID_COUNT,
            CALIBID_WRITE_TO_EEPROM = 0xFF,
        }

        /// <summary>
        /// Each value is also the index of its row in saChannels, and that row carries the same
        /// bChannel_id; CHNID_COUNT is 30, the number of rows in the table.
        /// </summary>
        public enum eChannelID
        {
            CHNID_VOUT = 0,
            CHNID_IOUT,
            CHNID_POUT,
            CHNID_VOUTSET,
            CHNID_VIN_L1, // L1 and L2 are switched in the PCB
            CHNID_VIN_L2,
            CHNID_VIN_L3,
            CHNID_FREQ_L1,
            CHNID_FREQ_L2,
            CHNID_FREQ_L3,
            CHNID_VINT,
            CHNID_FAN_SPEED_READ,
            CHNID_VMARGIN,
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
            CHNID_FAN_SPEED_SET,
            CHNID_RW_EEPROM_CUSTOM,
            CHNID_RW_EEPROM_STATIC,
            CHNID_DEBUG_STATUS_WORDS,
            CHNID_CALIBRATION_DATA,
            CHNID_BOOTLOAD_MODE,
            CHNID_COUNT
        }

        /// <summary>
        /// Names the serial layer uses for rows of saChannels; each value is that row's index.
        /// </summary>
        public enum enChannelIDs
        {
            /// <summary>
            /// Each value is copied from eChannelID, so these names address the same saChannels
            /// rows; VSENSE_A_VALUE, for example, is row 3.
            /// </summary>
            VSENSE_A_VALUE = eChannelID.CHNID_VOUTSET,
            CUSTOMER_EEPROM_CONTENT = eChannelID.CHNID_RW_EEPROM_CUSTOM,
            SERVICE_EEPROM_CONTENT = eChannelID.CHNID_RW_EEPROM_STATIC,
            DEBUG_STATUS_WORD = eChannelID.CHNID_DEBUG_STATUS_WORDS,
            CALIBRATION_DATA = eChannelID.CHNID_CALIBRATION_DATA,
            BOOT_LOADER = eChannelID.CHNID_BOOTLOAD_MODE
        }

        /// <summary>
        /// Consecutive indexes from 0 up to CMDID_TOTAL_CMD_COUNT, which is 15; they differ from
        /// the CMD_CODE byte values, for example CMDID_SET_VOUT is 0 while CMD_CODE_SET_VOUT is
        /// 0x81.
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
       
        public struct sChannel
        {
            public byte bChannel_id;
            public byte bChannel_code;
            /// <summary>
            /// Lengths are counted in bytes; the CHNID_CALIBRATION_DATA row, for example, has 3
            /// write-argument bytes, 1 read-argument byte and 3 response bytes.
            /// </summary>
            public byte bWriteArgsLengthInBytes;
            public byte bReadArgsLengthInBytes;
            public byte bResponseLengthInBytes;
            public byte bRW;
            /// <summary>
            /// Taken from the table's last column; it is 0 on the indicator, address, control,
            /// EEPROM, debug, calibration and bootloader rows.
            /// </summary>
            public UInt16 uiUnit;

            //                            Bytes   Bytes   
            //                  Channel-  Req.    Req.   Resp. RW  Unit 
            //                  ID Code   Arg.    PSU   Bytes Mask    Multiplier 
            //   0 CHNID_VOUT 0 0x81   0    0     2   255   100   
            public sChannel(byte _bChannel_id, byte _bChannel_code, byte _bWriteArgsLengthInBytes, byte _bReadArgsLengthInBytes, byte _bResponseLengthInBytes,byte _bRW, UInt16 _uiUnit)
            {
                bChannel_id = _bChannel_id;
                bChannel_code = _bChannel_code;
                bWriteArgsLengthInBytes = _bWriteArgsLengthInBytes;
                bReadArgsLengthInBytes = _bReadArgsLengthInBytes;
                bResponseLengthInBytes = _bResponseLengthInBytes;
                bRW = _bRW;
                uiUnit = _uiUnit;
            }
        }

        public struct TxMessage
        {
            public Boolean bWaitReply;
            public byte[] baTxMessage;
        }

        private static byte[] RxMessageBuffer = new byte[255]; // Maximum allowed Protein message size including CRC, header and access code

        /// <summary>
        /// Filled by RxedMessageFrame: bLength is the whole frame length from the length byte, and
        /// baRxMessageData holds the frame from its start byte on, at the eFrameData offsets.
        /// </summary>
        public struct RxMessage
        {
            public byte bChannel_id;
            public byte bChannel_code;
            public byte bLength; // Information on the Length Byte
            public byte bReceiverAddress;
            public byte bSenderAddress;
            public byte[] baRxMessageData;
            /// <summary>
            /// Number of bytes stored so far, which is also the next write position in
            /// baRxMessageData.
            /// </summary>
            public byte bRxMessageDataByteCount;
            public byte bStatus;
            /// <summary>
            /// Running sum of the frame bytes, of which only the low byte is compared; a frame has
            /// at most 255 bytes of at most 255 each, so the sum (at most 65025) fits in 16 bits.
            /// </summary>
            public UInt16 uiCRC;

        }

        private static byte RxBufferIdx = 0;

        // Protein Request Packet structure
        private enum RxMessageEvt
        {
            /// <summary>
            /// Declared in frame order; eEvtMng holds one of these cast to byte, and 0 is
            /// eEvtStartByte, which ResetRxedMessageFrame relies on.
            /// </summary>
            eEvtStartByte,
            eEvtLength,
            eEvtReceiverAddress,
            eEvtSenderAddress,
            eEvtStatus,
            eEvtToken,
            eEvtData,
            eEvtCRCByte
        }

        public static Boolean bLittleEndian = true;             // Default TCMS protocol endianess

        private static RxMessage sRxedMessage;
        /// <summary>
        /// Default addresses, read and set through the two properties below; RxedMessageFrame
        /// stores incoming addresses without comparing them to these.
        /// </summary>
        private static byte _receiverAddress = 0;
        private static byte _senderAddress = 0x80;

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
        /// Current parser state as a byte; it is public and static, so every caller shares it and
        /// any code can change it between bytes.
        /// </summary>
        public static byte eEvtMng = (byte)RxMessageEvt.eEvtStartByte;

        #endregion

    #region Functions

    /// <summary>
    /// Takes one byte per call and returns true only on the call whose byte matches the low byte of
    /// the running sum. For example, the bytes FF 07 R S St 01 need a final byte equal to (0xFF +
    /// 0x07 + R + S + St + 0x01) &amp; 0xFF.
    /// </summary>
    public static Boolean RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {

            // A length byte too small for the bytes already placed (0 to 6, other than 7) makes a
            // later write run past the end of baRxMessageData; the catch below then drops the
            // frame.
            try
            {
                switch (eEvtMng)
                {
                    case (byte)RxMessageEvt.eEvtStartByte:   // Receive Startbyte
                        // Bytes other than 0xFF are skipped while waiting, so the parser
                        // resynchronises on the next 0xFF.
                        if (rxbyte == 0xFF)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtLength;
                            // The sum is zero here after any reset, so every accepted checksum
                            // includes the 0xFF start byte.
                            sRxedMessage.uiCRC += rxbyte;
                        }
                        break;
                    case (byte)RxMessageEvt.eEvtLength:      // Receive Length Info
                        // The length counts the whole frame, start byte and checksum included: 9
                        // means six header bytes, two data bytes and one checksum byte.
                        sRxedMessage.baRxMessageData = new byte[rxbyte];
                        sRxedMessage.bLength = rxbyte;
                        // The byte after the length is stored as receiver and the one after it as
                        // sender, as laid out in eFrameData.
                        eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;
                        sRxedMessage.uiCRC += rxbyte;

                        sRxedMessage.bRxMessageDataByteCount = 0;
                        // This allocation replaces the one above, and the start byte and length
                        // that were already consumed are written at offsets 0 and 1, so the buffer
                        // follows the eFrameData offsets.
                        sRxedMessage.baRxMessageData = new byte[sRxedMessage.bLength];
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = 0xFF;
                        sRxedMessage.bRxMessageDataByteCount += 1;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount += 1;

                        break;

                    // The byte is stored as received; it is not compared with SenderAddress.
                    case (byte)RxMessageEvt.eEvtSenderAddress:      // Verify Sender's Address
                        sRxedMessage.bSenderAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                        sRxedMessage.uiCRC += rxbyte;

                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount += 1;

                        break;

                    // The byte is stored as received; it is not compared with ReceiverAddress.
                    case (byte)RxMessageEvt.eEvtReceiverAddress:      // Verify Receiver's Address
                        sRxedMessage.bReceiverAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtSenderAddress;
                        sRxedMessage.uiCRC += rxbyte;

                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount += 1;

                        break;

                    case (byte)RxMessageEvt.eEvtStatus:      // Receive Packet Status
                        sRxedMessage.bStatus = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtToken;
                        sRxedMessage.uiCRC += rxbyte;

                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount += 1;
                        break;

                    case (byte)RxMessageEvt.eEvtToken:       // Verify Token Value
                        // Any token other than 0x01 drops the frame and clears the sum; the next
                        // byte is then examined as a possible start byte.
                        if (rxbyte == 0x01) // fix token
                        {
                            // A frame without data bytes goes straight to the checksum.
                            eEvtMng = (sRxedMessage.bLength == PACKET_LENGTH_NODATA) ? (byte)RxMessageEvt.eEvtCRCByte : (byte)RxMessageEvt.eEvtData;
                            sRxedMessage.uiCRC += rxbyte;

                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount += 1;
                        }
                        else
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;
                        }

                        break;

                    case (byte)RxMessageEvt.eEvtData: // Retrieve packet data
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        sRxedMessage.uiCRC += rxbyte;

                        // Stops once bLength - 1 bytes are stored, leaving the last position for
                        // the checksum; with bLength 9 that is after the data bytes at offsets 6
                        // and 7.
                        if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength - 1))
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                        }
                        break;


                    case (byte)RxMessageEvt.eEvtCRCByte:  // Verify CRC
                        // Only the low eight bits of the additive sum are compared; neither CRC8
                        // nor CRC16 is involved.
                        if (rxbyte == (byte)(sRxedMessage.uiCRC & 0xFF))
                        {
                            // The copy is taken before the checksum byte is stored, so the
                            // caller's count stays at bLength - 1; the array is shared by
                            // reference, however, so the caller's array still holds the checksum
                            // at offset bLength - 1.
                            sFinalRxMsg = sRxedMessage;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;

                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;
                            return true;
                        }
                        else
                        {
                            // A mismatch drops the whole frame; its bytes are not rescanned for a
                            // later 0xFF.
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;
                        }
                        break;


                }

                // On calls that do not finish a frame, the caller gets a copy of the partial
                // state, and the false return marks it as not a complete message.
                sFinalRxMsg = sRxedMessage;

                return false;
            }
            catch
            {
                // Clearing the state and the sum makes the next call start a new frame; the
                // half-filled buffer remains until the next length byte replaces it.
                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                sRxedMessage.uiCRC = 0;
                sFinalRxMsg = sRxedMessage;

                return false;
            }
        }

        /// <summary>
        /// The state and the running sum are reset here.
        /// </summary>
        public static void ResetRxedMessageFrame()
        {
            // 0 is RxMessageEvt.eEvtStartByte. The buffer and count are left as they are, and the
            // next length byte reallocates them.
            eEvtMng = 0;
            sRxedMessage.uiCRC = 0;
        }

        /// <summary>
        /// Bitwise CRC with polynomial 0x07, most significant bit first and no final XOR. crc
        /// starts at 0xFFFF, but the test reads only bit 7 and the value is masked to eight bits
        /// after each byte, so the effective start value is 0xFF; with datalength 0 the loop never
        /// runs and 0xFFFF is returned.
        /// </summary>
        public static int CRC8(byte[] data, int datalength)
        {
            int crc = 0xffff;
            // A datalength below data.Length checksums only a prefix; a larger one throws
            // IndexOutOfRangeException.
            for (int i = 0; i < datalength; i++)
            {
                crc ^= (data[i] & 0xff);

                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x80) != 0x00)
                    {
                        crc <<= 1;
                        crc ^= 0x07;
                    }
                    else
                        crc <<= 1;
                }
                crc &= 0xff;
                                
            }
            return crc;
        }
        /// <summary>
        /// Bitwise CRC with polynomial 0x1021 and start value 0xFFFF: each byte is XORed into the
        /// high byte and shifted out most significant bit first, with no final XOR; datalength 0
        /// returns 0xFFFF.
        /// </summary>
        public static UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 crc = 0xffff;
            for (int i = 0; i < datalength; i++)
            {
                crc ^= (UInt16)((data[i] & 0xff) << 8);

                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0x0000)
                    {
                        // The shift is done in int, and the assignment back to UInt16 drops the
                        // bit pushed past bit 15.
                        crc <<= 1;
                        crc ^= 0x1021;
                    }
                    else
                        crc <<= 1;
                }
            }
            return crc;
        }

        #endregion

        /// <summary>
        /// Row i describes the channel whose eChannelID is i, and its bChannel_id equals i, so the
        /// array can be indexed directly by an eChannelID or enChannelIDs value. The codes start at
        /// 0x81 but have gaps (0x8E and 0x8F, 0x99 to 0x9F, 0xA1, 0xA4 to 0xE5), so a code cannot
        /// be computed from its index and must be read from the row.
        /// </summary>
        public static sChannel[] saChannels = new sChannel[]
        {
//                               code Bytes   Bytes   
//                 Channel-  Req.    Req.   Resp. RW  Unit 
//                 ID Code   Arg.    PSU   Bytes Mask    Multiplier 
//    CHNID_VOUT 0 129  0	    0     2     255   100       // Voltage and Current Band Settings
//     0 CHNID_VOUT 0 0x81   0    0     2	   255	 100   
        new sChannel(0, 0x81, 0    , 0    , 2  , 255, 100),
//    CHNID_IOUT 1 130  0      0     2     255   100
//     1 CHNID_IOUT 1 0x82   0    0     2	   255	 100   
        new sChannel(1, 0x82, 0    , 0    , 2  , 255, 100),
//    CHNID_POUT 2 131  0	     0     2     255   1
        new sChannel(2, 0x83, 0    , 0    , 2  , 255, 1),     
//    CHNID_VOUTSET 3 132  4     0     2     255   100
        new sChannel(3, 0x84, 4    , 0    , 2  , 255, 100),
//   CHNID_VIN_L1 4 133  0.    0     2     255   1
//     4 CHNID_VIN_L1 4 0x85   0    0     2	   255	 1   
        new sChannel(4, 0x85, 0    , 0    , 2  , 255, 1),
//    CHNID_VIN_L2 5 134  0     0     2     255   1
//     5 CHNID_VIN_L2 5 0x86   0    0     2	   255	 1   
        new sChannel(5, 0x86, 0    , 0    , 2  , 255, 1),
//    CHNID_VIN_L3 6 135  0     0     2     255   1
        new sChannel(6, 0x87 , 0    , 0    , 2  , 255, 1),
//    CHNID_FREQ_L1 7 136  0.    0     2    255   1    
        new sChannel(7, 0x88, 0    , 0    , 2  , 255, 1),
//    CHNID_FREQ_L2 8 137  0     0     2    255   1    
        new sChannel(8, 0x89, 0    , 0    , 2  , 255, 1),
//    CHNID_FREQ_L3 9 138  0     0     2    255   1    
        new sChannel(9, 0x8A, 0    , 0    , 2  , 255, 1),
//    CHNID_VINT 10 139   0     0      2    255   100 
        new sChannel(10, 0x8B, 0    , 0    , 2  , 255, 100),

//    CHNID_FAN_SPEED_READ 11 140  0    0      2    255   1   
        new sChannel(11, 0x8C, 0    , 0    , 2  , 255, 1),        
//    CHNID_VMARGIN 12 141   0     0      2    255   100    
        new sChannel(12, 0x8D, 0    , 0    , 2  , 255, 100),
//    CHNID_ERROR_INDICATOR1 13 144  0    0      2    255   0
        new sChannel(13, 0x90, 0    , 0    , 2  , 255, 0),
//    CHNID_ERROR_INDICATOR2 14 145  0    0      2    255   0
        new sChannel(14, 0x91, 0    , 0    , 2  , 255, 0),
//    CHNID_WARNING_INDICATOR 15 146  0   0      2    255   0
        new sChannel(15, 0x92, 0    , 0    , 2  , 255, 0),
//    CHNID_PSU_ADDRESS_ASSIGNMENT 16 147  2   0      2    255   0
        new sChannel(16, 0x93, 2    , 0    , 2  , 255, 0),
//    CHNID_PSU_ADDRESS_RESET 17 148   2   0      0    255   0
        new sChannel(17, 0x94, 2    , 0    , 0  , 255, 0),
//    CHNID_FW_REV 18 149   0    0      6    255   0
        new sChannel(18, 0x95, 0    , 0    , 6  , 255, 0),
//    CHNID_PSU_CONTROL 19 150   2    0      2    255   0   
        new sChannel(19, 0x96, 2    , 0    , 2  , 255, 0),
//    CHNID_PSU_CONTROL1 20 151   2    0      0    255   0    
        new sChannel(20, 0x97, 2    , 0    , 0  , 255, 0),
//    CHNID_PSU_STATUS 21 152   0     0      2    255   0
        new sChannel(21, 0x98, 0    , 0    , 2  , 255, 0),
//    CHNID_TEMPSENSOR0_AMBIENT 22 160  0     0      2    255   1
        new sChannel(22, 0xA0, 0    , 0    , 2  , 255, 1),
//    CHNID_TEMPSENSOR2_SEC 23 162  0     0      2    255   1
        new sChannel(23, 0xA2, 0    , 0    , 2  , 255, 1),
//    CHNID_FAN_SPEED_SET 24 163    2     0      2    255   10
        new sChannel(24, 0xA3, 2    , 0    , 2  , 255, 10),
//    CHNID_RW_EEPROM_CUSTOM   25 230   2   3       0    255    0
        new sChannel(25, 0xE6, 2    , 3    , 0  , 255, 0),
//    CHNID_RW_EEPROM_STATIC   26 231   2   0       0    255    0
        new sChannel(26, 0xE7, 2    , 0    , 0  , 255, 0),
//    CHNID_DEBUG_STATUS_WORDS 27 232   2   0       8    255    0
        new sChannel(27, 0xE8, 2    , 0    , 8  , 255, 0),
//    CHNID_CALIBRATION_DATA   28 233   3   1       3    255    0 
        new sChannel(28, 0xE9, 3    , 1    , 3  , 255, 0),     // Note: Read args are not used but KEPT here for compatibility
//    CHNID_BOOTLOAD_MODE      29 234   5   5       6    255    0
        new sChannel(29, 0xEA, 5    , 5    , 6  , 255, 0),

        };
    }
}
