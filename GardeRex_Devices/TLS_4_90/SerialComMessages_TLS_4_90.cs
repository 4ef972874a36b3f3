/*
 * Translates between the serial bus and the binding objects of a TLS_4_90 system made of
 * SUB_DEVICE_TCP_COUNT TCP4000_H090 modules at consecutive bus addresses starting at the base
 * address. ExecuteRxedMessages maps a received frame's channel code to a channel id through
 * saChannels, stores converted readbacks or status words in the matching module's
 * BindingData_TCP4000_H090, keeps TLS-level current and power totals, and hands channel 26
 * messages to the firmware uploader. The TxMsg methods build channel read or write payloads, wrap
 * them with CreateCompleteTxMessage and queue them on SerialCom. The constructor fixes the address
 * range and wires the uploader's send and receive delegates through this class.
 */
using GARDEREX_Library;
using ZennoTec;
using GardeRex_Devices.StaticMethods;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using static GardeRex_Devices.TLS_4_90.LogFile_TLS_4_90;
using static GardeRex_Devices.TLS_4_90.Protocol_TLS_4_90;
using static GARDEREX_Library.Protocol;

namespace GardeRex_Devices.TLS_4_90
{
    public class SerialComMessages_TLS_4_90
    {

        public bool IsWPFApp = false;

        /// <summary>
        /// One entry per module, index i holding bus address BaseDevAddr + i; received frames are
        /// matched to entries by SubAddrTCP, not by index.
        /// </summary>
        public BindingData_TCP4000_H090[] DevReadBackDataTCPArray;

        public BindingData_TLS_4_90 DevReadBackDataTLS;

        /// <summary>
        /// Receive side of the uploader link, set to uploadObj.ProcessMsg in the constructor and
        /// invoked for channel 26 messages that ask for a reply.
        /// </summary>
        private MessageDelegate BldRxDelegate = null;

        public LogFile_TLS_4_90 LogToFile = new LogFile_TLS_4_90();

        public FenriTro.Uploader uploadObj = new FenriTro.Uploader();

        /// <summary>
        /// Inclusive bounds for accepted sender addresses, kept in step with BaseDevAddr by its
        /// setter.
        /// </summary>
        private byte subDevAddrMin, subDevAddrMax;

        private byte _BaseDevAddr;

        public byte BaseDevAddr
        {
            get { return _BaseDevAddr; }
            set
            {
                _BaseDevAddr = value;
                subDevAddrMin = _BaseDevAddr;
                // Example: if SUB_DEVICE_TCP_COUNT were 4, a base of 16 gives the range 16 to 19,
                // the same addresses the constructor assigns to the modules; the byte cast wraps
                // if the sum passes 255.
                subDevAddrMax = (byte)(_BaseDevAddr + Protocol_TLS_4_90.SUB_DEVICE_TCP_COUNT - 1);
            }
        }

        public byte DataIdx = 8;

        // constructor
        public SerialComMessages_TLS_4_90(byte baseDevAddress)
        {
            // Setting the property rather than the field also computes subDevAddrMin and
            // subDevAddrMax for CheckAddressRange.
            BaseDevAddr = baseDevAddress; // System addresses, i.e. 1, ...
            DevReadBackDataTLS = new BindingData_TLS_4_90();
            DevReadBackDataTCPArray = new BindingData_TCP4000_H090[Protocol_TLS_4_90.SUB_DEVICE_TCP_COUNT];
            for (int i = 0; i < Protocol_TLS_4_90.SUB_DEVICE_TCP_COUNT; i++)
            {
                DevReadBackDataTCPArray[i] = new BindingData_TCP4000_H090((byte)(baseDevAddress + i)); // Bus addresses, i.e. 16, 17, ..
            }

            // Uploader set up with the TLP7000_H048 values; its messages go out and come back on
            // channel 26 (CHNID_BOOTLOAD_MODE).
            uploadObj.config.ProcesorType = FenriTro.HexFileUtility.eProcesorType.eTexas;
            uploadObj.config.InfoAddressFw = 0x9FD00;
            uploadObj.config.InfoAddressBld = 0x87FE0;
            uploadObj.config.ProductId = 11*256;
            uploadObj.config.SubdeviceId = 1;
            uploadObj.config.MsgDataLen = 64;
            uploadObj.config.PacketSize = 32;
            // The two delegates form the uploader link: replies received on channel 26 reach
            // uploadObj.ProcessMsg through BldRxDelegate, and everything the uploader sends comes
            // back into TxMsg_Bld.
            BldRxDelegate = new MessageDelegate(uploadObj.ProcessMsg);
            uploadObj.TxMsgDelegate = new MessageDelegate(TxMsg_Bld);
        }

        /// <summary>
        /// Uploader messages are sent to the base address on channel 26 as [Cmd, Data...].
        /// </summary>
        internal void TxMsg_Bld(ZennoTec.Message msg)
        {
            // One extra leading byte holds the command, so command 0x05 with data {0xAA, 0xBB}
            // becomes {0x05, 0xAA, 0xBB}.
            byte[] baDataByteArray = new byte[msg.Data.Length + 1];
            baDataByteArray[0] = msg.Cmd;
            Array.Copy(msg.Data, 0, baDataByteArray, 1, msg.Data.Length);
            // WaitForReplay becomes 1 or 0 as the response request flag; the target is
            // BaseDevAddr, the address of module 0, and the data is copied only if channel 26
            // declares a nonzero write argument length.
            TxMsg_WriteChnannelVal(BaseDevAddr, (byte)eChannelID.CHNID_BOOTLOAD_MODE, baDataByteArray, Convert.ToByte(msg.WaitForReplay));
        }
        /// <summary>
        /// Inclusive on both ends: an address equal to subDevAddrMin or subDevAddrMax passes.
        /// </summary>
        public bool CheckAddressRange(byte address)
        {
            if ((address < subDevAddrMin) || (address > subDevAddrMax))
                return false;
            else
                return true;
        }

        //===========================================================================
        // Method to execute the rxed messages, so if the message has a pending command e.g. readback,
        // then the valid data is assigned to readback value.
        //===========================================================================
        public const bool WAIT_REPLY = true;
        /// <summary>
        /// Passed as bool to SerialCom.SendMessage or turned into a 1 or 0 response flag with
        /// Convert.ToByte.
        /// </summary>
        public const bool NO_REPLY = false;

        /// <summary>
        /// execute rx messages
        /// </summary>
        /// <param name="message"></param>
        public void ExecuteRxedMessages(RxMessage message)
        {
            // Frame layout used here: byte 3 is the module address and byte 6 the channel code.
            // Byte 7 bit 7 is clear for a read reply and set for a message asking for a reply, and
            // the payload starts at byte 8. A reply with an out-of-range sender address, or one
            // that matches no module, is dropped without notice.
            RxMessage rxmessage = message;
            if (CheckAddressRange(message.bSenderAddress))
            {
                byte uiChannelId = 0;
                byte bCode;
                // Payload start; each two-byte readback passes byte 8 as the first and byte 9 as
                // the second argument, because C# evaluates the idx++ arguments left to right.
                byte idx = 8;

                // assign received values
                byte subDevAddr = rxmessage.baRxMessageData[3]; // sender address
                // This lookup reads byte 3 again, the sender address the range check above used.
                BindingData_TCP4000_H090 item = this.DevReadBackDataTCPArray.FirstOrDefault(x => x.SubAddrTCP == subDevAddr);
                if (item == null)
                    return;

                bCode = rxmessage.baRxMessageData[6];
                // Scans the first 27 saChannels entries for the frame's code; the first match
                // decides the channel id and the break statements below end the scan after it is
                // handled, so a code with no entry leaves the message unprocessed.
                for (int i = 0; i < 27; i++)
                {
                    if (bCode == saChannels[i].bChannel_code)
                    {
                        uiChannelId = saChannels[i].bChannel_id;

                        if ((rxmessage.baRxMessageData[7] & 0x80) == 0x00)
                        {
                            // assign read back values
                            switch (uiChannelId)
                            {
                                case 4:
                                    {
                                        item.ReadBackValuesTCP[0].Value = RxDataConvert.ReadAsUInt16(rxmessage.baRxMessageData[idx++], rxmessage.baRxMessageData[idx++],
                                                                                        saChannels[4].dRes, ANALOG_VALUE_ASSIGN_2BYTES);
                                        break;
                                    }
                                case 5:
                                    {
                                        item.ReadBackValuesTCP[1].Value = RxDataConvert.ReadAsUInt16(rxmessage.baRxMessageData[idx++], rxmessage.baRxMessageData[idx++],
                                                                                        saChannels[5].dRes, ANALOG_VALUE_ASSIGN_2BYTES);
                                        break;
                                    }
                                case 6:
                                    {
                                        item.ReadBackValuesTCP[2].Value = RxDataConvert.ReadAsUInt16(rxmessage.baRxMessageData[idx++], rxmessage.baRxMessageData[idx++],
                                                                                        saChannels[6].dRes, ANALOG_VALUE_ASSIGN_2BYTES);
                                        break;
                                    }
                                case 7:
                                    {
                                        item.ReadBackValuesTCP[3].Value = RxDataConvert.ReadAsUInt16(rxmessage.baRxMessageData[idx++], rxmessage.baRxMessageData[idx++],
                                                                                        saChannels[7].dRes, ANALOG_VALUE_ASSIGN_2BYTES);
                                        break;
                                    }
                                case 8:
                                    {
                                        item.ReadBackValuesTCP[4].Value = RxDataConvert.ReadAsUInt16(rxmessage.baRxMessageData[idx++], rxmessage.baRxMessageData[idx++],
                                                                                        saChannels[8].dRes, ANALOG_VALUE_ASSIGN_2BYTES);
                                        break;
                                    }
                                case 9:
                                    {
                                        item.ReadBackValuesTCP[5].Value = RxDataConvert.ReadAsUInt16(rxmessage.baRxMessageData[idx++], rxmessage.baRxMessageData[idx++],
                                                                                        saChannels[9].dRes, ANALOG_VALUE_ASSIGN_2BYTES);
                                        break;
                                    }
                                case 0:
                                    {
                                        item.ReadBackValuesTCP[6].Value = RxDataConvert.ReadAsUInt16(rxmessage.baRxMessageData[idx++], rxmessage.baRxMessageData[idx++],
                                                                                        saChannels[0].dRes, ANALOG_VALUE_ASSIGN_2BYTES);

                                        // Marks that Vout arrived; together with the Iout flag set
                                        // for id 1 this decides the power calculation after the
                                        // switch.
                                        item.VICompleteRead |= eVIComplete.flagVout;
                                        break;
                                    }
                                case 1:
                                    {
                                        item.ReadBackValuesTCP[7].Value = RxDataConvert.ReadAsUInt16(rxmessage.baRxMessageData[idx++], rxmessage.baRxMessageData[idx++],
                                                                                        saChannels[1].dRes, ANALOG_VALUE_ASSIGN_2BYTES);
                                        item.VICompleteRead |= eVIComplete.flagIout;
                                        // IsumCnt is shared by all modules and counts up to 3
                                        // first, so the first three Iout replies do not update the
                                        // total; from the fourth on, slot 7 of every module is
                                        // summed, including modules not yet read.
                                        if (DevReadBackDataTLS.IsumCnt >= 3)
                                            DevReadBackDataTLS.ReadBackValuesTLS[0].Value = DevReadBackDataTCPArray.Sum(x => (double)x.ReadBackValuesTCP[7].Value);
                                        else
                                            DevReadBackDataTLS.IsumCnt++;
                                        break;
                                    }
                                case 10:
                                    {
                                        item.ReadBackValuesTCP[8].Value = RxDataConvert.ReadAsUInt16(rxmessage.baRxMessageData[idx++], rxmessage.baRxMessageData[idx++],
                                                                                        saChannels[10].dRes, ANALOG_VALUE_ASSIGN_2BYTES);
                                        break;
                                    }
                                case 3:
                                    {
                                        item.ReadBackValuesTCP[9].Value = RxDataConvert.ReadAsUInt16(rxmessage.baRxMessageData[idx++], rxmessage.baRxMessageData[idx++],
                                                                                        saChannels[3].dRes, ANALOG_VALUE_ASSIGN_2BYTES) * 1000d;
                                        break;
                                    }
                                case 20:
                                    {
                                        // Ids 20 and 21 are converted as signed values through
                                        // ReadAsInt16, all other readbacks as unsigned.
                                        item.ReadBackValuesTCP[10].Value = RxDataConvert.ReadAsInt16(rxmessage.baRxMessageData[idx++], rxmessage.baRxMessageData[idx++],
                                                                                         saChannels[20].dRes, ANALOG_VALUE_ASSIGN_2BYTES);
                                        break;
                                    }
                                case 21:
                                    {
                                        item.ReadBackValuesTCP[11].Value = RxDataConvert.ReadAsInt16(rxmessage.baRxMessageData[idx++], rxmessage.baRxMessageData[idx++],
                                                                                         saChannels[21].dRes, ANALOG_VALUE_ASSIGN_2BYTES);
                                        break;
                                    }
                                case 2:
                                    {
                                        item.ReadBackValuesTCP[12].Value = RxDataConvert.ReadAsUInt16(rxmessage.baRxMessageData[idx++], rxmessage.baRxMessageData[idx++],
                                                                                         saChannels[2].dRes, ANALOG_VALUE_ASSIGN_2BYTES);
                                        break;
                                    }
                                case 19:
                                    {
                                        uint temp;
                                        // Status words are taken big-endian from bytes 8 and 9
                                        // directly rather than through idx: 0x12 then 0x34 gives
                                        // 0x1234, stored in element 0 of the module's array.
                                        temp = ((uint)rxmessage.baRxMessageData[8]) << 8;
                                        temp |= rxmessage.baRxMessageData[9];
                                        item.StatusWordsPSUStatus[0] = (UInt16)temp;
                                        break;
                                    }
                                case 11:
                                    {
                                        uint temp;
                                        temp = ((uint)rxmessage.baRxMessageData[8]) << 8;
                                        temp |= rxmessage.baRxMessageData[9];
                                        item.StatusWordsError1[0] = (UInt16)temp;
                                        break;
                                    }
                                case 12:
                                    {
                                        uint temp;
                                        temp = ((uint)rxmessage.baRxMessageData[8]) << 8;
                                        temp |= rxmessage.baRxMessageData[9];
                                        item.StatusWordsError2[0] = (UInt16)temp;
                                        break;
                                    }
                                case 13:
                                    {
                                        uint temp;
                                        temp = ((uint)rxmessage.baRxMessageData[8]) << 8;
                                        temp |= rxmessage.baRxMessageData[9];
                                        item.StatusWordsWarning[0] = (UInt16)temp;
                                        break;
                                    }
                                case 17:
                                    {
                                        uint temp;
                                        temp = ((uint)rxmessage.baRxMessageData[8]) << 8;
                                        temp |= rxmessage.baRxMessageData[9];
                                        item.StatusWordsPSUControl[0] = (UInt16)temp;
                                        break;
                                    }
                            }
                            // set last com time
                            DevReadBackDataTLS.LastComTimeTLS = item.LastComTimeTCP = System.DateTime.Now;

                            // signalize Unit that valid RB voltages are in device ReadBackValues array
                            if (item.VICompleteRead == eVIComplete.flagVIout)
                            {
                                ReadBackValue p_rbv = item.ReadBackValuesTCP[13];
                                p_rbv.Value = (double)item.ReadBackValuesTCP[6].Value * (double)item.ReadBackValuesTCP[7].Value * 0.001;
                                // Clearing the flags means both a new Vout and a new Iout reply
                                // are needed before the next power update.
                                item.VICompleteRead = eVIComplete.flagNone;

                                // Same warm-up as the current total: the sum of slot 13 over all
                                // modules is stored only once PsumCnt has reached 3.
                                if (DevReadBackDataTLS.PsumCnt >= 3)
                                    DevReadBackDataTLS.ReadBackValuesTLS[1].Value = DevReadBackDataTCPArray.Sum(x => (double)x.ReadBackValuesTCP[13].Value);
                                else
                                    DevReadBackDataTLS.PsumCnt++;
                                // Returning here skips the UpdateAllPropertyChanged calls below,
                                // so this message raises no change notification.
                                return;
                            }

                            // Exceptions thrown by change handlers are caught and ignored, so
                            // message processing continues.
                            try
                            {
                                item.UpdateAllPropertyChanged();
                                DevReadBackDataTLS.UpdateAllPropertyChanged();
                            }
                            catch (Exception e)
                            {

                            }
                            break;
                        }
                        //------------------------------------------------------------------------
                        // process also messages requesting reply
                        //------------------------------------------------------------------------
                        if ((rxmessage.baRxMessageData[7] & 0x80) == 0x80) // process only messages requesting reply
                        {
                            switch (uiChannelId)
                            {
                                // For id 3 in a reply-request message only the timestamps and a
                                // full refresh are done; the payload is not read.
                                case 3:
                                    {
                                        // last com time, just for record
                                        // alarms not valid data, just activate update at this moment
                                        DevReadBackDataTLS.LastComTimeTLS = item.LastComTimeTCP = System.DateTime.Now;
                                        item.UpdateAllPropertyChanged();
                                        DevReadBackDataTLS.UpdateAllPropertyChanged();
                                        return;
                                    }
                                case 26: // remote message, passed on to the receive delegate
                                    {
                                        // The uploader frame is unpacked the way TxMsg_Bld packed
                                        // it: byte 8 is the command and every byte after it is
                                        // data, so a 12-byte frame yields a command plus 3 data
                                        // bytes.
                                        byte[] data = rxmessage.baRxMessageData;
                                        ZennoTec.Message msg = new ZennoTec.Message();
                                        msg.Cmd = data[idx];
                                        msg.Data = new byte[(byte)(data.Length - idx - 1)];
                                        Array.Copy(data, idx + 1, msg.Data, 0, msg.Data.Length);
                                        msg.WaitForReplay = false;
                                        BldRxDelegate?.Invoke(msg);
                                        return;
                                    }
                            }
                            // Ids other than 3 and 26 in a reply-request message are ignored.
                            break;
                        }


                    }
                }
            }
        }

        public byte[] TxMsg_ReadChnannelVal(byte subDevAddr, byte bChannelID)
        {
            // Payload is the channel code, a 0x00 read marker, then bReadArgsLengthInBytes zero
            // bytes; a channel with two read argument bytes gives four bytes in total.
            byte[] baTxMessageData = new byte[saChannels[bChannelID].bReadArgsLengthInBytes + 2], channelWriteData = new byte[0];

            baTxMessageData[0] = saChannels[bChannelID].bChannel_code;
            baTxMessageData[1] = (byte)0x00; // read

            // Response flag 1 here and WAIT_REPLY below make every read expect an answer; the
            // returned buffer is the full framed message as queued.
            byte[] msgBuffer = CreateCompleteTxMessage(subDevAddr, baTxMessageData, 1);
            SerialCom.SendMessage(msgBuffer, WAIT_REPLY);
            return msgBuffer;
        }

        /// <summary>
        /// Builds the same frame as the overload above but queues it with the given priority.
        /// </summary>
        public byte[] TxMsg_ReadChnannelVal(byte subDevAddr, byte bChannelID, MsgPriority priority)
        {
            byte[] baTxMessageData = new byte[saChannels[bChannelID].bReadArgsLengthInBytes + 2], channelWriteData = new byte[0];

            baTxMessageData[0] = saChannels[bChannelID].bChannel_code;
            baTxMessageData[1] = (byte)0x00; // read

            byte[] msgBuffer = CreateCompleteTxMessage(subDevAddr, baTxMessageData, 1);
            SerialCom.SendMessage(msgBuffer, WAIT_REPLY, priority);
            return msgBuffer;
        }


        /// <summary>
        /// Payload is the channel code, a 0x80 write marker, then bData; the buffer is sized from
        /// bData.Length, not from the channel's declared write length.
        /// </summary>
        public void TxMsg_WriteChnannelVal(byte subDevAddr, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            byte[] baTxMessageData = new byte[bData.Length + 2], channelWriteData = new byte[0];

            Protocol_TLS_4_90.sChannel channelItem = saChannels[bChannelID];

            baTxMessageData[0] = channelItem.bChannel_code;
            baTxMessageData[1] = (byte)0x80; // write

            // For a channel with no write arguments the two header bytes are followed by
            // bData.Length zero bytes, since the buffer is still sized from bData.
            if (channelItem.bWriteArgsLengthInBytes > 0)
            {
                Array.Copy(bData, 0, baTxMessageData, 2, bData.Length);     //Copy data for sending into buffer for sending data over RS485
            }

            byte[] msgBuffer = CreateCompleteTxMessage(subDevAddr, baTxMessageData, bResponseRequest);

            // Any nonzero bResponseRequest waits for a reply; every write goes out at Control
            // priority.
            SerialCom.SendMessage(msgBuffer, Convert.ToBoolean(bResponseRequest), MsgPriority.Control);
        }

        public void TxMsg_SetOutputVoltage(byte subDevAddr, double dVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {

            UInt16 uiControlBits;
            // Bit 2 is set by bOutEnabled, bit 0 by bClearErrors and bit 4 by bSaveToEeprom; the
            // highest bit used is 4, so the upper byte is always zero.
            if (bOutEnabled == true) { uiControlBits = (UInt16)(1 << 2); }
            else { uiControlBits = (UInt16)(0 << 2); }
            if (bClearErrors == true) { uiControlBits |= (UInt16)(1 << 0); }
            if (bSaveToEeprom) { uiControlBits |= (UInt16)(1 << 4); }
            // Divides by 10 and the cast truncates toward zero: 24000 becomes 2400 and 24009 also
            // 2400.
            UInt16 dValue = (UInt16)(dVoltage / 10d);

            if (bSendOver2ndCOM == false)
            {
                // Six bytes are written below, so this path relies on channel index 3 declaring at
                // least four write argument bytes.
                byte[] baTxMessageData = new byte[0], channelWriteData = new byte[saChannels[3].bWriteArgsLengthInBytes + 2];

                channelWriteData[0] = Protocol_TLS_4_90.saChannels[3].bChannel_code;
                channelWriteData[1] = 0x80;
                channelWriteData[2] = (byte)(dValue >> 8);
                channelWriteData[3] = (byte)(dValue & 0xFF);
                channelWriteData[4] = (byte)(uiControlBits >> 8);
                channelWriteData[5] = (byte)(uiControlBits & 0xFF);

                byte[] msgBuffer = CreateCompleteTxMessage(subDevAddr, channelWriteData, 1);
                SerialCom.SendMessage(msgBuffer, WAIT_REPLY, MsgPriority.Control);
            }
            else
            {
                // The second COM frame is sent raw, without CreateCompleteTxMessage or any
                // address, so subDevAddr plays no part here; only the low control byte goes out,
                // which loses nothing because the upper byte is zero.
                byte[] baTxMessageData = new byte[5];
                baTxMessageData[0] = saChannels[3].bChannel_code;
                baTxMessageData[1] = (byte)(dValue >> 8);
                baTxMessageData[2] = (byte)(dValue & 0xFF);
                baTxMessageData[3] = (byte)(uiControlBits & 0xFF);
                // CRC8 gets the buffer and length 4, so it covers the code, the two value bytes
                // and the control byte.
                baTxMessageData[4] = (byte)CRC8(baTxMessageData, baTxMessageData.Length - 1);

                SerialCom.SendMessage(baTxMessageData, WAIT_REPLY, MsgPriority.Control);
            }
        }


        public void TxMsg_Control(byte subDevAddr, bool enStandByMode, bool enSwInhibit, bool isTwoPhaseOperation, bool isThreePhaseOperation, bool enSWOVP, bool saveToEeprom)
        {
            // Each flag sets one bit starting from 0; standby with SW OVP and save to EEPROM gives
            // 0x0001 | 0x0010 | 0x8000 = 0x8011, sent as 0x80 then 0x11.
            UInt16 uiControlBits = 0;
            if (enStandByMode == true) { uiControlBits = (UInt16)(0x0001); }
            if (enSwInhibit == true) { uiControlBits |= (UInt16)(0x0002); }
            if (isTwoPhaseOperation == true) { uiControlBits |= (UInt16)(0x0004); }
            if (isThreePhaseOperation == true) { uiControlBits |= (UInt16)(0x0008); }
            if (enSWOVP == true) { uiControlBits |= (UInt16)(0x0010); }
            if (saveToEeprom == true) { uiControlBits |= (UInt16)(0x8000); }

            UInt16 value = uiControlBits;
            byte[] valueArray = new byte[2];
            valueArray[0] = (byte)(value >> 8);
            valueArray[1] = (byte)(value & 0xFF);

            // NO_REPLY becomes a 0 response flag, so SendMessage does not wait for an answer to
            // this write on channel index 17.
            TxMsg_WriteChnannelVal(subDevAddr, 17, valueArray, Convert.ToByte(NO_REPLY));

        }


    }


}
