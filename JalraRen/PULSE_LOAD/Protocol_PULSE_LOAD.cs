/*
 * Holds the constants, frame offsets and channel table for a byte-framed serial protocol, along
 * with a receive parser and two checksum routines. Incoming bytes go one at a time into
 * RxedMessageFrame, a state machine whose position and partial frame live in static fields
 * (eEvtMng and sRxedMessage), so it parses only one stream at a time. ResetRxedMessageFrame drops
 * a partial frame. A frame is a 0xFF start byte, a length byte counting the whole frame, receiver,
 * sender, status, a token that must be 0x01, data, then one check byte. saChannels lists each
 * eChannelID's wire code and byte counts, and a row's index matches its ID.
 */
using GardeRex_API;
using System;

namespace JalraRen.PULSE_LOAD
{
    public static class Protocol_PULSE_LOAD
    {
        /// <summary>
        /// Six bytes come before the data: start, length, receiver, sender, status and token, at
        /// eFrameData offsets 0 to 5.
        /// </summary>
        public const byte HEADER_LENGTH = 6;
        public const byte CRC_LENGTH = 1;
        public const byte WORD_LENGTH = 2;
        public const byte CHANNEL_CTRL_LENGTH = 2;
        public const byte CHANNEL_SU_CONTROL_LENGHT = 6;
        public const byte BOOTLOADER_CRC8_LENGTH = 1;

        public const byte WRITE = 0x80;
        public const byte READ = 0x00;
        public const byte NO_RESPONSE_REQUEST = 0;
        public const byte RESPONSE_REQUEST = 1;
        public const UInt16 DEV_ADDRESS_RESET_KEY = 0x3355;
        public const byte GLOBAL_ADDRESS = 0xFF;
        /// <summary>
        /// Receiver address every device on the bus takes (SetAddress), as the siblings' 0xFF.
        /// </summary>
        public const byte cBroadcastAddr = GLOBAL_ADDRESS;

        /// <summary>
        /// Equals HEADER_LENGTH + CRC_LENGTH (6 + 1), a frame with no data; with this length,
        /// RxedMessageFrame goes from the token straight to the check byte.
        /// </summary>
        public const int PACKET_LENGTH_NODATA = 7;

        public const UInt16 VOUT_MIN = 9500;
        public const UInt16 VOUT_MAX = 36500;
        public const UInt16 VOUT_SET_UNIT_MV = 10;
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


        /// <summary>
        /// These are bit flags: CLEAR_ERRORS is bit 0 (0x01), OUT_ENABLED bit 2 (0x04) and
        /// SAVE_VOUT_TO_EEPROM bit 4 (0x10); SET_STANDBY has no bits, so or-ing it into a value
        /// changes nothing.
        /// </summary>
        public const byte GLOBAL_CONTROL_SET_STANDBY = 0x00;
        public const byte GLOBAL_CONTROL_OUT_ENABLED = 0x04;
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = 1 << 0;
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = 1 << 4;

        public const UInt16 CHN_VOUT_UNITS_EXP = 100;
        public const UInt16 CHN_VINT_UNITS_EXP = 100;
        public const UInt16 CHN_IOUT_UNITS_EXP = 100;

        /// <summary>
        /// One row of the channel table: ID, wire code, byte counts of write arguments, read
        /// arguments and response, the bRW byte and uiUnit, each copied unchanged by the
        /// constructor.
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
        /// Parser output. baRxMessageData holds the whole frame from start byte to check byte in
        /// bLength slots. uiCRC is the running byte sum, and only its low byte is ever compared.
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
            public UInt16 uiCRC;
        }
        public struct TxMessage
        {
            public bool bWaitReply;
            public byte[] baTxMessage;
        }

        /// <summary>
        /// Parser states in the order their bytes arrive on the wire; eEvtMng holds one of these as
        /// a byte.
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
        };

        static byte[] RxMessageBuffer = new byte[255];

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

        public static bool bLittleEndian = true;
        private static byte _receiverAddress = 0x00;
        private static byte _senderAddress = 0x80;
        /// <summary>
        /// Current parser state as an RxMessageEvt number, starting at 0 (eEvtStartByte); public
        /// and static, so any code that writes it moves the parser.
        /// </summary>
        public static byte eEvtMng = 0;

        /// <summary>
        /// Feeds one received byte to the parser and returns true only on the byte that completes a
        /// frame whose check byte matches; sFinalRxMsg then holds that frame, and on every other
        /// call it holds the partial message. The check is the low byte of a plain sum from the
        /// start byte through the last data byte: for FF 07 01 80 00 01 the sum is 0x188, so the
        /// check byte must be 0x88.
        /// </summary>
        public static bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {
            try
            {
                // Bytes from two different streams must not be interleaved through this method,
                // since both use the same static state.
                switch (eEvtMng)
                {
                    case (int)RxMessageEvt.eEvtStartByte:
                        // While looking for a frame, any byte other than 0xFF is dropped; the sum
                        // is 0 here because every reset path clears it.
                        if (rxbyte == GLOBAL_ADDRESS)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtLength;
                            sRxedMessage.uiCRC += rxbyte;
                        }
                        break;
                    case (int)RxMessageEvt.eEvtLength:
                        sRxedMessage.baRxMessageData = new byte[rxbyte];
                        sRxedMessage.bLength = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;
                        sRxedMessage.uiCRC += rxbyte;

                        // The buffer is sized to the length byte, and start and length go into
                        // offsets 0 and 1 so the array stays a full copy of the frame. A length
                        // below 7 makes a later store run past the array, which the catch turns
                        // into a reset.
                        sRxedMessage.bRxMessageDataByteCount = 0;
                        sRxedMessage.baRxMessageData = new byte[sRxedMessage.bLength];
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = GLOBAL_ADDRESS;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;

                        break;
                    // Reached after the receiver-address case below; neither address is compared
                    // with anything, so frames are kept whatever their addresses.
                    case (int)RxMessageEvt.eEvtSenderAddress:
                        sRxedMessage.bSenderAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                        sRxedMessage.uiCRC += rxbyte;

                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        break;

                    case (int)RxMessageEvt.eEvtReceiverAddress:
                        sRxedMessage.bReceiverAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtSenderAddress;
                        sRxedMessage.uiCRC += rxbyte;

                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;

                        break;
                    case (int)RxMessageEvt.eEvtStatus:
                        sRxedMessage.bStatus = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtToken;
                        sRxedMessage.uiCRC += rxbyte;

                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        break;
                    case (int)RxMessageEvt.eEvtToken:
                        // Only token 0x01 is accepted; any other byte abandons the frame and is
                        // not retried as a start byte. After the token the count is 6, so a length
                        // of 7 jumps straight to the check byte.
                        if (rxbyte == 0x01)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtData;
                            sRxedMessage.uiCRC += rxbyte;

                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                            if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength - 1))
                            {
                                eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                            }
                        }
                        else
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;
                        }
                        break;
                    case (int)RxMessageEvt.eEvtData:
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        sRxedMessage.uiCRC += rxbyte;

                        // Collecting stops at bLength - 1 to leave the last slot for the check
                        // byte; for example, length 9 takes data at offsets 6 and 7 and the check
                        // byte at 8.
                        if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength - 1))
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                        }
                        break;
                    case (int)RxMessageEvt.eEvtCRCByte:
                        // uiCRC is 16 bits and wraps on overflow, which never changes its low
                        // byte.
                        if (rxbyte == (sRxedMessage.uiCRC & 0xFF))
                        {
                            // The copy is taken before the check byte is stored, so its count is
                            // bLength - 1. The array is shared by reference, so the returned frame
                            // still sees the check byte written next.
                            sFinalRxMsg = sRxedMessage;

                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;

                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;

                            return true;
                        }
                        else
                        {
                            // On a mismatch the frame is dropped without notice, and the search
                            // for a start byte begins again with the next byte.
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
                // Any exception, such as a store past a too-short buffer, resets the parser and
                // discards the frame instead of propagating.
                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                sRxedMessage.uiCRC = 0;
                sFinalRxMsg = sRxedMessage;
                return false;
            }
        }
        /// <summary>
        /// The single frame being assembled; it starts with uiCRC 0 and a null buffer until a
        /// length byte arrives.
        /// </summary>
        static RxMessage sRxedMessage = new RxMessage();

        /// <summary>
        /// After this call the next byte must be 0xFF again; the buffer and count are left alone
        /// because the next length byte replaces them.
        /// </summary>
        public static void ResetRxedMessageFrame()
        {
            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
            sRxedMessage.uiCRC = 0;
        }

        /// <summary>
        /// Offsets 0 to 5 are the header the parser fills; 6 is the first byte after the token.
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
            PACKET_DATABYTE1 = 8,
        }

        public enum eBldFrameData
        {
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
            BLD_LAST_PACKET_BYTE2 = 11,
        };


        /// <summary>
        /// CHNID_COUNT evaluates to 10, the number of rows in saChannels.
        /// </summary>
        public enum eChannelID
        {
            CHNID_VOUT = 0,
            CHNID_FREQ_L1,
            CHNID_PSU_ADDRESS_ASSIGNMENT,
            CHNID_FW_REV,
            CHNID_SU_CONTROL,
            CHNID_SU_STATUS,
            CHNID_TEMPSENSOR1,
            CHNID_TEMPSENSOR2,
            CHIND_DUTY,
            OUTP_STATEOFLOAD,
            CHNID_COUNT,
        };

        /// <summary>
        /// The channels the device asks and answers by name: each value is the eChannelID index
        /// into saChannels, which is also the bChannel_id ExecuteRxedMessages finds for a reply.
        /// </summary>
        public enum RxMsgChannels
        {
            eVout = eChannelID.CHNID_VOUT,
            eFrequency = eChannelID.CHNID_FREQ_L1,
            ePsAddress = eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT,
            eFwRev = eChannelID.CHNID_FW_REV,
            eControlWord = eChannelID.CHNID_SU_CONTROL,
            eState = eChannelID.CHNID_SU_STATUS,
            eTamb = eChannelID.CHNID_TEMPSENSOR1,
            eTsec = eChannelID.CHNID_TEMPSENSOR2,
            eDuty = eChannelID.CHIND_DUTY,
            eOutputWord = eChannelID.OUTP_STATEOFLOAD,
        };

        /// <summary>
        /// Row order must follow eChannelID, so that saChannels[(int)id].bChannel_id equals id.
        /// Every row stores GLOBAL_ADDRESS as bRW. Only the address-assignment and control rows
        /// take 2 write-argument bytes, and the firmware-revision row expects 6 response bytes
        /// where the others expect 2.
        /// </summary>
        public static sChannel[] saChannels = {
           new sChannel((byte)eChannelID.CHNID_VOUT,0x81,0,0,2,  GLOBAL_ADDRESS,1),
           new sChannel((byte)eChannelID.CHNID_FREQ_L1,0x88,0,0,2,  GLOBAL_ADDRESS,1),
           new sChannel((byte)eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT,0x93,2,0,2, GLOBAL_ADDRESS,0),
           new sChannel((byte)eChannelID.CHNID_FW_REV,0x95,0,0,6, GLOBAL_ADDRESS,0),
           new sChannel((byte)eChannelID.CHNID_SU_CONTROL,0x96,2,0,2, GLOBAL_ADDRESS,0),
           new sChannel((byte)eChannelID.CHNID_SU_STATUS,0x98,0,0,2, GLOBAL_ADDRESS,0),
           new sChannel((byte)eChannelID.CHNID_TEMPSENSOR1,0xA0,0,0,2, GLOBAL_ADDRESS,2),
           new sChannel((byte)eChannelID.CHNID_TEMPSENSOR2,0xA2,0,0,2, GLOBAL_ADDRESS,2),
           new sChannel((byte)eChannelID.CHIND_DUTY,0xA4,0,0,2, GLOBAL_ADDRESS,2),
           new sChannel((byte)eChannelID.OUTP_STATEOFLOAD,0xA5,0,0,2, GLOBAL_ADDRESS,2)
        };

        /// <summary>
        /// CMDID_TOTAL_CMD_COUNT evaluates to 15, one past the last command ID.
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
            CMDID_TOTAL_CMD_COUNT,

        };

        public enum ePSControlWord
        {
            PSCTRL_STANDBY = 0,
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
            PSCTRL_SAVE,
        };
        public enum ePSStatusWord
        {
            PSSTS_ERROR = 0,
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
            PSSTS_STATUSID,
        };


        /// <summary>
        /// CALIBID_COUNT is 17 (IDs 0 to 16, CRC included); CALIBID_WRITE_TO_EEPROM stands apart at
        /// 0xFF, outside that range.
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
        /// Bitwise CRC over the first datalength bytes with polynomial 0x07, shifted MSB first;
        /// datalength must not exceed data.Length. The 0xFFFF start acts as 0xFF, because bits
        /// above 7 only move upward and are masked off after each byte. The mask sits inside the
        /// loop, so datalength 0 returns 0xFFFF. For example, the single byte 0xFF gives 0xFF00,
        /// bit 7 stays clear through all eight shifts, and the result is 0.
        /// </summary>
        public static int CRC8(byte[] data, int datalength)
        {
            int crc = 0xFFFF;
            for (int b = 0; b < datalength; b++)
            {
                crc = crc ^ (data[b] & 0xFF);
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

        /// <summary>
        /// Bitwise CRC-16 with polynomial 0x1021 and start value 0xFFFF, shifted MSB first with no
        /// final XOR; each byte enters the top eight bits, and the ushort shift drops the bit moved
        /// out. Empty input returns 0xFFFF, and the ASCII bytes "123456789" give 0x29B1.
        /// </summary>
        public static UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 crc = 0xFFFF;
            for (int b = 0; b < datalength; b++)
            {
                crc = (ushort)(crc ^ ((data[b] & 0xFF) << 8));
                for (int i = 0; i < 8; i++)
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



    }
}
