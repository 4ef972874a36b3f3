/*
 * Defines the frame layout, channel table and numeric codes for a serial link, and decodes
 * incoming frames one byte at a time. RxedMessageFrame is called once per received byte and
 * advances a state machine whose state lives in the static fields eEvtMng and sRxedMessage. All
 * calls therefore share one receive context, and the bytes of a single stream must be fed in
 * order. It returns true with the finished frame when the checksum byte matches the low byte of
 * the running sum. ResetRxedMessageFrame discards a partial frame, CRC8 and CRC16 are separate
 * array helpers, and saChannels describes each eChannelID.
 */
using System;

namespace JalraRen.MELVIVEX
{
    /// <summary>
    /// Framing for the serial link: a start byte, then length, two address bytes, status, token,
    /// data, and a one-byte additive checksum.
    /// Named Protocol_BPEU2509, the name its callers (SerialCom_BPEU2509, Device_BPEU2509) use.
    /// </summary>
    public static class Protocol_BPEU2509
    {
        // Const

        public const byte HEADER_LENGTH = 6;
        /// <summary>
        /// HEADER_LENGTH counts the six bytes from the start byte to the token, the first six
        /// positions of eFrameData. Together with this one checksum byte they make
        /// PACKET_LENGTH_NODATA.
        /// </summary>
        public const byte CRC_LENGTH = 1;
        public const byte WORD_LENGTH = 2;           //2 bytes
        public const byte CHANNEL_CTRL_LENGTH = 2;   //2 bytes
        public const byte BOOTLOADER_CRC8_LENGTH = 1;

        public const byte WRITE = 0x80;
        public const byte READ = 0x00;
        public const byte NO_RESPONSE_REQUEST = 0x00;
        public const byte RESPONSE_REQUEST = 0x01;
       
        public const byte MAX_OUTPUT_PWM_VAL = 100;
        public const UInt16 DEV_ADDRESS_RESET_KEY = 13141;

        // Sender/Receiver default address
        public const byte GLOBAL_ADDRESS = 0xFF;

        //just takes care of the data not checksum, used only for statistics
        //start byte + length + receiver + sender + status + token + crc = 7 bytes
        public const int PACKET_LENGTH_NODATA = 7;

        //Global control commands
        public const byte GLOBAL_CONTROL_SET_STANDBY = 0x00;
        public const byte GLOBAL_CONTROL_OUT_ENABLED = 0x04;
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = 0x01;
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = 0x10;

        //Configuration constants
        public const byte CONF_TIMEOUT_UNIT = 50;
        public const double CONF_ACC_RAMP = 0.1;            //[0.1s] unit [1s]
        public const double CONF_DEC_RAMP = 0.1;            //[0.1s] unit [1s]
        public const double CONF_STOP_INVERSION_TIME = 0.1; //[0.1s] unit [1s]

        public const byte CONF_PWM_LINE_DUTY_UNIT = 10;
        public const byte CONF_MAX_PERMISSABLE_RATE = 1;
        public const double CONF_MIN_JOYSTICK_INPUT_VOLT = 0.02;
        public const double CONF_JOYSTICK_DEADBAND_VOLT = 0.02;
        public const double CONF_MAX_JOYSTICK_INPUT_VOLT = 0.02;

        /// <summary>
        /// The working copy of the frame being received. Its uiCRC sum carries over between calls
        /// and is cleared only on the reset paths.
        /// </summary>
        private static RxMessage sRxedMessage = new RxMessage();
        private static byte[] RxMessageBuffer = new byte[255];
        private static byte RxBufferIdx = 0;

        public static bool bLittleEndian = true;
        /// <summary>
        /// RxedMessageFrame does not compare incoming addresses with these values, so frames for
        /// any address are accepted.
        /// </summary>
        private static byte _receiverAddress = 0;

        public static byte ReceiverAddress
        {
            set
            {
                _receiverAddress = value;
            }
            get
            {
                return _receiverAddress;
            }
        }

        private static byte _senderAddress = 0x80;

        public static byte SenderAddress
        {
            set
            {
                _senderAddress = value;
            }
            get
            {
                return _senderAddress;
            }
        }

        /// <summary>
        /// Holds the current receive state as a byte containing an RxMessageEvt value, starting at
        /// the start-byte state. It is public, so outside code can read or change it.
        /// </summary>
        public static byte eEvtMng = (byte)RxMessageEvt.eEvtStartByte;

        /// <summary>
        /// One row of saChannels. The constructor copies its seven arguments in order, matching the
        /// column comment above that table.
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

            public sChannel(byte _bChannel_id, byte _bChannel_code,
            byte _bWriteArgsLengthInBytes,
            byte _bReadArgsLengthInBytes,
            byte _bResponseLengthInBytes, byte _bRW, UInt16 _uiUnit)
            {
                bChannel_id = _bChannel_id;
                bChannel_code = _bChannel_code;
                bWriteArgsLengthInBytes = _bWriteArgsLengthInBytes;
                bReadArgsLengthInBytes = _bReadArgsLengthInBytes;
                bResponseLengthInBytes = _bResponseLengthInBytes;
                bRW = _bRW;
                uiUnit = _uiUnit;
            }
        };
        /// <summary>
        /// These are positions in saChannels. Each value equals the bChannel_id of the row at that
        /// index, and CHNID_COUNT (25) equals the table's length.
        /// </summary>
        public enum eChannelID
        {
            CHNID_VOUT = 0,
            CHNID_IOUT,
            CHNID_VIN_SENSE,
            CHNID_FAN_SPEED1,
            CHNID_FAN_SPEED2,
            CHNID_EXTENDED_ERROR_REG,
            CHNID_FW_REV,
            CHNID_PSU_CONTROL,
            CHNID_PSU_DEBUG,
            CHNID_PSU_SHUTDOWN_REG,
            CHNID_PSU_CONFIG,
            CHNID_PSU_CONFIG2,
            CHNID_TEMPSENSOR0_AMBIENT,        
            CHNID_VMTR_SENSE,
            CHNID_TEMP_HS,
            CHNID_TEMP_MTR_H,
            CHNID_JSTC_1_IN,
            CHNID_JSTC_2_IN,
            CHNID_TEMP_INT,
            CHNID_MOTOR_CONTROL_REG,
            CHNID_RW_EEPROM_CUSTOM,
            CHNID_RW_EEPROM_STATIC,
            CHNID_DEBUG_STATUS_WORDS,
            CHNID_CALIBRATION_DATA,
            CHNID_BOOTLOAD_MODE,
            CHNID_COUNT
        };
        /// <summary>
        /// Argument names used by SerialCom_BPEU2509 as indexes into saChannels; each is the
        /// index of its eChannelID row.
        /// </summary>
        public enum eArgNames
        {
            ARG_CONFIG_WORD_WR2 = (int)eChannelID.CHNID_PSU_DEBUG,           // debug word: 0xA5, word (2 write bytes)
            ARG_CONFIG_WORD_RO = (int)eChannelID.CHNID_PSU_CONFIG,
            ARG_CONFIG_WORD_RO2 = (int)eChannelID.CHNID_PSU_CONFIG2,
            ARG_PWM_DUTY = (int)eChannelID.CHNID_MOTOR_CONTROL_REG,          // duty/direction, enable (2 write bytes)
            ARG_EEPROM_CUST = (int)eChannelID.CHNID_RW_EEPROM_CUSTOM,
            ARG_EEPROM_N_CUST = (int)eChannelID.CHNID_RW_EEPROM_STATIC,
            ARG_DEBUG_WORD = (int)eChannelID.CHNID_DEBUG_STATUS_WORDS,
            ARG_EEPROM_CAL = (int)eChannelID.CHNID_CALIBRATION_DATA,
            ARG_BOOTLOADER = (int)eChannelID.CHNID_BOOTLOAD_MODE
        };
        /// <summary>
        /// CALIBID_COUNT is 17, the length of BindingData's calibration array.
        /// CALIBID_WRITE_TO_EEPROM is set apart at 0xFF, outside that index range.
        /// </summary>
        public enum eCalibConstID
        {
            CALIBID_GAIN_L1 = 0,  //fixed gain
            CALIBID_GAIN_L2,      //fixed gain
            CALIBID_GAIN_L3,      //fixed gain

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
        /// Byte offsets within a received frame, in the order RxedMessageFrame stores bytes into
        /// baRxMessageData. Offset 0 is the start byte, 5 is the token, and data begins at 6.
        /// </summary>
        public enum eFrameData
        {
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
        /// <summary>
        /// Uses the same offsets as eFrameData up to BLD_PACKET_CONTROL_STAT, and gives offsets 8
        /// to 11 their own names.
        /// </summary>
        public enum eBldFrameData
        {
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
        };
       

        /// <summary>
        /// Filled by RxedMessageFrame. baRxMessageData holds the whole frame from the start byte,
        /// and bLength is the frame's total byte count, including the start byte and the checksum.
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
            /// <summary>
            /// The running sum of the received bytes. Only its low eight bits are compared with the
            /// checksum, so wrapping of the 16-bit sum does not matter.
            /// </summary>
            public UInt16 uiCRC;
        };

        /// <summary>
        /// CONF_COUNT here is 8, equal to the write and read byte counts of CHNID_PSU_CONFIG in
        /// saChannels.
        /// </summary>
        public enum eConfigData
        {
            CONF_TIMEOUT = 0,
            CONF_ACC_RAMP,
            CONF_DEC_RAMP,
            CONF_STOP_INV_TIME,
            CONF_TEMP_SENSOR,
            CONF_MAX_MOTOR_TEMP,
            CONF_JOYSTICK_TIMEOUT,
            CONF_PWM_LINE,
            CONF_COUNT
        };

        public enum eConfigData2
        {
            CONF_ENABLE_STATOR = 0,
            CONF_LOGIC_VOLTAGE_SOURCE,
            CONF_JOYSTICK_ENABLE_INPUT_BEHAVIOUR,
            CONF_MAX_PERMISSABLE_RATE,
            CONF_MIN_JOYSTICK_INPUT_VOLT,
            CONF_DEADBAND_JOYSTICK_VOLT,
            CONF_MAX_JOYSTICK_INPUT_VOLT,
            CONF_COUNT
        };
        /// <summary>
        /// The receiver state comes before the sender state, as in eFrameData; frames are parsed
        /// in the order these cases are reached.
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

        /// <summary>
        /// Fifteen command identifiers numbered from 0; CMDID_TOTAL_CMD_COUNT equals that count.
        /// </summary>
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
        public struct TxMessage
        {
            public bool bWaitReply;
            public byte[] baTxMessage;
        };
        /// <summary>
        /// Feeds one byte into the frame decoder and returns true only on the byte that completes a
        /// frame with a matching checksum; sFinalRxMsg then holds that frame. On every other call
        /// it returns false, and sFinalRxMsg is the partial working copy, not a finished frame.
        /// Example of a frame with no data: FF 07 00 80 00 01 sums to 391 (0x187), so the checksum
        /// byte must be 0x87.
        /// </summary>
        public static bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {
            try
            {
                switch (eEvtMng)
                {
                    case (byte)RxMessageEvt.eEvtStartByte:
                        {
                            // Any byte other than 0xFF is dropped while waiting, so bytes before a
                            // start byte are skipped.
                            if (rxbyte == 255)
                            {
                                eEvtMng = (byte)RxMessageEvt.eEvtLength;
                                sRxedMessage.uiCRC += rxbyte;
                            }
                        } break;
                    //Length
                    case (byte)RxMessageEvt.eEvtLength:
                        {
                            // The length byte sizes the buffer to the full frame, with the start
                            // byte and checksum included, and the start byte and length are then
                            // written to positions 0 and 1. A length below 2 makes these writes
                            // throw, and the catch below resets the decoder.
                            sRxedMessage.baRxMessageData = new byte[rxbyte];
                            sRxedMessage.bLength = rxbyte;
                            eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;
                            sRxedMessage.uiCRC += rxbyte;
                            sRxedMessage.bRxMessageDataByteCount = 0;
                            sRxedMessage.baRxMessageData = new byte[sRxedMessage.bLength];
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = 0xFF;
                            sRxedMessage.bRxMessageDataByteCount++;                            
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                            break;
                        }
                    //Sender Address
                    case (byte)RxMessageEvt.eEvtSenderAddress:
                        {
                            sRxedMessage.bSenderAddress = rxbyte;
                            eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                            sRxedMessage.uiCRC += rxbyte;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                            break;
                        }
                    //Receiver Address
                    case (byte)RxMessageEvt.eEvtReceiverAddress:
                        {
                            sRxedMessage.bReceiverAddress = rxbyte;
                            eEvtMng = (byte)RxMessageEvt.eEvtSenderAddress;
                            sRxedMessage.uiCRC += rxbyte;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                            break;
                        }                  
                    //Status                
                    case (byte)RxMessageEvt.eEvtStatus:
                        {
                            sRxedMessage.bStatus = rxbyte;
                            eEvtMng = (byte)RxMessageEvt.eEvtToken;
                            sRxedMessage.uiCRC += rxbyte;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                             break;
                        }                   
                    //Token
                    case (byte)RxMessageEvt.eEvtToken:
                        {
                            // Only a token of 1 is accepted. Any other value abandons the frame,
                            // and that byte is not re-examined as a possible start byte.
                            if (rxbyte == 1)                            
                            {
                                eEvtMng = (byte)RxMessageEvt.eEvtData;
                                sRxedMessage.uiCRC += rxbyte;
                                sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                                sRxedMessage.bRxMessageDataByteCount++;
                                // A frame without data bytes goes straight to the checksum.
                                if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength - 1))
                                    eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                            }
                            else
                            {
                                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                                sRxedMessage.uiCRC = 0;
                            }
                            break;
                        }
                    //Data
                    case (byte)RxMessageEvt.eEvtData:
                        {
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                            sRxedMessage.uiCRC += rxbyte;
                            // Collection stops one byte short of bLength, leaving the last slot
                            // for the checksum. For a length of 9, the data state takes two bytes,
                            // at positions 6 and 7. A length below 7 never matches here, so the
                            // next data write throws and ends in the catch.
                            if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength - 1))
                                eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                            break;
                        }
                    //Check Sum
                    case (byte)RxMessageEvt.eEvtCRCByte:
                        {                           
                            // At this point uiCRC holds the sum of every byte from the start byte
                            // through the last data byte.
                            if (rxbyte == (sRxedMessage.uiCRC & 0xFF))
                            {
                                // The copy is taken before the checksum byte is stored. As a
                                // struct, the copy has its own bRxMessageDataByteCount, left at
                                // bLength minus 1, but it shares the baRxMessageData array, so the
                                // checksum byte written next still appears in it at the last
                                // position. The next length byte allocates a new array, so later
                                // frames do not overwrite the returned frame's bytes.
                                sFinalRxMsg = sRxedMessage;
                                sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                                sRxedMessage.bRxMessageDataByteCount++;                                
                                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                                sRxedMessage.uiCRC = 0;
                                return true;
                            }
                            else
                            {
                                // A checksum mismatch drops the whole frame without reporting it;
                                // the caller only sees false.
                                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                                sRxedMessage.uiCRC = 0;
                            }
                            break;
                        }

                }
                // The out parameter must be assigned on every path, so calls that do not finish a
                // frame hand back the working copy.
                sFinalRxMsg = sRxedMessage;
                return false;
            }
            catch (Exception)
            {
                // Any exception, such as an index out of range from a bad length, resets the state
                // to the start byte and clears uiCRC.
                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                sRxedMessage.uiCRC = 0;
                sFinalRxMsg = sRxedMessage;
                return false;
            }
        } // RxedMessageFrame
        /// <summary>
        /// Resets the state and the checksum sum already partly built.
        /// </summary>
        public static void ResetRxedMessageFrame()
        {
            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
            sRxedMessage.uiCRC = 0;
        }
        /// <summary>
        /// Computes a bitwise CRC-8 over the first datalength bytes with polynomial 0x07, shifting
        /// left. The register starts at 0xFFFF, but bits above bit 7 only move upward and are
        /// masked off after each byte, so it behaves like a start value of 0xFF. For example,
        /// CRC8({0x00}, 1) returns 0xF3. With a datalength of 0 the loop never runs, and 0xFFFF is
        /// returned unmasked.
        /// </summary>
        public static int CRC8(byte[] data, int datalength)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < datalength; i++)
            {
                crc = (crc ^ (data[i] & 0xFF));
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc = (crc << 1);
                        crc = (crc ^ 0x0007);
                    }
                    else
                    {
                        crc = (crc << 1);
                    }
                }
                crc = (byte)(crc & 0xFF);
            }
            return crc;
        }
        /// <summary>
        /// Computes a bitwise CRC-16 with polynomial 0x1021, start value 0xFFFF, most significant
        /// bit first and no final XOR. Empty input returns 0xFFFF, and a datalength larger than the
        /// array throws IndexOutOfRangeException.
        /// </summary>
        public static UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 crc = 0xffff;
            for (int i = 0; i < datalength; i++)
            {
                // The shift binds more tightly than the XOR, so each byte is moved into the high
                // eight bits before it is combined with the register.
                crc = (UInt16)(crc ^ (data[i] & 0xFF) << 8);
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (UInt16)(crc << 1);
                        crc = (UInt16)(crc ^ 0x1021);
                    }
                    else
                    {
                        crc = (UInt16)(crc << 1);
                    }
                }
            }
            return crc;
        }
        /// <summary>
        /// Indexed by eChannelID and eArgNames. Each code is 0x81 plus an offset, so CHNID_IOUT is
        /// 0x82 and CHNID_BOOTLOAD_MODE is 0xEA. The access byte is 0xFF in all 25 rows.
        /// </summary>
        public static sChannel[] saChannels = new sChannel[]
        {
               //id, code,  write_bytes, read_bytes, resp_bytes, R/W, Unit
               new sChannel(0,  0x81+0x00,  0x00,  0x00,          0x02,  0xFF,  0x14),  //CHNID_VOUT
               new sChannel(1,  0x81+0x01,  0x00,  0x00,          0x02,  0xFF,  0x0A),  //CHNID_IOUT
               new sChannel(2,  0x81+0x04,  0x00,  0x00,          0x02,  0xFF,  0x14),  //CHNID_VIN_SENSE
               new sChannel(3,  0x81+0x0B,  0x00,  0x00,          0x02,  0xFF,  0x01),  //CHNID_FAN_SPEED1
               new sChannel(4,  0x81+0x0C,  0x00,  0x00,          0x02,  0xFF,  0x01),  //CHNID_FAN_SPEED2
               new sChannel(5,  0x81+0x0F,  0x00,  0x00,          0x02,  0xFF,  0x01),  //CHNID_EXTENDED_ERROR_REG
               new sChannel(6,  0x81+0x14,  0x00,  0x00,          0x06,  0xFF,  0x00),  //CHNID_FW_REV
               new sChannel(7,  0x81+0x15,  0x02,  0x00,          0x02,  0xFF,  0x00),  //CHNID_PSU_CONTROL
               new sChannel(8,  0x81+0x16,  0x02,  0x00,          0x02,  0xFF,  0x00),  //CHNID_PSU_DEBUG
               new sChannel(9,  0x81+0x17,  0x00,  0x00,          0x02,  0xFF,  0x00),  //CHNID_PSU_SHUTDOWN_REG
               new sChannel(10, 0x81+0x18,  0x08,  0x08,          0x00,  0xFF,  0x00),  //CHNID_PSU_CONFIG
               new sChannel(11, 0x81+0x19,  0x08,  0x08,          0x00,  0xFF,  0x00),  //CHNID_PSU_CONFIG2
               new sChannel(12, 0x81+0x1F,  0x00,  0x00,          0x02,  0xFF,  0x0A),  //CHNID_TEMPSENSOR0_AMBIENT
               new sChannel(13, 0x81+0x29,  0x00,  0x00,          0x02,  0xFF,  0x14),  //CHNID_VMTR_SENSE
               new sChannel(14, 0x81+0x2A,  0x02,  0x00,          0x02,  0xFF,  0x0A),  //CHNID_TEMP_HS
               new sChannel(15, 0x81+0x2B,  0x00,  0x00,          0x02,  0xFF,  0x0A),  //CHNID_TEMP_MTR_H
               new sChannel(16, 0x81+0x2C,  0x00,  0x00,          0x00,  0xFF,  0x01),  //CHNID_JSTC_1_IN
               new sChannel(17, 0x81+0x2D,  0x00,  0x00,          0x08,  0xFF,  0x01),  //CHNID_JSTC_2_IN
               new sChannel(18, 0x81+0x2F,  0x00,  0x00,          0x02,  0xFF,  0x0A),  //CHNID_TEMP_INT
               new sChannel(19, 0x81+0x30,  0x02,  0x00,          0x02,  0xFF,  0x00),  //CHNID_MOTOR_CONTROL_REG
               new sChannel(20, 0x81+0x65,  0x02,  0x03,          0x00,  0xFF,  0x00),  //CHNID_RW_EEPROM_CUSTOM
               new sChannel(21, 0x81+0x66,  0x02,  0x00,          0x00,  0xFF,  0x00),  //CHNID_RW_EEPROM_STATIC
               new sChannel(22, 0x81+0x67,  0x02,  0x00,          0x08,  0xFF,  0x00),  //CHNID_DEBUG_STATUS_WORDS
               new sChannel(23, 0x81+0x68,  0x03,  0x01,          0x03,  0xFF,  0x00),  //CHNID_CALIBRATION_DATA
               new sChannel(24, 0x81+0x69,  0x05,  0x05,          0x06,  0xFF,  0x00)   //CHNID_BOOTLOAD_MODE
        };
    }
}
