using System;

namespace JalraRen.LBC
{
    /// <summary>
    /// Frame layout of the LBC serial bus, as SerialCom_LBC builds and parses it:
    /// start marker 0xFF, length (whole frame, checksum included), to address, from address,
    /// reply request, message type 0x01, channel code, RW/control byte, data, then one checksum
    /// byte = low byte of the sum of all bytes before it.
    /// </summary>
    public static class Protocol_LBC
    {
        public const byte TX_START_MARKER = 0xFF;
        /// <summary>Header (6 bytes) plus checksum: the length byte is this plus the payload length.</summary>
        public const byte MIN_MESSAGE_LENGTH = 7;
        public const byte TX_MSG_OVERHEAD = 7;
        public const byte RW_READ = 0x00;
        public const byte RW_WRITE = 0x80;

        public static byte SenderAddress { get { return _senderAddress; } set { _senderAddress = value; } }
        static byte _senderAddress = 0x80;

        /// <summary>Lines of the current broadcast bootloader batch, and the count the devices report back.</summary>
        public static ushort repeatMessagesInPackage = 0;
        public static byte recievedMessagesCountInReply = 0;

        public enum REQUEST_RESPONCE
        {
            NO_RESPONCE = 0,
            RESPONCE_REQUESTED = 1
        }

        /// <summary>Byte 5 of a frame; requests and replies both carry 0x01 (the parser accepts only that).</summary>
        public enum MSG_TYPE
        {
            REQUEST_MESSAGE = 0x01,
            RESPONCE_REPLY = 0x01
        }

        public enum MSG_TX_OFFSETS
        {
            TX_START_MARKER_OFFSET = 0,
            TX_LENGTH_OFFSET = 1,
            TX_RX_ADDR_OFFSET = 2,
            TX_TX_ADDR_OFFSET = 3
        }

        /// <summary>EEPROM reply: the address follows the channel and status bytes, the data starts at 10.</summary>
        public enum MSG_RX_OFFSETS
        {
            RX_EEPROM_OFFSET_MSB = 8,
            RX_EEPROM_OFFSET_LSB = 9
        }

        /// <summary>Indexes into saChannels (each equal to the channel's bChannel_id).</summary>
        public enum CHANNELS
        {
            Output_Voltage = 3,
            EXT_I2C_EEPROM_READWRITE = 22,
            INT_I2C_EEPROM_READWRITE = 23,
            I2C_Debug_READWRITE = 24,
            CALIBRATION_READWRITE = 25,
            FIRMWARE_UPDATE = 26
        }

        public struct sChannel
        {
            public byte bChannel_id;
            public byte bChannel_code;
            public byte bWriteArgsLengthInBytes;
            public byte bReadArgsLengthInBytes;
            public byte bResponseLengthInBytes;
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
        }

        /// <summary>
        /// Row i has channel id i (Device_LBC maps a reply's code to its id through rows 0..26).
        /// Codes below 230 are measured values; 0xE6 and up are EEPROM, debug, calibration and bootloader.
        /// WrLen/RdLen are the bytes SerialCom_LBC puts after the code and RW byte (debug: its whole
        /// 4-byte array; bootloader: control byte and packet number plus code and RW, CRC8 added).
        /// </summary>
        public static sChannel[] saChannels = new sChannel[]
        {
            //           Id,  Code, WrLen, RdLen, Reply, R/W,  Unit
            new sChannel( 0,  0x81, 0x00,  0x00,  0x02,  0xFF, 100 ),    // VOUT
            new sChannel( 1,  0x82, 0x00,  0x00,  0x02,  0xFF, 100 ),    // IOUT
            new sChannel( 2,  0x83, 0x00,  0x00,  0x02,  0xFF, 1 ),      // POUT
            new sChannel( 3,  0x84, 0x04,  0x00,  0x02,  0xFF, 100 ),    // VOUTSET (Output_Voltage)
            new sChannel( 4,  0x85, 0x00,  0x00,  0x02,  0xFF, 1 ),      // VIN_L1
            new sChannel( 5,  0x86, 0x00,  0x00,  0x02,  0xFF, 1 ),      // VIN_L2
            new sChannel( 6,  0x87, 0x00,  0x00,  0x02,  0xFF, 1 ),      // VIN_L3
            new sChannel( 7,  0x88, 0x00,  0x00,  0x02,  0xFF, 1 ),      // FREQ_L1
            new sChannel( 8,  0x89, 0x00,  0x00,  0x02,  0xFF, 1 ),      // FREQ_L2
            new sChannel( 9,  0x8A, 0x00,  0x00,  0x02,  0xFF, 1 ),      // FREQ_L3
            new sChannel(10,  0x8B, 0x00,  0x00,  0x02,  0xFF, 100 ),    // VINT
            new sChannel(11,  0x90, 0x00,  0x00,  0x02,  0xFF, 0 ),      // ERROR_INDICATOR1
            new sChannel(12,  0x91, 0x00,  0x00,  0x02,  0xFF, 0 ),      // ERROR_INDICATOR2
            new sChannel(13,  0x92, 0x00,  0x00,  0x02,  0xFF, 0 ),      // WARNING_INDICATOR
            new sChannel(14,  0x93, 0x02,  0x00,  0x02,  0xFF, 0 ),      // PSU_ADDRESS_ASSIGNMENT
            new sChannel(15,  0x94, 0x02,  0x00,  0x00,  0xFF, 0 ),      // PSU_ADDRESS_RESET
            new sChannel(16,  0x95, 0x00,  0x00,  0x06,  0xFF, 0 ),      // FW_REV
            new sChannel(17,  0x96, 0x02,  0x00,  0x02,  0xFF, 0 ),      // PSU_CONTROL
            new sChannel(18,  0x97, 0x02,  0x00,  0x00,  0xFF, 0 ),      // PSU_CONTROL1
            new sChannel(19,  0x98, 0x00,  0x00,  0x02,  0xFF, 0 ),      // PSU_STATUS
            new sChannel(20,  0xA0, 0x00,  0x00,  0x02,  0xFF, 1 ),      // TEMPSENSOR0_AMBIENT
            new sChannel(21,  0xA2, 0x00,  0x00,  0x02,  0xFF, 1 ),      // TEMPSENSOR2_SEC
            new sChannel(22,  0xE6, 0x02,  0x03,  0x00,  0xFF, 0 ),      // EXT_I2C_EEPROM_READWRITE (customer)
            new sChannel(23,  0xE7, 0x02,  0x03,  0x00,  0xFF, 0 ),      // INT_I2C_EEPROM_READWRITE
            new sChannel(24,  0xE8, 0x04,  0x00,  0x08,  0xFF, 0 ),      // I2C_Debug_READWRITE
            new sChannel(25,  0xE9, 0x03,  0x01,  0x03,  0xFF, 0 ),      // CALIBRATION_READWRITE
            new sChannel(26,  0xEA, 0x05,  0x05,  0x06,  0xFF, 0 )       // FIRMWARE_UPDATE
        };

        public struct TxMessage
        {
            public bool bWaitReply;
            public byte[] baTxMessage;
        }

        public struct RxMessage
        {
            public byte bLength;
            public byte bReceiverAddress;
            public byte bSenderAddress;
            public byte[] baRxMessageData;
            public byte bRxMessageDataByteCount;
            public byte bStatus;
            public UInt16 uiCRC;
        }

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
        };

        private static RxMessage sRxedMessage;
        private static byte eEvtMng = (byte)RxMessageEvt.eEvtStartByte;

        /// <summary>
        /// Feeds one received byte; returns true when it completes a frame whose checksum matches.
        /// baRxMessageData holds the raw frame from the start marker. In a reply the device's address
        /// is the from address (byte 3): it is kept in bSenderAddress, which SerialCom_LBC matches
        /// against each device's address.
        /// </summary>
        public static bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {
            try
            {
                switch (eEvtMng)
                {
                    case (byte)RxMessageEvt.eEvtStartByte:
                        if (rxbyte == TX_START_MARKER)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtLength;
                            sRxedMessage.uiCRC = rxbyte;
                        }
                        break;
                    case (byte)RxMessageEvt.eEvtLength:
                        sRxedMessage.bLength = rxbyte;
                        sRxedMessage.baRxMessageData = new byte[rxbyte];
                        sRxedMessage.bRxMessageDataByteCount = 0;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = TX_START_MARKER;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        sRxedMessage.uiCRC += rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;
                        break;
                    case (byte)RxMessageEvt.eEvtSenderAddress:
                        sRxedMessage.bSenderAddress = rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        sRxedMessage.uiCRC += rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                        break;
                    case (byte)RxMessageEvt.eEvtReceiverAddress:
                        sRxedMessage.bReceiverAddress = rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        sRxedMessage.uiCRC += rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtSenderAddress;
                        break;
                    case (byte)RxMessageEvt.eEvtStatus:
                        sRxedMessage.bStatus = rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        sRxedMessage.uiCRC += rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtToken;
                        break;
                    case (byte)RxMessageEvt.eEvtToken:
                        if (rxbyte == (byte)MSG_TYPE.RESPONCE_REPLY)
                        {
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                            sRxedMessage.uiCRC += rxbyte;
                            eEvtMng = (sRxedMessage.bLength == MIN_MESSAGE_LENGTH) ? (byte)RxMessageEvt.eEvtCRCByte : (byte)RxMessageEvt.eEvtData;
                        }
                        else
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                        break;
                    case (byte)RxMessageEvt.eEvtData:
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        sRxedMessage.uiCRC += rxbyte;
                        if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength - 1))
                            eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                        break;
                    case (byte)RxMessageEvt.eEvtCRCByte:
                        eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                        if (rxbyte == (sRxedMessage.uiCRC & 0xFF))
                        {
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                            sFinalRxMsg = sRxedMessage;
                            return true;
                        }
                        break;
                }
            }
            catch (Exception)
            {
                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
            }
            sFinalRxMsg = sRxedMessage;
            return false;
        }

        public static void ResetRxedMessageFrame()
        {
            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
        }

        /// <summary>
        /// MSB-first CRC-8, polynomial 0x07, start 0xFF, over the first datalength bytes.
        /// </summary>
        public static int CRC8(byte[] data, UInt16 datalength)
        {
            int crc = 0xFF;
            for (int b = 0; b < datalength; b++)
            {
                crc ^= data[b];
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x80) != 0)
                        crc = (crc << 1) ^ 0x07;
                    else
                        crc <<= 1;
                }
                crc &= 0xFF;
            }
            return crc;
        }
    }
}
