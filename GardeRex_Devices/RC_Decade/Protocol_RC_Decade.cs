/*
 * Defines the RC decade frame format, a byte-at-a-time receive parser for it, and the command,
 * channel and status tables used to build and read frames. RxedMessageFrame takes one received
 * byte per call and moves the static state eEvtMng through start byte, length, receiver, sender,
 * status, token, data and checksum. It fills the static sRxedMessage and returns true once a
 * frame's checksum matches. Because that state is static, all instances of the class share one
 * parser, so bytes from a single stream must be fed in arrival order. createTimeOutedEmptyMessage
 * builds a reply from the last sent frame, flags it NoDataRecieved_InTimeout and enqueues it in
 * the receive queue.
 */
using System;
using System.Collections.Concurrent;
using static GardeRex_Devices.RC_Decade.Protocol_RC_Decade;

namespace GardeRex_Devices.RC_Decade
{
    public class Protocol_RC_Decade : GARDEREX_Library.Protocol
    {                
        /// <summary>
        /// Token byte values. The parser accepts a frame only when its token byte equals
        /// RESPONSE_REQUEST.
        /// </summary>
        public const Byte NO_RESPONSE_REQUEST = 0;
        public const Byte RESPONSE_REQUEST = 1;
        public const UInt16 DEV_ADDRESS_RESET_KEY = 13141;
        public const Byte GLOBAL_ADDRESS = 0xff;
        /// <summary>
        /// Length byte of a frame with no data bytes: start, length, receiver, sender, status,
        /// token and checksum. At this length the parser jumps from the token straight to the
        /// checksum.
        /// </summary>
        public const int PACKET_LENGTH_NODATA = 7;
        
        //VOUT in units of 10 mV
        public const UInt16 VOUT_MIN = 9500;//95V        
        public const UInt16 VOUT_MAX = 36500;//365V


        /// <summary>
        /// RxedMessageFrame has an out parameter with this same name, so its assignments go to the
        /// parameter and leave this field untouched.
        /// </summary>
        public RxMessage sFinalRxMsg = new RxMessage_RC_Decade();
        public override TxMessage ReturnNewTxMessage()
        {
            // Each call returns a new object, unlike the parser, which keeps reusing the one
            // static sRxedMessage.
            return new TxMessage_RC_Decade();
        }


        public override RxMessage ReturnNewRxMessage()
        {
            return new RxMessage_RC_Decade();
        }

        /// <summary>
        /// Call once per received byte, in order. Every path sets the out parameter to the shared
        /// sRxedMessage. The return value is true only for the byte that completes a frame whose
        /// checksum matches.
        /// </summary>
        public override bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {
            bool retbool = false;
            int CalCRC = 0;

            try
            {
                // eEvtMng holds an RxMessageEvt value as a byte and persists between calls, so
                // each byte is handled according to where the previous bytes left the frame.
                switch (eEvtMng)
                {
                    case (byte)RxMessageEvt.eEvtStartByte:
                        // Bytes other than 0xFF are dropped while hunting for a start. The start
                        // byte counts toward the checksum, and uiCRC is 0 here because every frame
                        // end and every reset clears it.
                        if (rxbyte == 0xFF)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtLength;
                            sRxedMessage.uiCRC += (byte)rxbyte;
                        }
                        break;

                    case (byte)RxMessageEvt.eEvtLength:
                        sRxedMessage.baRxMessageData = new byte[rxbyte];
                        // bLength is the whole frame size, from start byte through checksum byte.
                        // A value under 7 makes a later write run past the buffer, and the catch
                        // below then returns the parser to waiting for 0xFF.
                        sRxedMessage.bLength = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;
                        sRxedMessage.uiCRC += (byte)rxbyte;
                        sRxedMessage.bRxMessageDataByteCount = 0;
                        sRxedMessage.baRxMessageData = new byte[sRxedMessage.bLength];
                        // The start and length bytes go to indexes 0 and 1, so the buffer holds
                        // the frame exactly as received. Later states continue writing from index
                        // 2.
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = 0xFF;
                        sRxedMessage.bRxMessageDataByteCount++;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount += 1;
                        break;

                    // This case runs after the receiver-address case. The switch lists the cases
                    // in a different order from the bytes on the wire.
                    case (byte)RxMessageEvt.eEvtSenderAddress:
                        sRxedMessage.bSenderAddress = (byte)rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                        sRxedMessage.uiCRC += (byte)rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount += 1;
                        break;

                    case (byte)RxMessageEvt.eEvtReceiverAddress:
                        sRxedMessage.bReceiverAddress = (byte)rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtSenderAddress;
                        sRxedMessage.uiCRC += (byte)rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount += 1;

                        break;

                    case (byte)RxMessageEvt.eEvtStatus:
                        sRxedMessage.bStatus = (byte)rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtToken;
                        sRxedMessage.uiCRC += (byte)rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount += 1;
                        break;

                    case (byte)RxMessageEvt.eEvtToken:
                        // Only a token equal to RESPONSE_REQUEST (1) continues the frame. Any
                        // other value drops the frame and clears the running sum; the bytes
                        // already stored are simply overwritten by the next frame.
                        if (rxbyte == (byte)RESPONSE_REQUEST)
                        {
                            // A length of 7 leaves no room for data, so the next byte is the
                            // checksum. Any larger length moves on to data bytes, which start at
                            // index 6.
                            eEvtMng = (sRxedMessage.bLength == PACKET_LENGTH_NODATA) ? (byte)RxMessageEvt.eEvtCRCByte : (byte)RxMessageEvt.eEvtData;
                            sRxedMessage.uiCRC += (byte)rxbyte;

                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount += 1;
                        }
                        else
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0x00;
                        }
                        break;

                    case (byte)RxMessageEvt.eEvtData:
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        sRxedMessage.uiCRC += rxbyte;
                        eEvtChanelMng = rxbyte;
                        // The count reaches 7 right after the byte at index 6
                        // (PACKET_DATA_CHANNEL) is stored, which is the first data byte. Only 110,
                        // 100 and 130 are copied into bChannel_id and bChannel_code; any other
                        // value leaves the previous frame's values in place.
                        if (sRxedMessage.bRxMessageDataByteCount == (byte)eFrameData.PACKET_DATA_CHANNEL + 1)
                        {
                            if (rxbyte == 110)
                            {
                                sRxedMessage.bChannel_id = rxbyte;
                                sRxedMessage.bChannel_code = rxbyte;
                            }
                            else if (rxbyte == 100)
                            {
                                sRxedMessage.bChannel_id = rxbyte;
                                sRxedMessage.bChannel_code = rxbyte;
                            }
                            else if (rxbyte == 130)
                            {
                                sRxedMessage.bChannel_id = rxbyte;
                                sRxedMessage.bChannel_code = rxbyte;
                            }

                        }                       

                        // Example: for length 10, data goes to indexes 6, 7 and 8. After index 8
                        // the count is 9 (10 − 1), so the next byte is taken as the checksum,
                        // which lands at index 9.
                        if (sRxedMessage.bRxMessageDataByteCount == sRxedMessage.bLength - 1)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                        }
                        break;


                    case (byte)RxMessageEvt.eEvtCRCByte:
                        // The expected checksum is the low 8 bits of the sum of every byte from
                        // the start byte through the last data byte. Example: FF 07 01 02 00 01
                        // sums to 0x10A, so a checksum byte of 0x0A is accepted.
                        CalCRC = sRxedMessage.uiCRC & 0xff;
                        if (rxbyte == CalCRC) // Checksum OK
                        {
                            
                            // This hands out a reference to the static object, not a copy. The
                            // next frame's length byte replaces its buffer and later bytes
                            // overwrite its fields, so a caller that keeps the frame must copy it
                            // first.
                            sFinalRxMsg = sRxedMessage;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                            sRxedMessage.bRxMessageDataByteCount++;
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0x00;
                            return true;
                        }
                        else // Checksum error
                        {
                            // On a mismatch the frame is dropped and control falls through to
                            // return false.
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;

                        }
                        break;



                    default:
                        break;
                }
                // Reached for every byte that does not complete a valid frame, including a
                // checksum mismatch.
                sFinalRxMsg = sRxedMessage;
                retbool = false;

            }
            catch
            {
                // Any exception, such as a write past a short buffer, drops the partial frame
                // and its running sum.
                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                sRxedMessage.uiCRC = 0x00;
                sFinalRxMsg = sRxedMessage;
                retbool = false;
            }

            return retbool;
        }

        /// <summary>
        /// Shared by all instances. It is allocated once and reused for every frame the parser
        /// assembles.
        /// </summary>
        public static RxMessage sRxedMessage = new RxMessage_RC_Decade();        
        public static bool bLittleEndian = true;
        /// <summary>
        /// 0 is eEvtStartByte, so the parser starts out waiting for 0xFF.
        /// </summary>
        public static Byte eEvtMng = 0;

        public class TxMessage_RC_Decade : TxMessage
        {
            public bool bWaitReply;
            public bool bParity;
            public byte[] baTxMessage;
        }


        /// <summary>
        /// Filled by the parser: bLength is the whole-frame length from the length byte,
        /// baRxMessageData holds the raw frame bytes, bRxMessageDataByteCount is the next write
        /// index into it, and uiCRC is the running byte sum.
        /// </summary>
        public class RxMessage_RC_Decade : RxMessage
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
            public DateTime RecievedAt;
            public bool NoDataRecieved_InTimeout;
        }


        /// <summary>
        /// Parser states in the order their bytes arrive on the wire. The numeric values are stored
        /// in eEvtMng.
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
        };

        //FRAME CONSTANTS
        public const byte HEADER_LENGTH = 7;
        public const byte CRC_LENGTH = 1;
        public const byte WORD_LENGTH = 2;
        public const byte CHANNEL_CTRL_LENGTH = 2;
        public const byte CHANNEL_SU_CONTROL_LENGHT = 6;
        public const byte BOOTLOADER_CRC8_LENGTH = 1;

        public const byte WRITE = 0x80;
        public const byte READ = 0x00;


        /// <summary>
        /// Byte indexes within a frame. CreateCompleteTxMessage puts the first payload byte at
        /// PACKET_TOKEN (5), and the parser reads the channel byte at PACKET_DATA_CHANNEL (6).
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
            PACKET_DATABYTE1
        }

        //CHANNEL IDENTIFIERS
        public enum eChannelID
        {
            SET_RESISTANCE,
            CHNID_COUNT
        }

        //CMD IDENTIFIERS PER ANALOG CHANNEL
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
        }

        //CMD CODES
        public const byte CMD_CODE_SET_VOUT = 0X81;
        public const byte CMD_CODE_GET_VOUT = 0x82;
        public const byte CMD_CODE_GET_CHANNEL_VAL = 0x83;
        public const byte CMD_CODE_SEND_CHANNEL_VAL = 0x84;

        //bootloader command codes
        public const byte CMD_CODE_BLD_WRITE = 0xF0;
        public const byte CMD_CODE_BLD_REPLY = 0xF1;

        //CodeSys com module commands
        public const byte CMD_CODE_GET_STATUS_WORD = 0XE0;
        public const byte CMD_CODE_SEND_STATUS_WORD = 0XE1;
        public const byte CMD_CODE_GET_CALIBRATION_DATA = 0xE4;
        public const byte CMD_CODE_SEND_CALIBRATION_DATA = 0xE5;
        public const byte CMD_CODE_GET_EEPROM_DATA_INTERNAL = 0xE8;
        public const byte CMD_CODE_SEND_EEPROM_DATA_INTERNAL = 0xE9;
        public const byte CMD_CODE_GET_EEPROM_DATA_CUSTOMER = 0xE6;
        public const byte CMD_CODE_SEND_EEPROM_DATA_CUSTOMER = 0xE7;

        /// <summary>
        /// Channel table searched by channel code. Its single entry, code 0xA5, expects a 2-byte
        /// (sizeof(UInt16)) response, and createTimeOutedEmptyMessage sizes its reply from that
        /// value.
        /// </summary>
        public static sChannel[] saChannels = new sChannel[]
        {
            new sChannel( 0x00, 0xa5, 0, 0, sizeof(UInt16), 0xff, 2),
        };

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
                this.bChannel_id = _bChannel_id;
                this.bChannel_code = _bChannel_code;
                this.bWriteArgsLengthInBytes = _bWriteArgsLengthInBytes;
                this.bReadArgsLengthInBytes = _bReadArgsLengthInBytes;
                this.bResponseLengthInBytes = _bResponseLengthInBytes;
                this.bRW = _bRW;
                this.uiUnit = _uiUnit;
            }
        }

        public static byte eEvtDataMng = 0;
        public static byte eEvtChanelMng = 0;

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


        //GLOBAL CONTROLS
        public const byte GLOBAL_CONTROL_SET_STANDBY = 0;
        public const byte GLOBAL_CONTROL_OUT_ENABLED = 4;
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = 1;
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = (1 << 4);

        public const UInt16 VOUT_SET_UNIT_MV = 10;
        public enum eReadbackValueIdx
        {
            eResistance,
            Count
        }

        public const UInt16 CONVERT_TO_MILIVOLT = 1000;
        public const UInt16 CHN_VOUT_UNITS_EXP = 100;
        public const UInt16 CHN_VINT_UNITS_EXP = 100;
        public const UInt16 CHN_IOUT_UNITS_EXP = 100;

        /// <summary>
        /// Returns false and enqueues nothing when lastSentMessage is null. Otherwise it always
        /// enqueues one flagged message and returns true.
        /// </summary>
        public override bool createTimeOutedEmptyMessage(TxMessage lastSentMessage, ConcurrentQueue<RxMessage> RxMessageBuf)
        {
            if (lastSentMessage != null)//protection
            {
                int packetLength = 0;
                RxMessage emptyPSR;
                int calCRC = 0;
                TxMessage tx = lastSentMessage; //prevent if tx is overritten between next 10 lines
           
                emptyPSR = new RxMessage_RC_Decade();
                // As many data bytes as a reply for the sent channel holds.
                packetLength = Array.Find(saChannels, c => c.bChannel_code == tx.baTxMessage[(int)eFrameData.PACKET_DATA_CHANNEL]).bResponseLengthInBytes;


                // For channel 0xA5 (packetLength 2) the buffer is 12 bytes: a 9-byte header at
                // indexes 0–8 and fill at 9–11. A channel byte that matches no table entry makes
                // Array.Find return a default sChannel, so packetLength is 0 and the buffer is 10
                // bytes.
                emptyPSR.baRxMessageData = new Byte[packetLength + 10];
                emptyPSR.baRxMessageData[0] = 255; //START
                // The fixed 12 equals the buffer size for a 2-byte response.
                emptyPSR.baRxMessageData[1] = 8 + 4;//packet 4 bytes long
                emptyPSR.baRxMessageData[2] = 0x00;//empty
                // Byte 2 of the sent frame, the address it was sent to, goes into the sender slot,
                // so the message appears to come from the addressed device.
                emptyPSR.baRxMessageData[3] = lastSentMessage.baTxMessage[2];//sender address
                emptyPSR.baRxMessageData[4] = 0x00;//0x00
                emptyPSR.baRxMessageData[5] = 0x01;
                // Sent bytes 5–7, the token position and the two bytes after it, are copied to the
                // same indexes.
                emptyPSR.baRxMessageData[6] = lastSentMessage.baTxMessage[5];
                emptyPSR.baRxMessageData[7] = lastSentMessage.baTxMessage[6];
                emptyPSR.baRxMessageData[8] = lastSentMessage.baTxMessage[7];

                // Each pass writes both i and i + 1. For packetLength 2 this sets indexes 9, 10
                // and 11 to 0xFF, and index 11 is then overwritten by the checksum step.
                for (int i = 9; i < packetLength + 9; i++)
                {
                    emptyPSR.baRxMessageData[i] = 0xff;
                    emptyPSR.baRxMessageData[i + 1] = 0xff;
                }

                // The sum covers indexes 0 through Length − 3. Bits 8–15 of that sum are stored at
                // index 9 + packetLength.
                calCRC = 0;
                for (int i = 0; i < emptyPSR.baRxMessageData.Length - 2; i++)
                    calCRC += emptyPSR.baRxMessageData[i];

                emptyPSR.baRxMessageData[9 + packetLength] = (byte)(calCRC >> 8);

                emptyPSR.bChannel_code = lastSentMessage.baTxMessage[6];
                emptyPSR.bChannel_id = lastSentMessage.baTxMessage[6];
                // Both fields hold the response data length, not the frame length that the parser
                // would have recorded.
                emptyPSR.bLength = (byte)(packetLength);
                emptyPSR.bRxMessageDataByteCount = (byte)((packetLength));
                emptyPSR.bSenderAddress = lastSentMessage.baTxMessage[2];
                emptyPSR.RecievedAt = DateTime.Now;
                // Lets consumers of the queue tell this message apart from a parsed reply.
                emptyPSR.NoDataRecieved_InTimeout = true;


                RxMessageBuf.Enqueue(emptyPSR);
                return true;

            }
            return false;
        }



    }
}
