/*
 * Decodes serial frames one byte at a time and checks them with a 16-bit CRC. RxedMessageFrame is
 * a state machine whose state lives in the static eEvtMng and sRxedMessage, so the bytes of one
 * stream must pass through it in order and only one stream can be decoded at a time. A frame is a
 * command code found in saCmds, a length in words, that many words of payload starting with a
 * status word and an address byte, and a CRC sent high byte first. CRC16 runs over code, length
 * and payload, with byte pairs swapped first when bLittleEndian is set.
 */
using System.Net.Mime;

namespace JalraRen.TCP3500_1048S101G
{
    public static class Protocol_TCP3500_1048S101G
    {
        #region Constants

        public const byte HEADER_LENGTH = 2;
        public const byte CRC_LENGTH = 2;
        public const byte WORD_LENGTH = 2;
        
        
        /// <summary>
        /// WRITE sets the top bit of the address byte; the decoder masks that bit off with 0x7F
        /// when it stores bReceiverAddress.
        /// </summary>
        public const byte WRITE = 0x80; 
        public const byte READ = 0x00;
        
        public const int PACKET_LENGTH_NODATA = 7;
        #endregion

        /// <summary>
        /// When true, each adjacent byte pair of the checked buffer is swapped before CRC16 is
        /// applied.
        /// </summary>
        public static bool bLittleEndian = true;

        public enum eFrameData : int
        {
            PACKET_STATUS1 = 0,
            PACKET_STATUS2 = 1,
            PACKET_RECEIVER_ADDRESS_AND_RW = 2,
            PACKET_CHANNEL = 3,
            PACKET_DATABYTE1 = 4
        };
        public enum eBldFrameData : int
        {
            BLD_PACKET_STATUS1 = 0,
            BLD_PACKET_STATUS2 = 1,
            BLD_PACKET_RECEIVER_ADDRESS_AND_RW = 2,
            BLD_ZEROS = 3,
            BLD_LAST_PACKET_BYTE1 = 4,
            BLD_LAST_PACKET_BYTE2 = 5,
            BLD_INFO_BYTE1 = 6,
            BLD_INFO_BYTE2 = 7
        };


        #region Serial Port RX messages

        

        public struct TxMessage
        {
            public bool bWaitReply;             //Wait for a RX message reply? (True = yes)           
            public byte[] baTxMessage;
        }

        public struct RxMessage
        {
            public byte bCmd_id;                //Command ID
            public byte bCmd_code;              //Command Code (Protocol Defined) 
            public byte bLength;                //Number of data words
            public byte bReceiverAddress;       //Receiver Address
            public byte[] baRxMessageData;      //Received Data (Excluding Cmd_code and Length)
            /// <summary>
            /// Bytes stored in baRxMessageData so far, also the next write index; set to 0 when a
            /// command code is recognised.
            /// </summary>
            public byte bRxMessageDataByteCount;
            public ushort uiCRC;                //Received CRC
        }

        private static byte _receiverAddress = 0x00;
        public static byte ReceiverAddress
        {
            get { return _receiverAddress; }
            set { _receiverAddress = value; }
        }

        private static byte _senderAddress = 0x00;
        public static byte SenderAddress
        {
            get { return _senderAddress; }
            set { _senderAddress = value; }
        }

        private static RxMessage sRxedMessage;

        private static byte[] RxMessageBuffer = new byte[255];

        private enum RxMessageEvt : int
        {
            eEvtCommandByte = 0,
            eEvtLength = 1,
            eEvtReceiverAddress = 2,
            eEvtChannelNumber = 3,
            eEvtStatus = 4,
            eEvtData = 5,
            eEvtCRCByte1 = 6,
            eEvtCRCByte2 = 7
        }

        public static byte eEvtMng = 0;

        /// <summary>
        /// Returns true only on the byte that completes a frame whose CRC matches, handing that
        /// frame out in sFinalRxMsg; every other byte returns false with the partial frame. States
        /// run command, length, two status bytes, address, data until bLength * 2 bytes are stored,
        /// CRC high, CRC low. Any exception, such as a length below 2 leaving no room for status
        /// and address, resets to the command state.
        /// </summary>
        public static bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {
            try
            {
                switch (eEvtMng)
                {
                    case (int)RxMessageEvt.eEvtCommandByte:
                        // A byte matching no code is dropped and the state stays here, so the
                        // decoder resynchronises on the next valid code; the loop does not stop at
                        // a match, so the last matching entry among the first 15 sets bCmd_id.
                        for (int i = 0; i < 15; i++)
                        {
                            if (rxbyte == SerialCom_TCP3500_1048S101G.saCmds[i].bCmd_code)
                            {
                                sRxedMessage.bRxMessageDataByteCount = 0;
                                sRxedMessage.bCmd_id = SerialCom_TCP3500_1048S101G.saCmds[i].bCmd_id;
                                sRxedMessage.bCmd_code = rxbyte;
                                eEvtMng = 1;
                            }                         
                        }
                        break;
                        
                        
                    case (int)RxMessageEvt.eEvtLength:                        
                        // A byte counter cannot reach a length of 128 words or more.
                        if (rxbyte * WORD_LENGTH > byte.MaxValue)
                        {
                            eEvtMng = (int)RxMessageEvt.eEvtCommandByte;
                            break;
                        }
                        // A new array per frame, so the data of a frame already handed out is not
                        // overwritten by later bytes. It holds status, address and data together,
                        // e.g. a length of 3 gives 6 bytes: 2 status, 1 address, 3 data.
                        sRxedMessage.baRxMessageData = new byte[rxbyte * 2];
                        sRxedMessage.bLength = rxbyte;                       
                        // eEvtCommandByte + 4 is eEvtStatus, so the status word follows the length
                        // directly.
                        eEvtMng = (int)RxMessageEvt.eEvtCommandByte + 4;
                        break;

                    case (int)RxMessageEvt.eEvtStatus:
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        
                        if (sRxedMessage.bRxMessageDataByteCount == 2)//Transition from status word to receiver address
                        {
                            eEvtMng = (int)RxMessageEvt.eEvtReceiverAddress;
                        }
                        
                        break;

                    case (int)RxMessageEvt.eEvtReceiverAddress:
                        // The low seven bits are the address; the raw byte, top bit included, is
                        // also kept in the data array.
                        sRxedMessage.bReceiverAddress = (byte)(0x7F & rxbyte);
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        eEvtMng = (int)RxMessageEvt.eEvtData;
                        break;

                    case (int)RxMessageEvt.eEvtData:
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        // The count includes the status and address bytes, so for a length of 3
                        // this state takes the 4th to 6th bytes.
                        if (sRxedMessage.bRxMessageDataByteCount == sRxedMessage.bLength * 2)
                        {
                            eEvtMng = (int)RxMessageEvt.eEvtCRCByte1;
                        }
                        break;


                    case (int)RxMessageEvt.eEvtCRCByte1:
                        sRxedMessage.uiCRC = (ushort)((ushort)rxbyte << 8);
                        eEvtMng = (int)RxMessageEvt.eEvtCRCByte2;
                        break;

                    case (int)RxMessageEvt.eEvtCRCByte2:
                        
                        // Compare calculated CRC with CRC extracted from message
                        byte[] RxMessageBuffer, temp;
                        // The checked buffer is code, length, then the 2 * bLength stored bytes,
                        // e.g. 8 bytes for a length of 3.
                        RxMessageBuffer = new byte[((sRxedMessage.bLength * 2) + 2)];
                        temp = new byte[((sRxedMessage.bLength * 2) + 2)];

                        RxMessageBuffer[0] = sRxedMessage.bCmd_code;
                        RxMessageBuffer[1] = sRxedMessage.bLength;
                        
                       
                        
                        for (int i = 0; i < sRxedMessage.bLength * 2; i++)
                        {
                            RxMessageBuffer[i + 2] = sRxedMessage.baRxMessageData[i];
                        }
                        
                        // Keeps the high byte from the previous state and adds the low byte, e.g.
                        // 0x12 then 0x34 give 0x1234.
                        sRxedMessage.uiCRC = (ushort)(sRxedMessage.uiCRC & 0xFF00);
                        sRxedMessage.uiCRC = (ushort)(sRxedMessage.uiCRC + rxbyte);

                        

                        
                        // The state resets before the check, so a CRC mismatch also restarts at
                        // the command byte.
                        eEvtMng = (int)RxMessageEvt.eEvtCommandByte;

                        if (bLittleEndian == true)
                        {
                            // Swaps each pair, e.g. [code, length, S1, S2] becomes [length, code,
                            // S2, S1]; the buffer length is always even.
                            for (int i = 0; i < RxMessageBuffer.Length / 2; i++)
                            {
                                temp[2 * i] = RxMessageBuffer[(i * 2) + 1];
                                temp[(2 * i) + 1] = RxMessageBuffer[(i * 2)];
                            }
                            if (sRxedMessage.uiCRC == CRC16(temp, (ushort)temp.Length))
                            {
                                sFinalRxMsg = sRxedMessage;
                                return true;
                            }
                        }
                        else
                        {
                            if (sRxedMessage.uiCRC == CRC16(RxMessageBuffer, (ushort)RxMessageBuffer.Length))
                            {
                                sFinalRxMsg = sRxedMessage;
                                return true;
                            }
                        }

                        break;
                }
                sFinalRxMsg = sRxedMessage;
                return false;
            }
            catch
            {
                eEvtMng = (int)RxMessageEvt.eEvtCommandByte;
                sFinalRxMsg = sRxedMessage;
                return false;
            }
        }

        /// <summary>
        /// Drops any partial frame by returning to the command state; the next recognised code
        /// resets the byte count.
        /// </summary>
        public static void ResetRxedMessageFrame()
        {
            eEvtMng = (int)RxMessageEvt.eEvtCommandByte;
        }

        /// <summary>
        /// MSB-first CRC with start value 0xFFFF, polynomial 0x1021 and no final XOR, the
        /// CRC-16/CCITT-FALSE parameters; the ASCII bytes of "123456789" give 0x29B1. Only the
        /// first datalength bytes are read.
        /// </summary>
        public static ushort CRC16(byte[] data, int datalength)
        {
            ushort crc = 0xFFFF;
            for (int byteCtr = 0; byteCtr < datalength; ++byteCtr)
            {
                // Shift binds tighter than XOR, so each byte is XORed into the high half of crc.
                crc = (ushort)(crc ^ (ushort)(data[byteCtr] & (0xff)) << 8);
                for (byte bit = 0; bit < 8; ++bit)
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
                } //FOR
            }

            return crc;
        }

        #endregion


    

    }
}
