/*
 * Defines a byte-oriented serial framing protocol: frame layout constants, command and channel
 * codes, a table of per-channel argument and reply sizes, and two checksum helpers.
 * RxedMessageFrame is fed one received byte per call. It keeps the partial frame, the running byte
 * sum and the parser state in static fields, so every caller shares one receiver and the bytes of
 * one stream must arrive in order. It returns true only when a frame's trailing sum byte matches,
 * handing back the assembled frame; ResetRxedMessageFrame drops any partial frame. CRC8 and CRC16
 * read only their arguments and leave that parser state alone.
 */
using System;

namespace JalraRen.TXP4000_1060G
{
    public static class Protocol_TXP4000_1060G
    {
        //constants
        public const byte HEADER_LENGTH = 6;
        public const byte CRC_LENGTH = 1;
        public const byte WORD_LENGTH = 2;
        public const byte CHANNEL_CTRL_LENGTH = 2;
        public const byte BOOTLOADER_CRC8_LENGTH = 1;
        public const byte WRITE = 0x80;
        public const byte READ = 0x00;
        public const byte NO_RESPONSE_REQUEST = 0x00;
        /// <summary>
        /// The only token value the receiver accepts; any other token byte abandons the frame being
        /// parsed.
        /// </summary>
        public const byte RESPONSE_REQUEST = 0x01;
        public const UInt16 DEV_ADDRESS_RESET_KEY = 0x3355;
        /// <summary>
        /// Also serves as the start-of-frame marker: the parser skips bytes until it sees 0xFF, and
        /// stores it as byte 0 of each frame.
        /// </summary>
        public const byte GLOBAL_ADDRESS = 0xFF;
        /// <summary>
        /// Equals HEADER_LENGTH + CRC_LENGTH (6 + 1); a received length byte of exactly this value
        /// makes the parser jump from the token straight to the checksum.
        /// </summary>
        public const int PACKET_LENGTH_NODATA = 7; // no of bytes in a message frame excl data

        public const UInt16 VOUT_MIN = 10000; // minimum acceptable output voltage
        public const UInt16 VOUT_MAX = 60000; // maximum acceptable output voltage
        public const UInt16 VOUT_SET_UNIT_MV = 10;
        public const UInt16 CONVERT_TO_MILIVOLT = 1000; // computation factor

        //Write Commands
        public const byte CMD_CODE_SET_VOUT = 0x81;
        public const byte CMD_CODE_GET_VOUT = 0x82;
        public const byte CMD_CODE_GET_CHANNEL_VAL = 0x83;
        public const byte CMD_CODE_SEND_CHANNEL_VAL = 0x84;

        //Write Commands (Bootloader)
        public const byte CMD_CODE_BLD_WRITE = 0xF0;
        public const byte CMD_CODE_BLD_REPLY = 0xF1;

        //Status commands
        public const byte CMD_CODE_GET_STATUS_WORD = 0xE0;
        public const byte CMD_CODE_SEND_STATUS_WORD = 0xE1;

        //calibration commands
        public const byte CMD_CODE_GET_CALIBRATION_DATA = 0xE4;
        public const byte CMD_CODE_SEND_CALIBRATION_DATA = 0xE5;

        //EEPROM commands
        public const byte CMD_CODE_GET_EEPROM_DATA_INTERNAL = 0xE8;
        public const byte CMD_CODE_SEND_EEPROM_DATA_INTERNAL = 0xE9;
        public const byte CMD_CODE_GET_EEPROM_DATA_CUSTOMER = 0xE6;
        public const byte CMD_CODE_SEND_EEPROM_DATA_CUSTOMER = 0xE7;

        //Global control flag bit masks for PS control channel
        public const byte GLOBAL_CONTROL_SET_STANDBY = 0x00;
        public const byte GLOBAL_CONTROL_OUT_ENABLED = 0x04;
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = 0x01;
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = 0x10;

        //UI Display parameter to machine-processed values conversion
        public const UInt16 CHN_VOUT_UNITS_EXP = 1000;
        public const UInt16 CHN_VINT_UNITS_EXP = 1000;
        public const UInt16 CHN_IOUT_UNITS_EXP = 100;

        //receive buffer
        private static byte[] RxMessageBuffer = new byte[255];
        private static byte RxBufferIdx = 0;

        public static bool bLittleEndian = true;

        /// <summary>
        /// Plain static storage with defaults 0x00 and 0x80; RxedMessageFrame does not compare
        /// incoming address bytes with these values.
        /// </summary>
        private static byte _receiverAddress = 0x00;
        public static byte ReceiverAddress { get { return _receiverAddress; } set { _receiverAddress = value; } }

        private static byte _senderAddress = 0x80;
        public static byte SenderAddress { get { return _senderAddress; } set { _senderAddress = value; } }

        /// <summary>
        /// Current parser state, a RxMessageEvt value held as a byte. Because it is public, any
        /// code can overwrite it; a value outside 0 to 7 sends every byte to the default branch,
        /// which ignores it until ResetRxedMessageFrame is called.
        /// </summary>
        public static byte eEvtMng = 0;
        /// <summary>
        /// Frame under construction. Its array is reallocated at each length byte, and uiCRC holds
        /// the running byte sum used as the checksum.
        /// </summary>
        private static RxMessage sRxedMessage;

        /// <summary>
        /// Each entry's position equals its bChannel_id and the matching eChannelID value (0 to
        /// 29). The table holds CHNID_COUNT (30) entries, so eChannelID, ePaCmd and
        /// eListofSupportedChannels values index it directly, except eSupSaleaeNumber, which equals
        /// the entry count.
        /// </summary>
        public static Protocol_TXP4000_1060G.sChannel[] saChannels = new sChannel[]
        {
            new sChannel(0,129, 0, 0, 2, 0xFF,100), // Vout_Sel
            new sChannel(1,130, 0, 0, 2, 0xFF,100), // Vout_Get
            new sChannel(2,131, 0, 0, 2, 0xFF,1), // VIN_L1
            new sChannel(3,132, 4, 0, 2, 0xFF,1),
            new sChannel(4,133, 0, 0, 2, 0xFF,1),
            new sChannel(5,134, 0, 0, 2, 0xFF,1),
            new sChannel(6,135, 0, 0, 2, 0xFF,1),
            new sChannel(7,136, 0, 0, 2, 0xFF,1),
            new sChannel(8,137, 0, 0, 2, 0xFF,1),
            new sChannel(9,138, 0, 0, 2, 0xFF,1),
            new sChannel(10,139, 0, 0, 2, 0xFF,100), // Vout_Sel
            new sChannel(11,140, 0, 0, 2, 0xFF,1), // Iout
            new sChannel(12,141, 0, 0, 2, 0xFF,CHN_VINT_UNITS_EXP), // VInt
            new sChannel(13,144, 0, 0, 2, 0xFF,0), // ERROR_INDICATOR1
            new sChannel(14,145, 0, 0, 2, 0xFF,0), // ERROR_INDICATOR2
            new sChannel(15,146, 0, 0, 2, 0xFF,0), // WARNING_INDICATOR
            new sChannel(16,147, 2, 0, 2, 0xFF,0), // ASSIGN
            new sChannel(17,148, 2, 0, 0, 0xFF,0), // GET
            new sChannel(18,149, 0, 0, 6, 0xFF,0), // FW_REV
            new sChannel(19,150, 2, 0, 2, 0xFF,0), // PSU_CONTROL
            new sChannel(20,151, 2, 0, 0, 0xFF,0),
            new sChannel(21,152, 0, 0, 2, 0xFF,0), // PSU_STATUS
            new sChannel(22,160, 0, 0, 2, 0xFF,1), // TEMPSENSOR0_AMBIENT // is in deg C
            new sChannel(23,162, 0, 0, 2, 0xFF,1), // TEMPSENSOR2_SEC  // is in deg C
            new sChannel(24,163, 2, 0, 2, 0xFF,10), // FAN_SPEED   // is in PWM
            new sChannel(25,230, 2, 3, 0, 0xFF,0), // RW_EEPROM_CUSTOM
            new sChannel(26,231, 2, 0, 0, 0xFF,0),
            new sChannel(27,232, 2, 0, 8, 0xFF,0), // DEBUG
            new sChannel(28,233, 3, 1, 3, 0xFF,0), // CALIBARTION
            new sChannel(29,234, 5, 5, 6, 0xFF,0), // BOOTLOAD
        };
        /// <summary>
        /// Per-channel size descriptor: byte counts for write arguments, read arguments and the
        /// reply, an access byte that is 0xFF in every table entry, and a unit factor that is 0, 1,
        /// 10, 100 or 1000 in the table.
        /// </summary>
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
        /// baRxMessageData holds the whole frame as received, from start byte through checksum,
        /// bLength bytes in all; the header bytes are also copied into the named fields as they
        /// arrive.
        /// </summary>
        public struct RxMessage
        {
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

        /// <summary>
        /// Values 0 to 7 are stored in eEvtMng. The parser moves through them in declaration order,
        /// except that a data-less frame jumps from Token to CRCByte and any rejection returns to
        /// StartByte.
        /// </summary>
        private enum RxMessageEvt
        {
            eEvtStartByte,
            eEvtLength,
            eEvtReceiverAddress,
            eEvtSenderAddress,
            eEvtStatus,
            eEvtToken,
            eEvtData,
            eEvtCRCByte
        };

        public struct TxMessage
        {
            public bool bWaitReply;
            public byte[] baTxMessage;
        }


        //////////////////////// COMMANDS ////////////////////////////////

        public enum eCmdID
        {
            /// <summary>
            /// CMDID_TOTAL_CMD_COUNT is 15, the number of ids declared before it.
            /// </summary>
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

        //IN_PACKET
        public enum eFrameData
        {
            /// <summary>
            /// Values 0 to 8 are byte offsets into RxMessage.baRxMessageData: the parser stores
            /// start, length, receiver, sender, status and token at indices 0 to 5, so
            /// PACKET_DATA_CHANNEL (6) is the first data byte.
            /// </summary>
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

        //BLD_PACKET packet data bytes
        public enum eBldFrameData
        {
            /// <summary>
            /// The first eight positions match eFrameData offsets; bootloader reply bytes follow at
            /// offsets 8 to 11.
            /// </summary>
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
            BLD_LAST_PACKET_BYTE2
        }

        //control word bit numbers for the PSU control channels
        public enum ePSControlWord
        {
            /// <summary>
            /// Bit positions 0 to 15 of a 16-bit control word; a mask is 1 &lt;&lt; value, so
            /// PSCTRL_SAVE (15) gives 0x8000.
            /// </summary>
            PSCTRL_STANDBY,
            PSCTRL_INHIBIT,
            PSCTRL_2PHASE_OP,
            PSCTRL_3PHASE_OP,
            PSCTRL_OVP_EN,
            PSCTRL_FCD,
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

        //status word bit numbers for channel 21
        public enum ePSStatusWord
        {
            /// <summary>
            /// Bit positions 0 to 15 of a 16-bit status word; PSSTS_ENABLE (2) corresponds to mask
            /// 0x0004 and PSSTS_STATUSID to 0x8000.
            /// </summary>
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
        //CALIBRATION commands
        public enum eCalibConstID
        {
            /// <summary>
            /// CALIBID_COUNT (19) counts the ids before it. CALIBID_WRITE_TO_EEPROM is set
            /// explicitly to 0xFF, so it lies outside that range and does not change the count.
            /// </summary>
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
            CALIBID_GAIN_VMARGIN,
            CALIBID_OFFSET_VMARGIN,
            CALIBID_CRC,
            CALIBID_COUNT,
            CALIBID_WRITE_TO_EEPROM = 0xFF //special ID for writing to EEPROM
        }

        public enum eChannelID
        {
            /// <summary>
            /// Adding or reordering members shifts every later value, and any such change has to be
            /// mirrored in saChannels and in the aliases of ePaCmd and eListofSupportedChannels.
            /// </summary>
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
            CHNID_FAN_SPEED_READ, //fan speed read in RPM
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
            CHNID_FAN_SPEED_SET, //fan speed is set in PWM duty cycle
            CHNID_RW_EEPROM_CUSTOM,
            CHNID_RW_EEPROM_STATIC,
            CHNID_DEBUG_STATUS_WORDS,
            CHNID_CALIBRATION_DATA,
            CHNID_BOOTLOAD_MODE,
            CHNID_COUNT,
        };

        //channel ids of the readback values handled by Device_TXP4000_1060G (saChannels index)
        public enum ePaCmd
        {
            /// <summary>
            /// Each member aliases an eChannelID value, so casting it to int indexes saChannels;
            /// channels without an alias here, such as CHNID_PSU_ADDRESS_RESET, cannot be reached
            /// through this enum.
            /// </summary>
            eVout = eChannelID.CHNID_VOUT,
            eIout = eChannelID.CHNID_IOUT,
            ePout = eChannelID.CHNID_POUT,
            eVreferenceInternal = eChannelID.CHNID_VOUTSET,
            eVinL1 = eChannelID.CHNID_VIN_L1,
            eVinL2 = eChannelID.CHNID_VIN_L2,
            eVinL3 = eChannelID.CHNID_VIN_L3,
            eFreqL1 = eChannelID.CHNID_FREQ_L1,
            eFreqL2 = eChannelID.CHNID_FREQ_L2,
            eFreqL3 = eChannelID.CHNID_FREQ_L3,
            eVinternal = eChannelID.CHNID_VINT,
            eFanSpeed = eChannelID.CHNID_FAN_SPEED_READ,
            eVmargin = eChannelID.CHNID_VMARGIN,
            eWarningIndication1 = eChannelID.CHNID_ERROR_INDICATOR1,
            eWarningIndication2 = eChannelID.CHNID_ERROR_INDICATOR2,
            eWarningIndication3 = eChannelID.CHNID_WARNING_INDICATOR,
            eDevAddress = eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT,
            eProductInformation = eChannelID.CHNID_FW_REV,
            eActiveCtlReg = eChannelID.CHNID_PSU_CONTROL,
            eStatusWord = eChannelID.CHNID_PSU_STATUS,
            eTempAmbient = eChannelID.CHNID_TEMPSENSOR0_AMBIENT,
            eSecondaryTemp = eChannelID.CHNID_TEMPSENSOR2_SEC,
            eFanDutyCycle = eChannelID.CHNID_FAN_SPEED_SET
        };

        //channel ids of the memory, calibration, debug and bootloader frames; eSupSaleaeNumber is the table size
        public enum eListofSupportedChannels
        {
            eSupEepr = eChannelID.CHNID_RW_EEPROM_CUSTOM,
            eSupHwInfo = eChannelID.CHNID_RW_EEPROM_STATIC,
            eSupDebugStatusWord = eChannelID.CHNID_DEBUG_STATUS_WORDS,
            eSupRefVolts = eChannelID.CHNID_CALIBRATION_DATA,
            eSupBld = eChannelID.CHNID_BOOTLOAD_MODE,
            eSupSaleaeNumber = eChannelID.CHNID_COUNT
        };


        // Received Message Frame 
        public static bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {
            // Consumes one byte per call and advances eEvtMng. It returns true only on the call
            // that delivers a matching checksum byte; on every other call sFinalRxMsg holds the
            // partial frame. The checksum is the low byte of the plain sum of all earlier frame
            // bytes, start byte included: for FF 07 00 80 00 01 the sum is 0x187, so the expected
            // final byte is 0x87.
            try
            {
                switch (eEvtMng)
                {
                    case (byte)RxMessageEvt.eEvtStartByte:
                        // Any byte other than 0xFF is dropped here, which is how the parser
                        // resynchronises after a rejected frame.
                        if (rxbyte == GLOBAL_ADDRESS)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtLength;
                            // uiCRC is 0 on arrival, because every path back to eEvtStartByte
                            // clears it and the static default is 0.
                            sRxedMessage.uiCRC += rxbyte;
                        }
                        break;

                    case (byte)RxMessageEvt.eEvtLength:
                        // The length byte counts the whole frame, start byte through checksum: for
                        // length 9, indices 0 to 5 hold the header, 6 and 7 the data and 8 the
                        // checksum. Lengths below 7 eventually write past the array, and the catch
                        // block then resets the parser.
                        sRxedMessage.baRxMessageData = new byte[rxbyte];
                        sRxedMessage.bLength = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;
                        sRxedMessage.uiCRC += rxbyte;

                        sRxedMessage.bRxMessageDataByteCount = 0;
                        sRxedMessage.baRxMessageData = new byte[sRxedMessage.bLength];

                        // The start byte and the length are written here, after the fact, so that
                        // the array mirrors the frame from offset 0.
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = GLOBAL_ADDRESS;
                        sRxedMessage.bRxMessageDataByteCount++;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;

                        break;

                    case (byte)RxMessageEvt.eEvtSenderAddress:
                        sRxedMessage.bSenderAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;

                        break;

                    // This state is reached before eEvtSenderAddress even though it appears after
                    // it in the switch; on the wire the receiver address comes first, then the
                    // sender.
                    case (byte)RxMessageEvt.eEvtReceiverAddress:
                        sRxedMessage.bReceiverAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtSenderAddress;
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        break;

                    case (byte)RxMessageEvt.eEvtStatus:
                        sRxedMessage.bStatus = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtToken;
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        break;

                    case (byte)RxMessageEvt.eEvtToken:
                        // A rejected token byte is consumed, not rescanned, so a 0xFF token is not
                        // taken as a new start byte.
                        if (rxbyte == (byte)(RESPONSE_REQUEST))
                        {
                            // A frame without data bytes goes straight to the checksum.
                            eEvtMng = (sRxedMessage.bLength == PACKET_LENGTH_NODATA) ? (byte)RxMessageEvt.eEvtCRCByte : (byte)RxMessageEvt.eEvtData;
                            sRxedMessage.uiCRC += rxbyte;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                        }
                        else
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;
                        }
                        break;

                    case (byte)RxMessageEvt.eEvtData:
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        sRxedMessage.uiCRC += rxbyte;
                        // Stops one short of bLength so the final byte goes to eEvtCRCByte. With
                        // bLength 9, the data bytes land at indices 6 and 7 and the count reaches
                        // 8.
                        if (sRxedMessage.bRxMessageDataByteCount == sRxedMessage.bLength - 1)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                        }
                        break;

                    case (byte)RxMessageEvt.eEvtCRCByte:
                        // Only the low byte of the 16-bit sum is compared, so the check is the sum
                        // modulo 256; the checksum byte itself is never added.
                        if (rxbyte == (sRxedMessage.uiCRC & 0x00ff))
                        {
                            // The struct copy is taken before the checksum byte is appended, so
                            // the caller's bRxMessageDataByteCount is bLength-1. The copy shares
                            // the array, though, so the checksum still appears at index bLength-1.
                            // The next frame allocates a new array, so the returned one is not
                            // overwritten.
                            sFinalRxMsg = sRxedMessage;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;
                            return true;
                        }
                        // A mismatched checksum drops the frame without notice, and the parser
                        // waits for the next 0xFF.
                        eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                        sRxedMessage.uiCRC = 0;

                        break;


                    default:
                        break;
                }

                sFinalRxMsg = sRxedMessage;
                return false;
            }
            catch
            {
                // Any exception, such as an index past the allocated frame, resets the parser to
                // the start state instead of propagating.
                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                sRxedMessage.uiCRC = 0;
                sFinalRxMsg = sRxedMessage;
                return false;
            }
        }

        /// <summary>
        /// Abandons any partial frame; the old array is replaced when the next length byte arrives.
        /// </summary>
        public static void ResetRxedMessageFrame()
        {
            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
            sRxedMessage.uiCRC = 0;
        }


        /// <summary>
        /// Bitwise MSB-first CRC over the first datalength bytes, with polynomial 0x07 and no final
        /// XOR. The 0xffff start acts as 0xFF, because bits above 7 never reach bit 7 and are
        /// cleared by the mask after each byte; a single 0x00 byte yields 0xF3. With datalength 0
        /// the loop never runs and 0xFFFF is returned unmasked, and a datalength beyond data.Length
        /// throws.
        /// </summary>
        public static int CRC8(byte[] data, int datalength)
        {
            int crc = 0xffff;
            for (int i = 0; i < datalength; i++)
            {
                crc ^= data[i] & 0x00ff;
                for (int j = 0; j < 8; j++)
                {
                    // Tests bit 7 before shifting; bits pushed above bit 7 during the eight rounds
                    // are removed by the mask that follows.
                    if ((crc & 0x80) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x7;
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
                crc &= 0xff;
            }

            return crc;
        }

        /// <summary>
        /// Bitwise MSB-first CRC-16 with polynomial 0x1021, start value 0xFFFF and no final XOR;
        /// each byte is XORed into the high half of the register. Because crc is a UInt16, each
        /// left shift drops bit 15 without a mask. With datalength 0 it returns 0xFFFF, and a
        /// datalength beyond data.Length throws.
        /// </summary>
        public static UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 crc = 0xffff;
            for (int i = 0; i < datalength; i++)
            {
                crc ^= (UInt16)((data[i] & 0xff) << 8);
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x1021;
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }
            return crc;
        }     
    }
}
