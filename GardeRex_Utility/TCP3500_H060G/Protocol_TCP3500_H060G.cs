using System;
using System.Collections.Generic;
using System.Linq;

namespace JalraRen.TCP3500_H060G
{
    /*
     * Definition of TCP3500-H060G RS232 Messages broken down into fields.
     * Lower part of the file contains methods used to work with the messages (like receive
     * message frame constructor).
     */
    public static class Protocol_TCP3500_H060G
    {
        public static byte ReceiverAddress
        {
            get { return Protocol_TCP3500_H060G._receiverAddress; }
            set { Protocol_TCP3500_H060G._receiverAddress = value; }
        }


        public static byte SenderAddress    
        { 
            get { return Protocol_TCP3500_H060G._senderAddress; }
            set { Protocol_TCP3500_H060G._senderAddress = value; }
        } // my address on the bus
 
        /**************************************************************************
         * CONSTANTS
         **************************************************************************/
        public const byte HEADER_LENGTH = 6;/*Sync   Length  Receiver  Sender  Status    Token (without data channels)*/
        public const byte CRC_LENGTH = 1;
        public const byte WORD_LENGTH = 2;
        public const byte CHANNEL_CTRL_LENGTH = 2;

        public const byte BOOTLOADER_CRC8_LENGTH = 1;
        public const byte WRITE = 0x80;
        public const byte READ = 0x00;
        public const byte NO_RESPONSE_REQUEST = 0x00;
        public const byte RESPONSE_REQUEST = 0x01;

        /// <summary>
        /// This value goes with the address reset channel, which takes two write bytes.
        /// </summary>
        public const ushort DEV_ADDRESS_RESET_KEY = 0x3355;
        public const byte GLOBAL_ADDRESS = 0xFF;
        /// <summary>
        /// This is HEADER_LENGTH plus CRC_LENGTH: 6 + 1 = 7 bytes for a frame with no data.
        /// </summary>
        public const int PACKET_LENGTH_NODATA = 7;

        /// <summary>
        /// The range is in millivolts, 19.000 V to 61.000 V.
        /// </summary>
        public const ushort VOUT_MIN = 19000;
        public const ushort VOUT_MAX = 61000;
        /// <summary>
        /// Set values are sent in 10 mV steps. For example, 48000 mV is sent as 4800.
        /// </summary>
        public const ushort VOUT_SET_UNIT_MV = 10;
        public const ushort CONVERT_TO_MILIVOLT = 1000;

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
        /// Standby is the value 0, with every control bit clear, so it cannot be combined with the
        /// other flags by OR.
        /// </summary>
        public const byte GLOBAL_CONTROL_SET_STANDBY = 0x00;
        public const byte GLOBAL_CONTROL_OUT_ENABLED = 0x04; 
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = 0x01; 
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = 0x10;

        /// <summary>
        /// A channel value is multiplied by this before it is sent as an integer. For example,
        /// 48.25 becomes 4825.
        /// </summary>
        public const ushort CHN_VOUT_UNITS_EXP = 100;
        public const ushort CHN_VINT_UNITS_EXP = 100;
        public const ushort CHN_IOUT_UNITS_EXP = 100;

        public struct sChannel
        {
            public byte bChannel_id;
            public byte bChannel_code;
            public byte bWriteArgsLengthInBytes;
            public byte bReadArgsLengthInBytes;
            public byte bResponseLengthInBytes;
            public byte bRW;
            /// <summary>
            /// A unit of 0 marks channels whose value is a bit field or raw word and is not scaled.
            /// </summary>
            public ushort uiUnit; //integer value in case the unit needs to be coverted into integer e.g. value 100 means multiply the value by 100 to get integer
            public sChannel(byte _bChannel_id, byte _bChannel_code, byte _bWriteArgsLengthInBytes, byte _bReadArgsLengthInBytes, byte _bResponseLengthInBytes, byte _bRW, ushort _uiUnit)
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

        public struct RxMessage
        {
            public byte bChannel_id;
            public byte bChannel_code;
            public byte bLength;
            public byte bReceiverAddress;
            public byte bSenderAddress;
            public byte[] baRxMessageData; //array of byte(255)
            public byte bRxMessageDataByteCount; //byte sequence number that is kept up to date by RxedMessageFrame() method
            public byte bStatus;
            public ushort uiCRC;
        }
 
        /// <summary>
        /// List of message channel ids. Array has to be included that has a list of this enumeration in the same order.
        /// </summary>
        public enum eChannelID
        {
            /// <summary>
            /// Values run from 0 in steps of one, because they are used as indices into saChannels.
            /// </summary>
            CHNID_VOUT = 0,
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
 
            /// <summary>
            /// This must stay last so that it equals the number of channels and the number of
            /// saChannels entries.
            /// </summary>
            CHNID_COUNT //Used to detect if array index is within bounds
        };

        /// <summary>
        /// The channel names the device class uses; each is its index into saChannels.
        /// </summary>
        public enum eChannelNbr
        {
            eVout = eChannelID.CHNID_VOUT,
            eIout = eChannelID.CHNID_IOUT,
            ePout = eChannelID.CHNID_POUT,
            eVref = eChannelID.CHNID_VOUTSET,
            eL1Voltage = eChannelID.CHNID_VIN_L1,
            eL2Voltage = eChannelID.CHNID_VIN_L2,
            eL3Voltage = eChannelID.CHNID_VIN_L3,
            eL1Frequency = eChannelID.CHNID_FREQ_L1,
            eL2Frequency = eChannelID.CHNID_FREQ_L2,
            eL3Frequency = eChannelID.CHNID_FREQ_L3,
            eVint = eChannelID.CHNID_VINT,
            eAlarmWrd = eChannelID.CHNID_ERROR_INDICATOR1,
            eAlarmWrd2 = eChannelID.CHNID_ERROR_INDICATOR2,
            eWarningWrd = eChannelID.CHNID_WARNING_INDICATOR,
            eAddress = eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT,
            eFwRev = eChannelID.CHNID_FW_REV,
            eCtrlWrd = eChannelID.CHNID_PSU_CONTROL,
            eStateWrd = eChannelID.CHNID_PSU_STATUS,
            eTprim = eChannelID.CHNID_TEMPSENSOR0_AMBIENT,
            eTsec = eChannelID.CHNID_TEMPSENSOR2_SEC,
            eReadEepromData = eChannelID.CHNID_RW_EEPROM_CUSTOM,
            eWriteEepromData = eChannelID.CHNID_RW_EEPROM_STATIC,
            eDebugStatuses = eChannelID.CHNID_DEBUG_STATUS_WORDS,
            eReadCalibrationData = eChannelID.CHNID_CALIBRATION_DATA,
            eBootloaderLoading = eChannelID.CHNID_BOOTLOAD_MODE
        };

        /// <summary>
        /// Sent as the frame's reply-request byte by TxMsg_WriteChnannelVal.
        /// </summary>
        public enum eDataFormat
        {
            eNoFormat = NO_RESPONSE_REQUEST,
            eufix_16_0 = RESPONSE_REQUEST
        };
 
        /// <summary>
        /// List of message ids. Array has to be included that has a list of this enumeration in the same order.
        /// </summary>
        public enum eCmdID
        {
            CMDID_SET_VOUT= 0,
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
 
            /// <summary>
            /// This must stay last so that it equals the number of commands.
            /// </summary>
            CMDID_TOTAL_CMD_COUNT //Used to detect if array index is within bounds
        };

        //uiUnit reserved for conversion of floats to ints e.g. 100 means multiply by 100 resulting the unit to be only the decimal number
        //                      Channel                                     Code  Write Read Resp RW    Unit
        public static sChannel[] saChannels = new sChannel[]
            {
                new sChannel((byte)eChannelID.CHNID_VOUT,                   0x81, 0, 0, 2, 0xFF, CHN_VOUT_UNITS_EXP),
                new sChannel((byte)eChannelID.CHNID_IOUT,                   0x82, 0, 0, 2, 0xFF, CHN_IOUT_UNITS_EXP),
                new sChannel((byte)eChannelID.CHNID_POUT,                   0x83, 0, 0, 2, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_VOUTSET,                0x84, 4, 0, 2, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_VIN_L1,                 0x85, 0, 0, 2, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_VIN_L2,                 0x86, 0, 0, 2, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_VIN_L3,                 0x87, 0, 0, 2, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_FREQ_L1,                0x88, 0, 0, 2, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_FREQ_L2,                0x89, 0, 0, 2, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_FREQ_L3,                0x8A, 0, 0, 2, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_VINT,                   0x8B, 0, 0, 2, 0xFF, CHN_VINT_UNITS_EXP),
                new sChannel((byte)eChannelID.CHNID_ERROR_INDICATOR1,       0x90, 0, 0, 2, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_ERROR_INDICATOR2,       0x91, 0, 0, 2, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_WARNING_INDICATOR,      0x92, 0, 0, 2, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT, 0x93, 2, 0, 2, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_PSU_ADDRESS_RESET,      0x94, 2, 0, 0, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_FW_REV,                 0x95, 0, 0, 6, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_PSU_CONTROL,            0x96, 2, 0, 2, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_PSU_CONTROL1,           0x97, 2, 0, 0, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_PSU_STATUS,             0x98, 0, 0, 2, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_TEMPSENSOR0_AMBIENT,    0xA0, 0, 0, 2, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_TEMPSENSOR2_SEC,        0xA2, 0, 0, 2, 0xFF, 1),
                new sChannel((byte)eChannelID.CHNID_RW_EEPROM_CUSTOM,       0xE6, 2, 3, 0, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_RW_EEPROM_STATIC,       0xE7, 2, 0, 0, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_DEBUG_STATUS_WORDS,     0xE8, 2, 0, 8, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_CALIBRATION_DATA,       0xE9, 3, 1, 3, 0xFF, 0),
                new sChannel((byte)eChannelID.CHNID_BOOTLOAD_MODE,          0xEA, 5, 5, 6, 0xFF, 0)
            };
 
        /*--------------------------------FUNCTIONS------------------------------------*/
        private static byte[] RxMessageBuffer = new byte[0xff];
        public static bool bLittleEndian = true;
        private static byte _receiverAddress = 0x00;
        /// <summary>
        /// 0x80 is this tool's default address on the bus, and it can be replaced through
        /// SenderAddress.
        /// </summary>
        private static byte _senderAddress = 0x80;

        /// <summary>
        /// The state machine starts out waiting for the sync byte.
        /// </summary>
        public static byte eEvtMng = (byte)RxMessageEvt.eEvtStartByte;

        /// <summary>
        /// Structure that defines a Transmitter Message
        /// </summary>
        public struct TxMessage
        {
            public bool bWaitReply; /* Indicates if expecting a reply */
            public byte[] baTxMessage;/* Buffer storing the outgoing data. First value contains buffer size */
        }

        private static RxMessage sRxedMessage  = new RxMessage();


 
        /// <summary>
        /// RxedMessageFrame() 
        /// Function that receives the RxMessage byte after byte. 
        /// Returns true when the whole message is composed to tell the calling method that there is a valid message packet received.
        /// </summary>
        public static bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)    
        {
            // Any exception in the states below, such as an index past the array when the length
            // byte is smaller than the header, falls into the catch, which drops the partial frame
            // and goes back to hunting for 0xFF.
            try
            {
                // eEvtMng is a public byte holding RxMessageEvt values, so all callers share one
                // receiver. Bytes from two streams must never be interleaved, or each corrupts the
                // other's frame.
                switch (eEvtMng)
                {
                    case (byte)RxMessageEvt.eEvtStartByte:
                        // Any byte other than 0xFF is dropped here without touching the sum, so
                        // garbage between frames is skipped until the next sync byte.
                        if (rxbyte == 0xFF)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtLength;   // Its Ok. it is 255. Enter the start of the frame
                            sRxedMessage.uiCRC += rxbyte;           // Include it in the CRC
                        }
                        break;
                    case (byte)RxMessageEvt.eEvtLength:    // We need to find the length
                        // The length byte counts the whole frame from sync through the CRC byte. A
                        // length of 9, for example, gives sync, length, four header bytes, two
                        // data bytes and one CRC byte.
                        sRxedMessage.baRxMessageData = new byte[rxbyte];
                        sRxedMessage.bLength = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;
                        sRxedMessage.uiCRC += rxbyte;           // Include it in the CRC
                        // Enter the header
				
                        sRxedMessage.bRxMessageDataByteCount = 0;
                        sRxedMessage.baRxMessageData = new byte[sRxedMessage.bLength];

                        // Sync and length are stored at indices 0 and 1, so the buffer keeps the
                        // frame exactly as received, and the data count includes the header.
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = 0xFF;
                        ++sRxedMessage.bRxMessageDataByteCount; 
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        ++sRxedMessage.bRxMessageDataByteCount; 
                        break;
                    case (byte)RxMessageEvt.eEvtSenderAddress:
                        // The third frame byte is stored as the receiver address and the fourth as
                        // the sender address, in the order the state machine steps through them.
                        sRxedMessage.bSenderAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                        sRxedMessage.uiCRC += rxbyte;           // Include it in the CRC
						
						sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte; 						
						sRxedMessage.bRxMessageDataByteCount+=1; 
                        break;
                    case (byte)RxMessageEvt.eEvtReceiverAddress:
                        sRxedMessage.bReceiverAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtSenderAddress;
                        sRxedMessage.uiCRC += rxbyte;       // Include it in the CRC

                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount+=1;
                        break;
                    case (byte)RxMessageEvt.eEvtStatus:
                        sRxedMessage.bStatus = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtToken;
                        sRxedMessage.uiCRC += rxbyte;           // Include it in the CRC
						
						sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte; 						
						sRxedMessage.bRxMessageDataByteCount+=1; 
                        break;
                    case (byte)RxMessageEvt.eEvtToken:
                        // Only a token of 0x01 is accepted. Anything else discards the frame, and
                        // the byte is not taken as a possible sync byte.
                        if (rxbyte == 0x01)
                        {
                            eEvtMng = (sRxedMessage.bLength == PACKET_LENGTH_NODATA) ? (byte)RxMessageEvt.eEvtCRCByte : (byte)RxMessageEvt.eEvtData;
                            sRxedMessage.uiCRC += rxbyte;           // Include it in the CRC
							
							sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte; 						
							sRxedMessage.bRxMessageDataByteCount+=1; 
                        }
                        else
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;   // error, search for beginning again
                            sRxedMessage.uiCRC = 0;          // CRC calc has to be restarted as well
                        }
                        break;
                    case (byte)RxMessageEvt.eEvtData:
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte; 						
						sRxedMessage.bRxMessageDataByteCount+=1; 
                        sRxedMessage.uiCRC += rxbyte;           // Include it in the CRC
                        // Data collection stops one byte short of bLength so that the last byte is
                        // read as the CRC. A frame with no data bytes goes from the token
                        // straight to the CRC.
                        if (sRxedMessage.bRxMessageDataByteCount == sRxedMessage.bLength-CRC_LENGTH) //-1 index vs length
                        {               // Last one
                            eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                        }
                        break;
                    case (byte)RxMessageEvt.eEvtCRCByte:
                        // Last one -> CRC
                        if (rxbyte == (sRxedMessage.uiCRC & 0xFF))    // Let's check CRC
                        {                // This is computed as the eight least significant bits of the sum of the packet
                                         // values from sync to the last data field.
                            sFinalRxMsg = sRxedMessage;
							sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
							sRxedMessage.bRxMessageDataByteCount+=1; 
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;       // Reset the whole mechanism to be expecting the startbyte
                            // The sum must be cleared after every frame, whether it passes or
                            // fails, because the sync byte of the next frame is added onto it.
                            sRxedMessage.uiCRC = 0;              // Reset the CRC as well
                            return true;
                        }                
                        //error, search for beginning again
                        eEvtMng = (byte)RxMessageEvt.eEvtStartByte;           
                        sRxedMessage.uiCRC = 0;              // CRC calc has to be restarted as well
                        break;
                }
                // A false return also comes with the partial frame. Callers must look at
                // sFinalRxMsg only when the method returns true.
                sFinalRxMsg = sRxedMessage;
                return false;
            }
            catch 
            { 
                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;       // Reset the whole mechanism to be expecting the startbyte
                sRxedMessage.uiCRC = 0;              // CRC calc has to be restarted as well
                sFinalRxMsg = sRxedMessage;
                return false; 
            }
        }

        /// <summary>
        /// This resets the state and the sum added so far.
        /// </summary>
        public static void ResetRxedMessageFrame()
        {
            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
            sRxedMessage.uiCRC = 0;
        }

        /// <summary>
        /// CRC-8 with polynomial 0x07, most significant bit first. The mask after each byte drops
        /// the high bits of the 0xffff start, so from the first byte on this behaves like a start
        /// value of 0xFF. With datalength 0 the value returned is 0xffff, not a byte.
        /// </summary>
        public static int CRC8(byte[] data, int datalength)
        {
            int crc8 = 0xffff;

            for (int i = 0; i < datalength; i++)
            {
                // The shifts run on an int, so bits above bit 7 build up within a byte and are
                // removed only by the mask below.
                crc8 = crc8 ^ (data[i] & 0xFF);
                for (int gbCount = 0; gbCount < 8; gbCount++)
                {
                    if ((crc8 & 0x80) != 0)
                    {
                        crc8 = crc8 << 1;
                        crc8 = crc8 ^ 7;
                    }
                    else
                        crc8 = crc8 << 1;

                }
                crc8 = crc8 & 0xFF;
            }
            return crc8;
        }

        /// <summary>
        /// CRC-16 with polynomial 0x1021, start value 0xFFFF, most significant bit first and no
        /// final XOR (the CCITT-FALSE form). Empty input returns 0xFFFF.
        /// </summary>
        public static ushort CRC16(byte[] data, int datalength)
        {
            ushort crc16 = 0xffff;
            for (int i = 0; i < datalength; i++)
            {
                // Each byte goes into the high half so that the top bit is tested first.
                crc16 ^= (ushort)((data[i] & 0xFF) << 8);
                for (int gbCount = 0; gbCount < 8; gbCount++)
                {
                    if ((crc16 & 0x8000) != 0)
                    {
                        crc16 <<= 1;
                        crc16 ^= (ushort)0x1021;
                    }
                    else
                        crc16 <<= 1;
                }
            }
            return crc16;
        }

        /// <summary>
        /// States of the receive message frame constructor.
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

        /// <summary>
        /// List of bootloader frame data. header showing indices of all important fields
        /// </summary>
        public enum eBldFrameData
        {
            /// <summary>
            /// These are the byte offsets of a bootloader frame, and they match eFrameData up to
            /// index 5.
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
            BLD_LAST_PACKET_BYTE2
        };


        /// <summary>
        /// List of frame data. header showing indices of all important fields
        /// </summary>
        public enum eFrameData
        {
            /// <summary>
            /// These are the byte offsets of a normal frame. Data starts at offset 8, after the
            /// channel and control/status bytes.
            /// </summary>
            PACKET_STARTBYTE = 0,
            PACKET_LENGTH,
            PACKET_RECEIVER_ADDR,
            PACKET_SENDER_ADDR,
            PACKET_STATUS,
            PACKET_TOKEN,
            PACKET_DATA_CHANNEL,
            PACKET_CONTROL_STAT,
            PACKET_DATABYTE1
        };

        /// <summary>
        /// List of control word bit indices.
        /// </summary>
        public enum ePSControlWord
        {
            /// <summary>
            /// The values are bit positions in the 16-bit control word, so the mask is 1 &lt;&lt;
            /// value. PSCTRL_SAVE is bit 15.
            /// </summary>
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
            PSCTRL_SAVE
        }

        /// <summary>
        /// List of PS status word bit indices.
        /// </summary>
        public enum ePSStatusWord
        {
            /// <summary>
            /// The values are bit positions in the 16-bit status word. PSSTS_STATUSID is bit 15.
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
        }

        /// <summary>
        /// List of calibration ID that used for the programming of Gain and Offset settings.
        /// </summary>
        public enum eCalibConstID
        {
             CALIBID_GAIN_L1= 0,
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
             /// <summary>
             /// CALIBID_CRC must stay just before CALIBID_COUNT so that CALIBID_COUNT equals the
             /// number of stored constants, 17.
             /// </summary>
             CALIBID_CRC,
             CALIBID_COUNT,
             /// <summary>
             /// 0xFF sits outside the counted range, so adding it leaves CALIBID_COUNT unchanged.
             /// </summary>
             CALIBID_WRITE_TO_EEPROM = 0xFF
        };
    }
}
