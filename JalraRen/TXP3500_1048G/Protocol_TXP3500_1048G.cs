using System;
using System.Linq;

namespace JalraRen.TXP3500_1048G
{
    /// <summary>
    /// Static class to host protocol variables and functions.
    /// </summary>
    /// 
    public static class Protocol_TXP3500_1048G
    {
        /// <summary>
        /// Receiver buffer for incoming data via UART. Limmited to 255 bytes.
        /// </summary>
        static byte[] RxMessageBuffer = new byte[255];
        /// <summary>
        /// Index of incoming data input in receiver buffer.
        /// </summary>
        static byte RxBufferIdx = 0;
        /// <summary>
        /// Byte order of the system is Little Endian. WORD data will be bit swapped.
        /// </summary>
        public static bool bLittleEndian = true;

        /// <summary>
        /// Default Receiver address
        /// </summary>
        static byte _receiverAddress = 0x00;
        /// <summary>
        /// ReceiverAddress field in the message frame. PSU will reply to this address. 
        /// </summary>
        public static byte ReceiverAddress
        {
            get { return _receiverAddress; }
            set { _receiverAddress = value; }
        }
        /// <summary>
        /// Set by the application before sending commands to PSU.
        /// </summary>
        static byte _senderAddress = 0x80;
        /// <summary>
        /// SenderAddress field in the message frame. PSUwill reply from this address.
        /// </summary>
        public static byte SenderAddress
        {
            get { return _senderAddress; }
            set { _senderAddress = value; }
        }
        /// <summary>
        /// Rx Message frame event manager
        /// </summary>
        public static byte eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
        /// <summary>
        /// Rx Message frame event manager
        /// </summary>
        enum RxMessageEvt
        {
            eEvtStartByte = 0,
            eEvtLength,
            eEvtReceiverAddress,
            eEvtSenderAddress,
            eEvtStatus,
            eEvtToken,
            eEvtData,
            eEvtCRCByte
        };
        /// <summary>
        /// Structure for final Rx message.
        /// </summary>
        public struct RxMessage
        {
            /// <summary>
            /// bChannel_id and bChannel_code are never set by the receiver. They keep their default
            /// value of zero unless the caller fills them in.
            /// </summary>
            public byte bChannel_id;
            public byte bChannel_code;
            public byte bLength;
            public byte bReceiverAddress;
            public byte bSenderAddress;
            /// <summary>
            /// The data array covers the whole frame from the start byte on, not only the data
            /// field.
            /// </summary>
            public byte[] baRxMessageData;
            public byte bRxMessageDataByteCount;
            public byte bStatus;
            public ushort uiCRC;
        }
        static RxMessage sRxedMessage;
        /// <summary>
        /// Structure for Tx message.
        /// </summary>
        public struct TxMessage
        {
            public Boolean bWaitReply;
            public byte[] baTxMessage;
        }
        /// <summary>
        /// Message frames for the application layer.
        /// </summary>
        public enum eFrameData
        {
            PACKET_STARTBYTE = 0,
            PACKET_LENGTH,            /* Packet data length immediately following the Length byte */
            PACKET_RECEIVER_ADDR,
            PACKET_SENDER_ADDR,
            PACKET_STATUS,
            PACKET_TOKEN,
            PACKET_DATA_CHANNEL,
            PACKET_CONTROL_STAT,
            PACKET_DATABYTE1,
        }
        /// <summary>
        /// Message frames for the Bootload layer.
        /// </summary>
        public enum eBldFrameData
        {
            BLD_PACKET_STARTBYTE = 0,         /* Index of first byte of a packet */
            BLD_PACKET_LENGTH,                /* Packet data length immediately following the Length byte */
            BLD_PACKET_RECEIVER_ADDR,
            BLD_PACKET_SENDER_ADDR,
            BLD_PACKET_STATUS,
            BLD_PACKET_TOKEN,
            BLD_PACKET_DATA_CHANNEL,          /* Index of bootload command */
            BLD_PACKET_CONTROL_STAT,                  /* Handshake and Mode word */
            BLD_PACKET_STATUS1,
            BLD_PACKET_STATUS2,
            BLD_LAST_PACKET_BYTE1,
            BLD_LAST_PACKET_BYTE2
        }
        /// <summary>
        /// List of all commands in the protocol
        /// for use in all communication related functions.
        /// </summary>
        public enum eCmdID
        {
            /// <summary>
            /// The hex values in these comments are not the enum values, which run from 0 upward.
            /// The CMD_CODE_ constants carry the bytes sent on the wire.
            /// </summary>
            CMDID_SET_VOUT = 0,          /* 0x81 Packet to set output voltage */
            CMDID_GET_VOUT,              /* 0x82 Packet to get output voltage */
            CMDID_GET_CHANNEL_VAL,       /* 0x83 * Get the value of a channel */
            CMDID_SEND_CHANNEL_VAL,      /* 0x84 * Send reply back for the channel */
            CMDID_BLD_WRITE,             /* 0xF0 Write byte(s) to bootload buffer */
            CMDID_BLD_REPLY_STATUS,      /* 0xF1 Status of Bootloading operation */
            CMDID_BLD_REPLY_PACKET,      /* 0xF2 Data acknowledgement */
            CMDID_GET_STATUS_WORD,       /* 0xE0 * Get 16 bits of system status */
            CMDID_SEND_STATUS_WORD,      /* 0xE1 Send 16 bits of system status */
            CMDID_GET_CALIBRATION_DATA,  /* 0xE4 * Get calibration data */
            CMDID_SEND_CALIBRATION_DATA, /* 0xE5 Send calibration data */
            CMDID_GET_EEPROM_DATA_CUSTOMER, /* 0xE6 * Get EEPROM data */
            CMDID_SEND_EEPROM_DATA_CUSTOMER,/* 0xE7 Send EEPROM data */
            CMDID_GET_EEPROM_DATA_INTERNAL, /* 0xE8 * Get EEPROM data */
            CMDID_SEND_EEPROM_DATA_INTERNAL,/* 0xE9 Send EEPROM data */
            CMDID_TOTAL_CMD_COUNT
        };
        /// <summary>
        /// Packet header byte index which acts as start of the PSU commands.
        /// </summary>
        public const byte HEADER_LENGTH = 6;
        /// <summary>
        /// CRC8 byte length in a PSU command packet.
        /// </summary>
        public const byte CRC_LENGTH = 1;
        /// <summary>
        /// Length of a word in bytes
        /// </summary>
        public const byte WORD_LENGTH = 2;
        /// <summary>
        /// Channel data and control word length.
        /// </summary>
        public const byte CHANNEL_CTRL_LENGTH = 2;
        /// <summary>
        /// CRC8 for bootload command packet.
        /// </summary>
        public const byte BOOTLOADER_CRC8_LENGTH = 1;
        /// <summary>
        /// Channel R/W field is used to determine if data should be written into a channel
        /// </summary>
        public const byte WRITE = 0x80;
        /// <summary>
        /// Channel R/W field is used to determine if data is to be read from a channel
        /// </summary>
        public const byte READ = 0x00;
        /// <summary>
        /// No reply is requested to PSU device.
        /// </summary>
        public const byte NO_RESPONSE_REQUEST = 0;
        /// <summary>
        /// Reply from PSU device is requested.
        /// </summary>
        public const byte RESPONSE_REQUEST = 1;
        /// <summary>
        /// Reset key to reset address to factory default
        /// </summary>
        public const ushort DEV_ADDRESS_RESET_KEY = 0x3355;
        /// <summary>
        /// Address for Global control instead of PSU address
        /// </summary>
        public const byte GLOBAL_ADDRESS = 0xFF;
        /// <summary>
        /// Minimum possible size of a packet, when it has no data field. 
        /// When all fields of a packet frame with the exception of the data field are used.
        /// Always set packet data size according to the command set used.
        /// </summary>
        public const int PACKET_LENGTH_NODATA = 7;
        /// <summary>
        /// Command packet field to set PSU's output voltage.
        /// Channel R/W field is used to determine if data is to be read from or written into a channel
        /// </summary>
        public const byte CMD_CODE_SET_VOUT = 0x81;
        /// <summary>
        /// Command packet field to get PSU's output voltage.
        /// Channel R/W field is used to determine if data is to be read from or written into a channel
        /// </summary>
        public const byte CMD_CODE_GET_VOUT = 0x82;
        /// <summary>
        /// Channel R/W field is used to determine if data is to be read from or written into a channel
        /// </summary>
        public const byte CMD_CODE_GET_CHANNEL_VAL = 0x83;
        /// <summary>
        /// Channel R/W field is used to determine if data is to be read from or written into a channel
        /// </summary>
        public const byte CMD_CODE_SEND_CHANNEL_VAL = 0x84;
        /// <summary>
        /// Command packet field to send bootload command/data.
        /// </summary>
        public const byte CMD_CODE_BLD_WRITE = 0xF0;
        /// <summary>
        /// Command packet field to send bootload operation reply.
        /// </summary>
        public const byte CMD_CODE_BLD_REPLY = 0xF1;
        /// <summary>
        /// Command packet field to get two bytes of system status word.
        /// </summary>
        public const byte CMD_CODE_GET_STATUS_WORD = 0xE0;
        /// <summary>
        /// Command packet field to send two bytes of system status word.
        /// </summary>
        public const byte CMD_CODE_SEND_STATUS_WORD = 0xE1;
        /// <summary>
        /// Command packet field to get PSU's calibration data.
        /// </summary>
        public const byte CMD_CODE_GET_CALIBRATION_DATA = 0xE4;
        /// <summary>
        /// Command packet field to send PSU's calibration data.
        /// </summary>
        public const byte CMD_CODE_SEND_CALIBRATION_DATA = 0xE5;
        /// <summary>
        /// Command packet field to get PSU's internal EEPROM data.
        /// </summary>
        public const byte CMD_CODE_GET_EEPROM_DATA_INTERNAL = 0xE8;
        /// <summary>
        /// Command packet field to send PSU's internal EEPROM data.
        /// </summary>
        public const byte CMD_CODE_SEND_EEPROM_DATA_INTERNAL = 0xE9;
        /// <summary>
        /// Command packet field to get PSU's customer EEPROM data.
        /// </summary>
        public const byte CMD_CODE_GET_EEPROM_DATA_CUSTOMER = 0xE6;
        /// <summary>
        /// Command packet field to send PSU's customer EEPROM data.
        /// </summary>
        public const byte CMD_CODE_SEND_EEPROM_DATA_CUSTOMER = 0xE7;
        /// <summary>
        /// Command packet bit field to set PSU standby
        /// </summary>
        public const byte GLOBAL_CONTROL_SET_STANDBY = 0x00;
        /// <summary>
        /// Command packet bit field to set output enabled
        /// </summary>
        public const byte GLOBAL_CONTROL_OUT_ENABLED = 0x04;
        /// <summary>
        /// Command packet bit field to clear errors
        /// </summary>
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = 0x01;
        /// <summary>
        /// Command packet bit field to save voltage value to EEPROM
        /// </summary>
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = 0x10;
        /// <summary>
        /// Scaling exponent for Vout channel
        /// </summary>
        public const UInt16 CHN_VOUT_UNITS_EXP = 1000;
        /// <summary>
        /// Scaling exponent for Vin channel
        /// </summary>
        public const UInt16 CHN_VINT_UNITS_EXP = 1000;
        /// <summary>
        /// Scaling exponent for Iout channel
        /// </summary>
        public const UInt16 CHN_IOUT_UNITS_EXP = 100;
        /// <summary>
        /// Supported control modes/channel group or family
        /// </summary>
        public enum ePSControlWord
        {
            /// <summary>
            /// Each member names a bit position in the 16-bit control word, from 0 to 15. It is not
            /// a value of its own.
            /// </summary>
            PSCTRL_STANDBY = 0,                //Responds from both standby and ready
            PSCTRL_INHIBIT,                     
            PSCTRL_2PHASE_OP,             //Only valid when ready
            PSCTRL_3PHASE_OP,            //Only valid when ready
            PSCTRL_OVP_EN,                    //Only valid when ready
            PSCTRL_FCD,                            //Only valid when ready
            PSCTRL_NA6,
            PSCTRL_NA7,
            PSCTRL_NA8,
            PSCTRL_NA9,
            PSCTRL_NA10,
            PSCTRL_NA11,
            PSCTRL_NA12,
            PSCTRL_NA13,
            PSCTRL_NA14,
            PSCTRL_SAVE                      //Save command
        }
        /// <summary>
        /// Supported status words/channel group or family
        /// </summary>
        public enum ePSStatusWord {
            /// <summary>
            /// Each member names a bit position in the 16-bit status word, from 0 to 15.
            /// </summary>
            PSSTS_ERROR = 0,          //Error that disables out
            PSSTS_WARNING,               //Warning not significant to disable out
            PSSTS_ENABLE,              //Only in ready state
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
        }
        /// <summary>
        /// Defines list of channels accessed in the protocol for TXP3500_1048G
        /// based power supply system.
        /// </summary>
        public enum eChannelID
        {
            /// <summary>
            /// These values are also positions in saChannels. The two lists must keep the same
            /// order, because a lookup by index returns the wrong channel if they drift apart.
            /// </summary>
            CHNID_VOUT = 0x00,         /* 0x00 */
            CHNID_IOUT,                     /* 0x01 */
            CHNID_POUT,                    /* 0x02 */
            CHNID_VOUTSET,            /* 0x03 */
            CHNID_VIN_L1,                  /* 0x04 */
            CHNID_VIN_L2,                  /* 0x05 */
            CHNID_VIN_L3,                  /* 0x06 */
            CHNID_FREQ_L1,               /* 0x07 */
            CHNID_FREQ_L2,               /* 0x08 */
            CHNID_FREQ_L3,               /* 0x09 */
            CHNID_VINT,                    /* 0x0A */
            CHNID_FAN_SPEED_READ, /* 0x0B */
            CHNID_VMARGIN,              /* 0x0C */
            CHNID_ERROR_INDICATOR1, /* 0x0D */
            CHNID_ERROR_INDICATOR2, /* 0x0E */
            CHNID_WARNING_INDICATOR,/* 0x0F */
            CHNID_PSU_ADDRESS_ASSIGNMENT, /* 0x10 */
            CHNID_PSU_ADDRESS_RESET, /* 0x11 */
            CHNID_FW_REV,                /* 0x12 */
            CHNID_PSU_CONTROL,    /* 0x13 */
            CHNID_PSU_CONTROL1,  /* 0x14 */
            CHNID_PSU_STATUS,     /* 0x15 */
            CHNID_TEMPSENSOR0_AMBIENT,/* 0x16 */
            CHNID_TEMPSENSOR2_SEC,/* 0x17 */
            CHNID_FAN_SPEED_SET, /* 0x18 */
            CHNID_RW_EEPROM_CUSTOM, /* 0x19 */
            CHNID_RW_EEPROM_STATIC, /* 0x1A */
            CHNID_DEBUG_STATUS_WORDS,/* 0x1B */
            CHNID_CALIBRATION_DATA,  /* 0x1C */
            CHNID_BOOTLOAD_MODE, /* 0x1D */
            CHNID_COUNT                  /* Total number of channels */
        };
        /// <summary>
        /// Names the device uses for the channel ids of eChannelID (bChannel_id in saChannels).
        /// </summary>
        public enum EChannel
        {
            eVout = eChannelID.CHNID_VOUT,
            eIout = eChannelID.CHNID_IOUT,
            ePout = eChannelID.CHNID_POUT,
            eVinL12 = eChannelID.CHNID_VIN_L1,
            eVinL23 = eChannelID.CHNID_VIN_L2,
            eVinL31 = eChannelID.CHNID_VIN_L3,
            eFreqL12 = eChannelID.CHNID_FREQ_L1,
            eFreqL23 = eChannelID.CHNID_FREQ_L2,
            eFreqL31 = eChannelID.CHNID_FREQ_L3,
            eVint = eChannelID.CHNID_VINT,
            eFanSpeed = eChannelID.CHNID_FAN_SPEED_READ,
            eVmargin = eChannelID.CHNID_VMARGIN,
            eErrorIndicator1 = eChannelID.CHNID_ERROR_INDICATOR1,
            eErrorIndicator2 = eChannelID.CHNID_ERROR_INDICATOR2,
            eWarningIndicator = eChannelID.CHNID_WARNING_INDICATOR,
            eDevAdr = eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT,
            eFwRev = eChannelID.CHNID_FW_REV,
            eControlWord = eChannelID.CHNID_PSU_CONTROL,
            eStatusWord = eChannelID.CHNID_PSU_STATUS,
            eTamb = eChannelID.CHNID_TEMPSENSOR0_AMBIENT,
            eTsec = eChannelID.CHNID_TEMPSENSOR2_SEC,
            eFanSpeedDuty = eChannelID.CHNID_FAN_SPEED_SET,
            eEepromData1 = eChannelID.CHNID_RW_EEPROM_CUSTOM,
            eEepromData2 = eChannelID.CHNID_RW_EEPROM_STATIC,
            eDebugStatusWord = eChannelID.CHNID_DEBUG_STATUS_WORDS,
            eCalibrData = eChannelID.CHNID_CALIBRATION_DATA,
            eBldReply = eChannelID.CHNID_BOOTLOAD_MODE
        };
        /// <summary>
        /// eCalibConstID - CalibrationDataID
        /// </summary>
        public enum eCalibConstID
        {
            CALIBID_GAIN_L1=0,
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
            /// <summary>
            /// This value counts the IDs from CALIBID_GAIN_L1 through CALIBID_CRC.
            /// CALIBID_WRITE_TO_EEPROM lies outside that range on purpose.
            /// </summary>
            CALIBID_COUNT = CALIBID_CRC + 1,
            CALIBID_WRITE_TO_EEPROM = 255
        };

        /// <summary>
        /// Channel control structure. 
        /// This structure holds the information required to process
        /// a acceptd channel by the PSU.
        /// A listof channels is indexed in the order of eChannelID.
        /// Fill in the list in that order. 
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
            /// <summary>
            /// The table entries use 0xFF for bRW throughout. Zero lengths mean that no argument or
            /// no reply is expected.
            /// </summary>
            public sChannel(byte _bChannel_id,
                            byte _bChannel_code,
                            byte _bWriteArgsLengthInBytes,
                            byte _bReadArgsLengthInBytes,
                            byte _bResponseLengthInBytes,
                            byte _bRW,
                            UInt16 _uiUnit)
            {
                this.bChannel_id = _bChannel_id;
                this.bChannel_code = _bChannel_code;
                this.bWriteArgsLengthInBytes = _bWriteArgsLengthInBytes;
                this.bReadArgsLengthInBytes = _bReadArgsLengthInBytes;
                this.bResponseLengthInBytes = _bResponseLengthInBytes;
                this.bRW = _bRW;
                this.uiUnit = _uiUnit;
            }
        };
        /// <summary>
        /// Supported channels and commands.
        /// In the same order as eChannelID
        /// </summary>
        public static sChannel[] saChannels = 
            {
                new sChannel((byte)eChannelID.CHNID_VOUT, CMD_CODE_SET_VOUT, 
                             0, 0, WORD_LENGTH, 0xFF, CHN_VOUT_UNITS_EXP),
                new sChannel((byte)eChannelID.CHNID_IOUT, CMD_CODE_GET_VOUT, 
                             0, 0, WORD_LENGTH, 0xFF, CHN_IOUT_UNITS_EXP),
                new sChannel((byte)eChannelID.CHNID_POUT, CMD_CODE_GET_CHANNEL_VAL, 
                             0, 0, WORD_LENGTH, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_VOUTSET, CMD_CODE_SEND_CHANNEL_VAL,
                             4, 0, WORD_LENGTH, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_VIN_L1, 0x85, 
                             0, 0, WORD_LENGTH, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_VIN_L2, 0x86, 
                             0, 0, WORD_LENGTH, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_VIN_L3, 0x87, 
                             0, 0, WORD_LENGTH, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_FREQ_L1, 0x88, 
                             0, 0, WORD_LENGTH, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_FREQ_L2, 0x89, 
                             0, 0, WORD_LENGTH, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_FREQ_L3, 0x8A, 
                             0, 0, WORD_LENGTH, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_VINT, 0x8B,
                             0, 0, WORD_LENGTH, 0xFF, CHN_VINT_UNITS_EXP),
                new sChannel((byte)eChannelID.CHNID_FAN_SPEED_READ, 0x8C, 
                             0, 0, WORD_LENGTH, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_VMARGIN, 0x8D, 
                             0, 0, WORD_LENGTH, 0xFF, CHN_VINT_UNITS_EXP),
                new sChannel((byte)eChannelID.CHNID_ERROR_INDICATOR1, 0x90, 
                             0, 0, WORD_LENGTH, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_ERROR_INDICATOR2, 0x91, 
                             0, 0, WORD_LENGTH, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_WARNING_INDICATOR, 0x92, 
                             0, 0, WORD_LENGTH, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT, 0x93, 
                             2, 0, WORD_LENGTH, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_PSU_ADDRESS_RESET, 0x94, 
                             WORD_LENGTH, 0, 0, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_FW_REV, 0x95,
                             0, 0, 6, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_PSU_CONTROL, 0x96,
                             2, 0, 2, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_PSU_CONTROL1, 0x97,
                             2, 0, 0, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_PSU_STATUS, 0x98,
                             0, 0, 2, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_TEMPSENSOR0_AMBIENT, 0xA0,
                             0, 0, 2, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_TEMPSENSOR2_SEC, 0xA2,
                             0, 0, 2, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_FAN_SPEED_SET, 0xA3,
                             2, 0, 2, 0xFF, 10),
                new sChannel((byte)eChannelID.CHNID_RW_EEPROM_CUSTOM, 0xE6,
                             2, 3, 0, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_RW_EEPROM_STATIC, 0xE7,
                             2, 0, 0, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_DEBUG_STATUS_WORDS, 0xE8,
                             2, 0, 8, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_CALIBRATION_DATA, 0xE9,
                             3, 1, 3, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_BOOTLOAD_MODE, 0xEA,
                             5, 5, 6, 0xFF, 0)
};
        /// <summary>
        /// Calculate CRC8 for the given data byte array.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="datalength"></param>
        /// <returns></returns>
        public static int CRC8(byte[] data, int datalength)
        {
            int i, j;
            // The register starts at 0xFFFF, but it is masked to 8 bits after each byte. In
            // effect, the first byte is combined with 0xFF. With the polynomial 0x07, an input of
            // zero length returns 0xFFFF and not an 8-bit value.
            int crc = 0xFFFF;

            for (i = 0; i < datalength; i++)
            {
                crc ^= data[i] & 0xFF;

                for (j = 0; j < 8; j++)
                {
                    if ((crc & 0x0080) != 0)
                    {
                        crc <<= 1;
                        // The value 7 is the CRC-8 polynomial x^8+x^2+x+1, with its top bit
                        // implied.
                        crc ^= 7;
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
                // The masking keeps the register at 8 bits, because the left shifts would
                // otherwise carry bits above bit 7.
                crc &= 0xFF;
            }
            return crc;
        }
        /// <summary>
        /// CRC16
        /// </summary>
        /// <param name="data"></param>
        /// <param name="datalength"></param>
        /// <returns></returns>
        public static UInt16 CRC16(byte[] data, int datalength)
        {
            int i, j;
            // With the polynomial 0x1021 (4129) and a start value of 0xFFFF, this is the
            // CRC-16/CCITT-FALSE form. Each byte goes in high-order bit first.
            UInt16 crc = 0xFFFF;

            for (i = 0; i < datalength; i++)
            {
                // The byte is XORed into the high byte of the register because the check runs from
                // the most significant bit down.
                crc = (UInt16)(crc ^ ((data[i] & 0xFF) << 8));

                for (j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc <<= 1;
                        // The value 4129 is 0x1021. The UInt16 type drops the bit shifted out of
                        // the top, so no mask is needed.
                        crc ^= 4129;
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
        /// Feeds one received byte into the frame state machine.
        /// Returns true when a complete frame with a matching checksum has been received.
        /// </summary>
        /// <param name="rxbyte"></param>
        /// <param name="sFinalRxMsg"></param>
        /// <returns></returns>
        public static bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {
            try
            {
                // eEvtMng is public and static, and it is shared by every caller. Bytes from two
                // ports, or from two threads, must not be fed in at once.
                switch (eEvtMng)
                {
                    //Start byte: 0xFF
                    case (byte)RxMessageEvt.eEvtStartByte:
                        // Bytes that arrive before 0xFF are thrown away, and this is how the
                        // receiver catches up with the stream after an error.
                        if (rxbyte == 0xFF)
                        {
                       
                            eEvtMng = (byte)RxMessageEvt.eEvtLength;
                            // uiCRC is cleared on a token mismatch, a checksum result, the end of a
                            // frame, the catch block and ResetRxedMessageFrame, so the sum starts
                            // from 0 here. The start byte always adds 0xFF.
                            sRxedMessage.uiCRC += rxbyte;
                        }
                        break;
                
                
                    //(byte)eFrameData.PACKET_LENGTH = 0x01
                    case (byte)RxMessageEvt.eEvtLength:
                        // The array is allocated again two lines below, so this first allocation
                        // is always replaced.
                        sRxedMessage.baRxMessageData = new byte[rxbyte];
                        sRxedMessage.bLength = rxbyte;
                        // After the length byte comes the receiver address, then the sender
                        // address, in the order of eFrameData. Both enums must be kept in step
                        // with the real byte order.
                        eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.bRxMessageDataByteCount = 0;
                        sRxedMessage.baRxMessageData = new byte[sRxedMessage.bLength];
                        // The start byte and the length are written back into the buffer, so the
                        // array holds the frame from its first byte. A length below 2 makes these
                        // writes throw, and the catch block resets the receiver.
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = 0xFF;  
                        sRxedMessage.bRxMessageDataByteCount += 1;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] =
                            (byte)sRxedMessage.bLength;
                        sRxedMessage.bRxMessageDataByteCount += 1;
                        break;
                

                    //(byte)eFrameData.PACKET_SENDER_ADDR = 0x03
                    case (byte)RxMessageEvt.eEvtSenderAddress:
                        sRxedMessage.bSenderAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = (byte)rxbyte;
                        sRxedMessage.bRxMessageDataByteCount += 1;
                        break;

                
                    //(byte)eFrameData.PACKET_RECEIVER_ADDR = 0x02
                    case (byte)RxMessageEvt.eEvtReceiverAddress:
                        sRxedMessage.bReceiverAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtSenderAddress;
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = (byte)rxbyte;
                        sRxedMessage.bRxMessageDataByteCount += 1;
                        break;

                
                    //(byte)eFrameData.PACKET_STATUS = 0x04
                    //Data field: Status byte
                    case (byte)RxMessageEvt.eEvtStatus:
                        sRxedMessage.bStatus = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtToken;
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = (byte)rxbyte;
                        sRxedMessage.bRxMessageDataByteCount += 1;
                        break;

                    //(byte)eFrameData.PACKET_TOKEN = 0x05, token value must be 0x01
                    case (byte)RxMessageEvt.eEvtToken:
                        // Any token other than 0x01 drops the frame and clears the running sum,
                        // and the next byte is then taken as a possible start byte.
                        if (rxbyte == 0x01)
                        {
                            eEvtMng = (sRxedMessage.bLength == PACKET_LENGTH_NODATA) ? (byte)RxMessageEvt.eEvtCRCByte : (byte)RxMessageEvt.eEvtData;
                            sRxedMessage.uiCRC += rxbyte;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = (byte)rxbyte;
                            sRxedMessage.bRxMessageDataByteCount += 1;
                        }
                        else
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0x00;
                        }
                        break;

                    //(byte)eFrameData.PACKET_DATA_CHANNEL = 0x06
                    //Data field: Channels related data
                    case (byte)RxMessageEvt.eEvtData:
                        // If the length byte is 6 or less, the counter is already past bLength - 1
                        // here, so the comparison below never matches. The write then runs off the
                        // end of the array, and the catch block sends the receiver back to the
                        // start byte.
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = (byte)rxbyte;
                        sRxedMessage.bRxMessageDataByteCount += 1;
                        sRxedMessage.uiCRC += rxbyte;
                        // Data keeps coming until the array holds bLength - 1 bytes, which leaves
                        // the last slot for the checksum. The length byte therefore counts the
                        // whole frame, start byte and checksum included. With a length of 8, six
                        // header bytes and one data byte are read, then the checksum.
                        if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength - 1))
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                        }
                        break;
                        

                    //(byte)eFrameData.PACKET_CONTROL_STAT = 0x07
                    //Last byte: CRC byte
                    case (byte)RxMessageEvt.eEvtCRCByte:
                        // The checksum is the low byte of the plain sum of every byte from the
                        // 0xFF start byte through the last data byte, not the CRC8 or CRC16
                        // routines. For example, bytes FF 08 80 00 00 01 05 sum to 0x18D, so the
                        // expected checksum byte is 0x8D.
                        if (rxbyte == (byte)sRxedMessage.uiCRC)
                        {
                            // The copy is taken before the checksum byte is stored, so the
                            // returned message holds bLength - 1 bytes in use and its byte count
                            // stops short of the checksum. The array is shared with the copy, so
                            // the store below also reaches the caller's array.
                            sFinalRxMsg = sRxedMessage;
                            // For a length byte of N, the array has N slots and the checksum lands
                            // in slot N - 1, its last one.
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = (byte)rxbyte;
                            sRxedMessage.bRxMessageDataByteCount += 1;
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;
                            return true;
                        }
                        else
                        {
                            // On a checksum mismatch the frame is dropped in silence and the
                            // receiver waits for a new 0xFF.
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;
                        }
                        break;
                }
                sFinalRxMsg = sRxedMessage;
                return false;
            }
            #region exception handling
            catch
            {
                // An exception here most often comes from indexing past the array that the length
                // byte sized.
                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                sRxedMessage.uiCRC = 0;
                sFinalRxMsg = sRxedMessage;
                return false;
            }
            #endregion

        }
        /// <summary>
        /// Resets the receive state machine to wait for a start byte.
        /// </summary>
		public static void ResetRxedMessageFrame()
		{
			// The state and uiCRC are reset; the partial buffer stays as it is.
			eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
			sRxedMessage.uiCRC = 0;
		}
    }
}
