/*
 * Builds outgoing RC decade frames and decodes a value from a received frame, using the frame
 * indexes and constants of Protocol_RC_Decade. RS485_F165_RelaySetReset packs two 16-bit relay
 * words into a payload and passes it to CreateCompleteTxMessage. That method adds the header and
 * the additive checksum that RxedMessageFrame checks on receive. Each instance also sets up one
 * "Resistance" read-back slot in DevReadBackData.
 */
using ZennoTec;
using System;
using GARDEREX_Library;


using static GardeRex_Devices.RC_Decade.Protocol_RC_Decade;

namespace GardeRex_Devices.RC_Decade
{
    public class SerialComMessages_RC_Decade
    {
        public static byte[] baDeviceAddressList;
        public const int PACKET_LENGTH_NODATA = 7;
        public static Byte eEvtMng;
        public static Byte eEvtDataMng = 0;
        public static Byte eEvtChanelMng = 0;
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;
        const bool TMR_TIMEOUT_EN = true;
        const bool TMR_TIMEOUT_DIS = false;

        private BindingData_RC_Decade devReadBackData = new BindingData_RC_Decade();
        public BindingData_RC_Decade DevReadBackData
        {
            get => devReadBackData;
            set => devReadBackData = value;
        }

        public SerialComMessages_RC_Decade()
        {
            DevReadBackData.saReadBackValues = new ReadBackValue[(int)eReadbackValueIdx.Count] {
                new ReadBackValue("Resistance", 0, 0, false,true),
            };
        }

        #region BOOTLOADER MESSAGING    
        public static bool TxMsg_WriteBootloader(Byte bReceiverAddress, UInt16 uiBootControl, UInt16 uiPacketNumber, Byte[] baPacketData, bool bWaitReply)
        {
            return true;
        }
        


        /// <summary>
        /// Reads the control/status byte at index 7. When the length byte exceeds 10, it returns
        /// the big-endian word at indexes 8 (high) and 9 (low). Example: 0x01 and 0x2C give 300.
        /// </summary>
        public static UInt16 RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            bCtrlStatus = baRxMsgData[(int)eFrameData.PACKET_CONTROL_STAT];
            if(baRxMsgData[1] > 10) // length should be greater than 10 (both bytes before the checksum)
            return (UInt16)((baRxMsgData[(int)eFrameData.PACKET_DATABYTE1 + 1] & 0xff) + (baRxMsgData[(int)eFrameData.PACKET_DATABYTE1] << 8));
            // Returned when the length byte is 10 or less. A real reading of 65535 looks the same.
            return UInt16.MaxValue;
        }

        //WRITE READ Relay Commands
        public static Protocol.TxMessage RS485_F165_RelaySetReset(byte ReceiverAddr,byte TransmitterAddr ,UInt16 relay_lsb, UInt16 relay_msb, bool WaitReply)
        {
            Protocol.TxMessage txmsg = new TxMessage_RC_Decade();
            txmsg.bWaitReply = WaitReply;


            // Every byte appears twice, low byte before high byte. Example: relay_lsb 0x1234 and
            // relay_msb 0xABCD give A5 A5 34 34 12 12 CD CD AB AB.
            byte[] txdata = new byte[10];
            txdata[0] = (byte)(0xA5);
            txdata[1] = (byte)(0xA5);
            
            txdata[2] = (byte)(relay_lsb);
            txdata[3] = (byte)(relay_lsb);

            txdata[4] = (byte)(relay_lsb >> 8);
            txdata[5] = (byte)(relay_lsb >> 8);

            txdata[6] = (byte)(relay_msb);
            txdata[7] = (byte)(relay_msb);

            txdata[8] = (byte)(relay_msb >> 8);
            txdata[9] = (byte)(relay_msb >> 8);

            // The payload starts at frame index 5, so its second 0xA5 lands at index 6. That is
            // the channel code createTimeOutedEmptyMessage looks up, which yields a 2-byte
            // response length.
            txmsg.baTxMessage = CreateCompleteTxMessage(ReceiverAddr,txdata,(byte)RESPONSE_REQUEST);

            return txmsg;
        }

        public static Byte[] CreateCompleteTxMessage(Byte bReceiverAddr, Byte[] bTxdata, Byte bReplyRequest)
        { // no exception expected
		    // The frame is the payload plus six bytes: five header bytes and one checksum byte. A
		    // 10-byte payload gives a 16-byte frame.
		    Byte[] baSerialOutMsgTemp = new Byte[bTxdata.Length + PACKET_LENGTH_NODATA - 1];// holds the serial message to be sent, length to allocate for message
            UInt16 uiCalCRC = 0;

            baSerialOutMsgTemp[(int)eFrameData.PACKET_STARTBYTE] = (byte)0xFF;
            // The length byte counts the whole frame, start byte and checksum included, which
            // matches how the parser sizes its receive buffer.
            baSerialOutMsgTemp[(int)eFrameData.PACKET_LENGTH] = (byte)(6 + (byte)bTxdata.Length);
            baSerialOutMsgTemp[(int)eFrameData.PACKET_RECEIVER_ADDR] = (byte)bReceiverAddr;
            baSerialOutMsgTemp[(int)eFrameData.PACKET_SENDER_ADDR] = (byte)0x00;
            baSerialOutMsgTemp[(int)eFrameData.PACKET_STATUS] = (byte)1;

            for (int i = 0; i < bTxdata.Length; i++) // To Get data
            {
                // The payload starts at the token index, so the first payload byte is the one the
                // parser checks as the token.
                baSerialOutMsgTemp[(int)eFrameData.PACKET_TOKEN + i] = (byte)bTxdata[i];
            }
            // CRC
            for (int i = 0; i < baSerialOutMsgTemp.Length - 1; i++)
                uiCalCRC += baSerialOutMsgTemp[i];

            // The checksum is the low byte of the sum of all preceding bytes, the same rule
            // RxedMessageFrame checks. A UInt16 accumulator cannot change that low byte when it
            // wraps.
            baSerialOutMsgTemp[baSerialOutMsgTemp.Length - 1] = (byte)((uiCalCRC) & 0xFF);

            return baSerialOutMsgTemp;
        }

        #endregion
    }
}
