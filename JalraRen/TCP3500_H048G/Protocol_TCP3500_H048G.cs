/*
 * Holds the constants, lookup tables and bit or index enums for a framed byte protocol, plus a
 * byte-at-a-time receive parser and two CRC routines. Callers pass each received byte to
 * RxedMessageFrame, which moves a state machine through start byte 0xFF, length, receiver, sender,
 * status, token and data while keeping a running byte sum. It returns true with the finished frame
 * once a final byte matches the low byte of that sum. Parser state lives in the static fields
 * eEvtMng and sRxedMessage, so bytes from a single stream must arrive in order, and
 * ResetRxedMessageFrame drops any partial frame. CRC8 and CRC16 work on their own over a prefix of
 * a byte array, and the parser does not call them.
 */
using System;
using System.IO.Ports;
using System.Diagnostics;
namespace JalraRen.TCP3500_H048G
{
    public static class Protocol_TCP3500_H048G
    {
        //Message Header Frame
        public const byte HEADER_LENGTH = 6;
        public const byte CRC_LENGTH = 1;

        public const byte WORD_LENGTH = 2;
        public const byte CHANNEL_CTRL_LENGTH = 2;
        public const byte BOOTLOADER_CRC8_LENGTH = 1;

        public const byte WRITE = 0x80;
        public const byte READ = 0x00;
        public const byte NO_RESPONSE_REQUEST = 0;
        public const byte RESPONSE_REQUEST = 1;

        public const UInt16 DEV_ADDRESS_RESET_KEY = 0x3355;
        /// <summary>
        /// This is also the byte RxedMessageFrame waits for as the first byte of every frame.
        /// </summary>
        public const byte GLOBAL_ADDRESS = 0xFF;
        /// <summary>
        /// HEADER_LENGTH plus CRC_LENGTH gives this 7. It is the shortest length for which the
        /// parser goes from the token straight to the CRC byte, so such a frame carries no data
        /// bytes.
        /// </summary>
        public const int PACKET_LENGTH_NODATA = 7;
        public const UInt16 VOUT_MIN = 9500;
        public const UInt16 VOUT_MAX = 50500;
        // Create array of different Message Structures and their Metadata

        public const byte CMD_CODE_SET_VOUT                     = 0x81;
        public const byte CMD_CODE_GET_VOUT                     = 0x82;
        public const byte CMD_CODE_GET_CHANNEL_VAL              = 0x83;
        public const byte CMD_CODE_SEND_CHANNEL_VAL             = 0x84;
        public const byte CMD_CODE_BLD_WRITE                    = 0xF0;
        public const byte CMD_CODE_BLD_REPLY                    = 0xF1;
        public const byte CMD_CODE_GET_STATUS_WORD              = 0xE0;
        public const byte CMD_CODE_SEND_STATUS_WORD             = 0xE1;
        public const byte CMD_CODE_GET_CALIBRATION_DATA         = 0xE4;
        public const byte CMD_CODE_SEND_CALIBRATION_DATA        = 0xE5;

        /// <summary>
        /// Each EEPROM pair uses a get code one below its send code. The customer codes 0xE6 and
        /// 0xE7 are also the channel codes of the two EEPROM read/write entries in saChannels.
        /// </summary>
        public const byte CMD_CODE_GET_EEPROM_DATA_INTERNAL     = 0xE8;
        public const byte CMD_CODE_SEND_EEPROM_DATA_INTERNAL    = 0xE9;
        public const byte CMD_CODE_GET_EEPROM_DATA_CUSTOMER     = 0xE6;
        public const byte CMD_CODE_SEND_EEPROM_DATA_CUSTOMER    = 0xE7;

        public const byte GLOBAL_CONTROL_SET_STANDBY = 0;
        public const byte GLOBAL_CONTROL_OUT_ENABLED = 4;
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = 1;
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = 16;

        static byte[] RxMessageBuffer = new byte[255];
        public static bool bLittleEndian = true;
        static byte _receiverAddress = 0;
        static byte _senderAddress = 128;
        /// <summary>
        /// Describes one data channel: its id, its one-byte code, the byte counts of its write
        /// arguments, read arguments and response, an access byte and a unit value.
        /// </summary>
        public struct sChannel
        {
            public byte bChannel_id;
            public byte bChannel_code;
            public byte bWriteArgsLengthInBytes;
            public byte bReadArgsLengthInBytes;
            public byte bResponseLengthInBytes;
            public byte bRW;
            public ushort uiUnit;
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
        };

        public const UInt16 CHN_VOUT_UNITS_EXP = 1000;
        public const UInt16 CHN_VINT_UNITS_EXP = 1000;
        public const UInt16 CHN_IOUT_UNITS_EXP = 100;

        /// <summary>
        /// Entry n has bChannel_id n, so indexing with an eChannelID value finds that channel. The
        /// 27 entries run from CHNID_VOUT to CHNID_BOOTLOAD_MODE, matching CHNID_COUNT, so a new
        /// channel has to go in at the same position in both. Every entry sets bRW to 0xFF. For
        /// example, CHNID_FW_REV expects a 6-byte response, and CHNID_BOOTLOAD_MODE takes 5 write
        /// bytes and 5 read bytes with a 6-byte response.
        /// </summary>
        public static sChannel[] saChannels = new sChannel[]
        {
            new sChannel((byte)eChannelID.CHNID_VOUT, CMD_CODE_SET_VOUT, 0, 0, WORD_LENGTH, 0xFF, CHN_VOUT_UNITS_EXP),
            new sChannel((byte)eChannelID.CHNID_IOUT, CMD_CODE_GET_VOUT, 0, 0, WORD_LENGTH, 0xFF, CHN_IOUT_UNITS_EXP),
            new sChannel((byte)eChannelID.CHNID_POUT, CMD_CODE_GET_CHANNEL_VAL, 0, 0, WORD_LENGTH, 0xFF, 1),
            new sChannel((byte)eChannelID.CHNID_VOUTSET, CMD_CODE_SEND_CHANNEL_VAL, 4, 0, WORD_LENGTH, 0xFF, 1),
            new sChannel((byte)eChannelID.CHNID_VIN_L1, 0x85, 0, 0, WORD_LENGTH, 0xFF, 1),
            new sChannel((byte)eChannelID.CHNID_VIN_L2, 0x86, 0, 0, WORD_LENGTH, 0xFF, 1),
            new sChannel((byte)eChannelID.CHNID_VIN_L3, 0x87, 0, 0, WORD_LENGTH, 0xFF, 1),
            new sChannel((byte)eChannelID.CHNID_FREQ_L1, 0x88, 0, 0, WORD_LENGTH, 0xFF, 1),
            new sChannel((byte)eChannelID.CHNID_FREQ_L2, 0x89, 0, 0, WORD_LENGTH, 0xFF, 1),
            new sChannel((byte)eChannelID.CHNID_FREQ_L3, 0x8A, 0, 0, WORD_LENGTH, 0xFF, 1),
            new sChannel((byte)eChannelID.CHNID_VINT, 0x8B, 0, 0, WORD_LENGTH, 0xFF, CHN_VINT_UNITS_EXP),
            new sChannel((byte)eChannelID.CHNID_ERROR_INDICATOR1, 0x90, 0, 0, WORD_LENGTH, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_ERROR_INDICATOR2, 0x91, 0, 0, WORD_LENGTH, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_WARNING_INDICATOR, 0x92, 0, 0, WORD_LENGTH, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT, 0x93, CHANNEL_CTRL_LENGTH, 0, WORD_LENGTH, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_PSU_ADDRESS_RESET, 0x94, CHANNEL_CTRL_LENGTH, 0, 0, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_FW_REV, 0x95, 0, 0, 6, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_PSU_CONTROL, 0x96, WORD_LENGTH, 0, WORD_LENGTH, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_PSU_CONTROL1, 0x97, WORD_LENGTH, 0, 0, 0xFF, 0),        
            new sChannel((byte)eChannelID.CHNID_PSU_STATUS, 0x98, 0, 0, WORD_LENGTH, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_TEMPSENSOR0_AMBIENT, 0xA0, 0, 0, WORD_LENGTH, 0xFF, 1),
            new sChannel((byte)eChannelID.CHNID_TEMPSENSOR2_SEC, 0xA2, 0, 0, WORD_LENGTH, 0xFF, 1),
            new sChannel((byte)eChannelID.CHNID_RW_EEPROM_CUSTOM, 0xE6, 2, 3, 0, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_RW_EEPROM_STATIC, 0xE7, 2, 0, 0, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_DEBUG_STATUS_WORDS, 0xE8, 2, 0, 8, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_CALIBRATION_DATA, 0xE9, 3, 1, 3, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_BOOTLOAD_MODE, 0xEA, 5, 5, 6, 0xFF, 0)
        };


        /// <summary>
        /// Filled by RxedMessageFrame, which sets bLength, both addresses, bStatus, the frame
        /// buffer with its byte count, and the running sum in uiCRC.
        /// </summary>
        public struct RxMessage
        {
            public byte bChannel_id;    //Index to sChannel array
            public byte bChannel_code;  //Index to sChannel array
            public byte bLength;
            public byte bReceiverAddress;
            public byte bSenderAddress;
            /// <summary>
            /// Holds the entire received frame, from the 0xFF start byte at index 0 to the CRC byte
            /// at index bLength - 1, in the positions named by eFrameData.
            /// </summary>
            public byte[] baRxMessageData;   //arg payload passed in message
            /// <summary>
            /// Counts the bytes stored so far. In the message returned on success it stops at
            /// bLength - 1 because the copy is taken before the CRC byte is counted.
            /// </summary>
            public byte bRxMessageDataByteCount;
            public byte bStatus;
            /// <summary>
            /// Running sum of every frame byte before the CRC, kept in 16 bits. Only its low byte
            /// is checked against the received CRC byte.
            /// </summary>
            public ushort uiCRC;

        }
        public struct TxMessage
        {
            public bool bWaitReply;
            public byte[] baTxMessage;               //arg payload passed in message
        }


        //Index to each byte in the buffer ready to be transmitted. The GlobalArgBuffer[] is filled using Channel parameters, its index pointed by GlobalArgBytes
        public enum eFrameData
        {
            /// <summary>
            /// These positions match where RxedMessageFrame stores bytes: 0xFF at 0, length at 1,
            /// receiver at 2, sender at 3, status at 4, token 0x01 at 5, and the first byte handled
            /// by the data state at 6.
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
        } //Index to each element of Message frame

        public enum eBldFrameData
        {
            /// <summary>
            /// Shares its first eight positions with eFrameData. After the control byte it names
            /// two status bytes and two last bytes, so its positions run to index 11.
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
        }
        public enum ePSControlWord
        {
            /// <summary>
            /// Each member is a bit number in a 16-bit control word, from 0 for standby to 15 for
            /// save. The mask for a member is 1 shifted left by its value, so PSCTRL_OVP_EN gives 1
            /// &lt;&lt; 4 = 0x0010.
            /// </summary>
            PSCTRL_STANDBY = 0,     //1= supply held in standby
            PSCTRL_INHIBIT,         //1= inhibit supply
            PSCTRL_2PHASE_OP,       //1= Run  with 2-ph op enabled. 0=  Run  with 4-ph op enabled
            PSCTRL_3PHASE_OP,       //1= Run  with 3-ph op enabled. 0=  Run  with 4-ph op enabled
            PSCTRL_OVP_EN,          //1= enable ovp
            PSCTRL_NA5,
            PSCTRL_NA6,
            PSCTRL_NA7,
            PSCTRL_NA8, PSCTRL_NA9,
            PSCTRL_NA10, PSCTRL_NA11,
            PSCTRL_NA12, PSCTRL_NA13, PSCTRL_NA14,
            PSCTRL_SAVE             //1= save to eeprom
        }

        public enum ePSStatusWord
        {
            /// <summary>
            /// Also bit numbers in a 16-bit word. PSSTS_STATUSID is bit 15, mask 0x8000, and
            /// PSSTS_2PHASE is bit 7, mask 0x0080.
            /// </summary>
            PSSTS_ERROR = 0,        //0= No faults, 1= Supply has a fault which prevents enabling of power rails
            PSSTS_WARNING,          //0= No warnings, 1= Supply has a warning
            PSSTS_ENABLE,           //0= Rails not enabled, 1= Rails are enabled
            PSSTS_INHIBIT_HW,       //1= inhibit hw line enabled   
            PSSTS_PRESENT,          //1 = PSU alive
            PSSTS_INHIBIT_SW,       //inhibit SW line enabled   
            PSSTS_STANDBY,          //1 = PSU in standby mode

            PSSTS_2PHASE,           // 1 = 2-phase Operation is active, 0 = 4-phase operation is active   
            PSSTS_NA8,
            PSSTS_NA9,
            PSSTS_NA10,
            PSSTS_NA11,
            PSSTS_NA12,
            PSSTS_NA13,
            PSSTS_NA14,
            PSSTS_STATUSID,         //this bit determines if second set of 16bit statusword is sent in the message
        }
        public enum eChannelID
        {
            /// <summary>
            /// Each value equals the position of its entry in saChannels. CHNID_COUNT comes out as
            /// 27, the table length.
            /// </summary>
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
        public enum eCmdID
        {
            /// <summary>
            /// These ids are separate from the CMD_CODE byte values. CMDID_TOTAL_CMD_COUNT is 15,
            /// the number of members before it. Bootloader replies have two ids here but share the
            /// single code CMD_CODE_BLD_REPLY.
            /// </summary>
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
        }

        public enum eCalibConstID
        {           
            /// <summary>
            /// CALIBID_COUNT is 17, covering constants 0 to 16. CALIBID_WRITE_TO_EEPROM is set
            /// apart at 0xFF, so it never falls inside that index range.
            /// </summary>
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
        }
        /// <summary>
        /// Plain accessors over the static address fields, which start at 0 and 128.
        /// RxedMessageFrame stores the received addresses without comparing them to these.
        /// </summary>
        public static byte ReceiverAddress{ get { return _receiverAddress; } set { _receiverAddress = value;} }
        public static byte SenderAddress { get { return _senderAddress; } set { _senderAddress = value; } }

        private enum RxMessageEvt
        {
            /// <summary>
            /// Parser states in the order the fields arrive on the wire. eEvtMng holds one of them
            /// cast to a byte.
            /// </summary>
            eEvtStartByte = 0,
            eEvtLength,
            eEvtReceiverAddress,
            eEvtSenderAddress,
            eEvtStatus,
            eEvtToken, // for addressing
            eEvtData,
            eEvtCRCByte
        }
        /// <summary>
        /// Current parser state, shared by every caller. Because it is public, writing it from
        /// outside changes where the next byte goes. ResetRxedMessageFrame sets it back together
        /// with the sum.
        /// </summary>
        public static byte eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
        /// <summary>
        /// Frame under construction, kept between calls. RxedMessageFrame adds one byte to it per
        /// call.
        /// </summary>
        private static Protocol_TCP3500_H048G.RxMessage sRxedMessage;
        /// <summary>
        /// Takes one received byte and returns true only when that byte is a CRC matching the frame
        /// so far, and sFinalRxMsg then holds the completed frame. Every other call returns false
        /// with a copy of the partial frame. For example, FF 07 R S T 01 C completes a frame with
        /// no data when C equals the low byte of FF+07+R+S+T+01.
        /// </summary>
        public static bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {
            try
            {
                switch (eEvtMng)
                {
                    case (byte)RxMessageEvt.eEvtStartByte:
                        // Any byte other than 0xFF is ignored here, so stray bytes between frames
                        // are skipped. The start byte is added to a sum that the reset paths have
                        // already zeroed.
                        if (rxbyte == Protocol_TCP3500_H048G.GLOBAL_ADDRESS)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtLength;
                            sRxedMessage.uiCRC += rxbyte;
                        }
                        break;

                    case (byte)RxMessageEvt.eEvtLength:
                        // The length byte counts the whole frame, from the start byte through the
                        // CRC byte. For example, with length 8 the frame is FF, 08, receiver,
                        // sender, status, 01, one data byte and the CRC. The buffer is sized to
                        // hold exactly that frame.
                        sRxedMessage.baRxMessageData = new byte[rxbyte];
                        sRxedMessage.bLength = rxbyte;
                        // On the wire the receiver address comes before the sender address. Here
                        // the parser reads the receiver first.
                        eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;
                        sRxedMessage.uiCRC += rxbyte;
                        // Index 0 gets 0xFF and index 1 gets the length, so the buffer mirrors the
                        // frame from its very first byte.
                        sRxedMessage.bRxMessageDataByteCount = 0;
                        sRxedMessage.baRxMessageData = new byte[sRxedMessage.bLength];

                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = 0xff;
                        sRxedMessage.bRxMessageDataByteCount++;

                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        break;
                    case (byte)RxMessageEvt.eEvtSenderAddress:
                        sRxedMessage.bSenderAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        break;
                    case (byte)RxMessageEvt.eEvtReceiverAddress:
                        sRxedMessage.bReceiverAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtSenderAddress;
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        break;
                    case (byte)RxMessageEvt.eEvtStatus:
                        sRxedMessage.bStatus = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtToken;
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        break;
                    case (byte)RxMessageEvt.eEvtToken:
                        // Only 0x01 is accepted as the token. Any other value drops the frame, and
                        // that byte is not rechecked as a new start byte.
                        if (rxbyte == 0x01)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtData;
                            sRxedMessage.uiCRC += rxbyte;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                            // With length 7 the count is 6 at this point, equal to 7 - 1, so the
                            // data state is skipped and the next byte is taken as the CRC.
                            if (sRxedMessage.bRxMessageDataByteCount == sRxedMessage.bLength - 1)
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
                    case (byte)RxMessageEvt.eEvtData:
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        sRxedMessage.uiCRC += rxbyte;
                        // With length 10, data fills indexes 6 to 8. After the third data byte the
                        // count reaches 9, and the parser switches to the CRC state.
                        if (sRxedMessage.bRxMessageDataByteCount == sRxedMessage.bLength - 1)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                        }
                        break;
                    case (byte)RxMessageEvt.eEvtCRCByte:
                        // Only the low byte of the 16-bit sum is compared. A sum of 0x0213 needs
                        // CRC byte 0x13.
                        if (rxbyte == (byte)(sRxedMessage.uiCRC & 0xFF))
                        {
                            // The struct copy is taken before the CRC byte is stored, but the
                            // buffer array is shared by reference. The returned frame's array
                            // therefore does hold the CRC byte, while its count stops at bLength -
                            // 1.
                            sFinalRxMsg = sRxedMessage;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                            Debug.WriteLine("Length:" + sRxedMessage.bLength + " ICount:" + sRxedMessage.bRxMessageDataByteCount + " SCount:" + sFinalRxMsg.bRxMessageDataByteCount);
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;
                            return true;
                        }
                        else
                        {
                            // A mismatch discards the whole frame, and the parser waits for the
                            // next 0xFF.
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;
                        }
                        break;
                    default: break;
                }
                // Every path that does not complete a frame reaches here and hands back the
                // partial frame with false.
                sFinalRxMsg = sRxedMessage;
                return false;
            }
            catch (Exception)
            {
                // An index outside the buffer ends up here, for example when the length byte is
                // below 7 and the count never equals bLength - 1, or when it is 0. The parser then
                // resets and reports no frame.
                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                sRxedMessage.uiCRC = 0;
                sFinalRxMsg = sRxedMessage;
                return false;
            }
        }
        /// <summary>
        /// This forces the parser back to waiting for a start byte and clears the running sum. Any
        /// partial frame is thrown away on the next 0xFF.
        /// </summary>
        public static void ResetRxedMessageFrame()
        {
            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
            // Zeroing the sum matters because the start-byte state adds 0xFF to uiCRC without
            // clearing it first.
            sRxedMessage.uiCRC = 0;
        }
        /// <summary>
        /// Bitwise, most-significant-bit-first CRC over the first datalength bytes using polynomial
        /// 0x07. If datalength is larger than data.Length, the indexing throws.
        /// </summary>
        static public int CRC8(byte[] data, int datalength)
        {
            
            // CRC-8 ATM HEC:x8 + x2 + x + 1.
            int crc = 0xFFFF;
            // Bits above bit 7 never reach the tested bit 7 and are masked off after each byte, so
            // the 0xFFFF start value acts as 0xFF. With datalength 0 the mask never runs and the
            // result is 0xFFFF.
            for (int j = 0; j < datalength; j++)
            {
                crc ^= (data[j] & 0xff);
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc <<= 1;
                        crc ^= 0x07;
                    }
                    else
                        crc <<= 1;
                }
                crc &= 0xFF;
            }
            return (crc);
        }


        /// <summary>
        /// Bitwise, most-significant-bit-first CRC using polynomial 0x1021 with start value 0xFFFF
        /// and no final XOR. With datalength 0 it returns 0xFFFF, and a datalength larger than
        /// data.Length makes the indexing throw.
        /// </summary>
        static public ushort CRC16(byte[] data, int datalength)
        {
            // CRC-16-ITU-T:x16 + x12 + x5+1.
            ushort crc = 0xFFFF;
            for (int j = 0; j < datalength; j++)
            {
                // Each byte is XORed into the high 8 bits before its eight shifts. Assigning back
                // to the ushort drops bit 16 after each shift, which keeps the value at 16 bits.
                crc ^= (ushort)((data[j] & 0xff) << 8);
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x8000) != 0)
                    {

                        crc <<= 1;
                        crc ^= 0x1021;
                    }

                    else
                        crc <<= 1;
                }
            }
            return (crc);
        }
    }
}
