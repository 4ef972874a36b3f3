/*
 * Holds the wire format of a framed, addressed serial protocol: frame offsets, command and channel
 * codes, control and status bit numbers, calibration ids, and the saChannels table. That table
 * gives each channel's code, its argument and reply lengths, and its unit. RxedMessageFrame takes
 * received bytes one at a time and advances a state machine kept in the static eEvtMng and
 * sRxedMessage. Because that state is static, only one byte stream can be parsed at a time and its
 * bytes must arrive in order. It returns true once a frame with a matching byte-sum checksum is
 * complete, and ResetRxedMessageFrame restarts it. CRC8 and CRC16 are standalone checksums over a
 * byte array that the receiver does not call.
 */
namespace JalraRen.LORVOVEL_01
{
    public static class Protocol_LORVOVEL_01
    {
        #region Constant Definitions

        /// <summary>
        /// Frame sizes in bytes. The six header bytes are start, length, receiver, sender, status
        /// and token, and one checksum byte ends the frame. A frame with no payload is therefore 6
        /// + 1 = 7 bytes, which is PACKET_LENGTH_NODATA.
        /// </summary>
        public const byte HEADER_LENGTH = 6;
        public const byte CRC_LENGTH = 1;
        public const byte WORD_LENGTH = 2;
        public const byte CHANNEL_CTRL_LENGTH = 2;
        public const byte BOOTLOADER_CRC8_LENGTH = 1;

        /// <summary>
        /// WRITE is 0x80 and READ is 0; Messeage_Type reuses them as its read/write values, and the
        /// two response-request values become the members of Reply_Request_Types.
        /// </summary>
        public const byte WRITE = (128);
        public const byte READ = (0x00);
        public const byte NO_RESPONSE_REQUEST = (0x00);
        public const byte RESPONSE_REQUEST = (0x01);

        public const ushort DEV_ADDRESS_RESET_KEY = (0x3355);
        public const byte GLOBAL_ADDRESS = (0xFF);

        public const int PACKET_LENGTH_NODATA = 7;
        public const ushort VOUT_MIN = (9500);
        public const ushort VOUT_MAX = (36500);
        public const ushort VOUT_SET_UNIT_MV = (10);
        public const ushort CONVERT_TO_MILIVOLT = (1000);

        /// <summary>
        /// Byte offsets in a frame, matching the order in which RxedMessageFrame stores bytes in
        /// baRxMessageData. For example, baRxMessageData[(int)PACKET_SENDER_ADDR] is the sender.
        /// The payload starts at offset 6 with the channel code, then the control/status byte, then
        /// the first data byte at 8. The checksum sits at offset length - 1, after the last data
        /// byte.
        /// </summary>
        public enum eFrameData
        {
            PACKET_STARTBYTE = 0,
            PACKET_LENGTH = 1,
            PACKET_RECEIVER_ADDR = 2,
            PACKET_SENDER_ADDR = 3,
            PACKET_STATUS = 4,
            PACKET_TOKEN = 5,
            PACKET_DATA_CHANNEL = 6,
            PACKET_CONTROL_STAT = 7,
            PACKET_DATABYTE1 = 8
        }

        // This needs to be consistent across the firmware and utility
        public enum eCmdID
        {
            CMDID_SET_VOUT = 0,
            CMDID_GET_VOUT = 1,
            CMDID_GET_CHANNEL_VAL = 2,
            CMDID_SEND_CHANNEL_VAL = 3,
            CMDID_BLD_WRITE = 4,
            CMDID_BLD_REPLY_STATUS = 5,
            CMDID_BLD_REPLY_PACKET = 6,
            CMDID_GET_STATUS_WORD = 7,
            CMDID_SEND_STATUS_WORD = 8,
            CMDID_GET_CALIBRATION_DATA = 9,
            CMDID_SEND_CALIBRATION_DATA = 10,
            CMDID_GET_EEPROM_DATA_CUSTOMER = 11,
            CMDID_SEND_EEPROM_DATA_CUSTOMER = 12,
            CMDID_GET_EEPROM_DATA_INTERNAL = 13,
            CMDID_SEND_EEPROM_DATA_INTERNAL = 14,
            /// <summary>
            /// Not a command: it equals the number of ids above (0 to 14), so new ids must go
            /// before it to keep it a count.
            /// </summary>
            CMDID_TOTAL_CMD_COUNT = 15
        };

        /// <summary>
        /// The first four codes are also the channel codes of the first four saChannels entries,
        /// which then continue the run with 0x85 to 0x8C. Likewise 0xE6 to 0xE9 reappear there as
        /// the channel codes of the EEPROM, debug and calibration entries.
        /// </summary>
        public const byte CMD_CODE_SET_VOUT = (0x81); // Write Command
        public const byte CMD_CODE_GET_VOUT = (0x82); // Read Command
        public const byte CMD_CODE_GET_CHANNEL_VAL = (0x83); // Read Command
        public const byte CMD_CODE_SEND_CHANNEL_VAL = (0x84); // Response

        public const byte CMD_CODE_BLD_WRITE = (0xF0); // Write Command
        public const byte CMD_CODE_BLD_REPLY = (0xF1); // Read Command

        public const byte CMD_CODE_GET_STATUS_WORD = (0xE0); // Read Command
        public const byte CMD_CODE_SEND_STATUS_WORD = (0xE1); // Response

        public const byte CMD_CODE_GET_CALIBRATION_DATA = (0xE4); // Read Command
        public const byte CMD_CODE_SEND_CALIBRATION_DATA = (0xE5); // Response

        public const byte CMD_CODE_GET_EEPROM_DATA_INTERNAL = (0xE8); // Read Command
        public const byte CMD_CODE_SEND_EEPROM_DATA_INTERNAL = (0xE9); // Response

        public const byte CMD_CODE_GET_EEPROM_DATA_CUSTOMER = (0xE6); // Read Command
        public const byte CMD_CODE_SEND_EEPROM_DATA_CUSTOMER = (0xE7); // Response

        public enum eChannelID
        {
            /// <summary>
            /// Each value is both the channel's id and its index in saChannels; CHNID_COUNT must
            /// stay last because it sizes that array.
            /// </summary>
            CHNID_VOUT = 0,
            CHIND_IOUT_B1,
            CHNID_POUT,
            CHNID_VOUTSET,
            CHNID_VIN_L1,
            CHNID_VIN_L2,
            CHNID_VIN_L3,
            CHNID_FREQ_L1,
            CHNID_FREQ_L2,
            CHNID_FREQ_L3,
            CHNID_VINT,
            CHIND_IOUT_B2,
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
            CHNID_COUNT
        };

        /// <summary>
        /// These are masks rather than bit numbers and combine by OR. For example, output on plus
        /// clear errors is 0x04 | 0x01 = 0x05, and standby is the absence of every bit (0x00).
        /// </summary>
        public const byte GLOBAL_CONTROL_SET_STANDBY = (0x00);
        public const byte GLOBAL_CONTROL_OUT_ENABLED = (0x04);
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = (0x01);
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = (0x10);

        // Control Word related sections
        public enum ePSControlWord
        {
            /// <summary>
            /// Values are bit numbers 0 to 15 of the 16-bit control word, not masks; bit n is 1
            /// &lt;&lt; n, so PSCTRL_SAVE is 0x8000 and PSCTRL_OVP_EN (bit 4) is 0x10. The NA
            /// entries keep every position filled.
            /// </summary>
            PSCTRL_STANDBY = 0,
            PSCTRL_INHIBIT = 1,
            PSCTRL_2PHASE_OP = 2,
            PSCTRL_3PHASE_OP = 3,
            PSCTRL_OVP_EN = 4,
            PSCTRL_NA5 = 5,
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
        };

        public enum ePSStatusWord
        {
            /// <summary>
            /// Bit numbers 0 to 15 of the 16-bit status word, read the same way as ePSControlWord,
            /// so PSSTS_STATUSID is bit 15, mask 0x8000.
            /// </summary>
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
        };

        /// <summary>
        /// Each equals the uiUnit given in saChannels for the matching channels: VOUT, VINT and
        /// both IOUT channels all use 100.
        /// </summary>
        public const ushort CHN_VOUT_UNITS_EXP = (100);
        public const ushort CHN_VINT_UNITS_EXP = (100);
        public const ushort CHN_IOUT_UNITS_EXP = (100);

        // BOOTLOADER specific data
        public enum eBldFrameData
        {
            /// <summary>
            /// Offsets in a bootloader frame. The first eight match eFrameData; after them come two
            /// status bytes at 8 and 9 and two last-packet bytes at 10 and 11, in place of the data
            /// bytes.
            /// </summary>
            BLD_PACKET_STARTBYTE = 0,
            BLD_PACKET_LENGTH = 1,
            BLD_PACKET_RECEIVER_ADDR = 2,
            BLD_PACKET_SENDER_ADDR = 3,
            BLD_PACKET_STATUS = 4,
            BLD_PACKET_TOKEN = 5,
            BLD_PACKET_DATA_CHANNEL = 6,
            BLD_PACKET_CONTROL_STAT = 7,
            BLD_PACKET_STATUS1 = 8,
            BLD_PACKET_STATUS2 = 9,
            BLD_LAST_PACKET_BYTE1 = 10,
            BLD_LAST_PACKET_BYTE2 = 11
        }

        // Calibration specific data
        public enum eCalibConstID
        {
            /// <summary>
            /// Ids 0 to 16 address calibration constants, so CALIBID_COUNT is 17.
            /// CALIBID_WRITE_TO_EEPROM, at 0xFF, sits apart from them and is not counted.
            /// </summary>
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
            CALIBID_WRITE_TO_EEPROM = 0xFF
        }

        // Calibration pointers with a meaning of their own: 0xFE with 0xAA55 enters calibration
        // mode (0 leaves it), 0xFF stores the constants to EEPROM; below CALIBID_COUNT are constants.
        public enum eCalibrationPointersEvents
        {
            /// <summary>
            /// Equals 17, the first pointer value above the calibration constants.
            /// </summary>
            eEvtCalibrationCount = (int)eCalibConstID.CALIBID_COUNT,
            eEvtCalibrationModeEnable = 0xFE,
            eEvtSaveCalibrationData = (int)eCalibConstID.CALIBID_WRITE_TO_EEPROM
        }

        public enum eCalibModeStatus
        {
            eCalibModeDisable = 0x0000,
            eCalibModeEnable = 0xAA55
        }

        // Indexes into saChannels (the eChannelID of each channel), by what the device reads.
        public enum eChannelIdx
        {
            /// <summary>
            /// Each member aliases an eChannelID value and so is also its saChannels index;
            /// CHNID_PSU_CONTROL1 (19) has no alias here.
            /// </summary>
            eVout_calc = (int)eChannelID.CHNID_VOUT,
            eIout1 = (int)eChannelID.CHIND_IOUT_B1,
            ePout = (int)eChannelID.CHNID_POUT,
            eVref = (int)eChannelID.CHNID_VOUTSET,
            evinL1 = (int)eChannelID.CHNID_VIN_L1,
            evinL2 = (int)eChannelID.CHNID_VIN_L2,
            evinL3 = (int)eChannelID.CHNID_VIN_L3,
            efreqL1 = (int)eChannelID.CHNID_FREQ_L1,
            efreqL2 = (int)eChannelID.CHNID_FREQ_L2,
            efreqL3 = (int)eChannelID.CHNID_FREQ_L3,
            eVInt = (int)eChannelID.CHNID_VINT,
            eIout2 = (int)eChannelID.CHIND_IOUT_B2,
            eErrorIndicator1 = (int)eChannelID.CHNID_ERROR_INDICATOR1,
            eErrorIndicator2 = (int)eChannelID.CHNID_ERROR_INDICATOR2,
            ewarningIndicator = (int)eChannelID.CHNID_WARNING_INDICATOR,
            eAddress = (int)eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT,
            ewriteAddress = (int)eChannelID.CHNID_PSU_ADDRESS_RESET,
            enumberOfFirmware = (int)eChannelID.CHNID_FW_REV,
            econtrolWord = (int)eChannelID.CHNID_PSU_CONTROL,
            estatusWord = (int)eChannelID.CHNID_PSU_STATUS,
            ethermistorTamb = (int)eChannelID.CHNID_TEMPSENSOR0_AMBIENT,
            ethermistorTsec = (int)eChannelID.CHNID_TEMPSENSOR2_SEC,
            eEepromRead = (int)eChannelID.CHNID_RW_EEPROM_CUSTOM,
            eEepromReadRaw = (int)eChannelID.CHNID_RW_EEPROM_STATIC,
            edebugChannelStatuswords = (int)eChannelID.CHNID_DEBUG_STATUS_WORDS,
            eCalibrationData = (int)eChannelID.CHNID_CALIBRATION_DATA,
            eFirmwareOperation = (int)eChannelID.CHNID_BOOTLOAD_MODE,
            eDebugGPIOStatusWord = (int)eChannelID.CHNID_GPIO_STAT_MODE
        }

        // Indexes into saChannels of the channels the SerialCom messages are built for.
        public enum Channel_Codes
        {
            ps_setting_channel = (int)eChannelID.CHNID_VOUTSET,
            eeprom_data_channel = (int)eChannelID.CHNID_RW_EEPROM_CUSTOM,
            eeprom_factory_channel = (int)eChannelID.CHNID_RW_EEPROM_STATIC,
            debug_status_channel = (int)eChannelID.CHNID_DEBUG_STATUS_WORDS,
            calibration_data_channel = (int)eChannelID.CHNID_CALIBRATION_DATA,
            ps_bootloader_channel = (int)eChannelID.CHNID_BOOTLOAD_MODE,
            gpio_status_channel = (int)eChannelID.CHNID_GPIO_STAT_MODE
        }

        // Byte 1 of the payload (after the channel code).
        public enum Messeage_Type
        {
            ReadValue = READ,
            WriteValue = WRITE
        }

        // Byte 4 of the frame (PACKET_STATUS).
        public enum Reply_Request_Types
        {
            NO = NO_RESPONSE_REQUEST,
            YES = RESPONSE_REQUEST
        }

        // Byte 5 of the frame (PACKET_TOKEN); the receiver accepts only 0x01.
        public enum MessageType
        {
            InstrumentCommand = 0x01
        }

        public enum MsgHeader
        {
            /// <summary>
            /// The same start byte that RxedMessageFrame waits for before it reads a frame.
            /// </summary>
            BEG_OF_MESSAGE = 0xFF
        }

        // Bits of the PSU control word sent with the output voltage.
        public enum Control_Bits
        {
            CLR_ERRORS = GLOBAL_CONTROL_CLEAR_ERRORS,
            PS_OUTPUT_ON = GLOBAL_CONTROL_OUT_ENABLED,
            SAVE_FACT_EEPROM = GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM
        }

        // Frame bytes before the payload (start, length, receiver, sender, status, token).
        public const byte MSG_CONTROL_LENGHT = HEADER_LENGTH;
        // The length byte counts the whole frame: these 7 bytes plus the payload.
        public const byte MSG_HEADER_LENGHT_WITHOUT_CRC = PACKET_LENGTH_NODATA;

        /// <summary>
        /// An EEPROM of 256 bytes at 32 bytes a page holds 256 / 32 = 8 pages.
        /// </summary>
        public const ushort PAGE_LENGTH_IN_BYTES = 32;
        public const ushort EEPROM_LENGHT_IN_BYTES = 256;

        #endregion Constant Definitions

        // Device Address defines
        private static byte _receiverAddress = 0x00;
        /// <summary>
        /// Receiver address kept in process-wide static state with no locking, so every caller
        /// reads and changes the same value; it defaults to 0x00.
        /// </summary>
        public static byte ReceiverAddress
        {
            set { _receiverAddress = value; }
            get { return _receiverAddress; }
        }

        /// <summary>
        /// Sender address, defaulting to 0x80, kept and shared the same way as ReceiverAddress.
        /// </summary>
        private static byte _senderAddress = 0x80;
        public static byte SenderAddress
        {
            set { _senderAddress = value; }
            get { return _senderAddress; }
        }

        /// <summary>
        /// Describes one channel; saChannels holds one of these per eChannelID.
        /// </summary>
        public struct sChannel
        {
            /// <summary>
            /// Same value as the channel's eChannelID, and so also its index in saChannels.
            /// </summary>
            public byte bChannel_id;
            /// <summary>
            /// Channel code byte. In saChannels these run 0x81–0x8C, 0x90–0x98, 0xA0, 0xA2 and
            /// 0xE6–0xEB, each used once.
            /// </summary>
            public byte bChannel_code;
            /// <summary>
            /// Write-argument, read-argument and reply lengths in bytes, where 0 means none. For
            /// example, CHNID_FW_REV takes no arguments and replies with 6 bytes, while
            /// CHNID_PSU_ADDRESS_RESET takes 2 and replies with none.
            /// </summary>
            public byte bWriteArgsLengthInBytes;
            public byte bReadArgsLengthInBytes;
            public byte bResponseLengthInBytes;
            /// <summary>
            /// Every saChannels entry sets this to 0xFF.
            /// </summary>
            public byte bRW;
            /// <summary>
            /// Scale for the channel's value: 100 for the output and internal voltage and both
            /// current channels, 1 for power, input voltage, frequency and temperature, and 0 for
            /// the rest.
            /// </summary>
            public ushort uiUnit;

            public sChannel(byte _bChannel_id,
                                    byte _bChannel_code,
                                    byte _bWriteArgsLengthInBytes,
                                    byte _bReadArgsLengthInBytes,
                                    byte _bResponseLengthInBytes,
                                    byte _bRW,
                                    ushort _uiUnit)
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
        /// Entries follow eChannelID order, so saChannels[id].bChannel_id == id. The array length
        /// is CHNID_COUNT (29), and C# rejects an initializer with a different count. Adding a
        /// channel therefore needs both an enum member before CHNID_COUNT and an entry at the same
        /// position here. Every caller reads and writes this one static array.
        /// </summary>
        public static sChannel[] saChannels = new sChannel[(byte)eChannelID.CHNID_COUNT]
            {
                        new sChannel(
                            (byte)eChannelID.CHNID_VOUT,
                            CMD_CODE_SET_VOUT,
                            0,
                            0,
                            2,
                            0xFF,
                            100),
                        new sChannel(
                            (byte)eChannelID.CHIND_IOUT_B1,
                            CMD_CODE_GET_VOUT,
                            0,
                            0,
                            2,
                            0xFF,
                            100),
                        new sChannel(
                            (byte)eChannelID.CHNID_POUT,
                            CMD_CODE_GET_CHANNEL_VAL,
                            0,
                            0,
                            2,
                            0xFF,
                            1),
                        new sChannel(
                            (byte)eChannelID.CHNID_VOUTSET,
                            CMD_CODE_SEND_CHANNEL_VAL,
                            4,
                            0,
                            2,
                            0xFF,
                            100),
                        new sChannel(
                            (byte)eChannelID.CHNID_VIN_L1,
                            0x85,
                            0,
                            0,
                            2,
                            0xFF,
                            1),
                        new sChannel(
                            (byte)eChannelID.CHNID_VIN_L2,
                            0x86,
                            0,
                            0,
                            2,
                            0xFF,
                            1),
                         new sChannel(
                            (byte)eChannelID.CHNID_VIN_L3,
                            0x87,
                            0,
                            0,
                            2,
                            0xFF,
                            1),
                         new sChannel(
                            (byte)eChannelID.CHNID_FREQ_L1,
                            0x88,
                            0,
                            0,
                            2,
                            0xFF,
                            1),
                        new sChannel(
                            (byte)eChannelID.CHNID_FREQ_L2,
                            0x89,
                            0,
                            0,
                            2,
                            0xFF,
                            1),

                        new sChannel(
                            (byte)eChannelID.CHNID_FREQ_L3,
                            0x8A,
                            0,
                            0,
                            2,
                            0xFF,
                            1),

                        new sChannel(
                            (byte)eChannelID.CHNID_VINT,
                            0x8B,
                            0,
                            0,
                            2,
                            0xFF,
                            100),
                        new sChannel(
                            (byte)eChannelID.CHIND_IOUT_B2,
                            0x8C,
                            0,
                            0,
                            2,
                            0xFF,
                            100),
                        new sChannel(
                            (byte)eChannelID.CHNID_ERROR_INDICATOR1,
                            0x90,
                            0,
                            0,
                            2,
                            0xFF,
                            0),

                        new sChannel(
                            (byte)eChannelID.CHNID_ERROR_INDICATOR2,
                            0x91,
                            0,
                            0,
                            2,
                            0xFF,
                            0),
                        new sChannel(
                            (byte)eChannelID.CHNID_WARNING_INDICATOR,
                            0x92,
                            0,
                            0,
                            2,
                            0xFF,
                            0),
                        new sChannel(
                            (byte)eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT,
                            0x93,
                            2,
                            0,
                            2,
                            0xFF,
                            0),
                        new sChannel(
                            (byte)eChannelID.CHNID_PSU_ADDRESS_RESET,
                            0x94,
                            2,
                            0,
                            0,
                            0xFF,
                            0),
                        new sChannel(
                            (byte)eChannelID.CHNID_FW_REV,
                            0x95,
                            0,
                            0,
                            6,
                            0xFF,
                            0),
                        new sChannel(
                            (byte)eChannelID.CHNID_PSU_CONTROL,
                            0x96,
                            2,
                            0,
                            2,
                            0xFF,
                            0),

                        new sChannel(
                            (byte)eChannelID.CHNID_PSU_CONTROL1,
                            0x97,
                            2,
                            0,
                            0,
                            0xFF,
                            0),
                        new sChannel(
                            (byte)eChannelID.CHNID_PSU_STATUS,
                            0x98,
                            0,
                            0,
                            2,
                            0xFF,
                            0),
                        new sChannel(
                            (byte)eChannelID.CHNID_TEMPSENSOR0_AMBIENT,
                            0xA0,
                            0,
                            0,
                            2,
                            0xFF,
                            1),

                        new sChannel(
                            (byte)eChannelID.CHNID_TEMPSENSOR2_SEC,
                            0xA2,
                            0,
                            0,
                            2,
                            0xFF,
                            1),
                        new sChannel(
                            (byte)eChannelID.CHNID_RW_EEPROM_CUSTOM,
                            0xE6,
                            2,
                            3,
                            0,
                            0xFF,
                            0),
                        new sChannel(
                            (byte)eChannelID.CHNID_RW_EEPROM_STATIC,
                            0xE7,
                            2,
                            0,
                            0,
                            0xFF,
                            0),
                        new sChannel(
                            (byte)eChannelID.CHNID_DEBUG_STATUS_WORDS,
                            0xE8,
                            2,
                            0,
                            8,
                            0xFF,
                            0),

                        new sChannel(
                            (byte)eChannelID.CHNID_CALIBRATION_DATA,
                            0xE9,
                            3,
                            1,
                            3,
                            0xFF,
                            0),
                        new sChannel(
                            (byte)eChannelID.CHNID_BOOTLOAD_MODE,
                            0xEA,
                            5,
                            5,
                            6,
                            0xFF,
                            0),
                        new sChannel(
                            (byte)eChannelID.CHNID_GPIO_STAT_MODE,
                            0xEB,
                            2,
                            0,
                            8,
                            0xFF,
                            0)
                };

        #region Protocol Functions

        /// <summary>
        /// Takes one received byte and returns true only on the byte that completes a frame whose
        /// checksum matches; sFinalRxMsg is then a copy of the finished message. On any other byte
        /// it returns false, and sFinalRxMsg is a copy of the partial message whose baRxMessageData
        /// still refers to the array being filled.
        /// </summary>
        public static bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {
            try
            {
                // eEvtMng holds a RxMessageEvt value as a byte; 0 means waiting for a start byte.
                switch (eEvtMng)
                {
                    case (byte)RxMessageEvt.eEvtStartByte:
                        {
                            // Any byte other than 0xFF is dropped here, so noise before a frame is
                            // skipped. The start byte is added to the sum but not stored yet; the
                            // length state writes it at index 0.
                            if (rxbyte == (byte)0xFF)
                            {
                                eEvtMng = (byte)RxMessageEvt.eEvtLength;
                                sRxedMessage.uiCRC = (ushort)(sRxedMessage.uiCRC + rxbyte);
                            }
                        }
                        break;

                    // Lengths below 7 are not turned away here, and such a frame later writes past
                    // its array and ends in the catch below. For example, with length 6 the token
                    // goes to index 5 and the count becomes 6, not 5. The frame then stays in the
                    // data state, so the next byte is written at index 6 and throws.
                    case (byte)RxMessageEvt.eEvtLength:
                        {
                            sRxedMessage.baRxMessageData = new byte[rxbyte];
                            sRxedMessage.bLength = rxbyte;
                            eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;
                            sRxedMessage.uiCRC = (ushort)(sRxedMessage.uiCRC + rxbyte);

                            // Build RxedMessageData;
                            sRxedMessage.bRxMessageDataByteCount = 0;
                            // The array is sized by the length byte because that byte counts the
                            // whole frame, start and checksum included; for example, length 9
                            // gives indexes 0 to 8, with the checksum at 8. A fresh array per
                            // frame means a message already returned is not overwritten by the
                            // next one.
                            sRxedMessage.baRxMessageData = new byte[sRxedMessage.bLength];
                            // Index 0 gets the start byte, which must have been 0xFF to reach this
                            // state, and index 1 gets the length, so the offsets match eFrameData.
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = 0xFF;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;

                        }
                        break;

                    // The byte after the length is stored as the receiver address and the next one
                    // as the sender address, as in eFrameData. Follow this order of states, not
                    // the order of the cases below.
                    case (byte)RxMessageEvt.eEvtSenderAddress:
                        {
                            sRxedMessage.bSenderAddress = rxbyte;
                            eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                            sRxedMessage.uiCRC = (ushort)(sRxedMessage.uiCRC + rxbyte);
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        }
                        break;

                    case (byte)RxMessageEvt.eEvtReceiverAddress:
                        {
                            sRxedMessage.bReceiverAddress = rxbyte;
                            eEvtMng = (byte)RxMessageEvt.eEvtSenderAddress;
                            sRxedMessage.uiCRC = (ushort)(sRxedMessage.uiCRC + rxbyte);
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        }
                        break;

                    // Status byte at index 4, the position of Reply_Request_Types.
                    case (byte)RxMessageEvt.eEvtStatus:
                        {
                            sRxedMessage.bStatus = rxbyte;
                            eEvtMng = (byte)RxMessageEvt.eEvtToken;
                            sRxedMessage.uiCRC = (ushort)(sRxedMessage.uiCRC + rxbyte);
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        }
                        break;

                    case (byte)RxMessageEvt.eEvtToken:
                        {
                            // Only token 0x01 is accepted; any other value drops the frame and
                            // clears the sum. The rejected byte is not rechecked as a start byte,
                            // so a 0xFF here is lost.
                            if (rxbyte == (byte)0x01)
                            {
                                eEvtMng = (byte)RxMessageEvt.eEvtData;
                                sRxedMessage.uiCRC = (ushort)(sRxedMessage.uiCRC + rxbyte);
                                sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                                // A frame without data bytes goes straight to the checksum.
                                if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength - 1))
                                {
                                    // After the token the count is 6, so this branch is taken when
                                    // the length is 7: six header bytes plus the checksum.
                                    eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                                }
                            }
                            else
                            {
                                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                                sRxedMessage.uiCRC = 0;
                            }
                        }
                        break;

                    case (byte)(RxMessageEvt.eEvtData):
                        {
                            // Payload bytes are stored as they come with no escaping, so a 0xFF
                            // inside the payload is plain data. Storing stops at length - 1,
                            // leaving the last slot for the checksum. For example, with length 9
                            // the data go to indexes 6 and 7, and the count of 8 moves to the
                            // checksum state.
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                            sRxedMessage.uiCRC = (ushort)(sRxedMessage.uiCRC + rxbyte);
                            if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength - 1))
                            {
                                eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                            }
                        }
                        break;

                    case (byte)(RxMessageEvt.eEvtCRCByte):
                        {
                            // The checksum is the low byte of the plain sum of every earlier frame
                            // byte, start byte included, not CRC8. For example, for FF 07 00 80 01
                            // 01 the sum is 255 + 7 + 0 + 128 + 1 + 1 = 392 = 0x188, so the frame
                            // must end with 0x88. The ushort sum would wrap at 65536, a multiple
                            // of 256, so the low byte stays correct.
                            if (rxbyte == (sRxedMessage.uiCRC & (0x00FF)))
                            {
                                // sFinalRxMsg is copied before the checksum is stored, so its
                                // bRxMessageDataByteCount is length - 1. The struct copy shares
                                // the array, so the stored checksum still appears at the last
                                // index of sFinalRxMsg.baRxMessageData.
                                sFinalRxMsg = sRxedMessage;
                                sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                                sRxedMessage.uiCRC = 0;
                                return true;
                            }
                            else
                            {
                                // A mismatch drops the whole frame with no other sign than the
                                // false result.
                                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                                sRxedMessage.uiCRC = 0;
                            }
                        }
                        break;
                }
                // Reached for every byte that did not finish a frame, including dropped ones.
                sFinalRxMsg = sRxedMessage;
                return false;
            }
            catch
            {
                // Any exception, such as a write past the array after a too-small length byte,
                // returns the parser to waiting for a start byte and reports no frame.
                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                sRxedMessage.uiCRC = 0;
                sFinalRxMsg = sRxedMessage;
                return false;
            }
        }

        /// <summary>
        /// Only the state and uiCRC are reset here; the partial buffer is left as it is.
        /// </summary>
        public static void ResetRxedMessageFrame()
        {
            // The next length byte allocates a new array before any later frame can complete, so
            // the stale partial buffer is never part of a returned message.
            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
            sRxedMessage.uiCRC = 0;
        }

        /// <summary>
        /// A parsed frame: header fields copied out of their bytes, the whole frame in
        /// baRxMessageData, and the running byte sum in uiCRC.
        /// </summary>
        public struct RxMessage
        {
            public byte bChannel_id;
            public byte bChannel_code;
            public byte bLength;
            public byte bReceiverAddress;
            public byte bSenderAddress;
            /// <summary>
            /// Holds the full frame, from start byte to checksum, in eFrameData order.
            /// </summary>
            public byte[] baRxMessageData;
            /// <summary>
            /// Number of bytes stored so far, which is also the next index to write.
            /// </summary>
            public byte bRxMessageDataByteCount;
            public byte bStatus;
            public ushort uiCRC;
        }

        /// <summary>
        /// One state per frame field; the data state repeats until only the checksum slot is left.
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
        /// The frame being assembled, shared by every call of RxedMessageFrame.
        /// </summary>
        private static RxMessage sRxedMessage;
        private static byte[] RxMessageBuffer = new byte[255];

        public struct TxMessage
        {
            public bool bWaitReply;
            public byte[] baTxMessage;
        }

        public static bool bLittleEndian = true;
        /// <summary>
        /// Current parser state as a RxMessageEvt value; it is public, and ResetRxedMessageFrame
        /// sets it back to the start-byte state.
        /// </summary>
        public static byte eEvtMng = (byte)RxMessageEvt.eEvtStartByte;

        #endregion Protocol Functions

        // ----------------------------------------------
        // CRC Functions Definitions
        // ----------------------------------------------
        #region CRC Functions

        public static int CRC8(byte[] data, int datalength)
        {

            // CRC-8 with polynomial 0x07, shifting the most significant bit first. The start value
            // 0xFFFF matters only in its low byte, because left shifts never carry upper bits down
            // and the mask after each byte drops them, so it acts as 0xFF. For example, for data
            // {0x00} the value 0xFF is shifted eight times through F9, F5, ED, DD, BD, 7D, FA and
            // F3, giving 0xF3.
            int crc = 0xffff;
            // Reads datalength bytes from index 0, so datalength must not exceed data.Length. With
            // datalength 0 or less no byte is read, and the unmasked start value 0xFFFF (65535) is
            // returned.
            for (int i = 0; i < datalength; i++)
            {
                crc = crc ^ (data[i] & 0x00ff);
                for (int j = 8; j > 0; j--)
                {
                    if ((crc & 0x0080) != 0)
                    {
                        crc = crc << 1;
                        crc = crc ^ 0x07;
                    }
                    else
                    {
                        crc = crc << 1;
                    }
                }
                // Drops the bits pushed above bit 7 so the next byte starts from an 8-bit
                // remainder.
                crc = crc & (0x00ff);
            }
            return crc;
        }

        public static ushort CRC16(byte[] data, int datalength)
        {
            // CRC-16 with polynomial 0x1021, start value 0xFFFF, most significant bit first and no
            // final XOR; each byte is XORed into the high byte. With datalength 0 the result is
            // 0xFFFF.
            ushort crc = 0xffff;

            for (int i = 0; i < datalength; i++)
            {
                crc = (ushort)(crc ^ ((data[i] & 0x00ff) << 8));
                for (int j = 8; j > 0; j--)
                {
                    // The ushort casts drop the bit shifted out of the top, which keeps the
                    // remainder 16 bits wide.
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (ushort)(crc << 1);
                        crc = (ushort)(crc ^ 0x1021);
                    }
                    else
                    {
                        crc = (ushort)(crc << 1);
                    }
                }
            }
            return crc;
        }

        #endregion CRC Functions
    }
}
