/*
 * Describes a byte-oriented serial frame protocol and decodes incoming frames one byte at a time.
 * Enums and constants give channel ids, command codes, frame byte offsets and the bit positions of
 * the control and status words. saChannels maps each channel id to its wire code and its argument
 * and response lengths. RxedMessageFrame runs a state machine held in static fields, so it serves
 * one byte stream at a time: feed it each received byte until it returns true, and call
 * ResetRxedMessageFrame to drop a partial frame. Received frames are checked with an 8-bit
 * additive checksum; CRC8 and CRC16 are separate helpers that the parser does not call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Controls.DataVisualization;
using System.Windows.Controls.DataVisualization.Charting;

namespace JalraRen.TCP4000_H090
{
    /// <summary>
    /// All members are static, so the parser state below is a single shared instance for the whole
    /// process, not one per caller.
    /// </summary>
    public static class Protocol_TCP4000_H090
    {


        /// <summary>
        /// CALIB ID Enum
        /// </summary>
        public enum eCalibConstID : int
        {
            /// <summary>
            /// Ids 0x00 to 0x10 name seventeen calibration constants, and CALIBID_COUNT (0x11)
            /// equals that number; CALIBID_WRITE_TO_EEPROM sits outside the range at 0xFF.
            /// </summary>
            CALIBID_GAIN_L1 = 0x00,
            CALIBID_GAIN_L2 = 0x01,
            CALIBID_GAIN_L3 = 0x02,
            CALIBID_PRIM_CURR_LIMIT = 0x03,
            CALIBID_GAIN_VOUT_SET_1 = 0x04, // Vout reference voltage for low power range
            CALIBID_OFFSET_VOUT_SET_1 = 0x05, // Vout reference voltage for low power range
            CALIBID_GAIN_VINT = 0x06,
            CALIBID_OFFSET_VINT = 0x07,
            CALIBID_GAIN_VOUT = 0x08,
            CALIBID_OFFSET_VOUT = 0x09,
            CALIBID_GAIN_IOUT = 0x0A,
            CALIBID_OFFSET_IOUT = 0x0B,
            CALIBID_IOUT_PWM = 0x0C,
            CALIBID_VOUT_PWM = 0x0D,
            CALIBID_GAIN_VOUT_SET_2 = 0x0E, // Vout reference voltage for high power range
            CALIBID_OFFSET_VOUT_SET_2 = 0x0F, // Vout reference voltage for high power range
            CALIBID_CRC = 0x10,
            CALIBID_COUNT = 0x11,
            CALIBID_WRITE_TO_EEPROM = 0xFF,
        }

        /// <summary>
        /// Rx Frame message Structure
        /// </summary>
        public struct RxMessage
        {
            public byte bChannel_id;          // Channel
            public byte bChannel_code;         // Command code
            /// <summary>
            /// Copied from the frame's second byte; it counts the whole frame from start byte
            /// through checksum, so a frame with no data bytes has length 7 (PACKET_LENGTH_NODATA).
            /// </summary>
            public byte bLength;
            /// <summary>
            /// The parser stores the fourth frame byte here and the third one in bSenderAddress.
            /// </summary>
            public byte bReceiverAddress;
            public byte bSenderAddress;
            /// <summary>
            /// Holds the entire frame as received, with the start byte at index 0 and the checksum
            /// last, so eFrameData offsets index into it directly.
            /// </summary>
            public byte[] baRxMessageData; // RX buffer 
            /// <summary>
            /// Next write index into baRxMessageData, which equals the number of frame bytes stored
            /// so far.
            /// </summary>
            public byte bRxMessageDataByteCount; // RX byte index
            public byte bStatus;
            /// <summary>
            /// Despite the name, a running 16-bit sum of every byte from the start byte to the last
            /// data byte; only its low 8 bits are compared with the frame's final byte, and a wrap
            /// past 65535 leaves those bits unchanged.
            /// </summary>
            public ushort uiCRC; // Received CRC

        }
        /// <summary>
        /// Tx Frame message structure
        /// </summary>
        public struct TxMessage
        {
            public bool bWaitReply; // Wait for reply message 
            public byte[] baTxMessage; // Final Tx Message To MCU

        }
        /// <summary>
        /// Channel Frame
        /// </summary>
        public struct sChannel
        {
            public byte bChannel_id;
            public byte bChannel_code;         // Command code
            /// <summary>
            /// In saChannels this is 0 for read-only channels and between 2 and 5 otherwise.
            /// </summary>
            public byte bWriteArgsLengthInBytes;        // Command arguments length (bytes)
            /// <summary>
            /// Non-zero only for the EEPROM-custom (3), calibration (1) and bootload (5) entries of
            /// saChannels.
            /// </summary>
            public byte bReadArgsLengthInBytes; // Frame read Arguments Length (bytes)
            /// <summary>
            /// Bytes expected back, for example 6 for CHNID_FW_REV and 8 for
            /// CHNID_DEBUG_STATUS_WORDS, while CHNID_PSU_ADDRESS_RESET, CHNID_PSU_CONTROL1 and the
            /// EEPROM entries expect none.
            /// </summary>
            public byte bResponseLengthInBytes;
            public byte bRW; // only read/write can be enabled in mirgration from firmware to GUI. The blocks type strings to be passed to MCU is considered here.
            /// <summary>
            /// In saChannels this is 100 for the VOUT, IOUT, VOUTSET and VINT channels, 1 for
            /// power, input voltage, frequency and temperature channels, and 0 for the rest.
            /// </summary>
            public ushort uiUnit; // unit structure

            /// <summary>
            /// Takes the fields in declaration order, which is also the column order of the
            /// saChannels entries.
            /// </summary>
            public sChannel(byte _bChannel_id, byte _bChannel_code, byte _bWriteArgsLengthInBytes, byte _bReadArgsLengthInBytes, byte _bResponseLengthInBytes, byte _bRW, ushort _uiUnit)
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
        /// Channel ID Enum
        /// </summary>
        public enum eChannelID : int
        {
            /// <summary>
            /// Each id is also the index of its entry in saChannels, because the table lists the
            /// channels in id order.
            /// </summary>
            CHNID_VOUT = 0x00,
            CHNID_IOUT = 0x01,
            CHNID_POUT = 0x02,
            CHNID_VOUTSET = 0x03,
            CHNID_VIN_L1 = 0x04,
            CHNID_VIN_L2 = 0x05,
            CHNID_VIN_L3 = 0x06,
            CHNID_FREQ_L1 = 0x07,
            CHNID_FREQ_L2 = 0x08,
            CHNID_FREQ_L3 = 0x09,
            CHNID_VINT = 0x0A,
            CHNID_ERROR_INDICATOR1 = 0x0B,
            CHNID_ERROR_INDICATOR2 = 0x0C,
            CHNID_WARNING_INDICATOR = 0x0D,
            CHNID_PSU_ADDRESS_ASSIGNMENT = 0x0E,
            CHNID_PSU_ADDRESS_RESET = 0x0F,
            CHNID_FW_REV = 0x10,
            CHNID_PSU_CONTROL = 0x11,
            CHNID_PSU_CONTROL1 = 0x12,
            CHNID_PSU_STATUS = 0x13,

            CHNID_TEMPSENSOR0_AMBIENT = 0x14,
            CHNID_TEMPSENSOR2_SEC = 0x15,

            CHNID_RW_EEPROM_CUSTOM = 0x16,
            CHNID_RW_EEPROM_STATIC = 0x17,

            CHNID_DEBUG_STATUS_WORDS = 0x18,

            CHNID_CALIBRATION_DATA = 0x19,

            /// <summary>
            /// Its saChannels entry has 5 write bytes and 5 read bytes, the largest argument
            /// lengths in the table.
            /// </summary>
            CHNID_BOOTLOAD_MODE = 0x1A,
            /// <summary>
            /// 27, the number of entries in saChannels and one past the last id.
            /// </summary>
            CHNID_COUNT = 0x1B
        }
        /// <summary>
        /// Command ID Enum
        /// </summary>
        public enum eCmdID : int
        {
            /// <summary>
            /// Sequential ids 0 to 14, with CMDID_TOTAL_CMD_COUNT as their count; the byte codes
            /// sent on the wire are the CMD_CODE_ constants.
            /// </summary>
            CMDID_SET_VOUT = 0x00,
            CMDID_GET_VOUT = 0x01,
            CMDID_GET_CHANNEL_VAL = 0x02,
            CMDID_SEND_CHANNEL_VAL = 0x03,
            CMDID_BLD_WRITE = 0x04,
            CMDID_BLD_REPLY_STATUS = 0x05,
            CMDID_BLD_REPLY_PACKET = 0x06,
            CMDID_GET_STATUS_WORD = 0x07,
            CMDID_SEND_STATUS_WORD = 0x08,
            CMDID_GET_CALIBRATION_DATA = 0x09,
            CMDID_SEND_CALIBRATION_DATA = 0x0A,
            CMDID_GET_EEPROM_DATA_CUSTOMER = 0x0B,
            CMDID_SEND_EEPROM_DATA_CUSTOMER = 0x0C,
            CMDID_GET_EEPROM_DATA_INTERNAL = 0x0D,
            CMDID_SEND_EEPROM_DATA_INTERNAL = 0x0E,

            CMDID_TOTAL_CMD_COUNT = 0x0F
        }
        /// <summary>
        /// FRAME enum data
        /// </summary>
        public enum eFrameData : int
        {
            /// <summary>
            /// HEADER_LENGTH covers offsets 0 to 5; offset 8 is the first payload byte after the
            /// channel and control/status bytes. Received frames keep these offsets in
            /// baRxMessageData because the parser also stores the start byte.
            /// </summary>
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
        public enum eBldFrameData : int
        {
            /// <summary>
            /// Uses the same eight leading offsets as eFrameData, then two status bytes at 8 and 9
            /// and two bytes at 10 and 11.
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
        /// <summary>
        /// PSU control word bits
        /// </summary>
        public enum ePSControlWord : int
        {
            /// <summary>
            /// Values are bit positions in a 16-bit word, so a mask is 1 shifted left by the value:
            /// PSCTRL_OVP_EN gives 0x0010 and PSCTRL_SAVE gives 0x8000.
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
        }
        /// <summary>
        /// PSU status word bits
        /// </summary>
        public enum ePSStatusWord : int
        {
            /// <summary>
            /// Bit positions as in ePSControlWord; PSSTS_PRESENT, for example, corresponds to mask
            /// 0x0010.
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
        }
        public const byte HEADER_LENGTH = 6; // Start byte, Length, Receiver Addr, Sender Addr, Status, Token
        public const byte CRC_LENGTH = 1;
        public const byte WORD_LENGTH = 2;
        public const byte CHANNEL_CTRL_LENGTH = 2;
        public const byte BOOTLOADER_CRC8_LENGTH = 1;
		public const byte WRITE = 0x80; // Token
        public const byte READ = 0x00; // Token
        public const byte NO_RESPONSE_REQUEST = 0x00;
        /// <summary>
        /// 0x01 is also the only token value RxedMessageFrame accepts in a received frame.
        /// </summary>
        public const byte RESPONSE_REQUEST = 0x01;

        public const UInt16 DEV_ADDRESS_RESET_KEY = 0x3355;
        public const byte GLOBAL_ADDRESS = 0xFF;
        /// <summary>
        /// 6 header bytes plus 1 checksum byte give 7, the length byte of a frame with no data; at
        /// this length the parser goes straight from the token to the checksum.
        /// </summary>
        public const int PACKET_LENGTH_NODATA = HEADER_LENGTH + CRC_LENGTH;
        public const UInt32 VOUT_MIN = 30000;
        public const UInt32 VOUT_MAX = 100000;
        public const UInt16 VOUT_SET_UNIT_MV = 0x0A;
        public const UInt16 CONVERT_TO_MILIVOLT = 1000;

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
        public const UInt16 CHN_VOUT_UNITS_EXP = 100;
        public const UInt16 CHN_VINT_UNITS_EXP = 100;
        public const UInt16 CHN_IOUT_UNITS_EXP = 100;
        public static bool bLittleEndian = true; // Endianity of the message. Default is little endian
        /// <summary>
        /// The frame being assembled persists between calls, so a frame can arrive split over many
        /// calls. A returned copy shares this data array until the next length byte allocates a
        /// fresh one.
        /// </summary>
        private static RxMessage sRxedMessage;
        private static byte[] RxMessageBuffer = new byte[255];
        private static byte _receiverAddress = 0x00; // address for which we are sending message
        private static byte _senderAddress = 0x80; // our address
        public static byte ReceiverAddress { get { return _receiverAddress; } set { _receiverAddress = value; } } // address for which we are sending message
        public static byte SenderAddress { get { return _senderAddress; } set { _senderAddress = value; } } // our address
        /// <summary>
        /// Holds an RxMessageEvt value as a byte. Because it is public, writing it from outside
        /// moves the parser directly; ResetRxedMessageFrame restarts it together with the running
        /// sum.
        /// </summary>
        public static byte eEvtMng = (byte)RxMessageEvt.eEvtStartByte; // Event for State Machine
        /// <summary>
        /// Event manager for Rx State Machine
        /// </summary>
        private enum RxMessageEvt : int
        {
            /// <summary>
            /// The states run in the order the bytes arrive, from start byte to checksum; eEvtData
            /// repeats once per payload byte.
            /// </summary>
            eEvtStartByte = 0x00,   //!< Start byte
            eEvtLength,             //!< Packet length byte
            eEvtReceiverAddress,    //!< Our Address byte
            eEvtSenderAddress,      //!< Remote Address byte
            eEvtStatus,             //!< Status of the remote packet
            eEvtToken,              //!< Token of the remote packet
            eEvtData,               //!< Data byte
            eEvtCRCByte             //!< CRC byte
        } ;
         /// <summary>
        /// Protocol Channels
        /// </summary>

        public static sChannel[] saChannels = new sChannel[]{
            
            new sChannel((byte)eChannelID.CHNID_VOUT, CMD_CODE_SET_VOUT,0,0,2,0xFF,CHN_VOUT_UNITS_EXP),

            new sChannel((byte)eChannelID.CHNID_IOUT,CMD_CODE_GET_VOUT,0,0,2,0xFF,CHN_VOUT_UNITS_EXP),

            new sChannel((byte)eChannelID.CHNID_POUT, CMD_CODE_GET_CHANNEL_VAL,0,0,2,0xFF,1),
            new sChannel((byte)eChannelID.CHNID_VOUTSET, CMD_CODE_SEND_CHANNEL_VAL,4,0,2,0xFF,CHN_VINT_UNITS_EXP),
            new sChannel((byte)eChannelID.CHNID_VIN_L1, 0x85,0,0,2,0xFF,1),
            new sChannel((byte)eChannelID.CHNID_VIN_L2 ,0x86,0,0,2,0xFF,1),
            new sChannel((byte)eChannelID.CHNID_VIN_L3 ,0x87,0,0,2,0xFF,1),
            new sChannel((byte)eChannelID.CHNID_FREQ_L1,0x88,0,0,2,0xFF,1),
            new sChannel((byte)eChannelID.CHNID_FREQ_L2,0x89,0,0,2,0xFF,1),
            new sChannel((byte)eChannelID.CHNID_FREQ_L3 ,0x8A,0,0,2,0xFF,1),
            new sChannel((byte)eChannelID.CHNID_VINT ,0x8B,0,0,2,0xFF,CHN_IOUT_UNITS_EXP),
            new sChannel((byte)eChannelID.CHNID_ERROR_INDICATOR1,0x90,0,0,2,0xFF,0),
            new sChannel((byte)eChannelID.CHNID_ERROR_INDICATOR2,0x91,0,0,2,0xFF,0),
            new sChannel((byte)eChannelID.CHNID_WARNING_INDICATOR,0x92,0,0,2,0xFF,0),
            new sChannel((byte)eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT,0x93,2,0,2,0xFF,0),
            new sChannel((byte)eChannelID.CHNID_PSU_ADDRESS_RESET,0x94,2,0,0,0xFF,0),
            new sChannel((byte)eChannelID.CHNID_FW_REV,0x95,0,0,6,0xFF,0),
            new sChannel((byte)eChannelID.CHNID_PSU_CONTROL,0x96,2,0,2,0xFF,0),
            new sChannel((byte)eChannelID.CHNID_PSU_CONTROL1,0x97,2,0,0,0xFF,0),
            new sChannel((byte)eChannelID.CHNID_PSU_STATUS,0x98,0,0,2,0xFF,0),
            new sChannel((byte)eChannelID.CHNID_TEMPSENSOR0_AMBIENT,0xA0,0,0,2,0xFF,1),
            new sChannel((byte)eChannelID.CHNID_TEMPSENSOR2_SEC,0xA2,0,0,2,0xFF,1),
            new sChannel((byte)eChannelID.CHNID_RW_EEPROM_CUSTOM,CMD_CODE_GET_EEPROM_DATA_CUSTOMER,2,3,0,0xFF,0),
            new sChannel((byte)eChannelID.CHNID_RW_EEPROM_STATIC,CMD_CODE_SEND_EEPROM_DATA_CUSTOMER,2,0,0,0xFF,0),
            new sChannel((byte)eChannelID.CHNID_DEBUG_STATUS_WORDS,0xE8,2,0,8,0xFF,0),
            new sChannel((byte)eChannelID.CHNID_CALIBRATION_DATA,0xE9,3,1,3,0xFF,0),
            new sChannel((byte)eChannelID.CHNID_BOOTLOAD_MODE,0xEA,5,5,6,0xFF,0)
        };
        /// <summary>
        /// Channel ids as indexes into saChannels (eChannel_chN is saChannels[N], the same value as
        /// eChannelID), as the device class passes them to TxMsg_Read/WriteChnannelVal and matches
        /// them against saChannels[].bChannel_id.
        /// </summary>
        public const byte eChannel_ch0 = 0;
        public const byte eChannel_ch1 = 1;
        public const byte eChannel_ch2 = 2;
        public const byte eChannel_ch3 = 3;
        public const byte eChannel_ch4 = 4;
        public const byte eChannel_ch5 = 5;
        public const byte eChannel_ch6 = 6;
        public const byte eChannel_ch7 = 7;
        public const byte eChannel_ch8 = 8;
        public const byte eChannel_ch9 = 9;
        public const byte eChannel_ch10 = 10;
        public const byte eChannel_ch11 = 11;
        public const byte eChannel_ch12 = 12;
        public const byte eChannel_ch13 = 13;
        public const byte eChannel_ch14 = 14;
        public const byte eChannel_ch15 = 15;
        public const byte eChannel_ch16 = 16;
        public const byte eChannel_ch17 = 17;
        public const byte eChannel_ch19 = 19;
        public const byte eChannel_ch20 = 20;
        public const byte eChannel_ch21 = 21;
        public const byte eChannel_ch22 = 22;
        public const byte eChannel_ch23 = 23;
        public const byte eChannel_ch24 = 24;
        public const byte eChannel_ch25 = 25;
        public const byte eChannel_ch26 = 26;
        /// <summary>
        /// Wire code 230 (0xE6) of channel 22 (CHNID_RW_EEPROM_CUSTOM): reply codes below it are plain
        /// channel values, codes from it up are EEPROM, calibration, debug-status and bootloader replies.
        /// </summary>
        public const byte eChannel_ch230_eeprom_ch22_2phase = CMD_CODE_GET_EEPROM_DATA_CUSTOMER;
        public const byte BIN_00000000_11111111 = 0xFF;
        /// <summary>
        /// Rx Message Frame
        /// </summary>

        public static bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {

            // Takes one received byte per call and returns true only on the call whose checksum
            // byte matches the sum; sFinalRxMsg then holds the complete frame. Every other call
            // returns false, and sFinalRxMsg is then only the partial state.
            try
            {

                switch (eEvtMng)
                {
                    case (byte)RxMessageEvt.eEvtStartByte:
                        {
                            // Bytes before a 0xFF are discarded. The sum starts from zero only
                            // because every path back to this state clears it.
                            if (rxbyte == 0xFF)
                            {
                                // Startbyte found
                                eEvtMng = (byte)RxMessageEvt.eEvtLength;

                                sRxedMessage.uiCRC += rxbyte;
                            }

                            break;
                        }
                    case (byte)RxMessageEvt.eEvtLength:
                        {
                            // Read Packet length

                            sRxedMessage.baRxMessageData = new byte[rxbyte];
                            sRxedMessage.bLength = rxbyte;

                            eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress; // Next state

                            sRxedMessage.uiCRC += rxbyte;
                            sRxedMessage.bRxMessageDataByteCount = 0x00;
                            sRxedMessage.baRxMessageData = new byte[sRxedMessage.bLength];
                            // The start byte and the length are written into the new array at
                            // indexes 0 and 1, so the array mirrors the whole frame; the count
                            // then stands at 2.
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = 0xFF;
                            sRxedMessage.bRxMessageDataByteCount += 1;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount += 1;


                            break;
                        }
                    case (byte)RxMessageEvt.eEvtReceiverAddress:
                        {
                            // No address is compared, so frames for any address are accepted.
                            sRxedMessage.bSenderAddress = rxbyte;
                            eEvtMng = (byte)RxMessageEvt.eEvtSenderAddress;
                            sRxedMessage.uiCRC += rxbyte;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount += 1;
                            break;
                        }
                    case (byte)RxMessageEvt.eEvtSenderAddress:
                        {
                            sRxedMessage.bReceiverAddress = rxbyte;
                            eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                            sRxedMessage.uiCRC += rxbyte;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount += 1;
                            break;
                        }
                    case (byte)RxMessageEvt.eEvtStatus:
                        {
                            sRxedMessage.bStatus = rxbyte;
                            eEvtMng = (byte)RxMessageEvt.eEvtToken;
                            sRxedMessage.uiCRC += rxbyte;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount += 1;
                            break;
                        }
                    case (byte)RxMessageEvt.eEvtToken:
                        {
                            // Only a token of 0x01 continues the frame. Any other value drops the
                            // frame, and that byte is not rechecked as a possible start byte.
                            if (rxbyte == 0x01)
                            {
                                eEvtMng = (byte)RxMessageEvt.eEvtData;
                                sRxedMessage.uiCRC += rxbyte;
                                sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                                sRxedMessage.bRxMessageDataByteCount += 1;
                                // With length 7 the token is the last byte before the checksum:
                                // the count reaches 6, which equals 7 - 1, so the data state is
                                // skipped.
                                if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength - 1)) eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                            }
                            else
                            {
                                // reset as the packet seems to be currupted
                                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                                sRxedMessage.uiCRC = 0x00;
                            }
                            break;
                        }
                    case (byte)RxMessageEvt.eEvtData:
                        {
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                            sRxedMessage.uiCRC += rxbyte;
                            // Index bLength - 1 is kept for the checksum. With length 9, data
                            // bytes fill indexes 6 and 7, and the switch happens when the count
                            // reaches 8.
                            if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength - 1)) eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;

                            break;
                        }
                    case (byte)RxMessageEvt.eEvtCRCByte:
                        {

                            // Example: FF 07 00 80 00 01 sums to 391, which is 0x187, so the
                            // checksum byte must be 0x87.
                            if (rxbyte == (sRxedMessage.uiCRC & 0xFF))
                            {
                                // The struct is copied before the checksum is stored, so the
                                // copy's count is bLength - 1. Its array is the same object,
                                // though, and still receives the checksum byte at that index.
                                sFinalRxMsg = sRxedMessage;
                                sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                                sRxedMessage.bRxMessageDataByteCount++;
                                // Resetting here lets the very next byte start a new frame.
                                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                                sRxedMessage.uiCRC = 0x00;
                                return true;
                            }
                            else
                            {
                                // A mismatched checksum discards the frame without notice; the
                                // caller only sees false.
                                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;

                                sRxedMessage.uiCRC = 0x00;
                            }

                            break;
                        }
                }
                sFinalRxMsg = sRxedMessage;
                return false;
            }
            catch
            {
                // Reached when a write runs past the array, which happens for any length byte
                // below 7 (a length of 0 fails at index 0). The frame is dropped and parsing
                // restarts at the start byte.
                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                sRxedMessage.uiCRC = 0x00;
                sFinalRxMsg = sRxedMessage;
                return false;

            }
        }
        /// <summary>
        /// Forces the parser back to waiting for a start byte, for example before a new request.
        /// The state and the running checksum are reset here.
        /// </summary>
        public static void ResetRxedMessageFrame()
        {
            // The partial array and byte count are left as they are; the next length byte replaces
            // both.
            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
            sRxedMessage.uiCRC = 0x00;
        }

        /// <summary>
        /// CRC8. Polynomial feedback = 0x07.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="datalength"></param>
        /// <returns></returns>
       public static int CRC8(byte[] data, int datalength)
        {


            // Only bits 0 to 7 ever reach the tested bit 0x80, and the upper bits are masked off
            // after each byte, so this start value behaves as 0xFF. With datalength 0 the loop
            // never runs and 0xFFFF is returned unmasked. A datalength above data.Length throws
            // IndexOutOfRangeException.
            int crc = 0xFFFF;
            for (int i = 0; i < datalength; i++)
            {
                crc ^= (data[i] & 0xFF);
                // Processes the byte most significant bit first: eight shifts, each followed by
                // the XOR when bit 7 was set before the shift.
                for (int j = 0; j < 8; j++)
                    if ((crc & 0x80) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x07; // (x^8 + x^2 + x +1)
                    }
                    else crc <<= 1;
                crc &= 0xFF;
            }

            return crc;
        }

        /// <summary>
        /// CRC 16
        /// </summary>
        /// <param name="data"></param>
        /// <param name="datalength"></param>
        /// <returns></returns>
        public static UInt16 CRC16(byte[] data, int datalength)
        {
            // Start value 0xFFFF, polynomial 0x1021, bits taken most significant first and no
            // final XOR: the parameter set commonly called CRC-16/CCITT-FALSE. datalength bounds
            // the bytes read and must not exceed data.Length.
            UInt16 crc = 0xFFFF;
            for (int i = 0; i < datalength; i++)
            {
                // Each byte enters at the top of the 16-bit register, so its highest bit is tested
                // first.
                crc ^= (UInt16)((UInt16)(data[i] & 0xFF) << 8);
                for (int j = 0; j < 8; j++)
                    if ((crc & 0x8000) != 0)
                    {
                        // Compound assignment on a UInt16 casts the result back, so the shift
                        // drops bit 15 and the register stays 16 bits wide.
                        crc <<= 1;
                        crc ^= 0x1021; // (x^16 + x^12 +x^5 + 1)
                    }
                    else crc <<= 1;
            }

            return (UInt16)crc;
        }
    }
}
