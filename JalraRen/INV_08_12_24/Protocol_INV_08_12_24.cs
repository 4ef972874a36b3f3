using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace JalraRen.INV_08_12_24
{
    /// <summary>
    /// Frame layout, channel table and receive state machine for the unit's serial link. All
    /// receive state is static, so only one byte stream may be parsed at a time.
    /// </summary>
    public static class Protocol_INV_08_12_24
    {
        public const byte HEADER_LENGTH = 6;               // Length of the packet header, in bytes
        public const byte CRC_LENGTH = 1;                  // Length of the CRC bytes at the end of the packet, in bytes
        public const byte WORD_LENGTH = 2;                 // Length of the data words in a packet, in bytes

        public const byte CHANNEL_CTRL_LENGTH = 2;

        public const byte BOOTLOADER_CRC8_LENGTH = 1;      // Length of the CRC at the end of bootloader packet, in bytes

        public const byte WRITE = 0x80;                    // Bit in the packet address denoting a WRITE
        public const byte READ = 0x00;                     // Bit in the packet address denoting a READ
        public const byte NO_RESPONSE_REQUEST = 0x00;      // Receiver should not issue a response to the datum
        public const byte RESPONSE_REQUEST = 0x01;         // Receiver should issue a response to the datum

        public const byte MAX_OUTPUT_PWM_VAL = 100;

        public const ushort DEV_ADDRESS_RESET_KEY = 0x3355;

        public const byte GLOBAL_ADDRESS = 0xFF;          // Designates a packet to be received by all recipients; has no effect for UARTS with only one device attached to the port

        // The equation for computing packet length in bytes in terms of the length specified in the datum is:
        //  totalBytes = Length * WORD_LENGTH + HEADER_LENGTH + CRC_LENGTH;

        public const int PACKET_LENGTH_NODATA = (HEADER_LENGTH + CRC_LENGTH);   // 6+1 = 7 bytes

        public const byte GLOBAL_CONTROL_SET_STANDBY        = 0x00;       // Ignored - ?
        public const byte GLOBAL_CONTROL_OUT_ENABLED        = 0x04;       // Set when output should be enabled
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS       = 0x01;       // Set to initiate error clearing
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = 0x10;       // Set to save the output voltage in the data stream to EEPROM

        public const byte CONF_TIMEOUT_UNIT                 = 50;       // (ms)
        public const double CONF_ACC_RAMP                   = 0.1;      // ("1 to 9" per 1 ms)
        public const double CONF_DEC_RAMP                   = 0.1;      // ("1 to 9" per 1 ms)
        public const double CONF_STOP_INVERSION_TIME        = 0.1;      // (After the PWM is stopped)

        /// <summary>
        /// RxMessageBuffer and RxBufferIdx are not used by the parser below; frames are built in
        /// sRxedMessage.baRxMessageData instead.
        /// </summary>
        static byte[] RxMessageBuffer = new byte[255];    // Buffer to store received packets temporarily until they are handled
        static byte RxBufferIdx = 0;
        public static bool bLittleEndian = true;            // (lo-hi) or (hi-lo), depending on which convention your processor works with - THIS IS NOT USED IN THE PSU
        static RxMessage sRxedMessage;
        static byte _receiverAddress = 0x00;
        static byte _senderAddress = 0x80;
        enum RxMessageEvt { eEvtStartByte, eEvtLength, eEvtReceiverAddress, eEvtSenderAddress, eEvtStatus, eEvtToken, eEvtData, eEvtCRCByte };
        /// <summary>
        /// Current parser state, held as a byte of RxMessageEvt. It is public so callers can see it
        /// or reset it through ResetRxedMessageFrame.
        /// </summary>
        public static byte eEvtMng = (byte)RxMessageEvt.eEvtStartByte;

        public static byte ReceiverAddress {
            get {
                return _receiverAddress;
            }
            set {
                _receiverAddress = value;
            }
        }
        
        public static byte SenderAddress {
            get
            {
                return _senderAddress;
            }
            set
            {
                _senderAddress = value;
            }
        }

        /// <summary>
        /// Byte offsets within a frame. Index 2 is named as the receiver here, but the parser
        /// stores byte 2 as the sender and byte 3 as the receiver.
        /// </summary>
        public enum eFrameData
        {
            PACKET_STARTBYTE,                    //!< (0) Offset from beginning of packet of the packet startbyte
            PACKET_LENGTH,                       //!< (1) Offset from beginning of packet of the packet length byte
            PACKET_RECEIVER_ADDR,                //!< (2) Offset from beginning of packet of the packet receipient address (e.g., 0x00 - 0xFE for DCDC MCU addresses, 0x80 for PC address, 0xFE for UI MCU address, 0xFF for global packets)
            PACKET_SENDER_ADDR,
            PACKET_STATUS,
            PACKET_TOKEN,                        //!< (5) Offset from beginning of packet of the packet token (used for lead bytes of UART packets)
            PACKET_DATA_CHANNEL,
            PACKET_CONTROL_STAT,
            PACKET_DATABYTE1,
        };

        // Calibration indices
        // These are the constant ID's in the bootloader command structure.

        public enum eCalibConstID
        {
            CALIBID_GAIN_L1,              // 0
            CALIBID_GAIN_L2,              // 1
            CALIBID_GAIN_L3,              // 2
            CALIBID_PRIM_CURR_LIMIT,      // 3
            CALIBID_GAIN_VOUT_SET_1,      // 4
            CALIBID_OFFSET_VOUT_SET_1,    // 5
            CALIBID_GAIN_VINT,            // 6
            CALIBID_OFFSET_VINT,          // 7
            CALIBID_GAIN_VOUT,            // 8
            CALIBID_OFFSET_VOUT,          // 9
            CALIBID_GAIN_IOUT,            // 10
            CALIBID_OFFSET_IOUT,          // 11
            CALIBID_IOUT_PWM,             // 12
            CALIBID_VOUT_PWM,             // 13
            CALIBID_GAIN_VOUT_SET_2,      // 14
            CALIBID_OFFSET_VOUT_SET_2,    // 15
            CALIBID_CRC,                  // 16
            /// <summary>
            /// CALIBID_COUNT sizes the calibration arrays; CALIBID_WRITE_TO_EEPROM sits outside
            /// that range on purpose as 0xFF.
            /// </summary>
            CALIBID_COUNT,                // 17
            CALIBID_WRITE_TO_EEPROM = 0xFF
        };

        //! Enumeration of exposed cmdIDs

        public enum eCmdID
        {
            CMDID_SET_VOUT,                 // 0
            CMDID_GET_VOUT,                 // 1
            CMDID_GET_CHANNEL_VAL,          // 2
            CMDID_SEND_CHANNEL_VAL,         // 3
            // Bootload protocol messages
            CMDID_BLD_WRITE,                // 4
            CMDID_BLD_REPLY_STATUS,         // 5
            CMDID_BLD_REPLY_PACKET,         // 6
            /* ID's below this point are exercised by the PSU controller, but the reply CMD's are exercised by the host */
            CMDID_GET_STATUS_WORD,          // 7
            CMDID_SEND_STATUS_WORD,         // 8
            CMDID_GET_CALIBRATION_DATA,     // 9
            CMDID_SEND_CALIBRATION_DATA,    // 10
            CMDID_GET_EEPROM_DATA_CUSTOMER, // 11
            CMDID_SEND_EEPROM_DATA_CUSTOMER, // 12
            CMDID_GET_EEPROM_DATA_INTERNAL, // 13
            CMDID_SEND_EEPROM_DATA_INTERNAL, // 14

            CMDID_TOTAL_CMD_COUNT   // 15
        };

        // Channel ID enum
        // List of data "Channels" that the primary MCU can read/write

        public enum eChannelID
        {
            CHNID_VOUT,                    // 0
            CHNID_IOUT,                    // 1
            CHNID_VIN_SENSE,               // 2
            CHNID_FAN_SPEED1,              // 3
            CHNID_FAN_SPEED2,              // 4
            CHNID_EXTENDED_ERROR_REG,      // 5
            CHNID_FW_REV,                  // 6
            CHNID_PSU_CONTROL,             // 7
            CHNID_PSU_DEBUG,               // 8
            CHNID_PSU_SHUTDOWN_REG,        // 9
            CHNID_TEMPSENSOR0_AMBIENT,     // 10
            CHNID_VMTR_SENSE,              // 11
            CHNID_TEMP_HS,                 //12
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
            /// <summary>
            /// 23 channels; saChannels must keep one entry per ID in this order, because each
            /// entry's id equals its index.
            /// </summary>
            CHNID_COUNT          //23
        };
        
        public enum ePSconfigWord
        {
            CFG_EU_US,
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
            CFGS_SAVE_TO_EEPROM    //!< Save uiControlCFGWord value to stored EEPROM
        };

        public struct sChannel
        {
            public byte bChannel_id;
            public byte bChannel_code;

            /// <summary>
            /// The three length fields are given in bytes. For example, FW_REV replies with 6
            /// bytes, which is 3 words.
            /// </summary>
            public byte bWriteArgsLengthInBytes; //!< Length of the data payload to the setter method, in bytes. The length of the datum is implicit in the product of this figure and 2.
            public byte bReadArgsLengthInBytes;  //!< Length of the data payload passed to the getter method, in bytes. The length of the datum is implicit in the product of this figure and 2.
            public byte bResponseLengthInBytes;  //!< Length of the data payload passed to the getter and/or setter methods, in bytes. The length of the datum is implicit in the product of this figure and 2.
            public byte bRW;
            public ushort uiUnit;

            public sChannel(byte _bChannel_id, byte _bChannel_code, byte _bWriteArgsLengthInBytes,
                byte _bReadArgsLengthInBytes, byte _bResponseLengthInBytes, byte _bRW, ushort _uiUnit)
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

        //! Datum structure for datum transmitted from the PSU controller to the primary controller for bootload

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
            public ushort uiCRC;
        };

        //! Up to 7 bytes for U1 packets 

        public struct TxMessage
        {
            public bool bWaitReply;
            public byte[] baTxMessage;
        };

        // This list contains all the different channels that the bootloader can handle. Channel ID's are used by both
        // the primary and tertiary controllers since they can both perform Bootloader actions (upload, control). The
        // Bootloader CMD gets multiplexed among the different actions using the channel ID and the code element of the
        // datum assicated.

        public static sChannel[] saChannels =
        {
            new sChannel(0x00, 0x81, 0x00, 0x00, 0x02, 0xFF, 20),        // Vout
            new sChannel(0x01, 0x82, 0x00, 0x00, 0x02, 0xFF, 10),        // Iout
            new sChannel(0x02, 0x85, 0x00, 0x00, 0x02, 0xFF, 20),        // Vin_sense
            new sChannel(0x03, 0x8C, 0x00, 0x00, 0x02, 0xFF, 1),         // FAN_SPEED1
            new sChannel(0x04, 0x8D, 0x00, 0x00, 0x02, 0xFF, 1),         // FAN_SPEED2
            new sChannel(0x05, 0x90, 0x00, 0x00, 0x02, 0xFF, 1),         // EXTENDED_ERROR_REG
            new sChannel(0x06, 0x95, 0x00, 0x00, 0x06, 0xFF, 0),         // FW_REV
            new sChannel(0x07, 0x96, 0x06, 0x00, 0x02, 0xFF, 0),        // PSU_CONTROL
            new sChannel(0x08, 0x97, 0x02, 0x00, 0x02, 0xFF, 0),        // PSU_DEBUG
            new sChannel(0x09, 0x98, 0x00, 0x00, 0x02, 0xFF, 0),        // PSU_SHUTDOWN_REG
            new sChannel(0x0A, 0xA0, 0x00, 0x00, 0x02, 0xFF,10),        // TEMPSENSOR0_AMBIENT
            new sChannel(0x0B, 0xAA, 0x00, 0x00, 0x02, 0xFF,20),        // VMTR_SENSE
            new sChannel(0x0C, 0xAB, 0x02, 0x00, 0x02, 0xFF, 10),       // TEMP_HS
            new sChannel(0x0D, 0xAC, 0x00, 0x00, 0x02, 0xFF, 10),       // TEMP_MTR_H
            new sChannel(0x0E, 0xAD, 0x00, 0x00, 0x00, 0xFF, 1),        // JSTC_1_IN
            new sChannel(0x0F, 0xAE, 0x00, 0x00, 0x08, 0xFF, 1),        // JSTC_2_IN     
            new sChannel(0x10, 0xB0, 0x00, 0x00, 0x02, 0xFF, 10),        // TEMP_INT
            new sChannel(0x11, 0xB1, 0x02, 0x00, 0x02, 0xFF, 0),        // MOTOR_CONTROL_REG
            new sChannel(0x12, 0xE6, 0x02, 0x03, 0x00, 0xFF, 0),     // RW_EEPROM_CUSTOM
            new sChannel(0x13, 0xE7, 0x02, 0x00, 0x00, 0xFF, 0),        // RW_EEPROM_STATIC
            new sChannel(0x14, 0xE8, 0x02, 0x00, 0x08, 0xFF, 0),        // DEBUG_STATUS_WORDS
            new sChannel(0x15, 0xE9, 0x03, 0x01, 0x03, 0xFF, 0),        // CALIBRATION_DATA
            new sChannel(0x16, 0xEA, 0x05, 0x05, 0x06, 0xFF, 0),        // BOOTLOAD_MODE
        };

        /// <summary>
        /// Drops any partly received frame and clears the checksum sum.
        /// </summary>
        public static void ResetRxedMessageFrame()
        {
            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
            sRxedMessage.uiCRC = 0;
        }

        /// <summary>
        /// Feeds one received byte to the frame parser. Returns true only when the checksum byte
        /// matches; sFinalRxMsg is then the finished frame. On any other return it is the frame
        /// still being built.
        /// </summary>
        public static bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {
            try
            {
                switch (eEvtMng)
                {
                    case (byte)RxMessageEvt.eEvtStartByte:
                        // Bytes are ignored until the start byte 0xFF arrives, which lets the
                        // parser lock onto a frame boundary mid-stream.
                        if (rxbyte == 0xFF)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtLength;
                            // The checksum is the low byte of the plain sum of all frame bytes
                            // from the start byte through the last data byte.
                            sRxedMessage.uiCRC += (ushort)rxbyte;
                        }
                        break;
                    case (byte)RxMessageEvt.eEvtLength:
                        // The length byte counts the whole frame, checksum included. The buffer
                        // holds the start byte, the length byte, the rest of the header and the
                        // data, so a length below 6 makes the header writes overflow; that lands
                        // in the catch below, which resets the parser.
                        sRxedMessage.baRxMessageData = new byte[rxbyte];

                        sRxedMessage.bLength = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;
                        sRxedMessage.uiCRC += (ushort)rxbyte;
                        sRxedMessage.bRxMessageDataByteCount = 0;

                        sRxedMessage.baRxMessageData = new byte[(int)sRxedMessage.bLength];
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = 0xFF; sRxedMessage.bRxMessageDataByteCount++;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte; sRxedMessage.bRxMessageDataByteCount += 1;
                        break;
                    case (byte)RxMessageEvt.eEvtSenderAddress:
                        sRxedMessage.bSenderAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                        sRxedMessage.uiCRC += (ushort)rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte; sRxedMessage.bRxMessageDataByteCount += 1;
                        break;
                    case (byte)RxMessageEvt.eEvtReceiverAddress:
                        sRxedMessage.bReceiverAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtSenderAddress;
                        sRxedMessage.uiCRC += (ushort)rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte; sRxedMessage.bRxMessageDataByteCount += 1;
                        break;
                    case (byte)RxMessageEvt.eEvtStatus:
                        sRxedMessage.bStatus = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtToken;
                        sRxedMessage.uiCRC += (ushort)rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte; sRxedMessage.bRxMessageDataByteCount += 1;
                        break;
                    case (byte)RxMessageEvt.eEvtToken:
                        // Only token 1 is accepted; any other token drops the frame and clears the
                        // sum.
                        if (rxbyte == 1)
                        {
                            eEvtMng = (sRxedMessage.bLength == PACKET_LENGTH_NODATA) ? (byte)RxMessageEvt.eEvtCRCByte : (byte)RxMessageEvt.eEvtData;
                            sRxedMessage.uiCRC += (ushort)rxbyte;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte; sRxedMessage.bRxMessageDataByteCount += 1;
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
                        sRxedMessage.uiCRC += (ushort)rxbyte;
                        
                        // Data ends when the count reaches length - 1, leaving the last position
                        // for the checksum byte. Example: length 11 means data runs through index
                        // 9, and the checksum is byte 10.
                        if (sRxedMessage.bRxMessageDataByteCount == sRxedMessage.bLength - 1)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                        }
                        break;
                    case (byte)RxMessageEvt.eEvtCRCByte:
                        // Compares only the low byte of the 16-bit running sum. Example: the sum
                        // 0x01F3 matches the checksum byte 0xF3.
                        if (rxbyte == (byte)(sRxedMessage.uiCRC & 0xFF))
                        {
                            // Both the struct and its data array are copied to the output before
                            // the checksum is stored. Because the array is shared, the stored
                            // checksum also appears at the last index of the returned frame.
                            sFinalRxMsg = sRxedMessage;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;

                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;
                            return true;
                        }
                        else
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;
                        }
                        break;
                }
                sFinalRxMsg = sRxedMessage;
                return false;
            }
            catch
            {
                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                sRxedMessage.uiCRC = 0;
                sFinalRxMsg = sRxedMessage;
                return false;
            }
        }

        /// <summary>
        /// Bitwise CRC with polynomial 0x07. The start value 0xFFFF reduces to a first-byte state
        /// of 0xFF because of the mask at the end of each byte. The result is always in 0 to 255.
        /// </summary>
        public static int CRC8(byte[] data, int datalength)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < datalength; i++)
            {
                crc ^= data[i] & 0xFF;
                for (int bit = 0; bit < 8; bit++)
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

        /// <summary>
        /// CRC-16 with polynomial 0x1021, start value 0xFFFF, most significant bit first, and no
        /// final XOR. The ushort cast and shifts drop the bits above 16.
        /// </summary>
        public static ushort CRC16(byte[] data, int datalength)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < datalength; i++)
            {
                crc = (ushort)(crc ^ ((data[i] & 0xFF) << 8));
                for (int bit = 0; bit < 8; bit++)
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

        public enum eConfigData
        {
            CONF_TIMEOUT,
            CONF_ACC_RAMP,
            CONF_DEC_RAMP,
            CONF_STOP_INV_TIME,
            CONF_TEMP_SENSOR,
            CONF_MAX_MOTOR_TEMP,
            CONF_JOYSTICK_TIMEOUT,
            CONF_COUNT
        };

        /// <summary>
        /// Byte offsets in bootloader frames. The first eight match eFrameData; two status bytes
        /// and two last-packet bytes follow.
        /// </summary>
        public enum eBldFrameData
        {
            BLD_PACKET_STARTBYTE,                 // Offset from beginning of packet of the packet startbyte
            BLD_PACKET_LENGTH,                    // Offset from beginning of packet of the packet length byte
            BLD_PACKET_RECEIVER_ADDR,             // Offset from beginning of packet of the packet receipient address (e.g., 0x00 - 0xFE for DCDC MCU addresses, 0x80 for PC address, 0xFE for UI MCU address, 0xFF for global packets)
            BLD_PACKET_SENDER_ADDR,
            BLD_PACKET_STATUS,
            BLD_PACKET_TOKEN,                     // Offset from beginning of packet of the packet token (used for lead bytes of UART packets)
            BLD_PACKET_DATA_CHANNEL,
            BLD_PACKET_CONTROL_STAT,
            BLD_PACKET_STATUS1,
            BLD_PACKET_STATUS2,
            BLD_LAST_PACKET_BYTE1,
            BLD_LAST_PACKET_BYTE2
        };

    }
}
