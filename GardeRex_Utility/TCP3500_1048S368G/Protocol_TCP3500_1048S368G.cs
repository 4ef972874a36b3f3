/*
 * Decodes reply frames from a serial byte stream one byte at a time and checks them with a CRC-16.
 * RxedMessageFrame is a state machine. Its current state sits in the static eEvtMng and the frame
 * being built sits in the static sRxedMessage, so bytes from a single stream must be fed in
 * arrival order, and ResetRxedMessageFrame discards a partly received frame. The first byte is
 * matched against the SerialCom_TCP3500_1048S368G.saCmds table. CRC16 is then run over the rebuilt
 * frame, with each byte pair swapped first when bLittleEndian is set.
 */
namespace JalraRen.TCP3500_1048S368G
{
    public static class Protocol_TCP3500_1048S368G
    {
        public struct TxMessage
        {
            public bool bWaitReply;
            public byte[] baTxMessage;
        }

        /// <summary>
        /// Decoded reply. baRxMessageData holds everything after the length byte: the two status
        /// bytes, the raw receiver-address byte and the data. bReceiverAddress is that same address
        /// byte with its top bit cleared.
        /// </summary>
        public struct RxMessage
        {
            public byte bCmd_id;
            public byte bCmd_code;
            public byte bLength;
            public byte bReceiverAddress;
            public byte[] baRxMessageData;          //Array containing Length * 2 byte data
            public byte bRxMessageDataByteCount;
            public ushort uiCRC;
        }

        /// <summary>
        /// Receive states. The machine steps CommandByte, Length, Status (two bytes),
        /// ReceiverAddress, Data, CRCByte1, CRCByte2 and back to CommandByte.
        /// </summary>
        private enum RxMessageEvt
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

        /// <summary>
        /// Byte offsets in the buffer rebuilt for the CRC check: the command code at 0, the length
        /// at 1, and the received data from 2 on.
        /// </summary>
        public enum eBldFrameData {
            BLD_PACKET_STATUS1,
            BLD_PACKET_STATUS2,
            BLD_PACKET_RECEIVER_ADDRESS_AND_RW,
            BLD_ZEROS,
            BLD_LAST_PACKET_BYTE1,
            BLD_LAST_PACKET_BYTE2,
            BLD_INFO_BYTE1,
            BLD_INFO_BYTE2,
        };

        public enum eFrameData
        {
            PACKET_STATUS1,
            PACKET_STATUS2,
            PACKET_RECEIVER_ADDRESS_AND_RW,
            PACKET_CHANNEL,
            PACKET_DATABYTE1,
        }

        public const byte HEADER_LENGTH = 2;
        public const byte CRC_LENGTH = 2;
        /// <summary>
        /// Length counts 16-bit words, so byte counts are always Length * WORD_LENGTH.
        /// </summary>
        public const byte WORD_LENGTH = 2;
        /// <summary>
        /// The top bit of the receiver-address byte marks a write; clearing it with WRITE ^ 0xFF
        /// (0x7F) leaves the bare address.
        /// </summary>
        public const byte WRITE = 0x80;
        public const byte READ = 0x00;
        public const int PACKET_LENGTH_NODATA = 7;

        static private byte[] RxMessageBuffer = new byte[255];
        /// <summary>
        /// Chooses whether byte pairs are swapped before the CRC of a received frame is computed;
        /// see the CRCByte2 state.
        /// </summary>
        public static bool bLittleEndian = true;

        #region RxMessageFrame

        private static RxMessage sRxedMessage;

        static byte _receiverAddress = 0x00;
        static public byte ReceiverAddress
        {
            get { return _receiverAddress; }
            set { _receiverAddress = value; }
        }

        static byte _senderAddress = 0x00;
        static public byte SenderAddress
        {
            get { return _senderAddress; }
            set { _senderAddress = value; }
        }

        /// <summary>
        /// Current receive state, stored as a byte of RxMessageEvt; it is static, so it persists
        /// between calls, and it is public, so any caller can read or set it.
        /// </summary>
        public static byte eEvtMng = (byte)RxMessageEvt.eEvtCommandByte;
        /// <summary>
        /// Feeds one received byte and returns true only on the call that completes a frame whose
        /// CRC matches; sFinalRxMsg then holds that frame. Every other call returns false, with
        /// sFinalRxMsg set to the partial or failed frame. Any exception, such as a write past the
        /// data array, puts the machine back to waiting for a command byte.
        /// </summary>
        public static bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {
            byte[] baTempToSwap;
            byte[] baTempToCrc;
            try
            {   

                switch (eEvtMng)
                {
                    case (byte)RxMessageEvt.eEvtCommandByte:
                        // A byte that matches no command code is dropped and the state stays put,
                        // so reception resynchronizes on the next known code; if several entries
                        // share a code, the last one's id wins.
                        for (int i = 0; i < 15; i++)
                        {
                            if (rxbyte == SerialCom_TCP3500_1048S368G.saCmds[i].bCmd_code)
                            {
                                sRxedMessage.bRxMessageDataByteCount = 0;
                                sRxedMessage.bCmd_id = SerialCom_TCP3500_1048S368G.saCmds[i].bCmd_id;
                                sRxedMessage.bCmd_code = rxbyte;
                                eEvtMng = (byte)RxMessageEvt.eEvtLength;
                            }
                        }
                        break;

                    case (byte)RxMessageEvt.eEvtLength:     //Received Length is always half of actual length without CRC
                        // A Length above 127 would need more than 255 bytes, more than the byte
                        // counter bRxMessageDataByteCount can reach, so such a byte is treated as
                        // noise.
                        if (rxbyte * WORD_LENGTH > byte.MaxValue)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtCommandByte;
                            break;
                        }
                        // A fresh array is made for each frame, so a message already handed out
                        // keeps its own data even though struct copies share the array reference.
                        // Example: Length 2 gives 4 bytes, holding two status bytes, the address
                        // byte and one data byte. With Length 0 or 1, the later writes run past
                        // the array and the catch resets the state.
                        sRxedMessage.baRxMessageData = new byte[rxbyte * 2];
                        sRxedMessage.bLength = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                        break;

                    case (byte)RxMessageEvt.eEvtStatus:
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        // After the two status bytes, the next byte is the receiver address.
                        if (sRxedMessage.bRxMessageDataByteCount == HEADER_LENGTH)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;
                        }
                        break;

                    case (byte)RxMessageEvt.eEvtReceiverAddress:            //Receiver address
                        // Example: 0x85 gives address 0x05; the raw byte, R/W bit included, still
                        // goes into the data array and so into the CRC.
                        sRxedMessage.bReceiverAddress = (byte)((WRITE ^ 0xFF) & rxbyte);
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        eEvtMng = (byte)RxMessageEvt.eEvtData;
                        break;

                    case (byte)RxMessageEvt.eEvtData:              //Channel Number
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        // The data phase ends when the buffer holds bLength * 2 bytes; only then
                        // do the two CRC bytes follow.
                        if (sRxedMessage.bRxMessageDataByteCount == sRxedMessage.bLength * WORD_LENGTH)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtCRCByte1;
                        }
                        break;

                    case (byte)RxMessageEvt.eEvtCRCByte1:
                        // The first CRC byte is the high byte.
                        sRxedMessage.uiCRC = (ushort)(rxbyte << 8);
                        eEvtMng = (byte)RxMessageEvt.eEvtCRCByte2;
                        break;

                    case (byte)RxMessageEvt.eEvtCRCByte2:
                        // Two bytes longer than the data, for the command code and the length
                        // byte, which also take part in the CRC.
                        baTempToSwap = new byte[sRxedMessage.bLength * WORD_LENGTH + WORD_LENGTH];
                        baTempToCrc = new byte[sRxedMessage.bLength * WORD_LENGTH + WORD_LENGTH];
                        baTempToSwap[(int)Protocol_TCP3500_1048S368G.eBldFrameData.BLD_PACKET_STATUS1] = sRxedMessage.bCmd_code;
                        baTempToSwap[(int)Protocol_TCP3500_1048S368G.eBldFrameData.BLD_PACKET_STATUS2] = sRxedMessage.bLength;
                        for (int i = 0; i < sRxedMessage.bLength * WORD_LENGTH; i++)
                        {
                            baTempToSwap[i + (byte)Protocol_TCP3500_1048S368G.eBldFrameData.BLD_PACKET_RECEIVER_ADDRESS_AND_RW] = sRxedMessage.baRxMessageData[i];
                        }

                        // Keeps the high byte from CRCByte1 and adds this byte as the low byte;
                        // for example, 0x12 then 0x34 gives 0x1234.
                        sRxedMessage.uiCRC &= 0xFF00;
                        sRxedMessage.uiCRC += rxbyte;

                        // Reset before checking, so the next byte starts a new frame whether or
                        // not the CRC matches.
                        eEvtMng = (byte)RxMessageEvt.eEvtCommandByte;
                        //Very Strange but the CRC calculations of the PC layer
                        //works differently for the sent and the received ones
                        if (bLittleEndian)
                        {
                            // The buffer length is 2 * (bLength + 1), always even, so every byte
                            // has a partner; for example, code, length, s1, s2 becomes length,
                            // code, s2, s1.
                            for (int i = 0; i < baTempToSwap.Length / WORD_LENGTH; i++)
                            {
                                baTempToCrc[i * WORD_LENGTH] = baTempToSwap[i * WORD_LENGTH + 1];
                                baTempToCrc[i * WORD_LENGTH + 1] = baTempToSwap[i * WORD_LENGTH];
                            }

                            if (sRxedMessage.uiCRC == CRC16(baTempToCrc, baTempToCrc.Length))
                            {
                                sFinalRxMsg = sRxedMessage;
                                return true;
                            }
                        }
                        else
                        {
                            if (sRxedMessage.uiCRC == CRC16(baTempToSwap, baTempToSwap.Length))
                            {
                                sFinalRxMsg = sRxedMessage;
                                return true;
                            }
                        }
                        break;
                } 
                // Reached for incomplete frames and CRC mismatches alike.
                sFinalRxMsg = sRxedMessage;
                return false;
            }
            catch
            {
                eEvtMng = (byte)RxMessageEvt.eEvtCommandByte;
                sFinalRxMsg = sRxedMessage;
                return false;
            }

        }

        /// <summary>
        /// Drops any partly received frame; the next byte is matched as a command code.
        /// </summary>
        public static void ResetRxedMessageFrame()
        {
            eEvtMng = (byte)RxMessageEvt.eEvtCommandByte;
        }

        #endregion

        #region CRC16 calculation
        /// <summary>
        /// CRC-16 with polynomial 0x1021 and initial value 0xFFFF, processed most significant bit
        /// first with no final XOR. datalength must not exceed data.Length, and a length of zero
        /// returns 0xFFFF.
        /// </summary>
        public static ushort CRC16(byte[] data, int datalength)
        {
            ushort wCRC = 0xFFFF;

            for (int i = 0; i < datalength; i++)
            {
                // Shift binds tighter than XOR, so the byte is moved into the high half of the
                // register before it is mixed in.
                wCRC = (ushort)(wCRC ^ (uint)(data[i] & 0xff) << 8);
                for (int j = 0; j < 8; j++)
                {
                    // When the top bit is set, it falls out of the 16-bit register on the shift
                    // and the polynomial is XORed in.
                    if ((wCRC & 0x8000) != 0)
                    {
                        wCRC <<= 1;
                        wCRC ^= 0x1021;
                    }
                    else
                    {
                        wCRC <<= 1;
                    }
                }
            }
            return wCRC;
        }

        #endregion
    }
}
