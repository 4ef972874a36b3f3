using System;
using System.Linq;
#region TestDev
namespace JalraRen.TestDev
{
    /// <summary>
    /// test_dev protocol
    /// </summary>
    /// <remarks>
    /// 
    /// PSU PROTOCOL v1
    /// 
    /// Rx/TX data packet format
    /// Start byte	Length,	Receiver,	Sender,	Status,	Token, Command,		CRC Byte1/Data byte 1, CRC Byte 2	
    /// 0xff,		0x0B,	0x00,		0x80,	0x00,	0x01,  0x81,		0x08CA,			0x2E04        							
    /// 
    /// Format:
    /// 
    /// 1. Start Byte - 1 Byte
    /// 0xff indicates a start of the packet
    /// 
    /// 2. Length - 1Byte
    /// Total Length of the packet excluding CRC 8
    /// 
    /// 3. Receiver Address - 1Byte
    /// Address of the device to which the command/query is addressed
	/// 
	///		00-7F: PSU_address 
	///		80-BF: DevManager_address (BP domain)
	///		C0-FF: PowerManager_address (PWR domain)
    /// 
    /// 4. Sender Address - 1Byte
    /// Address of the device sending the command/query
    /// 
    /// 5. Status - 1Byte
    /// Response status from PSU; valid only for Master to slave communication; should be zero for slave to master communicatino
	/// Error code as defined in "Enums_TestDev.cs"
	/// 
	///     STATUS_NO_ERRORS						
	///     STATUS_GENERAL_ERR						
	///     STATUS_CRC_ERR							
	///     STATUS_INVALID_ARGS_LENGTH_ERR			
	///     STATUS_INVALID_CMD_ERR					
	///     STATUS_VOUT_WRITE_NOT_ALLOWED_ERR		
	///     STATUS_VOUT_OUT_OF_RANGE_ERR			
	///     STATUS_NVM_WRITE_FAILED					
	///     STATUS_CALIB_CRC_FAILED					
	///     STATUS_QUERY_RX_TIMEOUT					
	///     STATUS_I2C_TRAFFIC_OVERLOAD_ERR
    /// 
    /// 6. Token - 1 Byte
	/// Helps master identify the query response received;
	/// Master to slave: set token value and expect response in same value
	/// Should be zero for acknowledgements
    /// 
    /// 7. Command Code - 1byte
	/// Also known as channel descriptor. This is the command to be performed by the receiver: Query/command
	/// Command Descriptors are defined below as:
	/// 
	/// CMD_CODE_SET_VOUT				0x81
	/// CMD_CODE_GET_VOUT				0x82
	/// CMD_CODE_GET_CHANNEL_VAL		0x83
	///	CMD_CODE_SEND_CHANNEL_VAL		0x84
	/// CMD_CODE_BLD_WRITE				0xF0
	///	CMD_CODE_BLD_REPLY				0xF1
	///	CMD_CODE_GET_STATUS_WORD		0xE0
	///	CMD_CODE_SEND_STATUS_WORD		0xE1
	///	CMD_CODE_GET_CALIBRATION_DATA	0xE4
	///	CMD_CODE_SEND_CALIBRATION_DATA	0xE5
	///	CMD_CODE_GET_EEPROM_DATA		0xE8
	///	CMD_CODE_SEND_EEPROM_DATA		0xE9
    ///
    /// 8. Controlword/Databyte1 - 1byte
	/// Controlword is used for command CMD_CODE_GET_CALIBRATION_DATA, CHNID_RW_EEPROM_CUSTOM, CHNID_RW_EEPROM_STATIC
	/// Databyte is used for command CMD_CODE_SEND_CALIBRATION_DATA, CHNID_RW_EEPROM_CUSTOM, CHNID_RW_EEPROM_STATIC
	/// These bytes are commands sent to receiver to perform commads corresponding to channel descriptor.
	/// These commands should then be evaluated by the receiver and action (e.g. fetch data from memory and send in response packet to sender)
	/// This byte is applicable for command/ queries indicated in the header above
    /// 
	/// Calibration constant IDs are defined as:
	///	 ID - 0: CALIBID_GAIN_L1
	///	 ID - 1: CALIBID_GAIN_L2
	///	 ID - 2: CALIBID_GAIN_L3
	///	 ID - 3: CALIBID_PRIM_CURR_LIMIT
	///	 ID - 4: CALIBID_GAIN_VOUT_SET_1
	///	 ID - 5: CALIBID_OFFSET_VOUT_SET_1
	///	 ID - 6: CALIBID_GAIN_VINT
	///	 ID - 7: CALIBID_OFFSET_VINT
	///	 ID - 8: CALIBID_GAIN_VOUT
	///	 ID - 9: CALIBID_OFFSET_VOUT
	///	 ID - 10: CALIBID_GAIN_IOUT
	///	 ID - 11: CALIBID_OFFSET_IOUT
	///	 ID - 12: CALIBID_IOUT_PWM
	///	 ID - 13: CALIBID_VOUT_PWM
	///	 ID - 14: CALIBID_GAIN_VOUT_SET_2
	///	 ID - 15: CALIBID_OFFSET_VOUT_SET_2
	///	 ID - 16: CALIBID_GAIN_VMARGIN
	///	 ID - 17: CALIBID_OFFSET_VMARGIN
	///	 ID - 18: CALIBID_CRC
	/// </remarks>
    public static class Protocol_TestDev
    {
        //----- Packet definitions -----
        // length 1 byte (dec) + header 6 byte
        public const byte HEADER_LENGTH = 6;
        // length 1 byte (dec)
        public const byte CRC_LENGTH = 1;
        public const byte WORD_LENGTH = 2;                          // length 2 byte (dec)
        public const byte CHANNEL_CTRL_LENGTH = 2;                  // length 2 byte (dec)
        public const byte BOOTLOADER_CRC8_LENGTH = 1;
        #region Command Flags
        //load bit7 as 1 to write channel  
        public const byte WRITE = 0x80;
        public const byte READ = 0x00;
        //load bit0 as 0 for cmd doesn't need response from rx side
        public const byte NO_RESPONSE_REQUEST = 0x00;
        //load bit0 as 1 for cmd must need response from rx side
        public const byte RESPONSE_REQUEST = 0x01;

        #endregion 
        /// <summary>
        /// Sent with a CHNID_PSU_ADDRESS_RESET request, whose write arguments take 2 bytes, so the
        /// key fits exactly.
        /// </summary>
        public const UInt16 DEV_ADDRESS_RESET_KEY   = 0x3355;       // unique key for device address change
        public const byte GLOBAL_ADDRESS            = 0xFF;

        // total length of packet w/o data byte (DEVICE_ADDRESS_ASSIGNMENT only)
        public const int PACKET_LENGTH_NODATA = 7;
        //--- Command Code Defines ------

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

        //----- Control Bit Mapping Defines -----
        //Needed To Set Channel 
        public const byte GLOBAL_CONTROL_SET_STANDBY = 0x00;
        public const byte GLOBAL_CONTROL_OUT_ENABLED = 0x04;
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = 0x01;
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = 0x10;

        public const ushort CHN_VOUT_UNITS_EXP = 1000;
        public const ushort CHN_VINT_UNITS_EXP = 1000;
        public const ushort CHN_IOUT_UNITS_EXP = 100;


        #region Communication Protocol Related Enums

        /// <summary>
        /// These IDs number the commands in sequence for table lookups and are not the wire command
        /// codes. CMDID_TOTAL_CMD_COUNT must stay last.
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
        }
        /// <summary>
        /// These are byte offsets within a received or sent frame, and the raw buffer filled by
        /// RxedMessageFrame follows this order.
        /// </summary>
        public enum eFrameData
        {
            PACKET_STARTBYTE,
            PACKET_LENGTH,
            PACKET_RECEIVER_ADDR,
            PACKET_SENDER_ADDR,
            PACKET_STATUS,
            PACKET_TOKEN,
            PACKET_DATA_CHANNEL,
            PACKET_CONTROL_STAT,
            PACKET_DATABYTE1,
        }

        public enum eChannelID
        {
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
            CHNID_FAN_SPEED_READ,
            CHNID_VMARGIN,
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
            CHNID_FAN_SPEED_SET,
            CHNID_RW_EEPROM_CUSTOM,       // read/write customer eeprom with user defined byte
            CHNID_RW_EEPROM_STATIC,       // read/write customer eeprom with user defined byte
            CHNID_DEBUG_STATUS_WORDS,
            CHNID_CALIBRATION_DATA,
            CHNID_BOOTLOAD_MODE,
            CHNID_COUNT
        }

        /// <summary>
        /// Readback property of a received frame: the index (bChannel_id) of its channel in
        /// saChannels, as eChannelID numbers it.
        /// </summary>
        public enum ePropIds
        {
            ePropId_Vout = eChannelID.CHNID_VOUT,
            ePropId_Iout = eChannelID.CHNID_IOUT,
            ePropId_Pout = eChannelID.CHNID_POUT,
            ePropId_Vref = eChannelID.CHNID_VOUTSET,
            ePropId_VinL1 = eChannelID.CHNID_VIN_L1,
            ePropId_VinL2 = eChannelID.CHNID_VIN_L2,
            ePropId_VinL3 = eChannelID.CHNID_VIN_L3,
            ePropId_FreqL1 = eChannelID.CHNID_FREQ_L1,
            ePropId_FreqL2 = eChannelID.CHNID_FREQ_L2,
            ePropId_FreqL3 = eChannelID.CHNID_FREQ_L3,
            ePropId_Vint = eChannelID.CHNID_VINT,
            ePropId_FanSpeedRpm = eChannelID.CHNID_FAN_SPEED_READ,
            ePropId_Vmargin = eChannelID.CHNID_VMARGIN,
            ePropId_ErrorIndicator1 = eChannelID.CHNID_ERROR_INDICATOR1,
            ePropId_ErrorIndicator2 = eChannelID.CHNID_ERROR_INDICATOR2,
            ePropId_WarningIndicator = eChannelID.CHNID_WARNING_INDICATOR,
            ePropId_SerialAddr = eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT,
            ePropId_FWrev = eChannelID.CHNID_FW_REV,
            ePropId_ControlWord = eChannelID.CHNID_PSU_CONTROL,
            ePropId_Status = eChannelID.CHNID_PSU_STATUS,
            ePropId_Tamb = eChannelID.CHNID_TEMPSENSOR0_AMBIENT,
            ePropId_Tsec = eChannelID.CHNID_TEMPSENSOR2_SEC,
            ePropId_FanSpeedDuty = eChannelID.CHNID_FAN_SPEED_SET,
            ePropId_EepromDataCustomer = eChannelID.CHNID_RW_EEPROM_CUSTOM,
            ePropId_EepromDataDebug = eChannelID.CHNID_RW_EEPROM_STATIC,
            ePropId_DebugStatusWord = eChannelID.CHNID_DEBUG_STATUS_WORDS,
            ePropId_CalibrationData = eChannelID.CHNID_CALIBRATION_DATA,
            ePropId_BldReply = eChannelID.CHNID_BOOTLOAD_MODE
        }

        /// <summary>
        /// Each value is a bit position in the 16-bit control word. PSCTRL_SAVE is bit 15.
        /// </summary>
        public enum ePSControlWord
        {
            PSCTRL_STANDBY,    // read/write byte 0 : 0=Operating mode, 1=Standby Mode
            PSCTRL_INHIBIT,    // read/write byte 1 : 1= inhibit output voltage, 0=output voltage enabled 
            PSCTRL_2PHASE_OP,  // read/write byte 2 : 2 = 2-phase operation, 0 = 3-phase operation
            PSCTRL_3PHASE_OP,  // read/write byte 3 : 3 ...
            PSCTRL_OVP_EN,     // read/write byte 4 : OVP Enable 
            PSCTRL_FCD,        // read/write byte 5 : Fast current discharge
            PSCTRL_NA6,
            PSCTRL_NA7,
            PSCTRL_NA8,
            PSCTRL_NA9,
            PSCTRL_NA10,
            PSCTRL_NA11,
            PSCTRL_NA12,
            PSCTRL_NA13,
            PSCTRL_NA14,
            PSCTRL_SAVE        // read/write byte 15 : special key to save voltage to flash memory
        }

        /// <summary>
        /// Each value is a bit position in the 16-bit status word.
        /// </summary>
        public enum ePSStatusWord
        {
            PSSTS_ERROR,     // read-only byte 0  : Error
            PSSTS_WARNING,   // read-only byte 1 : warning
            PSSTS_ENABLE,    // read-only byte 2 : PSU enabled/outputs enabled
            PSSTS_INHIBIT_HW,// read-only byte 3: hardware inhibit
            PSSTS_PRESENT,   // read-only byte 4: Module present   
            PSSTS_INHIBIT_SW,// read-only byte 5 : Software inhibit 
            PSSTS_STANDBY,   // read-only byte 6: Standby Mode: 0=operating, 1=standby
            PSSTS_2PHASE,    // read-only byte 7:  2-phase operation
            PSSTS_NA8,
            PSSTS_NA9,
            PSSTS_NA10,
            PSSTS_NA11,
            PSSTS_NA12,
            PSSTS_NA13,
            PSSTS_NA14,
            PSSTS_STATUSID   // read-only byte 15 : always 0xA5A5
        }

        // ------- Calibration IDs --------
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
            CALIBID_GAIN_VMARGIN,
            CALIBID_OFFSET_VMARGIN,
            CALIBID_CRC,
            CALIBID_COUNT,                // total number of valid calibration IDs
            CALIBID_WRITE_TO_EEPROM = 0xff
        }

        #endregion

        #region --------- Structure decs ----------

        /// <summary>
        /// Describes one channel. It holds the command code sent on the wire and the argument and
        /// response byte counts for reads and writes. uiUnit holds the scale factor for the channel
        /// value, where 0 means the channel is unscaled.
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


            /// <summary>
            /// Constructor for Channel parameter
            /// </summary>
            /// <param name="_bChannel_id">Address of of command/channel</param>
            /// <param name="_bChannel_code">Command code for channel</param>
            /// <param name="_bWriteArgsLengthInBytes">Number of argument bytes for a write</param>
            /// <param name="_bReadArgsLengthInBytes">Number of argument bytes for a read</param>
            /// <param name="_bResponseLengthInBytes">Number of bytes returned in the response</param>
            /// <param name="_bRW">Read/write and response flags of the command</param>
            /// <param name="_uiUnit">Unit scaling of the channel value</param>
            public sChannel(
                 byte _bChannel_id,
                 byte _bChannel_code,
                 byte _bWriteArgsLengthInBytes,
                 byte _bReadArgsLengthInBytes,
                 byte _bResponseLengthInBytes,
                 byte _bRW,
                 UInt16 _uiUnit)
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
        /// This is the frame offset layout used by bootloader replies. The bytes after the control
        /// byte carry two status bytes and two last-packet bytes.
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
        #endregion
        
        #region Members
        /// <summary>
        /// It has 255 bytes because the length field is a single byte.
        /// </summary>
        private static byte[] RxMessageBuffer = new byte[255];
        
        private static byte RxBufferIdx = 0;
        public static bool bLittleEndian = true;
        private static byte _receiverAddress = 0;
        private static byte _senderAddress = 0x80;
        /// <summary>
        /// Holds the current receive state using the RxMessageEvt values as bytes. It is public so
        /// callers can inspect or reset it, and 0 means waiting for 0xFF.
        /// </summary>
        public static byte eEvtMng = 0;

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
        private static RxMessage sRxedMessage;

        //Definition of the channel sctructure
        public static sChannel[] saChannels =
        {
            // 		bChannel_id							bChannel_code					bWriteArgsLengthInBytes	bReadArgsLengthInBytes	bResponseLengthInBytes		bRW		uiUnit
            new sChannel((byte)eChannelID.CHNID_VOUT, CMD_CODE_SET_VOUT,				0, 0, 2, 0xFF, 100),
			new sChannel((byte)eChannelID.CHNID_IOUT, CMD_CODE_GET_VOUT,				0, 0, 2, 0xFF, CHN_IOUT_UNITS_EXP),
			new sChannel((byte)eChannelID.CHNID_POUT, CMD_CODE_GET_CHANNEL_VAL,			0, 0, 2, 0xFF, 1),
			new sChannel((byte)eChannelID.CHNID_VOUTSET, CMD_CODE_SEND_CHANNEL_VAL,		4, 0, 2, 0xFF, 100),
			new sChannel((byte)eChannelID.CHNID_VIN_L1, (byte)0x85,						0, 0, 2, 0xFF, 1),
			new sChannel((byte)eChannelID.CHNID_VIN_L2, (byte)0x86,						0, 0, 2, 0xFF, 1),
			new sChannel((byte)eChannelID.CHNID_VIN_L3, (byte)0x87,						0, 0, 2, 0xFF, 1),
			new sChannel((byte)eChannelID.CHNID_FREQ_L1, (byte)0x88,					0, 0, 2, 0xFF, 1),
			new sChannel((byte)eChannelID.CHNID_FREQ_L2, (byte)0x89,					0, 0, 2, 0xFF, 1),
			new sChannel((byte)eChannelID.CHNID_FREQ_L3, (byte)0x8A,					0, 0, 2, 0xFF, 1),
			new sChannel((byte)eChannelID.CHNID_VINT, (byte)0x8B,						0, 0, 2, 0xFF, 100),
			new sChannel((byte)eChannelID.CHNID_FAN_SPEED_READ, (byte)0x8C,				0, 0, 2, 0xFF, 1),
			new sChannel((byte)eChannelID.CHNID_VMARGIN, (byte)0x8D,					0, 0, 2, 0xFF, 100),
			new sChannel((byte)eChannelID.CHNID_ERROR_INDICATOR1, (byte)0x90,			0, 0, 2, 0xFF, 0),
			new sChannel((byte)eChannelID.CHNID_ERROR_INDICATOR2, (byte)0x91,			0, 0, 2, 0xFF, 0),
			new sChannel((byte)eChannelID.CHNID_WARNING_INDICATOR, (byte)0x92,			0, 0, 2, 0xFF, 0),
			new sChannel((byte)eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT, (byte)0x93,		2, 0, 2, 0xFF, 0), 
			new sChannel((byte)eChannelID.CHNID_PSU_ADDRESS_RESET, (byte)0x94,			2, 0, 0, 0xFF, 0),
			new sChannel((byte)eChannelID.CHNID_FW_REV, (byte)0x95,						0, 0, 6, 0xFF, 0),
			new sChannel((byte)eChannelID.CHNID_PSU_CONTROL, (byte)0x96,				2, 0, 2, 0xFF, 0),
			new sChannel((byte)eChannelID.CHNID_PSU_CONTROL1, (byte)0x97,				2, 0, 0, 0xFF, 0),
			new sChannel((byte)eChannelID.CHNID_PSU_STATUS, (byte)0x98,					0, 0, 2, 0xFF, 0),
			new sChannel((byte)eChannelID.CHNID_TEMPSENSOR0_AMBIENT, (byte)0xA0,		0, 0, 2, 0xFF, 1),
			new sChannel((byte)eChannelID.CHNID_TEMPSENSOR2_SEC, (byte)0xA2,			0, 0, 2, 0xFF, 1),
			new sChannel((byte)eChannelID.CHNID_FAN_SPEED_SET, (byte)0xA3,				2, 0, 2, 0xFF, 10),	
			new sChannel((byte)eChannelID.CHNID_RW_EEPROM_CUSTOM, CMD_CODE_GET_EEPROM_DATA_CUSTOMER,	2, 3, 0, 0xFF, 0),	
			new sChannel((byte)eChannelID.CHNID_RW_EEPROM_STATIC, CMD_CODE_SEND_EEPROM_DATA_CUSTOMER,	2, 0, 0, 0xFF, 0),
			new sChannel((byte)eChannelID.CHNID_DEBUG_STATUS_WORDS, CMD_CODE_GET_EEPROM_DATA_INTERNAL,	2, 0, 8, 0xFF, 0),
			new sChannel((byte)eChannelID.CHNID_CALIBRATION_DATA, CMD_CODE_SEND_EEPROM_DATA_INTERNAL,	3, 1, 3, 0xFF, 0),
			new sChannel((byte)eChannelID.CHNID_BOOTLOAD_MODE, (byte)0xEA,		5, 5, 6, 0xFF, 0)
        };
        #endregion
        #region Functions
        #region Interface Functions
        /// <summary>
        /// Feeds one received byte into a frame-assembly state machine. It returns true only when a
        /// complete frame has passed its check byte, and then sFinalRxMsg holds that frame. All
        /// state is static, so only one byte stream can be assembled at a time. Bytes from two
        /// ports must not be interleaved through this method.
        /// </summary>
        public static bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {
            try
            {
                //start byte
                switch (eEvtMng)
                {
                    case 0:
                        if (rxbyte == 0xFF)
                        {
                            eEvtMng = 1;
                            // The running sum restarts from the start byte. Every path that
                            // abandons or completes a frame clears uiCRC back to 0 before the next
                            // start byte.
                            sRxedMessage.uiCRC += rxbyte;
                        }
                        break;
                    //length
                    case (byte)RxMessageEvt.eEvtLength:

                        // bLength sizes the whole frame buffer. A length of 0 or 1 makes the
                        // writes below index past the array. The resulting exception lands in the
                        // catch, which returns false and sets the state back to 0.
                        sRxedMessage.baRxMessageData = new byte[rxbyte];
                        sRxedMessage.bLength = rxbyte;
                        // The byte after the length is stored as the receiver address and the
                        // next one as the sender address, as laid out in eFrameData.
                        eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.bRxMessageDataByteCount = 0;

                        // The start byte and the length are copied into the buffer as well, so
                        // baRxMessageData holds the raw frame from offset 0 as laid out in
                        // eFrameData.
                        sRxedMessage.baRxMessageData = new byte[sRxedMessage.bLength];
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = 0xff;
                        sRxedMessage.bRxMessageDataByteCount++;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        break;
                    //sender address
                    case (byte)RxMessageEvt.eEvtSenderAddress:
                        sRxedMessage.bSenderAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        break;
                    //receiver address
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

                        // Only a token of 0x01 is accepted. Any other value abandons the frame and
                        // returns to hunting for a start byte. The token byte is then not
                        // rescanned as a possible start byte.
                        if (rxbyte == 0x01)
                        {
                            // A frame without data bytes goes straight to the checksum.
                            eEvtMng = (sRxedMessage.bLength == PACKET_LENGTH_NODATA) ? (byte)RxMessageEvt.eEvtCRCByte : (byte)RxMessageEvt.eEvtData;
                            sRxedMessage.uiCRC += rxbyte;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                        }
                        else
                        {
                            eEvtMng = 0;
                            sRxedMessage.uiCRC = 0;
                        }
                        break;
                    case (byte)RxMessageEvt.eEvtData:
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        sRxedMessage.uiCRC += rxbyte;
                        // The data phase ends when the stored count reaches bLength - 1. That
                        // leaves the last slot of baRxMessageData for the check byte, so bLength
                        // counts every byte of the frame including the start byte and the check
                        // byte.
                        if (sRxedMessage.bRxMessageDataByteCount == sRxedMessage.bLength - 1)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                        }
                        break;
                    case (byte)RxMessageEvt.eEvtCRCByte:
                        // The check byte is the low 8 bits of a plain additive sum of every byte
                        // from the 0xFF start through the last data byte, not the CRC8 below. For
                        // example, bytes that sum to 0x1F3 must be followed by 0xF3. A mismatch
                        // drops the frame silently and waits for the next 0xFF.
                        if (rxbyte == (sRxedMessage.uiCRC & 0xFF))
                        {
                            // The copy shares baRxMessageData with the internal message because
                            // arrays are references. The check byte written next therefore also
                            // appears in the caller's array, in its last slot.
                            sFinalRxMsg = sRxedMessage;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                            eEvtMng = 0;
                            sRxedMessage.uiCRC = 0;
                            return true;
                        }
                        else
                        {
                            eEvtMng = 0;
                            sRxedMessage.uiCRC = 0;
                        }
                        break;

                }
                sFinalRxMsg = sRxedMessage;
                return false;
            }
            catch
            {
                eEvtMng = 0;
                sRxedMessage.uiCRC = 0;
                sFinalRxMsg = sRxedMessage;
                return false;
            }
        }

        /// <summary>
        /// Forces the next byte to be treated as a start-byte search, for example after a timeout
        /// leaves a partial frame behind.
        /// </summary>
        public static void ResetRxedMessageFrame()
        {
            eEvtMng = 0;
            sRxedMessage.uiCRC = 0;
        }

        /// <summary>
        /// Compute CRC
        /// </summary>
        /// <param name="data">data to be CRC-ed</param>
        /// <param name="datalength">length of data</param>
        /// <returns></returns>
        public static int CRC8(byte[] data, int datalength)
        {
            // Only the low byte is used as CRC-8 state, because it is masked to 0xFF after each
            // input byte. With datalength 0 the loop never runs and 0xFFFF is returned unmasked.
            int crc8 = 0xffff;
            for (int i = 0; i < datalength; i++)
            {
                crc8 ^= data[i] & 0xff;

                for (int j = 0; j < 8; j++)
                {
                    // Bits that move above bit 7 during the 8 shifts never reach the tested bit
                    // 0x80 or the XOR with 0x07. They are dropped by the mask after the byte, so
                    // they do not alter the result.
                    if ((crc8 & 0x80) != 0)
                    {
                        crc8 <<= 1;
                        crc8 ^= 0x07;
                    }
                    else crc8 <<= 1;
                }
                crc8 &= 0xff;
            }
            return crc8;
        }

        /// <summary>
        /// Computes CRC-16 with polynomial 0x1021 and initial value 0xFFFF, MSB first and with no
        /// final XOR, which is the CCITT-FALSE form. An empty input returns 0xFFFF.
        /// </summary>
        public static UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 crc16 = 0xffff;
            for (int i = 0; i < datalength; i++)
            {
                // The shift binds tighter than the XOR, so each data byte is XORed into the high
                // byte of the register.
                crc16 = (ushort)(crc16 ^ (data[i] & 0xff) << 8);

                for (int j = 0; j < 8; j++)
                {
                    if ((crc16 & 0x8000) != 0)
                    {
                        crc16 <<= 1;
                        crc16 ^= 0x1021;
                    }
                    else
                        crc16 <<= 1;
                }
            }
            return crc16;
        }

        #endregion

        #endregion

    }
}
#endregion
