/*
 * Defines the framing, channel table and checksum routines for the serial link, and a receiver
 * that rebuilds frames one byte at a time. RxedMessageFrame keeps its progress in the static
 * fields eEvtMng and sRxedMessage between calls, so bytes must be fed in arrival order from a
 * single stream, and ResetRxedMessageFrame drops any partial frame. saChannels has one row per
 * eChannelID value, in the same order, so an eChannelID, eChannelIdx or Channels value cast to int
 * indexes its row directly. The receiver checks a plain byte sum, while CRC8 and CRC16 compute
 * their checksums separately.
 */
#pragma warning disable 649
// Disable "variable is never assigned" warning.

using System;
using System.Linq;


namespace JalraRen.BPEU2510
{
    /// <summary>
    /// Every member is static, so the addresses, the receive state and the channel table are one
    /// shared copy for the whole process.
    /// </summary>
    public static class Protocol_BPEU2510
    {        
        /// <summary>
        /// CHNID_COUNT is 23, the number of rows in saChannels. Each value is also the index of its
        /// row, and that row's bChannel_id holds the same value.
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
        }

        /// <summary>
        /// One row of saChannels. The three length fields give the byte counts of the write
        /// arguments, the read arguments and the response for that channel.
        /// </summary>
        public struct sChannel
        {
            /// <summary>
            /// For every row of the table this equals the row's index in saChannels.
            /// </summary>
            public byte bChannel_id;
            public byte bChannel_code;          
            public byte bWriteArgsLengthInBytes;
            public byte bReadArgsLengthInBytes;
            public byte bResponseLengthInBytes;
            /// <summary>
            /// Every row in saChannels sets this to 0xFF.
            /// </summary>
            public byte bRW;            
            /// <summary>
            /// The unit modifier column of the table; the rows use 20, 10, 1 or 0.
            /// </summary>
            public ushort uiUnit;            
            
            public sChannel(byte _bChannel_id,byte _bChannel_code, byte _bWriteArgsLengthInBytes, byte _bReadArgsLengthInBytes, byte _bResponseLengthInBytes, byte _bRW, ushort _uiUnit)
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
           
        public const byte HEADER_LENGTH         = 6;        // Header length has CRC, but does not include LENGTH.
        public const byte CRC_LENGTH            = 1;        // currently PSU len does not count crc either but on pic side yes... 
        public const byte WORD_LENGTH           = 2;        // number of bytes in a word (16bits)
        public const byte CHANNEL_CTRL_LENGTH   = 2;        // 1byte for channel identity, 1byte command for the channel in/out
        public const byte BOOTLOADER_CRC8_LENGTH = 1;       // Packet is CRC8


        
        // Protocol information        
        public const byte WRITE = 0x80;                 // this signifies a write command
        public const byte READ = 0x0;                   // this signifies a read command
        public const byte NO_RESPONSE_REQUEST = 0;      // Responses are mandatory for all read commands
        public const byte RESPONSE_REQUEST = 1;         // This tells the receiving entity to send a response     
        public const byte MAX_OUTPUT_PWM_VAL = 100;     // clamp maximum output pwm to this value.
        public const UInt16 DEV_ADDRESS_RESET_KEY = 13141;         
        public const byte GLOBAL_ADDRESS = 0xFF;        // This is the address used when connecting to a unit not in the BP subsystem
        public const int PACKET_LENGTH_NODATA = 7;      // FLEN,RADDR,SADDR,STATUS,TOKEN,CRC1,CRC2

        public const byte GLOBAL_CONTROL_SET_STANDBY = 0;
        public const byte GLOBAL_CONTROL_OUT_ENABLED = 4;
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = 1;
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = 16;

        // Frame built by SerialCom_BPEU2510.CreateCompleteTxMessage:
        // SYNC, LENGTH, RECEIVER, SENDER, REPLY REQUEST, RESERVED, payload (code, command, args), checksum.
        public const byte SYNC = GLOBAL_ADDRESS;                    // start byte RxedMessageFrame waits for
        public const byte MSG_FRAME_SIZE = 6;                       // header bytes before the payload
        public const byte MSG_BODY_MIN_SIZE = PACKET_LENGTH_NODATA; // LENGTH counts the whole frame: header + payload + checksum
        public const byte MSG_RESERVED = RESPONSE_REQUEST;          // the token byte; RxedMessageFrame keeps only frames with 1 there
        public const byte WAIT_REPLY = RESPONSE_REQUEST;
        public const byte NO_REPLY = NO_RESPONSE_REQUEST;
        public const byte Read_cmd = READ;                          // payload byte after the channel code
        public const byte Write_cmd = WRITE;

        // Byte positions in a frame
        public enum MessageRxChar
        {
            /// <summary>
            /// Indexes into a received frame's bytes: RECEIVER_ADDRESS is 2, and CODE is 6, the
            /// first byte after the header.
            /// </summary>
            RECEIVER_ADDRESS = (int)eFrameData.PACKET_RECEIVER_ADDR,
            CODE = (int)eFrameData.PACKET_DATA_CHANNEL
        }

        // Channel indexes into saChannels used by the device (each is the row's eChannelID)
        public enum eChannelIdx
        {
            /// <summary>
            /// Each member is an eChannelID value, so it indexes saChannels directly. For example,
            /// eChTint is 16, whose row has code 0xB0.
            /// </summary>
            eChVmod = (int)eChannelID.CHNID_VOUT,
            eChImod = (int)eChannelID.CHNID_IOUT,
            eChVin = (int)eChannelID.CHNID_VIN_SENSE,
            eChFanRpm1 = (int)eChannelID.CHNID_FAN_SPEED1,
            eChFanRpm2 = (int)eChannelID.CHNID_FAN_SPEED2,
            eChErrorStatus1 = (int)eChannelID.CHNID_EXTENDED_ERROR_REG,
            eChromVersion = (int)eChannelID.CHNID_FW_REV,
            eChControlWord = (int)eChannelID.CHNID_PSU_CONTROL,
            eChFaultRegister = (int)eChannelID.CHNID_PSU_SHUTDOWN_REG,
            eChTamb = (int)eChannelID.CHNID_TEMPSENSOR0_AMBIENT,
            eChVmtr = (int)eChannelID.CHNID_VMTR_SENSE,
            eChThs = (int)eChannelID.CHNID_TEMP_HS,
            eChTmtr = (int)eChannelID.CHNID_TEMP_MTR_H,
            eChVjustControll1 = (int)eChannelID.CHNID_JSTC_1_IN,
            eChVjustControll2 = (int)eChannelID.CHNID_JSTC_2_IN,
            eChTint = (int)eChannelID.CHNID_TEMP_INT,
            eChEepromData1 = (int)eChannelID.CHNID_RW_EEPROM_CUSTOM,
            eChEepromData2 = (int)eChannelID.CHNID_RW_EEPROM_STATIC,
            eChDebugSwReading = (int)eChannelID.CHNID_DEBUG_STATUS_WORDS,
            eChCalibrationData = (int)eChannelID.CHNID_CALIBRATION_DATA,
            eChWr = (int)eChannelID.CHNID_BOOTLOAD_MODE,
            eChCount = (int)eChannelID.CHNID_COUNT
        }

        // Channel indexes into saChannels used by SerialCom_BPEU2510's commands
        public enum Channels
        {
            /// <summary>
            /// These are also aliases of eChannelID values. For example, eSetPWMDuty is 17, the row
            /// with code 0xB1 and two write-argument bytes.
            /// </summary>
            eControlDebugWord = (int)eChannelID.CHNID_PSU_DEBUG,
            eSetPWMDuty = (int)eChannelID.CHNID_MOTOR_CONTROL_REG,
            eEeprom = (int)eChannelID.CHNID_RW_EEPROM_CUSTOM,
            eFactoryEeprom = (int)eChannelID.CHNID_RW_EEPROM_STATIC,
            eWriteDebugStsWord = (int)eChannelID.CHNID_DEBUG_STATUS_WORDS,
            eCalibration = (int)eChannelID.CHNID_CALIBRATION_DATA,
            eWriteBoot = (int)eChannelID.CHNID_BOOTLOAD_MODE
        }
        
          
        public enum eBldFrameData
        {
            /// <summary>
            /// Positions 0 to 7 match eFrameData; after them come two status bytes and two last
            /// bytes at positions 8 to 11.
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
        }


        // enums indexes for packet data
        public enum eFrameData
        {
            /// <summary>
            /// Byte offsets into baRxMessageData as RxedMessageFrame fills it, with the start byte
            /// included at 0, so PACKET_DATA_CHANNEL (6) is the first byte after the six-byte
            /// header.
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
        }

         /// <summary>
         /// CMDID_TOTAL_CMD_COUNT comes last and equals the number of commands, 15.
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
        
      
        // Calibration Constant ID's - To send cal constants
        public enum eCalibConstID
        {
            /// <summary>
            /// CALIBID_COUNT ends the counted IDs at 17, which sizes BindingData's calibration
            /// array. CALIBID_WRITE_TO_EEPROM is set to 0xFF, so it stays outside that range.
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


        // Global bit definitions for control word - BPEU2510

        public enum ePSControlWord
        {
            /// <summary>
            /// The values are bit numbers, not masks; a mask is 1 &lt;&lt; value. So PSCTRL_OVP_EN
            /// (4) is 0x0010 and PSCTRL_SAVE (15) is 0x8000.
            /// </summary>
            PSCTRL_STANDBY          = 0, //bit0
            PSCTRL_INHIBIT          = 1, //bit1
            PSCTRL_2PHASE_OP        = 2,   //bit2
            PSCTRL_3PHASE_OP        = 3,   //bit3
            PSCTRL_OVP_EN           = 4,   //bit4
            PSCTRL_FCD              = 5,    // bit5
            PSCTRL_NA6              = 6,    // bit6
            PSCTRL_NA7              = 7,    // bit7
            PSCTRL_NA8              = 8,    // bit8
            PSCTRL_NA9              = 9,    // bit9
            PSCTRL_NA10              = 10,  // bit10
            PSCTRL_NA11              = 11,  // bit11
            PSCTRL_NA12              = 12,  // bit12
            PSCTRL_NA13              = 13,  // bit13
            PSCTRL_NA14              = 14,  // bit14
            PSCTRL_SAVE              = 15,  //bit15
        }


        // Global bit definitions for control status word returned from device
        public enum ePSStatusWord
        {
            /// <summary>
            /// These are bit numbers too: PSSTS_ENABLE (2) tests as (word &gt;&gt; 2) &amp; 1, and
            /// PSSTS_STATUSID (15) is mask 0x8000.
            /// </summary>
            PSSTS_ERROR = 0, //bit0
            PSSTS_WARNING = 1, //bit1
            PSSTS_ENABLE   = 2,   // bit2
            PSSTS_INHIBIT_HW = 3,   //bit3
            PSSTS_PRESENT        = 4,     // bit4
            PSSTS_INHIBIT_SW        = 5,   //bit5
            PSSTS_STANDBY = 6, //bit6
            PSSTS_2PHASE = 7, //bit7            
            PSSTS_NA8       = 8,  //bit8
            PSSTS_NA9        = 9,  // bit9            
            PSSTS_NA10        = 10,  // bit10
            PSSTS_NA11        = 11,  // bit11
            PSSTS_NA12        = 12,  // bit12
            PSSTS_NA13        = 13,  // bit13
            PSSTS_NA14        = 14,  // bit14
            PSSTS_STATUSID        = 15,  //bit15
           
        }


 
               

        public struct TxMessage
        {
            public bool bWaitReply;
            public byte[] baTxMessage;            
        }

        public struct RxMessage
        {
            public byte bChannel_id;
            public byte bChannel_code;
            public byte bLength;
            public byte bReceiverAddress;
            public byte bSenderAddress;
            /// <summary>
            /// Sized to LENGTH and filled with the whole frame as received, from the start byte at
            /// index 0 through the checksum at index LENGTH - 1.
            /// </summary>
            public byte[] baRxMessageData;
            /// <summary>
            /// Bytes stored so far. In a returned frame it equals LENGTH - 1, because the copy is
            /// taken before the checksum byte is counted.
            /// </summary>
            public byte bRxMessageDataByteCount;
            public byte bStatus;            
            /// <summary>
            /// Running sum of the received bytes in 16 bits; only its low byte is compared with the
            /// checksum.
            /// </summary>
            public UInt16 uiCRC;
        }

        /// <summary>
        /// The frame being assembled, shared by all calls; the method hands out copies of it.
        /// </summary>
        static RxMessage sRxedMessage;

        /// <summary>
        /// States of the receiver, stored in eEvtMng as byte values.
        /// </summary>
        enum RxMessageEvt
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



        public const UInt16 CHN_VOUT_UNITS_EXP = 1000;      // V unit=1000uV
        public const UInt16 CHN_VINT_UNITS_EXP = 1000;      // V unit=1000uV
        public const UInt16 CHN_IOUT_UNITS_EXP = 100;      // I unit=100mA
        
        private static byte[] RxMessageBuffer = new byte[255];
        private static byte RxBufferIdx=0;
        
        public static bool bLittleEndian = true;

        private static byte _receiverAddress = 0;      
        private static byte _senderAddress = GLOBAL_ADDRESS - 127; // 0x80;   

        /// <summary>
        /// Static, so one receiver address and one sender address apply to every user of this
        /// class. The setters store any byte without a check.
        /// </summary>
        public static byte ReceiverAddress
        {
            get
            {
                return _receiverAddress;
            }
            set
            {
                 _receiverAddress = value;
            }
        }
        public static byte SenderAddress
        {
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
     /// Current receiver state as a byte cast of RxMessageEvt. It is public, so writing it from
     /// outside changes how the next byte is read.
     /// </summary>
     public static byte eEvtMng=(byte)RxMessageEvt.eEvtStartByte;
     /// <summary>
     /// Byte-wise receive state machine: start byte 0xFF, length, receiver, sender, status, token,
     /// data, then one checksum byte. Returns true only on the byte that completes a frame whose
     /// checksum matches.
     /// </summary>
     public static bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        { 
            try
            {
            switch (eEvtMng)
            {
                case (byte)RxMessageEvt.eEvtStartByte:
                    {
                        // Bytes other than 0xFF are dropped while waiting, so after a reset the
                        // receiver resumes at the next 0xFF. That byte may also be a data byte of
                        // a frame the receiver joined midway.
                        if (rxbyte == GLOBAL_ADDRESS)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtLength;
                            // The sum starts from the start byte. This relies on uiCRC being zero
                            // at this point, and every reset path sets it to zero.
                            sRxedMessage.uiCRC += (UInt16 )(rxbyte);
                        }                       
                        break;
                    }
                case (byte)RxMessageEvt.eEvtLength:
                    sRxedMessage.baRxMessageData = new byte[rxbyte];            
                    // LENGTH counts the whole frame, start byte and checksum included, so 7 means
                    // no data bytes. A value below 7 makes a later store fall outside the array,
                    // and the catch block then resets the receiver.
                    sRxedMessage.bLength = rxbyte;
                    // Receiver comes before sender on the wire, as laid out in eFrameData.
                    eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;

                    sRxedMessage.uiCRC += (UInt16)(rxbyte);

                    sRxedMessage.bRxMessageDataByteCount = 0;

                    sRxedMessage.baRxMessageData = new byte[sRxedMessage.bLength];
                    // The start byte was not stored in its own state, so it is written here at
                    // index 0, ahead of LENGTH at index 1, which makes the array match the wire
                    // order.
                    sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = GLOBAL_ADDRESS;
                    sRxedMessage.bRxMessageDataByteCount++;
                    sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                    sRxedMessage.bRxMessageDataByteCount++;                    

                    break;
           
                case (byte)RxMessageEvt.eEvtSenderAddress:
                    sRxedMessage.bSenderAddress = rxbyte;
                    eEvtMng = (byte)RxMessageEvt.eEvtStatus;

                    sRxedMessage.uiCRC += (UInt16)(rxbyte);

                    sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                    sRxedMessage.bRxMessageDataByteCount++;                   
                    break;

                case (byte)RxMessageEvt.eEvtReceiverAddress:
                    // Each header byte is stored at the next index and added to the sum.
                    sRxedMessage.bReceiverAddress = rxbyte;
                    eEvtMng = (byte)RxMessageEvt.eEvtSenderAddress;

                    sRxedMessage.uiCRC += (UInt16)(rxbyte);

                    sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                    sRxedMessage.bRxMessageDataByteCount++;
                    break;
                
                case (byte)RxMessageEvt.eEvtStatus:
                    sRxedMessage.bStatus = rxbyte;
                    eEvtMng = (byte)RxMessageEvt.eEvtToken;

                    sRxedMessage.uiCRC += (UInt16)(rxbyte);

                    sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                    sRxedMessage.bRxMessageDataByteCount++;
                    break;
                
                case (byte)RxMessageEvt.eEvtToken:
                    // Only a token of 1 continues the frame. Any other value drops the frame, and
                    // the token byte itself is not checked as a new start byte.
                    if (rxbyte == RESPONSE_REQUEST)
                    {                     
                        eEvtMng = (byte)RxMessageEvt.eEvtData;

                        sRxedMessage.uiCRC += (UInt16)(rxbyte);

                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        // A frame without data bytes goes straight to the checksum.
                        if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength - CRC_LENGTH))
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                        }
                    }
                    else
                    {
                        eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                        sRxedMessage.uiCRC = 0x00;
                    }
                    break;

                case (byte)RxMessageEvt.eEvtData:
                    // Data bytes are stored without any check; the frame's own LENGTH limits how
                    // many arrive.
                    sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                    sRxedMessage.bRxMessageDataByteCount++;
                    
                    sRxedMessage.uiCRC += (UInt16)(rxbyte);
                    

                    // Index LENGTH - 1 is reserved for the checksum. With LENGTH 9, two data bytes
                    // bring the count from 6 to 8, and the next byte is taken as the checksum.
                    if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength - CRC_LENGTH))
                    {                        
                        eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;                        
                    }
                    break;

                case (byte)RxMessageEvt.eEvtCRCByte:
                    // The checksum is the low byte of the sum of every earlier byte. For the bytes
                    // FF 07 00 80 00 01 the sum is 0x187, so 0x87 completes the frame.
                    if (rxbyte == (byte)(sRxedMessage.uiCRC & 0xFF))
                    {
                        // RxMessage is a struct, so this copies the scalar fields now. The array
                        // is shared by reference, so the checksum byte written next is still
                        // visible at index LENGTH - 1 in the caller's copy.
                        sFinalRxMsg = sRxedMessage;

                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;

                        eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                        sRxedMessage.uiCRC = 0x0000;

                        return true;
                    }
                    else
                    {
                        // On a mismatch the frame is dropped without a result, and the checksum
                        // byte is not re-examined as a start byte.
                        eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                        sRxedMessage.uiCRC = 0x0000;
                    }
                 
                    break;
            }
            // Every byte that does not complete a valid frame ends here with false. The out value
            // then holds a partial frame and is meaningful only when the method returns true.
            sFinalRxMsg = sRxedMessage;
            return false;
            }catch
            {
                // Any exception, such as an index past the array, resets to the start state and
                // clears the running sum.
                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                sRxedMessage.uiCRC = 0x0000;
                sFinalRxMsg = sRxedMessage;
                return false;
            }
        }


        /// <summary>
        /// Resets the state and the running checksum.
        /// </summary>
        public static void ResetRxedMessageFrame()
        {
            // Drops any partial frame. The old array stays in sRxedMessage until the next LENGTH
            // byte allocates a new one.
            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
            sRxedMessage.uiCRC = 0x0000;
        }



        

        // This table relates a command number to data arguments length.
        // The rx write data and the tx resp expected data are related 
        // by length of arguments    

       public static sChannel[] saChannels =
       {            // id,  code,      numW              numR                   numT              rw,UNIT MODIFIER };                                              
            new sChannel((byte)eChannelID.CHNID_VOUT,               0x81, 0,0, 2, 0xFF, 20),    
            new sChannel((byte)eChannelID.CHNID_IOUT,               0x82, 0,0, 2, 0xFF, 10),
            new sChannel((byte)eChannelID.CHNID_VIN_SENSE,          0x85, 0,0, 2, 0xFF, 20),
            new sChannel((byte)eChannelID.CHNID_FAN_SPEED1,         0x8C, 0,0, 2, 0xFF, 1),
            new sChannel((byte)eChannelID.CHNID_FAN_SPEED2,         0x8D, 0,0, 2, 0xFF, 1),     
            new sChannel((byte)eChannelID.CHNID_EXTENDED_ERROR_REG, 0x90, 0,0, 2, 0xFF, 1),
            new sChannel((byte)eChannelID.CHNID_FW_REV,             0x95, 0,0, 6, 0xFF, 0),            
            new sChannel((byte)eChannelID.CHNID_PSU_CONTROL,        0x96, 2,0, 2, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_PSU_DEBUG,          0x97, 2,0, 2, 0xFF, 0),            
            new sChannel((byte)eChannelID.CHNID_PSU_SHUTDOWN_REG,   0x98, 0,0, 2, 0xFF, 0),            
            new sChannel((byte)eChannelID.CHNID_TEMPSENSOR0_AMBIENT,0xA0, 0,0, 2, 0xFF, 10),
            new sChannel((byte)eChannelID.CHNID_VMTR_SENSE,         0xAA, 0,0, 2, 0xFF, 20),            
            new sChannel((byte)eChannelID.CHNID_TEMP_HS,            0xAB, 2,0, 2, 0xFF, 10),
            new sChannel((byte)eChannelID.CHNID_TEMP_MTR_H,         0xAC, 0,0, 2, 0xFF, 10),            
            new sChannel((byte)eChannelID.CHNID_JSTC_1_IN,          0xAD, 0,0, 0, 0xFF, 1),
            new sChannel((byte)eChannelID.CHNID_JSTC_2_IN,          0xAE, 0,0, 8, 0xFF, 1),            
            new sChannel((byte)eChannelID.CHNID_TEMP_INT,           0xB0, 0,0, 2, 0xFF, 10),            
            new sChannel((byte)eChannelID.CHNID_MOTOR_CONTROL_REG,  0xB1, 2,0, 2, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_RW_EEPROM_CUSTOM,   0xE6, 2,3, 0, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_RW_EEPROM_STATIC,   0xE7, 2,0, 0, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_DEBUG_STATUS_WORDS, 0xE8, 2,0, 8, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_CALIBRATION_DATA,   0xE9, 3,1, 3, 0xFF, 0),
            new sChannel((byte)eChannelID.CHNID_BOOTLOAD_MODE,      0xEA, 5,5, 6, 0xFF, 0)
        };


        /* 
         * Calculate Crc8 byte for the bootloader.
         * 
         * Params     : data - array with data used to calculate crc
         *              datalength - length of a data array
         */
        public static int CRC8(byte[] data, int datalength)
        {
            int crc, i, j;
     
            // Starts at 0xFFFF, but only the low byte affects the result. Bits above bit 7 are
            // never tested and the mask after each byte discards them, so this acts as an 8-bit
            // register starting at 0xFF.
            crc = 0xFFFF;
            for(i = 0; i < datalength; i++)
            {
                crc = crc ^ (data[i] & 0xFF);
                for(j = 0; j < 8; j++)
                {
                    // Works most significant bit first: when bit 7 is set, shift and XOR with the
                    // polynomial 0x07. For the single byte 0x00, the eight steps give 0xF3.
                    if((crc & 0x80) != 0)
                    {
                        crc = crc << 1;
                        crc = crc ^0x07;
                    }
                    else
                        crc = crc << 1;
                }
                // Keeps the register in the range 0 to 255 between bytes.
                crc = crc & 0xFF;        
            }
    
            // With datalength 0 the loop never runs and 0xFFFF is returned unmasked; otherwise the
            // result fits in a byte. A datalength above data.Length throws
            // IndexOutOfRangeException.
            return crc;
        }

        /*
         * Calculate Crc16 checksum.
         * 
         * Params     : data - array with data used to calculate crc
         *              datalength - length of a data array
         */
        public static UInt16 CRC16(byte[] data, int datalength)
        {
            int i;

            // Start value 0xFFFF, polynomial 0x1021, bits taken most significant first and no
            // final XOR: these are the parameters of CRC-16/CCITT-FALSE, for which the ASCII bytes
            // of 123456789 give 0x29B1.
            UInt16 crc = 0xFFFF;

            for (i = 0; i < datalength; i++)
            {
                // Each byte enters at the top of the 16-bit register, and eight shift steps then
                // fold it in. The casts keep the register at 16 bits, dropping bits shifted past
                // bit 15.
                crc = (UInt16)(crc ^ ((data[i] & 0xFF) << 8));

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

            // Empty input returns 0xFFFF; only the first datalength bytes of data are used.
            return crc;
        }

    }
}
#pragma warning restore 649
