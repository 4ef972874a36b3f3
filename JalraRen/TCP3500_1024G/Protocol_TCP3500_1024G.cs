/*
 * Defines a byte-level serial frame protocol: command codes, control bits, frame offsets, a
 * per-channel table of argument and response sizes, a one-byte-at-a-time frame receiver, and
 * CRC8/CRC16 routines. Incoming bytes go one per call to RxedMessageFrame, which keeps its
 * progress in the static fields eEvtMng and sRxedMessage. Only one receive stream can therefore be
 * parsed at a time, and bytes must arrive in wire order. The receiver returns true once a frame's
 * trailing byte equals the low byte of the running sum of all earlier bytes. saChannels is laid
 * out in eChannelID order, and CRC8 and CRC16 stand apart from the receiver, which does not call
 * them.
 */
using System;
using System.Linq;

namespace JalraRen.TCP3500_1024G
{
    public static class Protocol_TCP3500_1024G
    {
        #region Constants Declaration

        /// <summary>
        /// Six header bytes (start, length, receiver, sender, status, token) match eFrameData
        /// offsets 0 through 5, so payload begins at offset 6.
        /// </summary>
        public const byte HEADER_LENGTH = 6;
        public const byte CRC_LENGTH = 1;
        public const byte WORD_LENGTH = 2;
        public const byte CHANNEL_CTRL_LENGTH = 2;
        public const byte BOOTLOADER_CRC8_LENGTH = 1;

        /// <summary>
        /// WRITE and READ differ only in bit 7.
        /// </summary>
        public const byte WRITE = 0x80;
        public const byte READ = 0x00;
        public const byte NO_RESPONSE_REQUEST = 0;
        public const byte RESPONSE_REQUEST = 1;

        public const ushort DEV_ADDRESS_RESET_KEY = 0x3355;
        public const byte GLOBAL_ADDRESS = (byte)255; //0xFF

        /// <summary>
        /// A frame with no payload is the 6 header bytes plus 1 check byte. A length byte of 7
        /// therefore sends RxedMessageFrame from the token straight to the check state.
        /// </summary>
        public const int PACKET_LENGTH_NODATA = 7;
        public const ushort VOUT_MIN = 9500;
        public const ushort VOUT_MAX = 36500;
        public const ushort VOUT_SET_UNIT_MV = 10;
        public const ushort CONVERT_TO_MILIVOLT = 1000; //conversion from volt to millivolts

        #region Device Command Codes Assignment

        /// <summary>
        /// Get/send pairs sit on adjacent codes, e.g. 0xE0/0xE1 and 0xE6/0xE7. The 0x81 to 0x84
        /// codes also fill the first four rows of saChannels.
        /// </summary>
        public const byte CMD_CODE_SET_VOUT = 0X81;
        public const byte CMD_CODE_GET_VOUT = 0X82;
        public const byte CMD_CODE_GET_CHANNEL_VAL = 0X83;
        public const byte CMD_CODE_SEND_CHANNEL_VAL = 0X84;
        public const byte CMD_CODE_BLD_WRITE = 0XF0;
        public const byte CMD_CODE_BLD_REPLY = 0XF1;
        public const byte CMD_CODE_GET_STATUS_WORD = 0XE0;
        public const byte CMD_CODE_SEND_STATUS_WORD = 0XE1;
        public const byte CMD_CODE_GET_CALIBRATION_DATA = 0XE4;
        public const byte CMD_CODE_SEND_CALIBRATION_DATA = 0XE5;
        public const byte CMD_CODE_GET_EEPROM_DATA_INTERNAL = 0XE8;
        public const byte CMD_CODE_SEND_EEPROM_DATA_INTERNAL = 0XE9;
        public const byte CMD_CODE_GET_EEPROM_DATA_CUSTOMER = 0XE6;
        public const byte CMD_CODE_SEND_EEPROM_DATA_CUSTOMER = 0XE7;
        #endregion

        #region Global Control Word

        /// <summary>
        /// Standby is zero and the others are distinct single bits (0x01, 0x04, 0x10), so they can
        /// be OR-ed together, e.g. enable plus clear errors gives 0x05.
        /// </summary>
        public const byte GLOBAL_CONTROL_SET_STANDBY = 0x00;
        public const byte GLOBAL_CONTROL_OUT_ENABLED = 0x04;
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = 0x01;
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = 0x10;
        #endregion
        
        /// <summary>
        /// These values go into sChannel.uiUnit for the voltage rows of saChannels; the other rows
        /// there use 1 or 0.
        /// </summary>
        public const ushort CHN_VOUT_UNITS_EXP = 100;
        public const ushort CHN_VINT_UNITS_EXP = 100;
        public const ushort CHN_IOUT_UNITS_EXP = 100;
        #endregion
        private static byte[] RxMessageBuffer = new byte[byte.MaxValue];

        public static bool bLittleEndian = true; //true= little, false=big

        /// <summary>
        /// Specify or request the address of the device and to be used when reading
        /// </summary>        
        public static byte ReceiverAddress
        {
            get { return _receiverAddress; }
            set { _receiverAddress = value; }
        }

        /// <summary>
        /// Specify of request the address of the host/adapter and to be used when writing
        /// </summary>
        public static byte SenderAddress
        {
            get { return _senderAddress; }
            set { _senderAddress = value; }
        }

        // Initializes the value of Receiver and Sender Addreses
        private static byte _receiverAddress = 0;
        /// <summary>
        /// Both addresses are plain static fields, so a change made by one caller is seen by every
        /// other caller in the process.
        /// </summary>
        private static byte _senderAddress = 0x80; //0x80 (128)

        // Initialize Receive Event
        public static byte eEvtMng = (byte)RxMessageEvt.eEvtStartByte;

        #region Channel ID & Corresponding Command Code Addition

        /// <summary>
        /// Row order follows eChannelID exactly (27 rows for CHNID_COUNT of 27), so
        /// saChannels[(int)id] is the row for id. Inserting, removing or reordering a row without
        /// the same change to the enum breaks that lookup. Columns follow the sChannel constructor
        /// argument order, and bRW is 0xFF in every row.
        /// </summary>
        public static sChannel[] saChannels = new sChannel[]{
            /*channel ID;    Command code; write args len; read args len; response len; RW; unit exponent */
            /*ACK**/new sChannel(Convert.ToByte(eChannelID.CHNID_VOUT), CMD_CODE_SET_VOUT, 0, 0, 2, 0xFF, CHN_VOUT_UNITS_EXP),  /* not used - code stub for standard response*/
            /*ACK**/new sChannel(Convert.ToByte(eChannelID.CHNID_IOUT), CMD_CODE_GET_VOUT, 0, 0, 2, 0xFF, CHN_VOUT_UNITS_EXP),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_POUT), CMD_CODE_GET_CHANNEL_VAL, 0, 0, 2, 0xFF, 1),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_VOUTSET), CMD_CODE_SEND_CHANNEL_VAL, 4, 0, 2, 0xFF, 1),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_VIN_L1), 0x85, 0, 0, 2, 0xFF, 1),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_VIN_L2), 0x86, 0, 0, 2, 0xFF, 1),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_VIN_L3), 0x87, 0, 0, 2, 0xFF, 1),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_FREQ_L1), 0x88, 0, 0, 2, 0xFF, 1),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_FREQ_L2), 0x89, 0, 0, 2, 0xFF, 1),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_FREQ_L3), 0x8A, 0, 0, 2, 0xFF, 1),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_VINT), 0x8B, 0, 0, 2, 0xFF, CHN_VINT_UNITS_EXP),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_ERROR_INDICATOR1), 0x90, 0, 0, 2, 0xFF, 0),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_ERROR_INDICATOR2), 0x91, 0, 0, 2, 0xFF, 0),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_WARNING_INDICATOR), 0x92, 0, 0, 2, 0xFF, 0),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT), 0x93, 2, 0, 2, 0xFF, 0),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_PSU_ADDRESS_RESET), 0x94, 2, 0, 0, 0xFF, 0),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_FW_REV), 0x95, 0, 0, 6, 0xFF, 0),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_PSU_CONTROL), 0x96, 2, 0, 2, 0xFF, 0),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_PSU_CONTROL1), 0x97, 2, 0, 0, 0xFF, 0),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_PSU_STATUS), 0x98, 0, 0, 2, 0xFF, 0),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_TEMPSENSOR0_AMBIENT), 0xA0, 0, 0, 2, 0xFF, 1),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_TEMPSENSOR2_SEC), 0xA2, 0, 0, 2, 0xFF, 1),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_RW_EEPROM_CUSTOM), 0xE6, 2, 3, 0, 0xFF, 0),  
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_RW_EEPROM_STATIC), 0xE7, 2, 0, 0, 0xFF, 0),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_DEBUG_STATUS_WORDS), 0xE8, 2, 0, 8, 0xFF, 0),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_CALIBRATION_DATA), 0xE9, 3, 1, 3, 0xFF, 0),
            /*VAL**/new sChannel(Convert.ToByte(eChannelID.CHNID_BOOTLOAD_MODE), 0xEA, 5, 5, 6, 0xFF, 0)
        };
        #endregion

        /// <summary>
        /// One row of saChannels: the channel's eChannelID value, its command byte, write and read
        /// argument byte counts, response byte count, an RW byte and a unit exponent.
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

            /// <summary>
            /// Constructor For the Channel ID, Bootloader Command and Command Code
            /// </summary>
            /// <param name="_bChannel_id"></param>
            /// <param name="_bChannel_code"></param>
            public sChannel(byte _bChannel_id, byte _bChannel_code, byte _bWriteArgsLengthInBytes, byte _bReadArgsLengthInBytes, byte _bResponseLengthInBytes, byte _bRW, ushort _uiUnit)
            {
                this.bChannel_id = _bChannel_id;
                this.bChannel_code = _bChannel_code;
                this.bWriteArgsLengthInBytes = _bWriteArgsLengthInBytes;
                this.bReadArgsLengthInBytes = _bReadArgsLengthInBytes;
                this.bResponseLengthInBytes = _bResponseLengthInBytes;
                this.bRW = _bRW;
                this.uiUnit = _uiUnit;
            }
        };

        /// <summary>
        /// Working state and result of RxedMessageFrame. baRxMessageData holds the whole frame from
        /// the start byte on, so header fields sit at eFrameData offsets, and
        /// bRxMessageDataByteCount is the next free offset. uiCRC is a running byte sum, not a CRC.
        /// RxedMessageFrame does not fill bChannel_id or bChannel_code.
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
            public ushort uiCRC;
        }

        //Rx Message Event
        enum RxMessageEvt
        {
            /// <summary>
            /// The switch flows Length, ReceiverAddress, SenderAddress, Status, Token, then Data or
            /// CRCByte, which is the order the bytes come in on the wire even though the case
            /// blocks are written in a different order.
            /// </summary>
            eEvtStartByte,
            eEvtLength,
            eEvtReceiverAddress,
            eEvtSenderAddress,
            eEvtStatus,
            eEvtToken,
            eEvtData,
            eEvtCRCByte
        }

        /// <summary>
        /// Object that contains the recerived byte from serial bus
        /// </summary>
        private static RxMessage sRxedMessage;
        
        /// <summary>
        /// Method for getting the bytes from serial bus as a frame
        /// </summary>
        /// <param name="rxbyte"></param>
        /// <param name="sFinalRxMsg"></param>
        /// <returns></returns>
        public static bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {
            // Each call consumes one byte and may advance eEvtMng. Only a call that takes a
            // matching check byte returns true. Every other path returns false but still fills
            // sFinalRxMsg with the partial state, so its contents mean nothing on false.
            try
            {
                //switch on the Receive Event
                switch (eEvtMng)
                {
                    //waiting for the start byte
                    case (byte)RxMessageEvt.eEvtStartByte:
                        {
                            // Non-0xFF bytes are dropped here, so the receiver resynchronises on
                            // the next 0xFF after noise or a dropped frame.
                            if (rxbyte == Protocol_TCP3500_1024G.GLOBAL_ADDRESS)
                            {
                                //Change to EvtLength
                                eEvtMng = (byte)RxMessageEvt.eEvtLength;
                                // The start byte is included in the sum. uiCRC is a ushort that
                                // wraps at 65536, but only its low byte is compared, so the wrap
                                // has no effect on the check.
                                sRxedMessage.uiCRC += rxbyte;
                            }
                        }
                        break;

                    case ((byte)RxMessageEvt.eEvtLength):
                        {
                            // The length byte counts every frame byte, start and check included,
                            // so an array of that size holds the complete frame. It is allocated
                            // again just below, and only that second array is kept.
                            sRxedMessage.baRxMessageData = new byte[rxbyte]; // initialize size of byte array from the value of length
                            sRxedMessage.bLength = rxbyte;
                            // Change to Receiver Address
                            eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;
                            sRxedMessage.uiCRC += rxbyte;

                            //Initialize variables and assign data to baRxMessageData
                            sRxedMessage.bRxMessageDataByteCount = 0;
                            sRxedMessage.baRxMessageData = new byte[sRxedMessage.bLength];
                            // Offsets 0 and 1 get the start and length bytes so later offsets line
                            // up with eFrameData. A length byte of 0 or 1 makes one of these
                            // writes throw, and the catch resets the receiver.
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = GLOBAL_ADDRESS;  // 0xFF (255)
                            sRxedMessage.bRxMessageDataByteCount++;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                        }
                        break;
                    //waiting for the sender address
                    case ((byte)RxMessageEvt.eEvtSenderAddress):
                        {
                            // store the rxBytes and put into the rxed object
                            sRxedMessage.bSenderAddress = rxbyte;
                            // Change to status
                            eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                            // The sender byte lands at offset 3, right after the receiver byte at
                            // offset 2.
                            sRxedMessage.uiCRC += rxbyte;

                            //assign data to baRxMessageData
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                        }
                        break;

                    // The receiver address is the byte right after the length byte.
                    case ((byte)RxMessageEvt.eEvtReceiverAddress):
                        {
                            //Store the rxBytes and put into the rxed object
                            sRxedMessage.bReceiverAddress = rxbyte;
                            // Change to Sender Address
                            eEvtMng = (byte)RxMessageEvt.eEvtSenderAddress;
                            sRxedMessage.uiCRC += rxbyte;

                            //assign data to baRxMessageData
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                        }
                        break;

                    //waiting for the status
                    case ((byte)RxMessageEvt.eEvtStatus):
                        {
                            // store the rxBytes and put into the rxed object
                            sRxedMessage.bStatus = rxbyte;
                            // Change to token
                            eEvtMng = (byte)RxMessageEvt.eEvtToken;
                            // The status byte is stored at offset 4.
                            sRxedMessage.uiCRC += rxbyte;

                            //assign data to baRxMessageData
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;

                        }
                        break;
                    //waiting for the token (response)
                    case ((byte)RxMessageEvt.eEvtToken):
                        {
                            //check if the response request bit is on
                            if (rxbyte == 0x01)
                            {
                                // Change to data, or to CRC checking when the frame has no data
                                eEvtMng = (sRxedMessage.bLength == PACKET_LENGTH_NODATA) ? (byte)RxMessageEvt.eEvtCRCByte : (byte)RxMessageEvt.eEvtData;
                                // Only a token of exactly 0x01 is kept, at offset 5. Any length
                                // below 7 ends in a write past the array, either in a header state
                                // or in the data state, and the catch turns that into a reset.
                                sRxedMessage.uiCRC += rxbyte;

                                //assign data to baRxMessageData
                                sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                                sRxedMessage.bRxMessageDataByteCount++;
                            }
                            else
                            {
                                // Any other token drops the frame without storing it, and the next
                                // byte is tested as a start byte.
                                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                                sRxedMessage.uiCRC = 0;
                            }
                        }
                        break;
                    //waiting for data
                    case ((byte)RxMessageEvt.eEvtData):
                        {
                            //assign data to baRxMessageData
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;

                            sRxedMessage.uiCRC += rxbyte;
                            // Data stops when the count reaches bLength - 1, leaving the last slot
                            // for the check byte. For length 9, the header fills offsets 0 to 5
                            // and data fills 6 and 7. The count is then 8, which equals 9 - 1, so
                            // the next byte is taken as the check byte.
                            if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength - 1))
                            {
                                //change Event to CRC checking
                                eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                            }
                        }
                        break;

                    case ((byte)RxMessageEvt.eEvtCRCByte):
                        {
                            // if success
                            if (rxbyte == (sRxedMessage.uiCRC & 0xFF))
                            {
                                // Example for the no-data frame FF 07 00 80 00 01: the sum is
                                // 255+7+0+128+0+1 = 391 = 0x187, so the check byte must be 0x87.
                                // The struct is copied before the check byte is stored, so the
                                // returned count excludes it. The array is a shared reference,
                                // though, so the returned array still receives the check byte in
                                // its last slot.
                                sFinalRxMsg = sRxedMessage;

                                //assign data to baRxMessageData
                                sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                                sRxedMessage.bRxMessageDataByteCount++;

                                // Clearing the sum here is what makes the next frame start from
                                // zero; the start state only adds to the sum and never clears it.
                                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                                sRxedMessage.uiCRC = 0;
                                return true;
                            }
                            //fail
                            else
                            {
                                // A mismatch discards the whole frame. Its bytes stay in the array
                                // until the next length byte replaces the array.
                                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                                sRxedMessage.uiCRC = 0;
                            }
                        }
                        break;
                }

                sFinalRxMsg = sRxedMessage;
                return false;
            }
            catch
            {
                // Any exception, such as an index past the buffer for a bad length byte, drops
                // back to waiting for a start byte and clears the running sum.
                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                sRxedMessage.uiCRC = 0;
                sFinalRxMsg = sRxedMessage;
                return false;
            }
         }
               
        /// <summary>
        /// The receiver state is static, so this affects every caller of RxedMessageFrame.
        /// </summary>
        public static void ResetRxedMessageFrame()
        {
            // This resets the state and the running sum. The buffered data is left as it is.
            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
            sRxedMessage.uiCRC = 0;
        }

        /// <summary>
        /// Pairs an outgoing frame's bytes with a flag telling whether a reply should be awaited.
        /// </summary>
        public struct TxMessage
        {
            public bool bWaitReply;
            public byte[] baTxMessage;
        }

        #region Bootloader Control Definitions

        /// <summary>
        /// Offsets for bootloader frames. The first eight match eFrameData, followed by two status
        /// bytes at 8 and 9 and two last-packet bytes at 10 and 11.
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

        #region Enumerated data structures

        /// <summary>
        /// Members run from 0 to 16, making CALIBID_COUNT 17. CALIBID_WRITE_TO_EEPROM is set
        /// explicitly to 0xFF, so its value does not shift when members are added.
        /// </summary>
        public enum eCalibConstID
        {
            CALIBID_GAIN_L1,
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

        /* ENUM for PSU Channel, alignment to SCPI channels must be met */
        public enum eChannelID
        {
            CHNID_VOUT, //0
            CHNID_IOUT, //1
            CHNID_POUT,  //2
            CHNID_VOUTSET,  //3
            CHNID_VIN_L1,
            CHNID_VIN_L2,
            CHNID_VIN_L3,
            CHNID_FREQ_L1,
            CHNID_FREQ_L2,
            CHNID_FREQ_L3,
            CHNID_VINT,
            CHNID_ERROR_INDICATOR1,
            CHNID_ERROR_INDICATOR2, //12
            CHNID_WARNING_INDICATOR,
            CHNID_PSU_ADDRESS_ASSIGNMENT, //14
            CHNID_PSU_ADDRESS_RESET, //15
            CHNID_FW_REV, //16
            CHNID_PSU_CONTROL, //17
            CHNID_PSU_CONTROL1, //18
            CHNID_PSU_STATUS, //19
            CHNID_TEMPSENSOR0_AMBIENT, //20
            CHNID_TEMPSENSOR2_SEC, //21
            CHNID_RW_EEPROM_CUSTOM, //22
            CHNID_RW_EEPROM_STATIC, //23
            CHNID_DEBUG_STATUS_WORDS, //24
            CHNID_CALIBRATION_DATA, //25
            CHNID_BOOTLOAD_MODE, //26
            CHNID_COUNT  //27
        };

        /// <summary>
        /// Channel names used by Device_TCP3500_1024G; each is the eChannelID of that channel, so
        /// it is also its row in saChannels.
        /// </summary>
        public enum eChannelIdentifiers
        {
            /// <summary>
            /// CHNID_PSU_ADDRESS_RESET and CHNID_PSU_CONTROL1 have no name here, so those two rows
            /// are reached only through eChannelID.
            /// </summary>
            en_out_voltage = eChannelID.CHNID_VOUT,
            en_out_current = eChannelID.CHNID_IOUT,
            en_pout = eChannelID.CHNID_POUT,
            en_out_voltage_setpoint = eChannelID.CHNID_VOUTSET,
            en_vin_l1 = eChannelID.CHNID_VIN_L1,
            en_vin_l2 = eChannelID.CHNID_VIN_L2,
            en_vin_l3 = eChannelID.CHNID_VIN_L3,
            en_freq_l1_l2 = eChannelID.CHNID_FREQ_L1,
            en_freq_l2_l3 = eChannelID.CHNID_FREQ_L2,
            en_freq_l3_l1 = eChannelID.CHNID_FREQ_L3,
            en_vint = eChannelID.CHNID_VINT,
            en_error_indicator_1 = eChannelID.CHNID_ERROR_INDICATOR1,
            en_error_indicator_2 = eChannelID.CHNID_ERROR_INDICATOR2,
            en_warning_indicator = eChannelID.CHNID_WARNING_INDICATOR,
            en_set_address = eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT,
            en_firmware_version = eChannelID.CHNID_FW_REV,
            en_control = eChannelID.CHNID_PSU_CONTROL,
            en_status = eChannelID.CHNID_PSU_STATUS,
            en_TAmb = eChannelID.CHNID_TEMPSENSOR0_AMBIENT,
            en_T_sec = eChannelID.CHNID_TEMPSENSOR2_SEC,
            en_read_eeprom = eChannelID.CHNID_RW_EEPROM_CUSTOM,
            en_write_eeprom = eChannelID.CHNID_RW_EEPROM_STATIC,
            en_debug_status = eChannelID.CHNID_DEBUG_STATUS_WORDS,
            en_read_calibration_data = eChannelID.CHNID_CALIBRATION_DATA,
            en_firmware_download = eChannelID.CHNID_BOOTLOAD_MODE
        }

        /// <summary>
        /// These are the same offsets the receiver writes into baRxMessageData, e.g. PACKET_TOKEN
        /// is 5 and PACKET_DATA_CHANNEL, the first payload byte, is 6.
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

        public enum ePSControlWord
        {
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

        public enum ePSStatusWord
        {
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
        /// Sequential indexes 0 to 14, with CMDID_TOTAL_CMD_COUNT equal to 15. They are not the
        /// wire bytes, which are the CMD_CODE constants, and the bootloader reply has two entries
        /// here while CMD_CODE_BLD_REPLY is a single code.
        /// </summary>
        public enum eCmdID
        {
            CMDID_SET_VOUT,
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
        #endregion

        #region CRC Calculation

        /// <summary>
        /// Calculate a one byte CRC8
        /// </summary>
        /// <param name="data"></param>
        /// <param name="datalength"></param>
        /// <returns></returns>
        public static int CRC8(byte[] data, int datalength)
        {

            // Starting at 0xFFFF behaves like starting at 0xFF: only bit 7 is tested, bits above
            // bit 7 never shift back down, and the mask after each byte clears them. With
            // datalength 0 the loop never runs and 0xFFFF is returned, not a byte value. A
            // datalength beyond data.Length throws, and a shorter one covers only a prefix.
            int crc = 0xFFFF;
            for (int i = 0; i < datalength; i++)
            {
                crc ^= (data[i] & 0xFF);
                for (int j = 0; j < 8; j++)
                {
                    // Polynomial 0x07 is applied most significant bit first, with no final XOR.
                    if ((crc & 0x80) != 0)
                    {
                        crc = crc << 1;
                        crc ^= 0x07;
                    }
                    else
                    {
                        crc = crc << 1;

                    }
                }
                crc &= 0xFF;
            }
            return crc;
        }

        /// <summary>
        /// Return a two bytes CRC16 TP3500-1024G Communication Protocol
        /// </summary>
        /// <param name="data"></param>
        /// <param name="datalength"></param>
        /// <returns></returns>
        public static ushort CRC16(byte[] data, int datalength)
        {
            // Polynomial 0x1021, start value 0xFFFF, high bit first, with no reflection and no
            // final XOR; this is the parameter set known as CRC-16/CCITT-FALSE. Empty input
            // returns 0xFFFF.
            ushort crc = (ushort)(0xFFFF);
            for (int i = 0; i < datalength; i++)
            {
                // Each byte enters the high half, so bit 15 is the one tested. The compound shift
                // on a ushort drops the bit that leaves the top.
                crc ^= (ushort)((data[i] & 0xFF) << 8);

                for (int j = 0; j < 8; j++)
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
        #endregion
    }
}
