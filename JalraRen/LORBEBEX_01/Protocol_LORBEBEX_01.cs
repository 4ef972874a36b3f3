using System;

namespace JalraRen.LORBEBEX_01
{
    /// <summary>
    /// Frame layout and channel table of the LORBEBEX-01 serial protocol, laid out as the sibling
    /// LORVOVEL protocol.
    /// Frame: 0xFF, length (whole frame), receiver, sender, reply request / status, token 0x01,
    /// channel code, control byte (0x80 write, 0x00 read; control status in replies), data,
    /// checksum (low byte of the sum of all bytes before it).
    /// </summary>
    public static class Protocol_LORBEBEX_01
    {
        public static byte SenderAddress { get { return _senderAddress; } set { _senderAddress = value; } }
        static byte _senderAddress = 0x80;

        public struct sChannel
        {
            public byte bChannel_id;
            public byte bChannel_code;
            public byte bWriteArgsLengthInBytes;
            public byte bReadArgsLengthInBytes;
            public byte bResponseLengthInBytes;

            public sChannel(byte _bChannel_id, byte _bChannel_code, byte _bWriteArgsLengthInBytes, byte _bReadArgsLengthInBytes, byte _bResponseLengthInBytes)
            {
                bChannel_id = _bChannel_id;
                bChannel_code = _bChannel_code;
                bWriteArgsLengthInBytes = _bWriteArgsLengthInBytes;
                bReadArgsLengthInBytes = _bReadArgsLengthInBytes;
                bResponseLengthInBytes = _bResponseLengthInBytes;
            }
        }

        /// <summary>
        /// The id is the row index (the number Device_LORBEBEX_01 passes and switches on). Replies
        /// with a code below 230 are read-back channels; 230 and above are calibration and
        /// bootloader channels (Device_LORBEBEX_01.ExecuteRxedMessages).
        /// </summary>
        public static sChannel[] saChannels = new sChannel[]
        {
            //          Id, Code, WrLen, RdLen, Reply
            new sChannel( 0, 0x81, 0x00, 0x00, 0x1D),   // module 1 read-back (Vin, Vout, Iout, Tsec, Rchim, Vchim, status, states)
            new sChannel( 1, 0x82, 0x00, 0x00, 0x1D),   // module 2 read-back
            new sChannel( 2, 0x83, 0x00, 0x00, 0x1D),   // module 3 read-back
            new sChannel( 3, 0x84, 0x00, 0x00, 0x16),   // DSP read-back (fault/global/status words, temperatures, main status)
            new sChannel( 4, 0x85, 0x08, 0x00, 0x00),   // set modules (170, 85, inputs 1-3, outputs 1-3)
            new sChannel( 5, 0x86, 0x05, 0x00, 0x00),   // clear faults (170, 85, one flag per module)
            new sChannel( 6, 0x87, 0x00, 0x00, 0x12),   // module firmware revisions (3 x 6 bytes)
            new sChannel( 7, 0x88, 0x00, 0x00, 0x0A),   // calibration Vout, date and HW revision
            new sChannel( 8, 0x89, 0x00, 0x00, 0x12),   // relay toggle counters (6 x 24 bit)
            new sChannel( 9, 0x8A, 0x00, 0x00, 0x0D),   // serial number (8 chars job id, 5 chars unit)
            new sChannel(10, 0x8B, 0x07, 0x00, 0x00),   // CHIM control (170, 85, module, sine, 100R, connect, single)
            new sChannel(11, 0x8C, 0x03, 0x00, 0x00),   // switch master (170, 85, flag)
            new sChannel(12, 0x8D, 0x00, 0x00, 0x05),   // DSP firmware revision
            new sChannel(13, 0xE9, 0x03, 0x01, 0x05),   // calibration data (pointer, value)
            new sChannel(14, 0xEA, 0x05, 0x00, 0x04),   // bootloader (control, packet number, packet, CRC8)
            new sChannel(15, 0xEB, 0x0C, 0x00, 0x0C)    // power module bootloader (CAN id, 8 CAN data bytes)
        };

        public struct TxMessage
        {
            public bool bWaitReply;
            public bool bParity;
            public byte[] baTxMessage;
        }

        public struct RxMessage
        {
            public byte bLength;
            public byte bReceiverAddress;
            public byte bSenderAddress;
            public byte bStatus;
            public byte[] baRxMessageData;
            public byte bRxMessageDataByteCount;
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
        }

        private static RxMessage sRxedMessage;
        private static byte eEvtMng = (byte)RxMessageEvt.eEvtStartByte;

        /// <summary>
        /// Feeds one received byte into the frame parser; true when the byte completes a frame
        /// whose checksum matches. The third frame byte is kept as bReceiverAddress and the fourth
        /// (the device that answers) as bSenderAddress, which SerialCom matches to the devices.
        /// </summary>
        public static bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {
            try
            {
                switch (eEvtMng)
                {
                    case (byte)RxMessageEvt.eEvtStartByte:
                        if (rxbyte == 0xFF)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtLength;
                            sRxedMessage.uiCRC = rxbyte;
                        }
                        break;
                    case (byte)RxMessageEvt.eEvtLength:
                        sRxedMessage.bLength = rxbyte;
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.bRxMessageDataByteCount = 0;
                        sRxedMessage.baRxMessageData = new byte[rxbyte];
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = 0xFF;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;
                        break;
                    case (byte)RxMessageEvt.eEvtSenderAddress:
                        sRxedMessage.bSenderAddress = rxbyte;
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                        break;
                    case (byte)RxMessageEvt.eEvtReceiverAddress:
                        sRxedMessage.bReceiverAddress = rxbyte;
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtSenderAddress;
                        break;
                    case (byte)RxMessageEvt.eEvtStatus:
                        sRxedMessage.bStatus = rxbyte;
                        sRxedMessage.uiCRC += rxbyte;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtToken;
                        break;
                    case (byte)RxMessageEvt.eEvtToken:
                        if (rxbyte == 0x01)
                        {
                            sRxedMessage.uiCRC += rxbyte;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                            eEvtMng = (byte)RxMessageEvt.eEvtData;
                            // A frame without data bytes goes straight to the checksum.
                            if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength - 1))
                            {
                                eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                            }
                        }
                        else
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                        }
                        break;
                    case (byte)RxMessageEvt.eEvtData:
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                        sRxedMessage.uiCRC += rxbyte;
                        if (sRxedMessage.bRxMessageDataByteCount == (sRxedMessage.bLength - 1))
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                        }
                        break;
                    case (byte)RxMessageEvt.eEvtCRCByte:
                        eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                        if (rxbyte == (sRxedMessage.uiCRC & 0x00FF))
                        {
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = rxbyte;
                            sFinalRxMsg = sRxedMessage;
                            return true;
                        }
                        break;
                    default:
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

        /// <summary>
        /// Drops a partial frame (SerialCom's receive timeout): the next byte starts a new frame.
        /// </summary>
        public static void ResetRxedMessageFrame()
        {
            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
        }

        /// <summary>
        /// CRC-8, polynomial 0x07, MSB first, over the first datalength bytes (bootloader packets).
        /// </summary>
        public static int CRC8(byte[] data, int datalength)
        {
            int wCrc = 0xFFFF;
            for (int i = 0; i < datalength; i++)
            {
                wCrc ^= data[i] & 0xFF;
                for (int j = 0; j < 8; j++)
                {
                    if ((wCrc & 0x80) != 0)
                    {
                        wCrc <<= 1;
                        wCrc ^= 0x07;
                    }
                    else
                        wCrc <<= 1;
                }
                wCrc &= 0xFF;
            }
            return wCrc;
        }
    }
}
