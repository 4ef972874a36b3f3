/*
 * Defines the frame layout, channel table and constants for a serial protocol, and parses incoming
 * frames one byte at a time. A frame is a 0xFF start byte, then a length byte that counts the
 * whole frame, then receiver and sender addresses, a status byte, a 0x01 token, optional data and
 * a one-byte additive checksum. RxedMessageFrame keeps its position in the static eEvtMng and
 * builds the frame in the static sRxedMessage, so all instances share one parser and bytes must
 * come in order from one stream. CRC8 and CRC16 compute checksums over a caller's buffer and do
 * not depend on the parser. The senders in SerialCom_INV_08_12_24 size their payloads from
 * saChannels and place bytes by the offsets in eFrameData.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Windows;

namespace JalraRen.INV_08_12_24

{
    public class Protocol_INV_08_12_24 : GARDEREX_Library.Protocol
    {

#region MESSAGE_VARIABLES
        /// <summary>
        /// Inside RxedMessageFrame the out parameter of the same name hides this field, so parsing
        /// does not assign it.
        /// </summary>
        public GARDEREX_Library.Protocol.RxMessage sFinalRxMsg = new RxMessage_INV_08_12_24();
#endregion

#region INITIAL_DEFINITION
        public class TxMessage_INV_08_12_24 : TxMessage
        {
            public bool bWaitReply;
            public byte[] baTxMessage;
        }

        /// <summary>
        /// Accesses made through a GARDEREX_Library.Protocol.RxMessage reference, as in
        /// RxedMessageFrame and SortRxedMessagesByAddress, bind to the base type's members of these
        /// names and not to the fields declared here.
        /// </summary>
        public class RxMessage_INV_08_12_24 : RxMessage
        {
            public byte bChannel_id;
            public byte bChannel_code;
            public byte bLength;
            public byte bReceiverAddress;
            public byte bSenderAddress;
            public byte[] baRxMessageData = null;
            public byte bRxMessageDataByteCount;
            public byte bStatus;
            public UInt16 uiCRC = 0;
        }
        /*Packet format from master to slave
                0xFF							- Start of the packet
                length						    - Byte length
                Receiver-address				- Address of the slave
                Sender-address					- Address of the master
                Status = Read/write and No-reply/reply request
                Token							- payload = 1
                Data							    - data
                CRC							- Checksum
        //*/
        public struct sChannel
        {
            /// <summary>
            /// One entry per channel, and each entry's bChannel_id equals its index in saChannels.
            /// bChannel_code is sent as payload byte 0. The write and read argument lengths set how
            /// many bytes follow the channel code and the control byte in a request.
            /// </summary>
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
        /// Parser states, in the order their bytes appear on the wire. eEvtMng holds the current
        /// state as a byte and starts at eEvtStartByte (0).
        /// </summary>
        private enum RxMessageEvt 
        {
	        eEvtStartByte = 0,
	        eEvtLength,
	        eEvtReceiverAddress,
	        eEvtSenderAddress,
	        eEvtStatus,
	        eEvtToken,
	        eEvtData,
	        eEvtCRCByte
        }


        // Channels
        public enum eChannelID
        {
            /// <summary>
            /// These values index saChannels directly, and CHNID_COUNT (25) matches that array's
            /// length, so a new channel needs a member here and an entry there.
            /// </summary>
            CHNID_VOUT = 0,                         // 0
            CHNID_IOUT = 1,              // 1
            CHNID_VIN_SENSE = 2,         // 2
            CHNID_FAN_SPEED1 = 3,        // 3
            CHNID_FAN_SPEED2 = 4,        // 4
            CHNID_EXTENDED_ERROR_REG = 5,// 5
            CHNID_FW_REV = 6,            // 6
            CHNID_PSU_CONTROL = 7,       // 7
            CHNID_PSU_DEBUG = 8,         // 8
            CHNID_PSU_SHUTDOWN_REG = 9,  // 9
            CHIND_PRODUCT_ID = 10,
            CHIND_HW_REVISION = 11,
            CHNID_TEMPSENSOR0_AMBIENT = 12,
            CHNID_VMTR_SENSE = 13,
            CHNID_TEMP_HS = 14,
            CHNID_TEMP_MTR_H = 15,
            CHNID_JSTC_1_IN = 16,
            CHNID_JSTC_2_IN = 17,
            CHNID_TEMP_INT = 18,
            CHNID_MOTOR_CONTROL_REG = 19,
            CHNID_RW_EEPROM_CUSTOM = 20,
            CHNID_RW_EEPROM_STATIC = 21,
            CHNID_DEBUG_STATUS_WORDS = 22,
            CHNID_CALIBRATION_DATA = 23,
            CHNID_BOOTLOAD_MODE = 24,
            CHNID_COUNT = 25
        };

        /// <summary>
        /// Sequential indices 0 to 16, with CALIBID_COUNT = 17. CALIBID_WRITE_TO_EEPROM sits
        /// outside that range at 0xFF.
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

        public enum eCmdID
        {
            CMDID_SET_VOUT = 0,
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

        public enum eConfigData
        {
            CONF_TIMEOUT = 0,
            CONF_ACC_RAMP,
            CONF_DEC_RAMP,
            CONF_STOP_INV_TIME,
            CONF_TEMP_SENSOR,
            CONF_MAX_MOTOR_TEMP,
            CONF_JOYSTICK_TIMEOUT,
            CONF_COUNT
        };

        public enum eFrameData
        {
            /// <summary>
            /// Absolute byte offsets in a frame. Payload builders subtract HEADER_LENGTH to index
            /// their payload array, so PACKET_DATA_CHANNEL (6) is payload byte 0,
            /// PACKET_CONTROL_STAT (7) is byte 1 and PACKET_DATABYTE1 (8) is byte 2. The RxMsg_
            /// decoders use these values unshifted on whole received frames.
            /// </summary>
            PACKET_STARTBYTE = 0,
            PACKET_LENGTH,
            PACKET_RECEIVER_ADDR,
            PACKET_SENDER_ADDR,
            PACKET_STATUS,
            PACKET_TOKEN,
            PACKET_DATA_CHANNEL,
            PACKET_CONTROL_STAT,
            PACKET_DATABYTE1,
        };

        public enum eBldFrameData
        {
            /// <summary>
            /// As TxMsg_WriteBootloader fills them, STATUS1 (8) carries the boot control byte and
            /// STATUS2 and LAST_PACKET_BYTE1 (9, 10) carry the packet number, high byte first.
            /// Packet data starts at LAST_PACKET_BYTE2 (11), which is payload index 5.
            /// </summary>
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
            BLD_LAST_PACKET_BYTE2,
        };

        public enum ePSconfigWord
        {
            CFG_EU_US = 0,
            CFG_NA1,
            CFG_NA2,
            CFG_NA3,
            CFG_NA4,
            CFG_NA5,
            CFG_NA6,
            CFG_NA7,
            CFG_NA8,
            CFG_NA9,
            CFG_NA10,
            CFG_NA11,
            CFG_NA12,
            CFG_NA13,
            CFG_NA14,
            CFGS_SAVE_TO_EEPROM
        };
        public static bool bLittleEndian = true;
#endregion



#region HEADER_FILE
#endregion


#region PRIVATE_VARIABLES
        /// <summary>
        /// The start, length, receiver, sender, status and token bytes. Adding CRC_LENGTH gives
        /// PACKET_LENGTH_NODATA, 6 + 1 = 7.
        /// </summary>
        public const Byte HEADER_LENGTH = 6;
        public const Byte CRC_LENGTH = 1;
        public const Byte WORD_LENGTH = 2;
        /// <summary>
        /// The channel code and the control byte, which begin every payload. The literal + 2 in the
        /// TxMsg_ builders is the same count.
        /// </summary>
        public const Byte CHANNEL_CTRL_LENGTH = 2;
        public const Byte BOOTLOADER_CRC8_LENGTH = 1;

        static byte[] RxMessageBuffer = new byte[255];
        static byte RxBufferIdx = 0;

        static byte _receiverAddress = 0;
        /// <summary>
        /// Written into byte 3 of every frame that CreateCompleteTxMessage builds, so changing
        /// SenderAddress affects all later frames.
        /// </summary>
        static byte _senderAddress = 0X80;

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
        /// Set in the control byte (payload byte 1) for writes. Read requests put 0 there.
        /// </summary>
        public const Byte WRITE = 0x80;     //8 bit, setting bit 7. (1000_0000)
        public const Byte READ = 0x00;
        /// <summary>
        /// These go in the status byte (frame byte 4), which CreateCompleteTxMessage takes as
        /// bReplyRequest.
        /// </summary>
        public const Byte NO_RESPONSE_REQUEST = 0x00;
        public const Byte RESPONSE_REQUEST = 0x01;
        /// <summary>
        /// Static, so one parser position is shared by every instance. It starts at 0, which is
        /// eEvtStartByte.
        /// </summary>
        public static Byte eEvtMng;                  // State Machine event type

        /// <summary>
        /// TxMsg_SetPwmDuty sends nothing when the duty is above this. Duties from 0 to 100 fit in
        /// the 7 bits it packs.
        /// </summary>
        public const Byte MAX_OUTPUT_PWM_VAL = 100;
        public const UInt16 DEV_ADDRESS_RESET_KEY = 0x3355;
        /// <summary>
        /// Also written as the 0xFF start byte of every outgoing frame.
        /// </summary>
        public const Byte GLOBAL_ADDRESS = 0xFF;
        /// <summary>
        /// The length byte of a frame with no data. RxedMessageFrame compares against it to go from
        /// the token straight to the checksum.
        /// </summary>
        public const Int32 PACKET_LENGTH_NODATA = 7;

        public const Byte GLOBAL_CONTROL_SET_STANDBY = 0x00;
        public const Byte GLOBAL_CONTROL_OUT_ENABLED = 0x04;
        public const Byte GLOBAL_CONTROL_CLEAR_ERRORS = 0x01;
        public const Byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = 0x10;

        public const Byte CONF_TIMEOUT_UNIT = 50;
        public const Double CONF_ACC_RAMP = 0.1;
        public const Double CONF_DEC_RAMP = 0.1;
        public const Double CONF_STOP_INVERSION_TIME = 0.1;

        /// <summary>
        /// Indexed by eChannelID. Example: CHNID_MOTOR_CONTROL_REG (19) has code 0xB1 and two
        /// write-argument bytes, so its write payload is 2 + 2 = 4 bytes and its frame is 11. The
        /// read-argument lengths are zero except for channels 20, 23 and 24.
        /// </summary>
        public static sChannel[] saChannels = new sChannel[25]
        {			
        new sChannel(0, 0x81, 0, 0x00, 2, 0xFF, 20),                                //0
        new sChannel(1, 0x82, 0, 0x00, 2, 0XFF, 10),                                //1
        new sChannel(2, 0x85, 0, 0x00, 2, 0xFF, 20),                                //2
        new sChannel(3, 0x8C, 0, 0x00, 2, 0xFF, 1),                                 //3
        new sChannel(4, 0x8D, 0, 0x00, 2, 0xFF, 1),                                 //4
        new sChannel(5, 0x90, 0, 0x00, 2, 0xFF, 1),                                 //5
        new sChannel(6, 0x95, 0, 0x00, 6, 0xFF, 0),                                 //6
        new sChannel(7, 0x96, 6, 0x00, 2, 0xFF, 0),                                 //7
        new sChannel(8, 0x97, 2, 0x00, 2, 0xFF, 0),                                 //8
        new sChannel(9, 0x98, 0, 0x00, 2, 0xFF, 0),                                 //9
        new sChannel(10, 0x99, 0, 0x00, 2, 0xFF, 0),                                //10
        new sChannel(11, 0x9A, 0, 0x00, 2, 0xFF, 0),                                //11
        new sChannel(12, 0xA0, 0, 0x00, 2, 0xFF, 10),                               //12
        new sChannel(13, 0xAA, 0, 0x00, 2, 0xFF, 20),                               //13
        new sChannel(14, 0xAB, 2, 0x00, 2, 0xFF, 10),                               //14
        new sChannel(15, 0xAC, 0, 0x00, 2, 0xFF, 10),                               //15
        new sChannel(16, 0xAD, 0, 0x00, 0, 0xFF,  1),                               //16
        new sChannel(17, 0xAE, 0, 0x00, 8, 0xFF,  1),                               //17
        new sChannel(18, 0xB0, 0, 0x00, 2, 0xFF, 10),                               //18
        new sChannel(19, 0xB1, 2, 0x00, 2, 0xFF, 0),                                //19
        new sChannel(20, 0xE6, 2, 3, 0, 0xFF, 0),                                   //20
        new sChannel(21, 0xE7, 2, 0, 0, 0xFF, 0),                                   //21
        new sChannel(22, 0xE8, 2, 0, 8, 0xFF, 0),                                   //22
        new sChannel(23, 0xE9, 3, 1, 3, 0xFF, 0),                                   //23
        new sChannel(24, 0xEA, 5, 5, 6, 0xFF, 0),		                            //24
        };

#endregion



#region CONSTRUCTOR
#endregion


#region PUBLIC_FUNCTIONS

        //Process received Channel value.
        public static GARDEREX_Library.Protocol.RxMessage sRxedMessage = new RxMessage_INV_08_12_24();
        /// <summary>
        /// Feeds one received byte into the state machine and returns true only on the byte that
        /// completes a frame with a matching checksum. On any return, sFinalRxMsg is the shared
        /// static sRxedMessage, not a copy. The next frame's bytes overwrite its fields, and its
        /// data array is replaced at the next length byte, so a caller that keeps a frame must take
        /// what it needs before feeding more bytes.
        /// </summary>
        public override bool RxedMessageFrame(byte rxbyte, out GARDEREX_Library.Protocol.RxMessage sFinalRxMsg)
        {
            try
            {
                switch (eEvtMng)
                {
                    case ((byte)RxMessageEvt.eEvtStartByte):
                        {
                            // Any other byte is ignored while waiting for a start, so the parser
                            // resynchronises on the next 0xFF. uiCRC is already 0 here, because
                            // every path back to eEvtStartByte clears it, and so does
                            // ResetRxedMessageFrame.
                            if (rxbyte == 0xFF)
                            {
                                eEvtMng = (byte)(RxMessageEvt.eEvtLength);
                                sRxedMessage.uiCRC = (ushort)(sRxedMessage.uiCRC + rxbyte);
                            }
                            break;
                        }

                    case ((byte)(RxMessageEvt.eEvtLength)):
                        {
                            // The length byte counts the whole frame, so this array holds
                            // everything from the start byte to the checksum. Example: length 11
                            // gives indices 0 to 10. With any length below 7, one of the later
                            // writes runs past the array, and the catch then resets the parser.
                            sRxedMessage.baRxMessageData = new Byte[rxbyte];
                            sRxedMessage.bLength = rxbyte;
                            eEvtMng = (byte)(RxMessageEvt.eEvtReceiverAddress);
                            sRxedMessage.uiCRC = (ushort)(sRxedMessage.uiCRC + rxbyte);
                            sRxedMessage.bRxMessageDataByteCount = 0;
                            sRxedMessage.baRxMessageData = new Byte[sRxedMessage.bLength];
                            // The start byte was not stored when it arrived, so it is written here
                            // as 0xFF together with the length.
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = 0xFF;
                            sRxedMessage.bRxMessageDataByteCount++;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;

                            break;
                        }

                    case (byte)(RxMessageEvt.eEvtReceiverAddress):
                        {
                            sRxedMessage.bReceiverAddress = rxbyte;
                            eEvtMng = (byte)(RxMessageEvt.eEvtSenderAddress);
                            sRxedMessage.uiCRC = (ushort)(sRxedMessage.uiCRC + rxbyte);
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                            break;
                        }

                    case (byte)(RxMessageEvt.eEvtSenderAddress):
                        {
                            sRxedMessage.bSenderAddress = rxbyte;
                            eEvtMng = (byte)(RxMessageEvt.eEvtStatus);
                            sRxedMessage.uiCRC = (ushort)(sRxedMessage.uiCRC + rxbyte);
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                            break;
                        }

                    case (byte)(RxMessageEvt.eEvtStatus):
                        {
                            sRxedMessage.bStatus = rxbyte;
                            eEvtMng = (byte)(RxMessageEvt.eEvtToken);
                            sRxedMessage.uiCRC = (ushort)(sRxedMessage.uiCRC + rxbyte);
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                            break;
                        }

                    case (byte)((byte)RxMessageEvt.eEvtToken):
                        {
                            // A token other than 0x01 drops the frame. That byte is not rechecked
                            // as a start byte, so a 0xFF arriving here is lost.
                            if (rxbyte == 0x01)
                            {
                                eEvtMng = (sRxedMessage.bLength == PACKET_LENGTH_NODATA) ? (byte)(RxMessageEvt.eEvtCRCByte) : (byte)(RxMessageEvt.eEvtData);
                                sRxedMessage.uiCRC = (ushort)(sRxedMessage.uiCRC + rxbyte);
                                sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                                sRxedMessage.bRxMessageDataByteCount++;
                            }
                            else
                            {
                                eEvtMng = (byte)(RxMessageEvt.eEvtStartByte);
                                sRxedMessage.uiCRC = 0x00;
                            }
                            break;
                        }

                    case (byte)(RxMessageEvt.eEvtData):
                        {
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                            sRxedMessage.uiCRC = (ushort)(sRxedMessage.uiCRC + rxbyte);
                            // A frame with no data byte (length 7) goes from the token straight
                            // to the checksum. Example: with length 11, bytes 6 to 9 are data and
                            // byte 10 is the checksum.
                            if (sRxedMessage.bRxMessageDataByteCount == sRxedMessage.bLength - 1)
                            {
                                eEvtMng = (byte)(RxMessageEvt.eEvtCRCByte);
                            }
                            break;
                        }

                    case (byte)(RxMessageEvt.eEvtCRCByte):
                        {
                            // Only the low byte of the 16-bit running sum is compared. Example: a
                            // sum of 0x20C must be followed by 0x0C.
                            if (rxbyte == (byte)((sRxedMessage.uiCRC) & 0x00FF))
                            {
                                sFinalRxMsg = sRxedMessage;
                                // This is stored after sFinalRxMsg is assigned, but both name the
                                // same object, so the caller's array also ends with the checksum,
                                // at index bLength - 1.
                                sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                                sRxedMessage.bRxMessageDataByteCount++;
                                eEvtMng = (byte)(RxMessageEvt.eEvtStartByte);
                                sRxedMessage.uiCRC = 0x00;
                                return true;
                            }
                            else
                            {
                                // A mismatch discards the frame silently, and the caller sees only
                                // false.
                                eEvtMng = (byte)(RxMessageEvt.eEvtStartByte);
                                sRxedMessage.uiCRC = 0x00;
                            }
                            break;
                        }
                }

                // Reached for every byte that does not complete a frame, including bytes skipped
                // while waiting for the start byte.
                sFinalRxMsg = sRxedMessage;

                return false;

            }
            catch
            {
                // Index errors caused by a bad length byte end up here. The partial frame is
                // dropped, and the next byte is treated as a possible start byte.
                eEvtMng = (byte)(RxMessageEvt.eEvtStartByte);
                sRxedMessage.uiCRC = 0x00;
                sFinalRxMsg = sRxedMessage;

                return false;
            }
        }

        /// <summary>
        /// Calling this between byte streams keeps a frame that was cut off from taking in the next
        /// stream's bytes. The fields of sRxedMessage that were already filled are left as they
        /// are.
        /// </summary>
        public static void ResetRxedMessageFrame()
        {
            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
            sRxedMessage.uiCRC = 0x00;
        }

        //CRC-8
        public static int CRC8(Byte[] data, int datalength)
        {
            // Bitwise CRC-8 with polynomial 0x07, most significant bit first. crc starts at
            // 0xFFFF, but bits above bit 7 never reach the bit-7 test and the mask after each byte
            // drops them, so the effective start value is 0xFF. datalength may be smaller than
            // data.Length to leave out trailing bytes, as TxMsg_WriteBootloader does for its CRC
            // slot.
            int crc = 0xFFFF;      // initial value
            for (int x = 0; x < datalength; ++x)
            {
                crc ^= (data[x] & 0xFF);
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x07;
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
                crc &= 0xFF;
            }
            return crc;
        }



        public static UInt16 CRC16(byte[] data, int datalength)
        {
            // CRC-16 with polynomial 0x1021, start value 0xFFFF, most significant bit first and no
            // final XOR. Each byte is XORed into the high byte, and the compound shift keeps the
            // value at 16 bits.
            UInt16 wCRCTable = 0xFFFF;
            for (int idx = 0; idx < datalength; idx++)
            {
                wCRCTable = (UInt16)((UInt16)(wCRCTable ^ (UInt16)((data[idx] & 0xFF) << 8)));
                for (int i = 0; i < 8; i++)
                {
                    if ((wCRCTable & 0x8000) != 0)
                    {
                        wCRCTable <<= 1;
                        wCRCTable ^= 0x1021;
                    }
                    else
                    {
                        wCRCTable <<= 1;
                    }
                }
            }
            return wCRCTable;
        }



        public override bool createTimeOutedEmptyMessage(GARDEREX_Library.Protocol.TxMessage lastSentMessage, ConcurrentQueue<GARDEREX_Library.Protocol.RxMessage> RxMessageBuf)
        {
            return false;
        }

        /// <summary>
        /// These overrides make new messages the protocol-specific types declared above.
        /// </summary>
        public override GARDEREX_Library.Protocol.TxMessage ReturnNewTxMessage()
        {
            return (new TxMessage_INV_08_12_24());
        }
        public override GARDEREX_Library.Protocol.RxMessage ReturnNewRxMessage()
        {
            return (new RxMessage_INV_08_12_24());
        }


        //*******************************************************************
        #endregion

    }
}
