/*
 * Parses reply frames from the device one byte at a time and checks each with a 16-bit CRC.
 * RxedMessageFrame is fed each received byte and moves the state in eEvtMng through command byte,
 * length, two status bytes, receiver address, data and two CRC bytes, building the frame in
 * sRxedMessage. It returns true only on the byte that completes a frame whose CRC matches. All
 * state is static, so there is one parser for the whole process, and ResetRxedMessageFrame
 * restarts it at the command-byte search.
 */
using System;

namespace JalraRen.TCP3500
{
    public static class Protocol_TCP3500
    {
        public const byte   HEADER_LENGTH = 0x02;
        public const byte   CRC_LENGTH = 0x02;
        public const byte   WORD_LENGTH = 0x02;
        public const byte   WRITE = 0x80;
        public const byte   READ = 0x00;
        public const int    PACKET_LENGTH_NODATA = 0x07; 

        private static byte[] RxMessageBuffer = new byte[255];
        
        /// <summary>
        /// When true, each pair of frame bytes is swapped before the CRC is computed; when false,
        /// the bytes are checked in received order.
        /// </summary>
        public static bool bLittleEndian = true;

        private static byte _receiverAddress = 0;
        private static byte _senderAddress = 0;

        public enum eFrameData
        {
            PACKET_STATUS1,
            PACKET_STATUS2,
            PACKET_RECEIVER_ADDRESS_AND_RW,
            PACKET_CHANNEL,
            PACKET_DATABYTE1
        }

        public enum eBldFrameData
        {
            BLD_PACKET_STATUS1,
            BLD_PACKET_STATUS2,
            BLD_PACKET_RECEIVER_ADDRESS_AND_RW,
            BLD_ZEROS,
            BLD_LAST_PACKET_BYTE1,
            BLD_LAST_PACKET_BYTE2,
            BLD_INFO_BYTE1,
            BLD_INFO_BYTE2        
        }

        public struct RxMessage
        {
            public byte     bCmd_id;
            public byte     bCmd_code;
            public byte     bLength; 
            public byte     bReceiverAddress;
            public byte[]   baRxMessageData;
            public byte     bRxMessageDataByteCount;
            public UInt16   uiCRC;
        }

       /// <summary>
       /// Frame under construction; it persists between calls and is copied out through
       /// sFinalRxMsg.
       /// </summary>
       private static RxMessage sRxedMessage;

        private enum RxMessageEvt
        {
            eEvtCommandByte,
            eEvtLength,
            eEvtReceiverAddress,
            eEvtChannelNumber,
            eEvtStatus,
            eEvtData,
            eEvtCRCByte1,
            eEvtCRCByte2
        }

        /// <summary>
        /// Current parser step as a RxMessageEvt value stored in a byte. It is public, so outside
        /// code can also read or set it.
        /// </summary>
        public static byte eEvtMng = (byte)RxMessageEvt.eEvtCommandByte;

        public struct TxMessage
        {
            public bool bWaitReply;
            public byte[] baTxMessage;
        }

        /****************************************/
        public static byte ReceiverAddress
        {
            get { return _receiverAddress; }
            set { _receiverAddress = value; }
        }

        /*********************************/
        public static byte SenderAddress
        {
            get { return _senderAddress; }
            set { _senderAddress = value; }
        }
        /**********************************/
        public static bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {
            try
            {
                switch (eEvtMng)
                {
                    case (byte)RxMessageEvt.eEvtCommandByte:
                        // The first fifteen entries of SerialCom_TCP3500.saCmds are checked. A
                        // byte matching none of them is dropped, and the search continues with the
                        // next byte.
                        for (int i = 0; i < 15; i++)
                        {
                            // detect the command byte of the received message. if byte is valid, collect the other info.
                            if (rxbyte == SerialCom_TCP3500.saCmds[i].bCmd_code)
                            {
                                sRxedMessage.bRxMessageDataByteCount = 0;
                                //store cmd_id and cmd_code
                                sRxedMessage.bCmd_id = SerialCom_TCP3500.saCmds[i].bCmd_id;
                                sRxedMessage.bCmd_code = rxbyte;

                                eEvtMng = (byte)RxMessageEvt.eEvtLength;
                            }
                        }
                        break;

                    // Accepts lengths 0 to 127, since the data array holds twice the length in
                    // bytes and the byte counter must be able to reach it. A larger value restarts
                    // the search at the command byte.
                    case (byte)RxMessageEvt.eEvtLength:
                        // A byte counter cannot reach a length of 128 words or more.
                        if (rxbyte * WORD_LENGTH > byte.MaxValue)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtCommandByte;
                            break;
                        }
                        // initialize array size before storing length data.
                        sRxedMessage.baRxMessageData = new byte[(rxbyte*2)];

                        // Each frame gets a new array, so an array returned for an earlier frame
                        // is not overwritten. The status and address bytes are stored in it too,
                        // so a length below 2 makes a later store throw and the catch restarts the
                        // parse.
                        sRxedMessage.bLength = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                        break;
                    case (byte)RxMessageEvt.eEvtStatus:
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;

                        // After two status bytes, the next byte is the receiver address.
                        if (sRxedMessage.bRxMessageDataByteCount == (2))//THis is the 1st 2 bytes of data
                            eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;
                        break;

                    case (byte)RxMessageEvt.eEvtReceiverAddress:
                        // Keeps the low seven bits as the address. The top bit, the one WRITE
                        // sets, is dropped here but stays in the stored data byte.
                        sRxedMessage.bReceiverAddress = (byte)(0x7F & rxbyte);
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;
                        eEvtMng = (byte)RxMessageEvt.eEvtData;
                        break;

                    case (byte)RxMessageEvt.eEvtData:
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount] = rxbyte;
                        sRxedMessage.bRxMessageDataByteCount++;

                        // Data ends when the stored count, status and address included, reaches
                        // length times two. With length 3, that is two status bytes, one address
                        // byte and three data bytes.
                        if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength * 2))
                            eEvtMng = (byte)RxMessageEvt.eEvtCRCByte1;
                        break;

                    case (byte)RxMessageEvt.eEvtCRCByte1:
                        // The first CRC byte is the high byte, and the second is added as the low
                        // byte.
                        sRxedMessage.uiCRC = (UInt16)(rxbyte << 8);
                        eEvtMng = (byte)RxMessageEvt.eEvtCRCByte2;
                        break;
                    case (byte)RxMessageEvt.eEvtCRCByte2:
                        // The CRC covers the command code, the length byte and the stored data, so
                        // it spans length times two plus two bytes, which is always even.
                        byte[] calculatebleBytes = new byte[sRxedMessage.bLength * 2 + 2];
                        byte[] checkableResult = new byte[sRxedMessage.bLength * 2 + 2];

                        calculatebleBytes[0] = sRxedMessage.bCmd_code;
                        calculatebleBytes[1] = sRxedMessage.bLength;

                        //Copy data message after the command and length bytes.
                        for (int j = 0; j < (sRxedMessage.bLength*2); j++)
                            calculatebleBytes[j + 2] = sRxedMessage.baRxMessageData[j];

                        sRxedMessage.uiCRC = (UInt16)(sRxedMessage.uiCRC & 0xFF00);    //Obtain the first byte of the CRC received
                        sRxedMessage.uiCRC = (UInt16)(sRxedMessage.uiCRC + rxbyte);    //Add the second byte of the CRC received.
                        
                        // The state is reset before checking, so the next byte starts a new search
                        // whether or not the CRC matched.
                        eEvtMng = (byte)RxMessageEvt.eEvtCommandByte;


                        if (bLittleEndian)
                        {
                            for (int i = 0; i < calculatebleBytes.Length/2; i++)
                            {
                                // Swaps each byte pair, so [cmd, len, s1, s2] becomes [len, cmd,
                                // s2, s1] before the CRC is run.
                                checkableResult[2 * i ] = calculatebleBytes[i * 2 + 1];
                                checkableResult[2 * i + 1] = calculatebleBytes[i * 2];                               
                            }    
                          
                            if (sRxedMessage.uiCRC == CRC16(checkableResult, checkableResult.Length))
                            {                                      
                                sFinalRxMsg = sRxedMessage;                           
                                return true;    
                            }
                        }
                        else
                        {
                            if (sRxedMessage.uiCRC == CRC16(calculatebleBytes, calculatebleBytes.Length))
                            {
                                sFinalRxMsg = sRxedMessage;
                                return true;
                            }
                        }
                       
                        // A CRC mismatch falls through to the false return, and the frame is
                        // discarded.
                        break;
                }

                sFinalRxMsg = sRxedMessage;
                return false;   // the received data byte did not complete the full message frame  
            }
            catch
            {
                // Any exception, such as a store past the end of the data array, restarts the
                // parse and reports no frame.
                eEvtMng = (byte)RxMessageEvt.eEvtCommandByte;
                sFinalRxMsg = sRxedMessage;
                return false;
            }
        }

        /************************************/
        //Resets the message detection state machine.
        public static void ResetRxedMessageFrame()
        {
            eEvtMng = (byte)RxMessageEvt.eEvtCommandByte;
        }

        /**************************************/
        public static UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 crc = 0xFFFF;    // seed value

            // Computes the CRC bit by bit, most significant bit first, with polynomial 0x1021 and
            // no final XOR. Only the first datalength bytes are used, and datalength must not
            // exceed data.Length.
            for (int i = 0; i < datalength; i++)
            {
                crc ^= (UInt16)(data[i] << 8);
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        // The compound shift on a UInt16 drops the bit shifted out of the top,
                        // keeping the value in 16 bits.
                        crc <<= 1;
                        crc ^= 0x1021;        // poly value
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
