/*
 * Builds and parses the byte frames of a serial protocol to a power supply unit.
 * CreateCompleteTxMessage lays out a frame as follows: start byte 0xFF, total length, receiver,
 * sender, status, token, then a payload that starts with a channel code from saChannels, and
 * finally a one-byte additive checksum. RxedMessageFrame takes received bytes one per call and
 * walks the RxMessageEvt states. It collects the frame in the static sRxedMessage and returns true
 * when the checksum matches. createTimeOutedEmptyMessage queues a synthetic reply filled with 0xFF
 * for a request that got no answer. The parser state lives in static fields, so all instances
 * share one parser.
 */
using GARDEREX_Library;
using System.Collections.Concurrent;
using System;

namespace GardeRex_Devices.TCP3500_24S590
{

    public class Protocol_TCP3500_24S590 : Protocol
    {
        /// <summary>
        /// RxedMessageFrame's out parameter has the same name and hides this field, so parsing
        /// never assigns it.
        /// </summary>
        public RxMessage sFinalRxMsg = new RxMessage_TCP3500_24S590();

        /// <summary>
        /// States of the receive parser. The parser takes the receiver address before the sender
        /// address, as in eFrameData.
        /// </summary>
        private enum RxMessageEvt : int
        {
            eEvtStartByte,
            eEvtLength,
            eEvtReceiverAddress,
            eEvtSenderAddress,
            eEvtStatus,
            eEvtToken,
            /// <summary>
            /// Runs once for every payload byte until the stored count reaches bLength - 1; frames
            /// whose length equals PACKET_LENGTH_NODATA skip this state.
            /// </summary>
            eEvtData,
            eEvtCRCByte
        }

        /// <summary>
        /// Each value is also the index of its entry in saChannels, whose 27 entries follow this
        /// order, and CHNID_COUNT (27) is the entry count. The byte sent on the wire is the entry's
        /// bChannel_code, not this id.
        /// </summary>
        public enum eChannelID : int
        {
            CHNID_VOUT = 0,
            CHNID_IOUT = 1,
            CHNID_POUT = 2,
            CHNID_VOUTSET = 3,
            CHNID_VIN_L1 = 4,
            CHNID_VIN_L2 = 5,
            CHNID_VIN_L3 = 6,
            CHNID_FREQ_L1 = 7,
            CHNID_FREQ_L2 = 8,
            CHNID_FREQ_L3 = 9,
            CHNID_VINT = 10,
            CHNID_ERROR_INDICATOR1 = 11,
            CHNID_ERROR_INDICATOR2 = 12,
            CHNID_WARNING_INDICATOR = 13,
            CHNID_PSU_ADDRESS_ASSIGNMENT = 14,
            CHNID_PSU_ADDRESS_RESET = 15,
            CHNID_FW_REV = 16,
            CHNID_PSU_CONTROL = 17,
            CHNID_PSU_CONTROL1 = 18,
            CHNID_PSU_STATUS = 19,
            CHNID_TEMPSENSOR0_AMBIENT = 20,
            CHNID_TEMPSENSOR2_SEC = 21,
            CHNID_RW_EEPROM_CUSTOM = 22,
            CHNID_RW_EEPROM_STATIC = 23,
            CHNID_DEBUG_STATUS_WORDS = 24,
            CHNID_CALIBRATION_DATA = 25,
            CHNID_BOOTLOAD_MODE = 26,
            CHNID_COUNT
        }

        /// <summary>
        /// Channel ids (positions in saChannels) under the names SerialComMessages uses. The
        /// measured values follow the ReadBackValues slots their cases fill; PS_CTRL_STATUS is the
        /// channel the address search polls (0x10, the firmware revision).
        /// </summary>
        public enum CTLCHANNEL : int
        {
            PS_VOUT_MEAS = (int)eChannelID.CHNID_VOUT,
            PS_IOUT_MEAS = (int)eChannelID.CHNID_IOUT,
            PS_PIN_MEAS = (int)eChannelID.CHNID_POUT,
            PS_VOUT_SET = (int)eChannelID.CHNID_VOUTSET,
            PS_VOUT_LOW_MEAS = (int)eChannelID.CHNID_VIN_L1,
            PS_ISET_MAX = (int)eChannelID.CHNID_FREQ_L1,
            PS_VOUT_HIGH_MEAS = (int)eChannelID.CHNID_VINT,
            PS_STATUS_WORDS_ERROR_1 = (int)eChannelID.CHNID_ERROR_INDICATOR1,
            PS_STATUS_WORDS_ERROR_2 = (int)eChannelID.CHNID_ERROR_INDICATOR2,
            PS_STATUS_WORDS_WARNING = (int)eChannelID.CHNID_WARNING_INDICATOR,
            /// <summary>
            /// FW_VER and PS_CTRL_STATUS share the value 16, so a switch over CTLCHANNEL cannot use
            /// both as case labels, and a value of 16 cannot tell them apart.
            /// </summary>
            FW_VER = (int)eChannelID.CHNID_FW_REV,
            PS_CTRL_STATUS = (int)eChannelID.CHNID_FW_REV,
            PS_STATUS_WORDS_CTRL = (int)eChannelID.CHNID_PSU_CONTROL,
            PS_STATUS_WORDS_PSU = (int)eChannelID.CHNID_PSU_STATUS,
            PS_TEMP_INTERNAL_MEAS = (int)eChannelID.CHNID_TEMPSENSOR0_AMBIENT,
            PS_TEMP_EXTERNAL_MEAS = (int)eChannelID.CHNID_TEMPSENSOR2_SEC,
            EEPROM_CUST_TRANSFER = (int)eChannelID.CHNID_RW_EEPROM_CUSTOM,
            EEPROM_TRANSFER = (int)eChannelID.CHNID_RW_EEPROM_STATIC,
            PS_DEBUG_STATUSWORDS = (int)eChannelID.CHNID_DEBUG_STATUS_WORDS,
            PS_CALIBR_CTRL = (int)eChannelID.CHNID_CALIBRATION_DATA,
            BOOTLOADER_CTRL = (int)eChannelID.CHNID_BOOTLOAD_MODE
        }

        public enum eComState : int
        {
            None,
            OK,
            Error
        }

        /// <summary>
        /// Bit masks; 0x10 and 0x20 have no name here, and RW has the same value as WRITE.
        /// </summary>
        public enum eCtrlStatMask : int
        {
            REQ_NA = 0x01,
            W_OVR = 0x02,
            RS_RQ = 0x04,
            REQ_ERR = 0x08,
            MRQ = 0x40,
            RW = 0x80
        }


        public enum eReadbackValue : int
        {
            eVinL12,
            eFreqL12,
            eVout,
            eIout,
            eVint,
            eVref,
            eTamb,
            eTsec,
            ePout,

            ePsuStatus_s,
            eErrorIndicator1_s,
            eErrorIndicator2_s,
            eWarningIndicator_s,
            ePsuControl_s,
            eFwVersion_s,
        };
        public enum eReadbackValueIdxTLS : int
        {
            eIsum,
            ePsum
        };

        /// <summary>
        /// Values 0 to 7 are consecutive, then eStatusID jumps to 15, leaving 8 to 14 unnamed.
        /// </summary>
        public enum eStatusWords_PSUStatus : int
        {
            eError,
            eWarning,
            eEnable,
            eInhibitHW,
            ePresent,
            eInhibitSW,
            eStandBy,
            e2Phase,
            eStatusID = 15
        };

        public enum eStatusWords_ErrorIndicator1 : int
        {
            /// <summary>
            /// Numbering starts at 2, so 0 and 1 have no name; the members count up to
            /// eVin_Asym_Fail at 12.
            /// </summary>
            eAC_Vin_UV = 2,
            eAC_Vin_OV,
            eVout_UV,
            eVout_OV,
            eOver_Current,
            eOver_Temp,
            eOver_Power,
            eOver_Current2,
            ePFC_Error,
            eInrush_Fail,
            eVin_Asym_Fail,
        };
        public enum eStatusWords_ErrorIndicator2 : int
        {
            eCalib_Const_Fail,
            eConfig_Word_Fail,
            eVout_Setpoint_Fail

        };
        public enum eStatusWords_WarningIndicator : int
        {
            /// <summary>
            /// The named values are 7, 8, 11 and 12; eOver_Power and eVin_Asym_Warning get theirs
            /// by counting on from the member before.
            /// </summary>
            eOver_Temp = 7,
            eOver_Power,
            eEWW = 11,
            eVin_Asym_Warning,
        };

        public enum eStatusWords_PSUControl : int
        {
            /// <summary>
            /// eStandbyMode to eSWOVP take 0 to 4, and eSave2Eeprom jumps to 15.
            /// </summary>
            eStandbyMode,
            eInhibitModeSW,
            eOperation2P,
            eOperation3P,
            eSWOVP,
            eSave2Eeprom = 15
        };
        public enum eDebugStatusWord : int
        {
            CalibrationModeEnabled = 62,
        }
        public enum eCalibConstID : int
        {
            /// <summary>
            /// Constants 0 to 16 are consecutive, with CALIBID_COUNT at 17; the last two jump to
            /// 254 and 255, above the count.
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
            CALIBID_CRC,
            CALIBID_COUNT,
            CALIBID_ENABLE_CALIB_MODE = 254,
            CALIBID_WRITE_TO_EEPROM = 255,
        };

        /// <summary>
        /// Static, so every instance and every frame built by CreateCompleteTxMessage uses the same
        /// value. The default 0x80 is one above MAX_ADDRESS.
        /// </summary>
        private static byte _senderAddress = 0x80;
        public static byte SenderAddress
        {
            get { return _senderAddress; }
            set
            {
                // SenderAddress can be modified for connected multiple devices
                // All manufacturing produced devices need sender address 0x80
                _senderAddress = value;
            }
        }

        /// <summary>
        /// OUT_ENABLED is 0x04, CLEAR_ERRORS 0x01 and SAVE_VOUT_TO_EEPROM 0x10. SET_STANDBY is 0,
        /// so OR-ing it into a control byte sets no bit.
        /// </summary>
        public const byte GLOBAL_CONTROL_OUT_ENABLED = (1 << 2);
        public const byte GLOBAL_CONTROL_SET_STANDBY = (0 << 0);
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = (1 << 0);
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = (1 << 4);

        public static readonly byte[] ADDR_RESET_KEY = new byte[] { 0x00, 0x00 };
        public static readonly byte[] CLEAR_ERRORS_KEY = new byte[] { 0x00, 0x00, 0x00, 0x00 };
        public static readonly byte[] PROPRIETARY_EN = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// CreateCompleteTxMessage writes TOKEN at byte 5, and the parser drops any frame whose
        /// byte 5 differs. START_BYTE has the value that both of them write and test as a literal
        /// 0xFF.
        /// </summary>
        public const byte TOKEN = 1;
        public const byte START_BYTE = 0xFF;

        /// <summary>
        /// HEADER_LENGTH plus CRC_LENGTH is 7, the size of a frame with no payload
        /// (PACKET_LENGTH_NODATA).
        /// </summary>
        public const byte HEADER_LENGTH = 6;
        public const byte CRC_LENGTH = 1;
        public const byte WORD_LENGTH = 2;
        public const byte CHANNEL_CTRL_LENGTH = WORD_LENGTH;
        public const byte CHANNEL_SU_CONTROL_LENGHT = 6;
        public const byte BOOTLOADER_CRC8_LENGTH = 1;

        public const byte WRITE = 0x80;
        public const byte READ = 0x00;

        public const byte NO_RESPONSE_REQUEST = 0;
        public const byte RESPONSE_REQUEST = 1;
        public const byte NO_COEFF = 1;

        public const ushort DEV_ADDRESS_RESET_KEY = 0x3355;
        /// <summary>
        /// Unit addresses span 0x00 to 0x7F; GLOBAL_ADDRESS 0xFF lies outside that range.
        /// </summary>
        public const byte MIN_ADDRESS = 0x00;
        public const byte MAX_ADDRESS = 0x7F;
        public const byte GLOBAL_ADDRESS = 0xFF;

        /// <summary>
        /// The parser compares the length byte with this value to go straight from the token to the
        /// checksum byte.
        /// </summary>
        public const int PACKET_LENGTH_NODATA = 7;
        public static bool bLittleEndian = true;

        public static string[] SCSpeeds = { "57600", "115200", "460800", "921600", "1000000" };
        public static string[] CanSpeeds = { "125000", "25000", "500000" };


        /// <summary>
        /// eEvtMng holds the parser's current RxMessageEvt state as a byte. Because it is public
        /// and static, there is one state for all instances. Any value other than 0 to 7 falls to
        /// the switch's default, which ignores every byte until ResetRxedMessageFrame sets the
        /// state back to 0.
        /// </summary>
        public static byte eEvtMng = 0;
        public static byte eEvtDataMng = 0;
        /// <summary>
        /// The parser sets this to the first payload byte, the channel code, of each frame that
        /// gets that far.
        /// </summary>
        public static byte eEvtChanelMng = 0;


        /// <summary>
        /// Divided by CONVERT_TO_MILIVOLT, these bounds are 9.5 and 32.5.
        /// </summary>
        public const ushort VOUT_MIN = 9500;
        public const ushort VOUT_MAX = 32500;
        public const ushort CONVERT_TO_MILIVOLT = 1000;

        /// <summary>
        /// 256 bytes in 32-byte pages gives 8 pages.
        /// </summary>
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        public const ushort DEV_EERPOM_PAGE_LENGTH_IN_BYTES = 32;

        public const byte PROPRIETARY_CMD_EXT_CAN_SILENT = 0x0D;
        public const byte PROPRIETARY_CMD_INT_CAN_SILENT = 0x0E;
        public const byte PROPRIETARY_CMD_INT_CAN_ENABLE = 0x16;
        public const byte PROPRIETARY_CMD_RESTART_UNIT = 0x20;

        public const double RES_VOLTAGE_SET = 1;
        /// <summary>
        /// 10E-3 is 0.01, not 0.001, because the literal means 10 times ten to the minus three.
        /// </summary>
        public const double RES_VOLTAGE_OUT = 10E-3;
        public const double RES_VOLTAGE_IN = 1;
        public const double RES_CURRENT_OUT = 10E-3;
        public const double RES_REAL_POWER = 1;
        public const double RES_TEMP = 1;
        public const double RES_FREQ = 1;

        /// <summary>
        /// One row of saChannels: table id, wire code, write and read argument lengths, reply data
        /// length, an access value and a resolution factor. createTimeOutedEmptyMessage sizes its
        /// synthetic reply from bResponseLengthInBytes.
        /// </summary>
        public struct sChannel
        {

            public byte bChannel_id;
            public byte bChannel_code;
            public byte bWriteArgsLengthInBytes;
            public byte bReadArgsLengthInBytes;
            public byte bResponseLengthInBytes;
            public byte bRW;
            public double dRes;

            public sChannel(byte _bChannel_id, byte _bChannel_code, byte _bWriteArgsLengthInBytes, byte _bReadArgsLengthInBytes, byte _bResponseLengthInBytes, byte _bRW, double _dRes)
            {
                bChannel_id = _bChannel_id;
                bChannel_code = _bChannel_code;
                bWriteArgsLengthInBytes = _bWriteArgsLengthInBytes;
                bReadArgsLengthInBytes = _bReadArgsLengthInBytes;
                bResponseLengthInBytes = _bResponseLengthInBytes;
                bRW = _bRW;
                dRes = _dRes;

            }
        }

        /// <summary>
        /// Byte offsets in a frame, matching CreateCompleteTxMessage. Offset 4 carries the
        /// reply-request flag when sending and the status when receiving. The channel code sits at
        /// offset 6 as the first payload byte.
        /// </summary>
        public enum eFrameData : int
        {
            PACKET_STARTBYTE,
            PACKET_LENGTH,
            PACKET_RECPIENT_ADDR,
            PACKET_SENDER_ADDR,
            PACKET_STATUS,
            PACKET_TOKEN,
            PACKET_DATA_CHANNEL,
            PACKET_CONTROL_STAT,
            PACKET_DATABYTE1
        }

        /// <summary>
        /// The first eight offsets match eFrameData, followed by two status bytes at 8 and 9 and
        /// the last two bytes at 10 and 11, so this layout spans 12 bytes.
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
            BLD_LAST_PACKET_BYTE2
        }


        /// <summary>
        /// Entry order must follow eChannelID, since ids index this array; lookups by wire code
        /// search bChannel_code instead. Every entry has bRW 0xFF. The CHNID_POUT row uses
        /// RES_VOLTAGE_SET, whose value of 1 equals RES_REAL_POWER.
        /// </summary>
        public static sChannel[] saChannels = {
            new sChannel((byte)eChannelID.CHNID_VOUT, 0x81, 0, 0, 2, 0xFF, RES_VOLTAGE_OUT),
            new sChannel((byte)eChannelID.CHNID_IOUT, 0x82, 0, 0, 2, 0xFF, RES_CURRENT_OUT),
            new sChannel((byte)eChannelID.CHNID_POUT, 0x83, 0, 0, 2, 0xFF, RES_VOLTAGE_SET),
            new sChannel((byte)eChannelID.CHNID_VOUTSET, 0x84, 4, 0, 2, 0xFF, RES_VOLTAGE_SET),
            new sChannel((byte)eChannelID.CHNID_VIN_L1, 0x85, 0, 0, 2, 0xFF, RES_VOLTAGE_IN),
            new sChannel((byte)eChannelID.CHNID_VIN_L2, 0x86, 0, 0, 2, 0xFF, RES_VOLTAGE_IN),
            new sChannel((byte)eChannelID.CHNID_VIN_L3, 0x87, 0, 0, 2, 0xFF, RES_VOLTAGE_IN),
            new sChannel((byte)eChannelID.CHNID_FREQ_L1, 0x88, 0, 0, 2, 0xFF, RES_FREQ),
            new sChannel((byte)eChannelID.CHNID_FREQ_L2, 0x89, 0, 0, 2, 0xFF, RES_FREQ),
            new sChannel((byte)eChannelID.CHNID_FREQ_L3, 0x8A, 0, 0, 2, 0xFF, RES_FREQ),
            new sChannel((byte)eChannelID.CHNID_VINT, 0x8B, 0, 0, 2, 0xFF, RES_VOLTAGE_OUT),
            new sChannel((byte)eChannelID.CHNID_ERROR_INDICATOR1, 0x90, 0, 0, 2, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_ERROR_INDICATOR2, 0x91, 0, 0, 2, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_WARNING_INDICATOR, 0x92, 0, 0, 2, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT, 0x93, 2, 0, 2, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_PSU_ADDRESS_RESET, 0x94, 2, 0, 0, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_FW_REV, 0x95, 0, 0, 6, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_PSU_CONTROL, 0x96, 2, 0, 2, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_PSU_CONTROL1, 0x97, 2, 0, 0, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_PSU_STATUS, 0x98, 0, 0, 2, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_TEMPSENSOR0_AMBIENT, 0xA0, 0, 0, 2, 0xFF, RES_TEMP),
            new sChannel((byte)eChannelID.CHNID_TEMPSENSOR2_SEC, 0xA2, 0, 0, 2, 0xFF, RES_TEMP),
            new sChannel((byte)eChannelID.CHNID_RW_EEPROM_CUSTOM, 0xE6, 2, 3, 0, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_RW_EEPROM_STATIC, 0xE7, 2, 3, 0, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_DEBUG_STATUS_WORDS, 0xE8, 2, 0, 8, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_CALIBRATION_DATA, 0xE9, 3, 1, 3, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_BOOTLOAD_MODE, 0xEA, 5, 5, 6, 0xFF, 0)
        };

        // 0xFF | LENGTH | RECEIVER_ADDR | SENDER_ADDR | STATUS | TOKEN | CHNNEL_ID | DATA | CHECKSUM

        public class TxMessage_TCP3500_24S590 : TxMessage
        {
            public bool bWaitReply;
            public bool bParity;
            public byte[] baTxMessage;
        }


        public class RxMessage_TCP3500_24S590 : RxMessage
        {
            /// <summary>
            /// The parser sets bChannel_id and bChannel_code to the same byte, the channel code at
            /// offset 6, not the saChannels index.
            /// </summary>
            public byte bChannel_id;
            public byte bChannel_code;
            /// <summary>
            /// For a parsed frame this is the total length byte; for a timeout message it is the
            /// reply's data byte count.
            /// </summary>
            public byte bLength;
            public byte bReceiverAddress;
            public byte bSenderAddress;
            /// <summary>
            /// Holds the whole frame from start byte to checksum, with bRxMessageDataByteCount as
            /// the next write position.
            /// </summary>
            public byte[] baRxMessageData;
            public byte bRxMessageDataByteCount;
            public byte bStatus;
            public ushort uiCRC;
            public DateTime RecievedAt;
            public bool NoDataRecieved_InTimeout;
        }

        /// <summary>
        /// The single frame under assembly. RxedMessageFrame hands out this same object, so a
        /// caller that keeps a finished frame sees its fields change once the next frame's bytes
        /// arrive.
        /// </summary>
        static public RxMessage sRxedMessage = new RxMessage_TCP3500_24S590();
        /// <summary>
        /// CRC-8 with polynomial 0x07, most significant bit first. The start value 0xFFFF acts as
        /// 0xFF, because bits above bit 7 only move further up and are masked off after each byte.
        /// With datalength 0 the loop never runs and the unmasked 65535 is returned; a datalength
        /// past data.Length throws.
        /// </summary>
        static public int CRC8(byte[] data, int datalength)
        {
            //initial value
            int crc = 0xFFFF;
            for (int j = 0; j < datalength; j++)
            {
                crc = crc ^ (data[j] & 0xFF);

                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc = crc << 1;
                        crc = crc ^ 0x07;
                    }
                    else
                    {
                        crc = crc << 1;
                    }
                }
                crc = crc & 0xFF;
            }

            return crc;
        }
        /// <summary>
        /// CRC-16 with polynomial 0x1021, start value 0xFFFF, most significant bit first and no
        /// final XOR; each byte enters the top eight bits. An empty range returns 0xFFFF.
        /// </summary>
        static public ushort CRC16(byte[] data, int datalength)
        {
            ushort crc = 0xffff;
            for (int j = 0; j < datalength; j++)
            {
                crc = (ushort)(crc ^ ((data[j] & 0xFF) << 8));

                for (int i = 0; i < 8; i++)
                {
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

        /// <summary>
        /// The two overrides hand back fresh, empty messages of this protocol's own TxMessage and
        /// RxMessage types.
        /// </summary>
        public override TxMessage ReturnNewTxMessage()
        {
            return new TxMessage_TCP3500_24S590();
        }
        public override RxMessage ReturnNewRxMessage()
        {
            return new RxMessage_TCP3500_24S590();
        }

        /// <summary>
        /// bTxdata is the payload, starting with the channel code; the frame is the payload plus 7
        /// bytes. Example: payload 0x95 to receiver 0x01 from sender 0x80 with reply request 1
        /// gives FF 08 01 80 01 01 95. Those bytes sum to 543 (0x21F), so the checksum byte is
        /// 0x1F.
        /// </summary>
        static public byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            byte[] bTotal = new byte[bTxdata.Length + 7];
            ushort i = 0;
            bTotal[0] = 0xFF;
            // The cast to byte keeps this equal to the array length only while bTxdata holds at
            // most 248 bytes; with 249 it wraps to 0.
            bTotal[1] = (byte)(6 + bTxdata.Length + 1);
            bTotal[2] = bReceiverAddr;
            bTotal[3] = SenderAddress;
            bTotal[4] = bReplyRequest;
            bTotal[5] = TOKEN;

            for (int x = 0; x < bTxdata.Length; x++)
            {
                bTotal[6 + x] = bTxdata[x];
            }

            // The ushort sum may wrap past 65535, which leaves its low byte, the only part kept,
            // unchanged.
            for (ushort x = 0; x < bTotal.Length - 1; x++)
            {
                i += bTotal[x];
            }

            bTotal[bTotal.Length - 1] = (byte)(i & 0xFF);
            return bTotal;
        }

        /// <summary>
        /// The state goes back to the start byte and the running sum in uiCRC is cleared.
        /// </summary>
        static public void ResetRxedMessageFrame()
        {
            // Neither the buffer nor the byte count is cleared here. The next length byte
            // allocates a fresh buffer and restarts the count at 2.
            eEvtMng = 0;
            sRxedMessage.uiCRC = 0;
        }


        /// <summary>
        /// Advances eEvtMng by one received byte per call and returns true only on the call that
        /// supplies a matching checksum. Every call sets the out parameter to the shared
        /// sRxedMessage, so its contents mean something only when the result is true.
        /// </summary>
        public override bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {
            bool bReturn;
            int i;
            try
            {

                switch (eEvtMng)
                {
                    case ((byte)RxMessageEvt.eEvtStartByte):
                        {
                            // Any other byte is dropped while searching, so the parser
                            // resynchronises on the next 0xFF.
                            if (rxbyte == 0xFF)
                            {
                                // Start Byte Valid
                                eEvtMng = ((byte)RxMessageEvt.eEvtLength);
                                sRxedMessage.uiCRC += rxbyte;
                            }
                            break;
                        }
                    case ((byte)RxMessageEvt.eEvtLength):
                        {

                            // The length byte counts the whole frame, start byte and checksum
                            // included, so the buffer has a slot for every byte. The start byte is
                            // written at index 0 here because it arrived before the buffer
                            // existed. A length below 7 leaves the buffer too small; a later write
                            // then throws, and the catch turns that into a reset.
                            sRxedMessage.baRxMessageData = new byte[rxbyte];
                            sRxedMessage.bLength = rxbyte;

                            eEvtMng = ((byte)RxMessageEvt.eEvtReceiverAddress);
                            sRxedMessage.uiCRC += rxbyte;

                            sRxedMessage.bRxMessageDataByteCount = 0;

                            sRxedMessage.baRxMessageData = new byte[sRxedMessage.bLength];
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = 0xFF;
                            sRxedMessage.bRxMessageDataByteCount++;

                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                            break;
                        }

                    // Source order of the cases does not matter. The receiver-address case runs
                    // first because it is the one that sets eEvtMng to eEvtSenderAddress.
                    case ((byte)RxMessageEvt.eEvtSenderAddress):
                        {
                            sRxedMessage.bSenderAddress = rxbyte;

                            eEvtMng = ((byte)RxMessageEvt.eEvtStatus);
                            sRxedMessage.uiCRC += rxbyte;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                            break;
                        }

                    case ((byte)RxMessageEvt.eEvtReceiverAddress):
                        {
                            sRxedMessage.bReceiverAddress = rxbyte;

                            eEvtMng = ((byte)RxMessageEvt.eEvtSenderAddress);
                            sRxedMessage.uiCRC += rxbyte;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                            break;
                        }

                    case ((byte)RxMessageEvt.eEvtStatus):
                        {
                            sRxedMessage.bStatus = rxbyte;

                            eEvtMng = ((byte)RxMessageEvt.eEvtToken);
                            sRxedMessage.uiCRC += rxbyte;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                            break;
                        }

                    case ((byte)RxMessageEvt.eEvtToken):
                        {
                            // A token other than TOKEN discards the frame, and the rejected byte
                            // is not re-tested as a start byte.
                            if (rxbyte == TOKEN)
                            {
                                // A length of exactly 7 means there is no payload, so the next
                                // byte is the checksum.
                                eEvtMng = (sRxedMessage.bLength == PACKET_LENGTH_NODATA) ? ((byte)RxMessageEvt.eEvtCRCByte) : ((byte)RxMessageEvt.eEvtData);
                                sRxedMessage.uiCRC += rxbyte;
                                sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                                sRxedMessage.bRxMessageDataByteCount++;
                            }
                            else
                            {
                                // TOKEN Byte Invalid // Reset
                                eEvtMng = ((byte)RxMessageEvt.eEvtStartByte);
                                sRxedMessage.uiCRC = 0;
                            }
                            break;
                        }

                    case ((byte)RxMessageEvt.eEvtData):
                        {

                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                            sRxedMessage.uiCRC += rxbyte;
                            // Only the first data byte, the channel byte at the start of the
                            // payload, sets these fields.
                            if (sRxedMessage.bRxMessageDataByteCount == (byte)eFrameData.PACKET_DATA_CHANNEL + 1)
                            {
                                eEvtChanelMng = rxbyte;
                                sRxedMessage.bChannel_id = rxbyte;
                                sRxedMessage.bChannel_code = rxbyte;
                            }

                            // The count reaches bLength - 1 once every byte but the checksum is
                            // stored. Example: with length 9, FF 09 R S ST 01 leave the count at
                            // 6. The channel byte and one data byte bring it to 8, and the next
                            // byte is checked as the checksum.
                            if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength - 1))
                            {
                                eEvtMng = ((byte)RxMessageEvt.eEvtCRCByte);
                            }
                            break;
                        }

                    case ((byte)RxMessageEvt.eEvtCRCByte):
                        {
                            // LOWER PART... [07:00]
                            i = sRxedMessage.uiCRC & 0xFF;
                            // The expected value is the low byte of the plain sum of all earlier
                            // bytes, the same rule CreateCompleteTxMessage uses, so a frame built
                            // there passes here.
                            if (rxbyte == i)
                            {
                                // CRC Passed
                                sFinalRxMsg = sRxedMessage;

                                // The checksum lands at index bLength - 1, the last slot, leaving
                                // the count equal to bLength.
                                sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                                sRxedMessage.bRxMessageDataByteCount++;

                                eEvtMng = ((byte)RxMessageEvt.eEvtStartByte);
                                sRxedMessage.uiCRC = 0;
                                bReturn = true;
                                return bReturn;
                            }
                            else
                            {
                                // CRC Failed
                                string sTemp = string.Empty;
                                for (int x = 0; x < sRxedMessage.baRxMessageData.Length; x++)
                                {
                                    sTemp += sRxedMessage.baRxMessageData[x].ToString();
                                }
                                // Restart Search For New Packet
                                eEvtMng = ((byte)RxMessageEvt.eEvtStartByte);
                                sRxedMessage.uiCRC = 0;
                            }
                            break;
                        }

                    default:
                        break;
                }
                // Reached on every byte that does not complete a frame. The out parameter still
                // has to be assigned, so it carries the partial shared message with a false
                // result.
                sFinalRxMsg = sRxedMessage;
                bReturn = false;
            }
            catch
            {
                // Any exception, such as an index past the buffer, drops the frame and restarts
                // the search at the start byte and clears the running sum.
                eEvtMng = ((byte)RxMessageEvt.eEvtStartByte);
                sRxedMessage.uiCRC = 0;
                sFinalRxMsg = sRxedMessage;
                bReturn = false;
            }
            return bReturn;
        }

        /// <summary>
        /// Queues a synthetic reply for lastSentMessage, marked with NoDataRecieved_InTimeout, and
        /// returns true. With no sent message it queues nothing and returns false.
        /// </summary>
        public override bool createTimeOutedEmptyMessage(TxMessage lastSentMessage, ConcurrentQueue<RxMessage> RxMessageBuf)
        {
            if (lastSentMessage == null) { return false; }

            // As many data bytes as a reply for the sent channel (byte 6) holds.
            int dataLength = Array.Find(saChannels, c => c.bChannel_code == lastSentMessage.baTxMessage[(int)eFrameData.PACKET_DATA_CHANNEL]).bResponseLengthInBytes;
            RxMessage emptyPacket = new RxMessage_TCP3500_24S590();

            // The buffer holds the data bytes plus 10. Byte 1 is fixed at 12, which equals the
            // buffer length only for a 2-byte reply. The sent frame's receiver address (byte 2)
            // goes into the sender slot, and sent bytes 5 to 7 are copied into slots 6 to 8.
            emptyPacket.baRxMessageData = new byte[dataLength + 10];
            emptyPacket.baRxMessageData[0] = 0xFF;
            emptyPacket.baRxMessageData[1] = 12;
            emptyPacket.baRxMessageData[2] = 0;
            emptyPacket.baRxMessageData[3] = lastSentMessage.baTxMessage[2];
            emptyPacket.baRxMessageData[4] = 0;
            emptyPacket.baRxMessageData[5] = TOKEN;
            emptyPacket.baRxMessageData[6] = lastSentMessage.baTxMessage[5];
            emptyPacket.baRxMessageData[7] = lastSentMessage.baTxMessage[6];
            emptyPacket.baRxMessageData[8] = lastSentMessage.baTxMessage[7];

            // Each pass sets two neighbouring bytes, so slots 9 through 9 + dataLength all end up
            // 0xFF; with dataLength 0 the loop does nothing.
            for (int x = 9; x < dataLength + 9; x++)
            {
                emptyPacket.baRxMessageData[x] = 0xFF;
                emptyPacket.baRxMessageData[x + 1] = 0xFF;
            }

            // The sum covers every byte except the last two, and bits 8 to 15 of it go into the
            // last slot, 9 + dataLength. Example: dataLength 2 gives a 12-byte buffer; slots 0 to
            // 9 are summed and the result goes to slot 11.
            int iChecksum = 0;
            for (int x = 0; x < emptyPacket.baRxMessageData.Length - 2; x++)
            {
                iChecksum += emptyPacket.baRxMessageData[x];
            }
            emptyPacket.baRxMessageData[9 + dataLength] = (byte)(iChecksum >> 8);

            emptyPacket.bChannel_code = lastSentMessage.baTxMessage[(int)eFrameData.PACKET_DATA_CHANNEL];
            emptyPacket.bChannel_id = lastSentMessage.baTxMessage[(int)eFrameData.PACKET_DATA_CHANNEL];
            // bLength and the byte count are set to dataLength, not to the buffer length as in
            // frames from RxedMessageFrame.
            emptyPacket.bLength = (byte)dataLength;
            emptyPacket.bRxMessageDataByteCount = (byte)dataLength;
            emptyPacket.bSenderAddress = lastSentMessage.baTxMessage[2];
            emptyPacket.RecievedAt = DateTime.Now;
            emptyPacket.NoDataRecieved_InTimeout = true;

            // This replaces only the method's own copy of the reference; the caller's variable
            // still refers to the sent message.
            lastSentMessage = new TxMessage_TCP3500_24S590();
            RxMessageBuf.Enqueue(emptyPacket);

            return true;
        }
    }
}
