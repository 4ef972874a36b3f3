/*
 * Implements a byte-framed request and reply protocol. CreateCompleteTxMessage wraps a payload in
 * a six-byte header (start byte, length, receiver, sender, status, token) and a one-byte additive
 * checksum. RxedMessageFrame rebuilds replies of the same layout, taking one byte per call. The
 * parser's state and the frame it is building live in static fields (eEvtMng, sRxedMessage), so
 * every instance feeds one shared parser, and every message it returns is the same object,
 * refilled by the next frame. When a request gets no reply, createTimeOutedEmptyMessage looks up
 * the sent channel in saChannels and enqueues a placeholder reply padded with 0xFF; CRC8 and CRC16
 * are standalone checksum helpers.
 */
using GARDEREX_Library;
using ZennoTec;
using System;
using System.Collections.Concurrent;

namespace GardeRex_Devices.TLS_4_90
{
    /// <summary>
    /// Concrete Protocol for this device. The two factory overrides supply its message subtypes,
    /// and the parser and timeout overrides work on the frame offsets named in eFrameData.
    /// </summary>
    public class Protocol_TLS_4_90 : Protocol
    {
        #region Sync Protocol references

        /// <summary>
        /// Outgoing message. baTxMessage is expected to hold a whole frame in the layout
        /// CreateCompleteTxMessage builds.
        /// </summary>
        public class TxMessage_TLS_4_90 : Protocol.TxMessage
        {
            public bool bWaitReply = false;
            public bool bParity = false;
            public byte[] baTxMessage;
        }

        /// <summary>
        /// Incoming message as filled by RxedMessageFrame. On success baRxMessageData holds the
        /// entire frame from the start byte through the checksum, and bRxMessageDataByteCount
        /// equals bLength.
        /// </summary>
        public class RxMessage_TLS_4_90 : RxMessage
        {
            public byte bChannel_id;
            public byte bChannel_code;
            public byte bLength;
            public byte bReceiverAddress;
            public byte bSenderAddress;
            public byte[] baRxMessageData;
            public byte bRxMessageDataByteCount;
            public byte bStatus;

            /// <summary>
            /// The parser adds every received byte into this field and compares only its low 8 bits
            /// with the checksum byte.
            /// </summary>
            public ushort uiCRC;         //21.06.14 = 16 Bit CRC

            /// <summary>
            /// Set by createTimeOutedEmptyMessage to local time when it builds a placeholder.
            /// </summary>
            public DateTime RecievedAt;
            /// <summary>
            /// True only on placeholders made by createTimeOutedEmptyMessage, which lets consumers
            /// tell them apart from parsed replies.
            /// </summary>
            public bool NoDataRecieved_InTimeout;
        }

        public RxMessage sFinalRxMsg = new RxMessage_TLS_4_90();

        #region ENUMs Message data Frame

        /// <summary>
        /// The reply parser walks these states in declaration order.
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
            eEvtCRCByte,
        }

        /// <summary>
        /// Current parser state, holding an RxMessageEvt value as a byte. It is static, so all
        /// instances share it. Every error path and every completed frame set it back to 0, which
        /// is eEvtStartByte.
        /// </summary>
        public static byte eEvtMng = 0;
        /// <summary>
        /// Byte offsets inside a frame: start 0, length 1, receiver 2, sender 3, status 4, token 5,
        /// channel 6, control/status 7, first data byte 8. The builder, the parser and the timeout
        /// code all index arrays with these values.
        /// </summary>
        public enum eFrameData
        {
            PACKET_STARTBYTE,
            PACKET_LENGTH,
            PACKET_RECPIENT_ADDR,
            PACKET_SENDER_ADDR,
            PACKET_STATUS,
            PACKET_TOKEN,
            PACKET_DATA_CHANNEL,
            PACKET_CONTROL_STAT,
            PACKET_DATABYTE1,
        }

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

        #endregion

        public enum eComState
        {
            None = 0,
            OK,
            Error
        };
        #endregion
        public static byte eEvtDataMng = 0;
        /// <summary>
        /// Set by the parser to the channel byte (offset 6) of the frame being received.
        /// </summary>
        public static byte eEvtChanelMng = 0;
        /// <summary>
        /// The one frame the parser assembles. It is handed out through the out parameter for every
        /// frame, so its fields and array are replaced once the next frame's length byte arrives.
        /// </summary>
        public static RxMessage sRxedMessage = new RxMessage_TLS_4_90();
        public static bool bLittleEndian = true;
        /// <summary>
        /// Number of eSubDeviceTCP members, which is 4.
        /// </summary>
        public static readonly int SUB_DEVICE_TCP_COUNT = Enum.GetValues(typeof(eSubDeviceTCP)).Length;
        public const byte GLOBAL_CONTROL_OUT_ENABLED = 4;
        public const byte GLOBAL_CONTROL_SET_STANDBY = 0;
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = 1;
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = 0x10;
        /// <summary>
        /// Written at offset 5 of every frame CreateCompleteTxMessage builds, and required at that
        /// offset in replies; any other value there sends the parser back to waiting for a start
        /// byte.
        /// </summary>
        public const byte TOKEN = 0x1;
        /// <summary>
        /// In the idle state the parser discards every byte that is not this value.
        /// </summary>
        public const byte START_BYTE = 0xFF;
        /// <summary>
        /// Start, length, receiver, sender, status and token: six bytes come before the payload.
        /// </summary>
        public const byte HEADER_LENGTH = 6;
        /// <summary>
        /// A single checksum byte, the low byte of the sum of all preceding frame bytes.
        /// </summary>
        public const byte CRC_LENGTH = 1;
        public const byte WORD_LENGTH = 2;
        public const byte CHANNEL_CTRL_LENGTH = 2;  //Channel & Ctrl Byte
        public const byte CHANNEL_SU_CONTROL_LENGHT = 6;
        public const byte BOOTLOADER_CRC8_LENGTH = 1;
        /// <summary>
        /// Same bit as eCtrlStatMask.RW (1 &lt;&lt; 7).
        /// </summary>
        public const byte WRITE = 0x80; //Control->W_O Mask
        public const byte READ = 0x00;

        /// <summary>
        /// Values passed as bReplyRequest, which CreateCompleteTxMessage writes into the status
        /// byte at offset 4.
        /// </summary>
        public const byte NO_RESPONSE_REQUEST = 0;
        public const byte RESPONSE_REQUEST = 1;
        public readonly static byte[] ADDR_RESET_KEY = new byte[] { 0x00, 0x00 };   // This is to prevent an accident address reset.
        public readonly static byte[] CLEAR_ERRORS_KEY = new byte[] { 0x00, 0x00, 0x00, 0x00 };
        public readonly static byte[] PROPRIETARY_EN = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };        // Used to enable proprietary commands for silent
        public const byte NO_COEFF = 1;

        public const ushort DEV_ADDRESS_RESET_KEY = 0x3355;  // This is to prevent an accident address reset.
        public const byte MIN_ADDRESS = 0x00;
        public const byte MAX_ADDRESS = 0x7F;//PC should not send to a device with address 255
        public const byte GLOBAL_ADDRESS = 0xFF;
        /// <summary>
        /// Six header bytes plus the checksum, so the frame carries no payload. When a reply's
        /// length byte equals this, the parser goes from the token straight to the checksum state.
        /// </summary>
        public const int PACKET_LENGTH_NODATA = 7;
        public const int ANALOG_VALUE_ASSIGN_2BYTES = 2;     // decimals kept when a 2-byte reading is scaled

        // Lowlevel definitions
        public const uint   VOUT_MIN = 28000;
        public const uint   VOUT_MAX = 102000;
        public const UInt16 VOUT_SET_UNIT_MV = 10;      // LSB = 10mV
        public const UInt16 CONVERT_TO_MILIVOLT = 1000;
        /// <summary>
        /// 0x100 is 256 bytes and 0x20 is 32 bytes, so the EEPROM spans 8 pages of this size.
        /// </summary>
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES = 0x100;
        public const UInt16 DEV_EERPOM_PAGE_LENGTH_IN_BYTES = 0x20;
        /// <summary>
        /// One row per eChannelID, in the same order, and each row's first value equals its
        /// eChannelID number. The columns are: id, channel code, write-argument length,
        /// read-argument length, response length, bRW, scale factor. Every code has bit 7 set.
        /// createTimeOutedEmptyMessage finds a row by its code and uses the response length. The
        /// scale column matches the RES_ constants below, for example 0.01 for the output voltage
        /// rows.
        /// </summary>
        public static sChannel[] saChannels = new sChannel[]
        {
            new sChannel(  0,0x81,  0,0,2, 0xFF, 0.01), //CHNID_VOUT
            new sChannel(  1,0x82,  0,0,2, 0xFF, 0.01), //CHNID_IOUT
            new sChannel(  2,0x83,  0,0,2, 0xFF, 1.0), //CHNID_POUT
            new sChannel(  3,0x84,  4,0,2, 0xFF, 0.01), //CHNID_VOUTSET
            new sChannel(  4,0x85,  0,0,2, 0xFF, 1.0), //CHNID_VIN_L1
            new sChannel(  5,0x86,  0,0,2, 0xFF, 1.0), //CHNID_VIN_L2
            new sChannel(  6,0x87,  0,0,2, 0xFF, 1.0), //CHNID_VIN_L3
            new sChannel(  7,0x88,  0,0,2, 0xFF, 1.0), //CHNID_FREQ_L1
            new sChannel(  8,0x89,  0,0,2, 0xFF, 1.0), //CHNID_FREQ_L2
            new sChannel(  9,0x8a,  0,0,2, 0xFF, 1.0), //CHNID_FREQ_L3
            new sChannel( 10,0x8b,  0,0,2, 0xFF, 0.01), //CHNID_VINT
            new sChannel( 11,0x90,  0,0,2, 0xFF, 0.0), //CHNID_ERROR_INDICATOR1
            new sChannel( 12,0x91,  0,0,2, 0xFF, 0.0), //CHNID_ERROR_INDICATOR2
            new sChannel( 13,0x92,  0,0,2, 0xFF, 0.0), //CHNID_WARNING_INDICATOR
            new sChannel( 14,0x93,  2,0,2, 0xFF, 0.0), //CHNID_PSU_ADDRESS_ASSIGNMENT
            new sChannel( 15,0x94,  2,0,0, 0xFF, 0.0), //CHNID_PSU_ADDRESS_RESET
            new sChannel( 16,0x95,  0,0,6, 0xFF, 0.0), //CHNID_FW_REV
            new sChannel( 17,0x96,  2,0,2, 0xFF, 0.0), //CHNID_PSU_CONTROL
            new sChannel( 18,0x97,  2,0,0, 0xFF, 0.0), //CHNID_PSU_CONTROL1
            new sChannel( 19,0x98,  0,0,2, 0xFF, 0.0), //CHNID_PSU_STATUS
            new sChannel( 20,0xa0,  0,0,2, 0xFF, 1.0), //CHNID_TEMPSENSOR0_AMBIENT
            new sChannel( 21,0xa2,  0,0,2, 0xFF, 1.0), //CHNID_TEMPSENSOR2_SEC
            new sChannel( 22,0xe6,  2,3,0, 0xFF, 0.0), //CHNID_RW_EEPROM_CUSTOM
            new sChannel( 23,0xe7,  2,0,0, 0xFF, 0.0), //CHNID_RW_EEPROM_STATIC
            new sChannel( 24,0xe8,  2,0,8, 0xFF, 0.0), //CHNID_DEBUG_STATUS_WORDS
            new sChannel( 25,0xe9,  3,1,3, 0xFF, 0.0), //CHNID_CALIBRATION_DATA
            new sChannel( 26,0xea,  5,5,6, 0xFF, 0.00)                                 //CHNID_BOOTLOAD_MODE
        };
        public const byte PROPRIETARY_CMD_EXT_CAN_SILENT = 0xd;
        public const byte PROPRIETARY_CMD_INT_CAN_SILENT = 0xe;
        public const byte PROPRIETARY_CMD_INT_CAN_ENABLE = 0x16;
        public const byte PROPRIETARY_CMD_RESTART_UNIT = 0x20;

        public static string[] SCSpeeds = { "57600", "115200", "460800", "921600", "1000000"};
        public static string[] CanSpeeds = { "125000", "25000", "500000" };

        /// <summary>
        /// Scale factors per quantity, with the same values as the last column of the matching
        /// saChannels rows.
        /// </summary>
        public const double RES_VOLTAGE_OUT = 0.01;
        public const double RES_VOLTAGE_IN = 1.0;
        public const double RES_CURRENT_OUT = 0.01;
        public const double RES_REAL_POWER = 1;
        public const double RES_TEMP = 1.0;
        public const double RES_FREQ = 1.0;
        /// <summary>
        /// Status words
        /// </summary>
        /// 
        public enum eStatusWordsTCP_PSUStatus
        {
            eError = 0,
            eWarning,
            eEnable,
            eInhibitHW,
            ePresent,
            eInhibitSW,
            eStandBy,
            e2Phase,
            eStatusID = 0x0F
        };

        public enum eStatusWordsTCP_PSUControl
        {
            eStandbyMode = 0,    //true-standby, false-operational
            eInhibitModeSW,
            eOperation2P, //Initialization/Reset with 2/3 phase operation
            eOperation3P, //Initialization/Reset with 2/3 phase operation
            eSWOVP,     //Error message 
            eSave2Eeprom = 0x0f
        };

        /// <summary>
        /// flagVIout is 0x03, so comparing a value to it needs both flagVout and flagIout set.
        /// </summary>
        [Flags]
        public enum eVIComplete
        {
            flagNone = 0x00,
            flagVout = 0x01,
            flagIout = 0x02,
            flagVIout = flagIout | flagVout,
        };
        /// <summary>
        /// Members after eAC_Vin_UV = 2 number on from 3: eVout_UV is 4 and eVin_Asym_Fail is 12.
        /// </summary>
        public enum eStatusWordsTCP_ErrorIndicator1
        {
            eAC_Vin_UV = 2,
            eAC_Vin_OV = 3,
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

        public enum eStatusWordsTCP_ErrorIndicator2
        {
            eCalib_Const_Fail = 0,
            eConfig_Word_Fail,
            eVout_Setpoint_Fail,
        };

        public enum eStatusWordsTCP_WarningIndicator
        {
            /// <summary>
            /// eOver_Power follows at 8; values 9 and 10 have no member.
            /// </summary>
            eOver_Temp = 7,
            eOver_Power,
            eEWW = 11,
            eVin_Asym_Warning = 12,
        };

        /// <summary>
        /// Single-bit masks for the control/status byte at offset 7. Bits 4 and 5 have no member,
        /// and RW (0x80) is the same bit as WRITE.
        /// </summary>
        public enum eCtrlStatMask
        {
            REQ_NA = (1 << 0),
            W_OVR = (1 << 1),
            RS_RQ = (1 << 2),
            REQ_ERR = (1 << 3),
            MRQ = (1 << 6),
            RW = (1 << 7)
        };
        /// <summary>
        /// TLS - Structs
        /// </summary>
        /// 
        public struct sChannel
        {
            public byte bChannel_id;
            public byte bChannel_code;
            public byte bWriteArgsLengthInBytes;
            public byte bReadArgsLengthInBytes;
            /// <summary>
            /// createTimeOutedEmptyMessage uses this as the number of 0xFF filler bytes in a
            /// placeholder reply. Rows with 0 produce a placeholder with no filler.
            /// </summary>
            public byte bResponseLengthInBytes;
            public byte bRW;
            /// <summary>
            /// Scale factor for the channel's value, as listed in the last column of saChannels.
            /// </summary>
            public double dRes;

            public sChannel(byte _bChannel_id, byte _bChannel_code, byte _bWriteArgsLengthInBytes, byte _bReadArgsLengthInBytes,
                byte _bResponseLengthInBytes, byte _bRW, double _dRes)
            {
                bChannel_id = _bChannel_id;
                bChannel_code = _bChannel_code;
                bWriteArgsLengthInBytes = _bWriteArgsLengthInBytes;
                bReadArgsLengthInBytes = _bReadArgsLengthInBytes;
                bResponseLengthInBytes = _bResponseLengthInBytes;
                bRW = _bRW;
                dRes = _dRes;
            }
        };

        public enum eReadbackValueIdxTLS
        {
            eIsum = 0,
            ePsum,
        }

        public enum eReadbackValueIdxTCP
        {
            eVinL12 = 0,
            eVinL23,
            eVinL31,
            eFreqL12,
            eFreqL23,
            eFreqL31,
            eVout,
            eIout,
            eVint,
            eVref,
            eTamb,
            eTsec,
            ePout,
            ePcnt,
        }

        /// <summary>
        /// Four members, which sets SUB_DEVICE_TCP_COUNT to 4.
        /// </summary>
        public enum eSubDeviceTCP
        {
            TCP1 = 0,
            TCP2 = 1,
            TCP3 = 2,
            TCP4 = 3
        };

        /// <summary>
        /// Values 0 to 26 are row indices of saChannels, and CHNID_COUNT (27) equals the table's
        /// length.
        /// </summary>
        public enum eChannelID
        {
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
            CHNID_COUNT
        };

        /// <summary>
        /// CALIBID_COUNT is 17, one past CALIBID_CRC. CALIBID_WRITE_TO_EEPROM is set to 0xFF,
        /// outside that range.
        /// </summary>
        public enum eCalibConstID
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
            CALIBID_WRITE_TO_EEPROM = 0xFF
        };

        /// <summary>
        /// Bitwise CRC-8 with polynomial 0x07, processing each byte MSB first. Only bit 7 is ever
        /// tested and left shifts never move the upper bits down, so the 0xFFFF start acts as 0xFF.
        /// When datalength is 0 the loop never runs and 0xFFFF is returned unmasked. datalength
        /// must not exceed data.Length.
        /// </summary>
        public static int CRC8(byte[] data, int datalength)
        {
            int wCRC = 0xFFFF;

            for (int i = 0; i < datalength; i++)
            {
                wCRC ^= ((int)data[i]) & 0xFF;

                for (int bitIndex = 0; bitIndex < 8; bitIndex++)
                {
                    if ((wCRC & 0x80) != 0)       //Test if MSB of wCRC
                    {
                        wCRC <<= 1;             //Shifts wCRC left 1 bit
                        wCRC ^= 0x07;
                    }   //Datasheet Seite 3 CRC8 = X^8+X^2+X+1
                    else
                    {
                        wCRC <<= 1;             //Shifts wCRC left 1 bit
                    }
                }
                // Drops the bits shifted out above bit 7, and after the first byte also the upper
                // byte of the start value, so the register stays 0 to 255 between bytes.
                wCRC &= 0xff;
            }

            return wCRC;
        }

        #region calculateCRC

        /// <summary>
        /// Bitwise CRC-16 with polynomial 0x1021, start value 0xFFFF and no final XOR. The compound
        /// shifts on a UInt16 truncate to 16 bits, which keeps the register from growing. A
        /// datalength of 0 returns 0xFFFF.
        /// </summary>
        public static UInt16 CRC16(Byte[] data, Int32 datalength)
        {
            UInt16 wCRC = 0xFFFF;

            for (Int32 i = 0; i < datalength; i++)
            {
                // Placing the byte in the upper half makes its bits meet the 0x8000 test MSB
                // first.
                wCRC ^= (UInt16)((UInt16)(data[i] & 0xFF) << 8);

                for (Int32 bitIndex = 0; bitIndex < 8; bitIndex++)
                {
                    if ((wCRC & 0x8000) != 0)       //Test if MSB of wCRC
                    {
                        wCRC <<= 1;             //Shifts wCRC left 1 bit
                        wCRC ^= 0x1021;
                    }
                    else
                    {
                        wCRC <<= 1;             //Shifts wCRC left 1 bit
                    }
                }
            }

            return wCRC;
        }

        #endregion

        /// <summary>
        /// Supplies this protocol's subtype wherever a Protocol caller asks for a new outgoing
        /// message.
        /// </summary>
        public override Protocol.TxMessage ReturnNewTxMessage()
        {
            return (new TxMessage_TLS_4_90());
        }

        /// <summary>
        /// Supplies this protocol's subtype wherever a Protocol caller asks for a new incoming
        /// message.
        /// </summary>
        public override Protocol.RxMessage ReturnNewRxMessage()
        {
            return (new RxMessage_TLS_4_90());
        }

        #region CreateTxMessage

        /// <summary>
        /// Frame size is payload + 7. Example: receiver 0x05, payload {0x81, 0x00}, reply request 1
        /// gives FF 09 05 00 01 01 81 00 90. The bytes before the last sum to 400 (0x190), and the
        /// low byte 0x90 becomes the checksum.
        /// </summary>
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            Byte[] baRetMessage = new Byte[bTxdata.Length + HEADER_LENGTH + CRC_LENGTH];
            ushort usSingleCRC = 0;

            baRetMessage[(int)eFrameData.PACKET_STARTBYTE] = START_BYTE;
            // The length counts the whole frame, including the start and length bytes, which is
            // how the parser reads it. Payloads over 248 bytes wrap this byte, since 249 + 7 = 256
            // becomes 0.
            baRetMessage[(int)eFrameData.PACKET_LENGTH] = (byte)(HEADER_LENGTH + (byte)bTxdata.Length + CRC_LENGTH);
            baRetMessage[(int)eFrameData.PACKET_RECPIENT_ADDR] = bReceiverAddr;
            // Sender is fixed at 0 for frames built here.
            baRetMessage[(int)eFrameData.PACKET_SENDER_ADDR] = 0; // Host Address
            baRetMessage[(int)eFrameData.PACKET_STATUS] = bReplyRequest; //Reply request byte
            baRetMessage[(int)eFrameData.PACKET_TOKEN] = TOKEN;

            for (Int32 i = 0; i < bTxdata.Length; i++)
            {
                baRetMessage[(int)eFrameData.PACKET_DATA_CHANNEL + i] = bTxdata[i];
            }

            // Sums every byte except the last slot, which is the checksum's own position.
            for (int uiLFIdx = 0; uiLFIdx < (baRetMessage.Length - 1); uiLFIdx++)
            {
                usSingleCRC += baRetMessage[uiLFIdx];
            }

            // Only the low 8 bits are sent. The parser checks replies the same way, against the
            // low byte of its running sum.
            baRetMessage[baRetMessage.Length - 1] = (byte)(usSingleCRC & 0xFF);

            return baRetMessage;

        }

        #endregion
        /// <summary>
        /// Call once per received byte, in arrival order. Returns true only on the byte that
        /// completes a frame with a matching checksum. On every return, the out parameter refers to
        /// the shared sRxedMessage, whether the frame is complete or partial.
        /// </summary>
        public override bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {
            int received_crc;
            bool bRetBool;
            try
            {
                switch (eEvtMng)
                {
                    case (byte)RxMessageEvt.eEvtStartByte:

                        if (rxbyte == START_BYTE)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtLength;
                            // Every path back to the idle state zeroes uiCRC, so the running sum
                            // starts fresh with this start byte.
                            sRxedMessage.uiCRC += rxbyte;
                        }
                        break;

                    case (byte)RxMessageEvt.eEvtLength:

                        // The buffer is sized to bLength and also receives the start and length
                        // bytes, so bLength counts the whole frame up to and including the
                        // checksum. A bLength of 7 (no data bytes) goes from the token straight to
                        // the checksum. Smaller lengths run past the buffer and
                        // land in the catch, which sends the machine back to waiting for a start
                        // byte.
                        sRxedMessage.baRxMessageData = new byte[rxbyte];
                        sRxedMessage.bLength = rxbyte; //Length without start byte and length byte
                        // Replies carry the receiver address before the sender address, the
                        // order CreateCompleteTxMessage writes.
                        eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;
                        // The counter restarts, then the start and length bytes are stored at
                        // indices 0 and 1. Each later byte then lands at its eFrameData offset.
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.bRxMessageDataByteCount = 0;
                        sRxedMessage.baRxMessageData = new byte[sRxedMessage.bLength];
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = START_BYTE; //Start
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte; //Length
                        break;

                    case (byte)RxMessageEvt.eEvtSenderAddress:
                        sRxedMessage.bSenderAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte; //SenderAddress
                        break;

                    case (byte)RxMessageEvt.eEvtReceiverAddress:

                        sRxedMessage.bReceiverAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtSenderAddress;
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte; //ReceiverAddress
                        break;

                    case (byte)RxMessageEvt.eEvtStatus:
                        sRxedMessage.bStatus = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtToken;
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte; //bStatus
                        break;

                    case (byte)RxMessageEvt.eEvtToken:
                        if (rxbyte == TOKEN)
                        {
                            // Example: bLength 7 means no payload, so the next byte is the
                            // checksum. Any larger length goes through the data state first.
                            eEvtMng = (sRxedMessage.bLength == PACKET_LENGTH_NODATA) ? (byte)RxMessageEvt.eEvtCRCByte : (byte)RxMessageEvt.eEvtData;
                            sRxedMessage.uiCRC += rxbyte;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte; //Token
                        }
                        else
                        {
                            // A wrong token drops the frame, and this byte is not examined again
                            // as a possible start byte.
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;  //Error state
                            sRxedMessage.uiCRC = 0;
                        }
                        break;

                    case (byte)RxMessageEvt.eEvtData:
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte; //Data Bytes
                        sRxedMessage.uiCRC += rxbyte;

                        // Only the first data byte, the channel byte at the start of the payload,
                        // sets these.
                        if (sRxedMessage.bRxMessageDataByteCount == (byte)eFrameData.PACKET_DATA_CHANNEL + 1)
                        {
                            eEvtChanelMng = rxbyte;
                            sRxedMessage.bChannel_id = rxbyte;
                            sRxedMessage.bChannel_code = rxbyte;
                        }
                        // Example: bLength 9 stores data at indices 6 and 7. The count then
                        // reaches 8 = 9 - 1, so the next byte is treated as the checksum.
                        if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength - CRC_LENGTH))
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtCRCByte; //Last byte is CRC
                        }

                        break;

                    case (byte)RxMessageEvt.eEvtCRCByte:
                        // Despite its name, this holds the computed value: the low byte of the sum
                        // from the start byte through the last data byte.
                        received_crc = sRxedMessage.uiCRC & 0xFF;

                        if (rxbyte == received_crc)
                        {
                            sFinalRxMsg = sRxedMessage;

                            // Storing the checksum last makes the count equal bLength and
                            // completes the frame copy in the array.
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;  //CRC
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;  //Go back to Evt0

                            sRxedMessage.uiCRC = 0;
                            return true;
                        }
                        else
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;      //Error state
                            sRxedMessage.uiCRC = 0;
                        }
                        break;
                }

                // Any byte that does not finish a frame ends here with false.
                sFinalRxMsg = sRxedMessage;
                bRetBool = false;
            }
            catch
            {
                // The state and the running sum are cleared.
                eEvtMng = 0;
                sRxedMessage.uiCRC = 0;
                sFinalRxMsg = sRxedMessage;
                bRetBool = false;
            }
            return bRetBool;
        }

        /// <summary>
        /// Returns false and does nothing when lastSentMessage is null. Otherwise
        /// lastSentMessage.baTxMessage must hold at least eight bytes in CreateCompleteTxMessage's
        /// layout, because offsets 2, 5, 6 and 7 are read.
        /// </summary>
        public override bool createTimeOutedEmptyMessage(Protocol.TxMessage lastSentMessage, ConcurrentQueue<RxMessage> RxMessageBuf)
        {
            if (lastSentMessage != null)
            {
                // Constructing no data message.
                int i = 0;
                int crc = 0;
                int length = 0;
                // The placeholder is built as follows. Array.Find returns a default sChannel when
                // no row has the sent channel code, so an unknown code yields a response length of
                // 0 rather than an exception.
                RxMessage RxOut = new RxMessage_TLS_4_90();
                // Length = number of bytes a reply for the sent channel holds
                length = Array.Find(saChannels, c => c.bChannel_code == lastSentMessage.baTxMessage[(int)eFrameData.PACKET_DATA_CHANNEL]).bResponseLengthInBytes;
                //Construct header + CRC bytes
                RxOut.baRxMessageData = new byte[length + HEADER_LENGTH + CRC_LENGTH + CHANNEL_CTRL_LENGTH + 1];

                // Start Byte
                RxOut.baRxMessageData[0] = START_BYTE;

                // Length
                RxOut.baRxMessageData[1] = 12;

                // Receiver and Sender Address
                RxOut.baRxMessageData[2] = 0x00;
                RxOut.baRxMessageData[3] = lastSentMessage.baTxMessage[(int)eFrameData.PACKET_RECPIENT_ADDR];

                // Status
                RxOut.baRxMessageData[4] = 0x00;

                // Token
                RxOut.baRxMessageData[5] = TOKEN;

                // Channel
                RxOut.baRxMessageData[6] = lastSentMessage.baTxMessage[(int)eFrameData.PACKET_TOKEN];

                // Control/Status
                RxOut.baRxMessageData[7] = lastSentMessage.baTxMessage[(int)eFrameData.PACKET_DATA_CHANNEL];  // The Control and Status byte shall
                                                                                                              // be returned as were present in the request
                RxOut.baRxMessageData[8] = lastSentMessage.baTxMessage[(int)eFrameData.PACKET_CONTROL_STAT];  // The Control and Status byte shall
                                                                                                              // be returned as were present in the request
                for (i = 0; i < (length); i += 2)
                {
                    RxOut.baRxMessageData[9 + i] = 0xFF;    // Error Indicator
                    RxOut.baRxMessageData[9 + i + 1] = 0xFF;  // Error Indicator
                }

                crc = 0;
                for (i = 0; i < (RxOut.baRxMessageData.Length - CRC_LENGTH - 1); i++)
                {
                    crc += RxOut.baRxMessageData[i];
                }

                RxOut.baRxMessageData[9 + length] = (byte)(crc >> 8);

                RxOut.bChannel_code = lastSentMessage.baTxMessage[(int)eFrameData.PACKET_DATA_CHANNEL];
                RxOut.bChannel_id = lastSentMessage.baTxMessage[(int)eFrameData.PACKET_DATA_CHANNEL];
                // Unlike frames from the parser, here bLength and the byte count hold the response
                // length, not the frame length.
                RxOut.bLength = (byte)length;
                RxOut.bRxMessageDataByteCount = (byte)length;
                // The address the request went to, so the placeholder is attributed to the device
                // that did not answer.
                RxOut.bSenderAddress = lastSentMessage.baTxMessage[(int)eFrameData.PACKET_RECPIENT_ADDR];

                RxOut.RecievedAt = System.DateTime.Now;
                RxOut.NoDataRecieved_InTimeout = true;

                lastSentMessage = new TxMessage_TLS_4_90();
                // The placeholder joins RxMessageBuf, and consumers can tell it apart by
                // NoDataRecieved_InTimeout being true.
                RxMessageBuf.Enqueue(RxOut);

                return true;

            }
            else
            {
                return false;
            }
        }
    }
}
