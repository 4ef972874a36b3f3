/*
 * Splits a command and its payload into transport frames, and on the receiving side rebuilds one
 * chunk from such frames. The static BuildTPData puts the command byte in front of the data and
 * cuts the result into chunks of at most maxPacketSize bytes. For each chunk it emits one header
 * frame (sub-frame count, length, CRC8) and then indexed data frames. An instance takes frames
 * through ParseMsg_ObbetixTransportMsg, which needs the header before its data frames because the
 * header allocates the buffer. GetParsedMsg hands the buffer out once the frame count and CRC
 * match.
 */
using ZennoTec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DradeZa
{
    public class ProtocolObbetixTransport
    {
        public const byte CMD_OBBETIX_TP_CMD = 0xF0;
        public const byte CMD_OBBETIX_TP_DATA = 0xF1;
       //----------------------------------------------------------------------------
        public static ZennoTec.Message[] BuildTPData(Message sendMsg, uint maxPacketSize , uint subPacketSize)
        {
            byte[] arrToSend = new byte[sendMsg.Data.Length + 1];
            Array.Copy(sendMsg.Data, 0, arrToSend, 1, sendMsg.Data.Length);
            arrToSend[0] = sendMsg.Cmd;
            // The chunk count is a ceiling division held in a byte: 9 data bytes plus the command
            // byte make 10, and with maxPacketSize 4 the division gives 2, then 2*4 < 10 adds one,
            // giving 3 chunks.
            byte cntPkts = (byte)(arrToSend.Length / maxPacketSize);
            if ((cntPkts * maxPacketSize) < arrToSend.Length)
                cntPkts++;
            //---
            List<Message> lstMsg = new List<Message>();
            for (int i = 0; i < cntPkts; i++)
            {
                byte[] arrTmp = null;
                // A chunk whose full-size end would pass the last byte takes only what remains:
                // with 10 bytes and size 4, chunks 0 and 1 get 4 bytes and chunk 2 gets 10 - 8 =
                // 2.
                if (((i * maxPacketSize) + maxPacketSize) > (arrToSend.Length - 1))
                {
                    arrTmp = new byte[arrToSend.Length - (i * maxPacketSize)];
                }
                else
                {
                    arrTmp = new byte[maxPacketSize];
                }
                Array.Copy(arrToSend, (i * maxPacketSize), arrTmp, 0, arrTmp.Length);
                byte cntSubPkts = (byte)(arrTmp.Length / subPacketSize);
                if ((cntSubPkts * subPacketSize) < arrTmp.Length)
                    cntSubPkts++;
                //
                Message msg = new Message();
                msg.Cmd = CMD_OBBETIX_TP_CMD;
                // The header payload is the sub-frame count, the chunk length low byte then high
                // byte, and a CRC8 over the chunk seeded with 0xff, which the receiver recomputes
                // over the same bytes.
                msg.Data = new byte[4] { cntSubPkts, (byte)arrTmp.Length, (byte)(arrTmp.Length >> 8), ZennoTec.CRC.CRC8_CCITT(0xff, arrTmp.Length, arrTmp) };
                lstMsg.Add(msg);
                //
                for (int j = 0; j < cntSubPkts; j++)
                {
                    msg = new Message();
                    msg.Cmd = CMD_OBBETIX_TP_DATA;
                    // Byte 0 of each data frame is its index, followed by up to subPacketSize
                    // chunk bytes; a 4-byte chunk with subPacketSize 3 gives frame 0 with 1+3
                    // bytes and frame 1 with 1+1.
                    if (((j * subPacketSize) + subPacketSize) > (arrTmp.Length - 1))
                    {
                        msg.Data = new byte[arrTmp.Length - (j * subPacketSize) + 1];
                    }
                    else
                    {
                        msg.Data = new byte[subPacketSize + 1];
                    }
                    msg.Data[0] = (byte)j;
                    //
                    for (int k = 0; k < msg.Data.Length - 1; k++)
                    {
                        msg.Data[k + 1] = arrTmp[ k + (j * subPacketSize)];
                    }
                    lstMsg.Add(msg);
                }
            }
            return lstMsg.ToArray();
        }
        //----------------------------------------------------------------------------

        int packetTotalCount;
        int packetIdx;
        byte[] msgData;
        byte msgCrc8;
        byte msgByteIdx;
        int msgBytesTotalCount;
        bool isMsgReceived;
        int numOfReceivedSubPacket;
        //----------------------------------------------------------------------------
        public byte[] GetParsedMsg()
        {
            // Returns the rebuilt chunk only once per completed reception and clears the flag, so
            // a second call returns null.
            if (isMsgReceived)
            {
                isMsgReceived = false;
                return msgData;
            }
            else
                return null;
        }
        //----------------------------------------------------------------------------
        public bool ParseMsg_ObbetixTransportMsg(Message msg, uint subPacketSize)
        {
            switch (msg.Cmd)
            {
                //-------
                case CMD_OBBETIX_TP_CMD:
                    this.packetTotalCount = msg.Data[0];
                    this.msgCrc8 = msg.Data[3];
                    this.msgByteIdx = 0;
                    this.packetIdx = 0;
                    this.msgBytesTotalCount = msg.Data[1] + (msg.Data[2] << 8);
                    this.msgData = new byte[this.msgBytesTotalCount];
                    this.isMsgReceived = false;
                    this.numOfReceivedSubPacket = 0;
                    return true;
                //-------
                case CMD_OBBETIX_TP_DATA:
                    for (int i = 0; i < subPacketSize; i++)
                    {
                        // The write offset is index times subPacketSize, and positions past the
                        // buffer are skipped, which keeps reads inside the shorter final frame;
                        // subPacketSize must equal the value BuildTPData used.
                        if (((msg.Data[0] * subPacketSize) + i) < this.msgData.Length)
                        {
                            this.msgData[(msg.Data[0] * subPacketSize) + i] = msg.Data[i + 1];
                        }
                    }
                    this.numOfReceivedSubPacket++;
                    //
                    if (this.numOfReceivedSubPacket == this.packetTotalCount)
                    {
                        byte crc = ZennoTec.CRC.CRC8_CCITT(0xff, this.msgBytesTotalCount, this.msgData);
                        if (msgCrc8 == crc)
                            this.isMsgReceived = true;
                    }
                    return true;
                //-------
                default:
                    return false;
            }
        }
        //----------------------------------------------------------------------------
    }
}
