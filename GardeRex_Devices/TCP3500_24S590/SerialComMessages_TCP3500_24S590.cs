/*
 * Builds command frames for a power supply, sends them through SerialCom and decodes the replies
 * into read-back data. ExecuteRxedMessages filters each received frame by sender and matches its
 * channel code in the Protocol_TCP3500_24S590 channel table. It then stores scaled readings,
 * status words, firmware text, EEPROM bytes or calibration constants in DevReadBackData and
 * CalReadBackData, or forwards bootloader frames to BldRxDelegate. The TxMsg methods lay out
 * channel code, read or write flag and arguments, and wrap them with CreateCompleteTxMessage. A
 * 100 ms timer sends one EEPROM packet per tick while a read or write is flagged; read replies
 * append to EepromContent, which a later write reads back.
 */
using GARDEREX_Library;
using System;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Timer = System.Timers.Timer;
using System.Runtime.CompilerServices;
using static GARDEREX_Library.Protocol;
using ZennoTec;
using GardeRex_Devices.StaticMethods;
using FenriTro;


namespace GardeRex_Devices.TCP3500_24S590
{
    /// <summary>
    /// One instance serves one base device address. The EEPROM transfer flags and indices below are
    /// shared between the public EEPROM calls and the timer callback.
    /// </summary>
    public class SerialComMessages_TCP3500_24S590
    {
        /// <summary>
        /// Variable to indentiy if WPF based application
        /// </summary>
        public bool IsWPFApp = false;
        /// <summary>
        /// Holds live values, status words, firmware text, the connected-device list and EEPROM
        /// content, all filled by ExecuteRxedMessages.
        /// </summary>
        public BindingData_TCP3500_24S590 DevReadBackData;
        /// <summary>
        /// Receives the calibration constants and debug status words decoded from replies.
        /// </summary>
        public BindingData_Calibration CalReadBackData;
        /// <summary>
        /// Called with the sender address and the whole frame for bootloader replies. When it is
        /// null those replies are dropped, and its return value is ignored.
        /// </summary>
        public BldRxMsgDelegate BldRxDelegate;
        private byte _BaseDevAddr;
        /// <summary>
        /// Set by ReadEeprom and cleared by ReadEepromPacket once all packets are sent; while it is
        /// true, each timer tick sends the next read request.
        /// </summary>
        private bool bReadEeprom = false;
        private byte bReadEepromTotalPackets = 0;
        private byte bReadEepromPacketIdx = 0;
        /// <summary>
        /// The write counterpart: set by WriteEeprom and cleared by WriteEepromPacket after the
        /// last packet.
        /// </summary>
        private bool bWriteEeprom = false;
        private byte bWriteEepromTotalPackets = 0;
        private byte bWriteEepromPacketIdx = 0;
        /// <summary>
        /// Chosen in WriteEeprom, it selects the customer EEPROM channel for every write packet;
        /// reads always use the full EEPROM channel.
        /// </summary>
        private bool bCustomerOnly = false;
        /// <summary>
        /// With no SynchronizingObject set, Elapsed runs on a thread-pool thread, so the EEPROM
        /// state it touches changes off the caller's thread.
        /// </summary>
        private Timer tmrSend = new Timer();
        public byte DataIdx = 8;
        public LogFile_TCP3500_24S590 LogToFile = new LogFile_TCP3500_24S590();
        public Uploader uploadObj = new Uploader();

        /// <summary>
        /// Frames from this sender are processed, and the timer-driven EEPROM packets are addressed
        /// to it.
        /// </summary>
        public byte BaseDevAddr
        {
            get
            {
                return _BaseDevAddr;
            }
            set
            {
                _BaseDevAddr = value;
            }
        }
        /// <summary>
        /// Converted to 1 or 0 with Convert.ToByte wherever a response-request byte is needed.
        /// </summary>
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        /// <summary>
        /// The send timer starts at once, but its ticks do nothing until an EEPROM read or write is
        /// requested.
        /// </summary>
        public SerialComMessages_TCP3500_24S590(byte baseDevAddress)
        {
            BaseDevAddr = baseDevAddress;
            DevReadBackData = new BindingData_TCP3500_24S590();
            CalReadBackData = new BindingData_Calibration();
            tmrSend.Elapsed += tmrSend_Tick;
            tmrSend.Interval = 100;
            tmrSend.Start();
        }

        /// <summary>
        /// Judging by the indices used, byte 3 of a frame carries an address, byte 6 the channel
        /// code, and byte 7 a control byte whose 0x80 bit marks a reply to a broadcast. The payload
        /// starts at byte 8.
        /// </summary>
        public void ExecuteRxedMessages(RxMessage message)
        {

            var obbetixMessage = message;

            #region Handle search connected devices
            // While a device search is active, any frame on the control-status channel adds its
            // sender to DevicesConnectedList, unless that address is already listed as decimal
            // text.
            if ((this.DevReadBackData.SearchConnectedDevices) && (obbetixMessage.baRxMessageData[6] == GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.PS_CTRL_STATUS].bChannel_code))
            {
                // Check if device exists
                var device = DevReadBackData.DevicesConnectedList.FirstOrDefault(x => x.sAddress.Equals(obbetixMessage.bSenderAddress.ToString()));
                if (device == null)
                {
                    // Device not existing, add to list
                    Action addDevice = () =>
                    {
                        this.DevReadBackData.DevicesConnectedList.Add(new BindingData_TCP3500_24S590.ConnectedDevice()
                        {
                            sAddress = obbetixMessage.baRxMessageData[3].ToString(),
                            uiFwRevision = GetFwRevision(obbetixMessage.baRxMessageData),
                            bSelected = false,
                        });
                    };
                    // With a WPF application running, the add is queued to its dispatcher so the
                    // list changes on the UI thread; without one it runs at once.
                    if (System.Windows.Application.Current != null)
                    {
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(addDevice, null);
                    }
                    else
                    {
                        addDevice();
                    }
                }
            }
            #endregion

            // Check if Tx Was to me
            byte chCode = obbetixMessage.baRxMessageData[6];
            // A frame is handled if it comes from BaseDevAddr, or if its channel code is 234 and
            // its sender is already in the connected list; otherwise nothing below runs.
            if (obbetixMessage.bSenderAddress == this.BaseDevAddr ||
                (
                    chCode == 234 &&
                    DevReadBackData.DevicesConnectedList.FirstOrDefault(x => x.sAddress.Equals(message.bSenderAddress.ToString())) != null
                 ))
            {
                // Determine channel used
                byte bIdx_ChId_Ctl = 0;
                // This is the payload start. The two bRxDataIdx++ arguments are evaluated left to
                // right, so byte 8 becomes the high byte and byte 9 the low byte.
                byte bRxDataIdx = 8;
                // If upload on going all data except PID_BOOTLOADER_CTRL should be processed, because
                // user might have opened another window that use normal data.
                for (int x = 0; x < 27; x++)
                {
                    if (chCode == GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[x].bChannel_code)
                    {
                        // Channel found //
                        bIdx_ChId_Ctl = GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[x].bChannel_id;

                        // check if message is a response to a BCAST message
                        if ((obbetixMessage.baRxMessageData[7] & 0x80) != 0x80)
                        {
                            // Each channel writes a fixed ReadBackValues slot, and slot order is
                            // not channel order. For example, bytes 0x12 and 0xC0 give 4800, and
                            // with a dRes of 0.01 the slot becomes 48.00.
                            switch (bIdx_ChId_Ctl)
                            {
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.PS_VOUT_SET:
                                    DevReadBackData.ReadBackValues[5].Value = RxDataConvert.ReadAsUInt16(obbetixMessage.baRxMessageData[bRxDataIdx++],
                                                                          obbetixMessage.baRxMessageData[bRxDataIdx++], GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.PS_VOUT_SET].dRes, 2);
                                    break;
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.PS_ISET_MAX:
                                    DevReadBackData.ReadBackValues[1].Value = RxDataConvert.ReadAsUInt16(obbetixMessage.baRxMessageData[bRxDataIdx++],
                                                                          obbetixMessage.baRxMessageData[bRxDataIdx++], GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.PS_ISET_MAX].dRes, 2);
                                    break;
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.PS_VOUT_MEAS:
                                    DevReadBackData.ReadBackValues[2].Value =
                                          RxDataConvert.ReadAsUInt16(obbetixMessage.baRxMessageData[bRxDataIdx++],
                                          obbetixMessage.baRxMessageData[bRxDataIdx++], GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.PS_VOUT_MEAS].dRes, 2);
                                    break;
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.PS_IOUT_MEAS:
                                    DevReadBackData.ReadBackValues[3].Value =
                                          RxDataConvert.ReadAsUInt16(obbetixMessage.baRxMessageData[bRxDataIdx++],
                                          obbetixMessage.baRxMessageData[bRxDataIdx++], GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.PS_IOUT_MEAS].dRes, 2);
                                    break;
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.PS_VOUT_HIGH_MEAS:
                                    DevReadBackData.ReadBackValues[4].Value =
                                          RxDataConvert.ReadAsUInt16(obbetixMessage.baRxMessageData[bRxDataIdx++],
                                          obbetixMessage.baRxMessageData[bRxDataIdx++], GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.PS_VOUT_HIGH_MEAS].dRes, 2);
                                    break;
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.PS_VOUT_LOW_MEAS:
                                    DevReadBackData.ReadBackValues[0].Value =
                                          RxDataConvert.ReadAsUInt16(obbetixMessage.baRxMessageData[bRxDataIdx++],
                                          obbetixMessage.baRxMessageData[bRxDataIdx++], GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.PS_VOUT_LOW_MEAS].dRes, 2);
                                    break;
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.PS_TEMP_INTERNAL_MEAS:
                                    // Temperatures use the signed reader, so readings below zero
                                    // keep their sign.
                                    DevReadBackData.ReadBackValues[6].Value =
                                          RxDataConvert.ReadAsInt16(obbetixMessage.baRxMessageData[bRxDataIdx++],
                                          obbetixMessage.baRxMessageData[bRxDataIdx++], GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.PS_TEMP_INTERNAL_MEAS].dRes, 2);
                                    break;
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.PS_TEMP_EXTERNAL_MEAS:
                                    DevReadBackData.ReadBackValues[7].Value =
                                          RxDataConvert.ReadAsInt16(obbetixMessage.baRxMessageData[bRxDataIdx++],
                                          obbetixMessage.baRxMessageData[bRxDataIdx++], GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.PS_TEMP_EXTERNAL_MEAS].dRes, 2);
                                    break;
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.PS_PIN_MEAS:
                                    DevReadBackData.ReadBackValues[8].Value = RxDataConvert.ReadAsUInt16(obbetixMessage.baRxMessageData[bRxDataIdx++],
                                                                          obbetixMessage.baRxMessageData[bRxDataIdx++], GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.PS_PIN_MEAS].dRes, 2);
                                    break;
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.PS_STATUS_WORDS_PSU:
                                    // Convert status
                                    var psu = obbetixMessage.baRxMessageData;
                                    // Status words are big-endian at bytes 8 and 9 and shown as
                                    // four hex digits; for example, 0x00 and 0x2A give "0x002A".
                                    // The raw word also goes to element 0 of its status array.
                                    var PsuArr = (ushort)(psu[8] << 8 | psu[9]);
                                    DevReadBackData.StatusWordsPSUStatus[0] = PsuArr;
                                    DevReadBackData.ReadBackValues[9].Value = "0x" + PsuArr.ToString("X").PadLeft(4, '0');
                                    break;
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.PS_STATUS_WORDS_ERROR_1:
                                    // Convert status
                                    var err1 = obbetixMessage.baRxMessageData;
                                    var Err1Arr = (ushort)(err1[8] << 8 | err1[9]);
                                    DevReadBackData.StatusWordsError1[0] = Err1Arr;
                                    DevReadBackData.ReadBackValues[10].Value = "0x" + Err1Arr.ToString("X").PadLeft(4, '0');
                                    break;
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.PS_STATUS_WORDS_ERROR_2:
                                    // Convert status
                                    var err2 = obbetixMessage.baRxMessageData;
                                    var Err2Arr = (ushort)(err2[8] << 8 | err2[9]);
                                    DevReadBackData.StatusWordsError2[0] = Err2Arr;
                                    DevReadBackData.ReadBackValues[11].Value = "0x" + Err2Arr.ToString("X").PadLeft(4, '0');
                                    break;
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.PS_STATUS_WORDS_WARNING:
                                    // Convert status
                                    var warn = obbetixMessage.baRxMessageData;
                                    var WarnArr = (ushort)(warn[8] << 8 | warn[9]);
                                    DevReadBackData.StatusWordsWarning[0] = WarnArr;
                                    DevReadBackData.ReadBackValues[12].Value = "0x" + WarnArr.ToString("X").PadLeft(4, '0');
                                    break;
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.PS_STATUS_WORDS_CTRL:
                                    // Convert status
                                    var ctrl = obbetixMessage.baRxMessageData;
                                    var CtrlArr = (ushort)(ctrl[8] << 8 | ctrl[9]);
                                    DevReadBackData.StatusWordsPSUControl[0] = CtrlArr;
                                    DevReadBackData.ReadBackValues[13].Value = "0x" + CtrlArr.ToString("X").PadLeft(4, '0');
                                    break;
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.BOOTLOADER_CTRL:
                                    BldRxDelegate?.Invoke(obbetixMessage.bSenderAddress, obbetixMessage.baRxMessageData);
                                    break;
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.FW_VER:
                                    var ver = obbetixMessage.baRxMessageData;
                                    DevReadBackData.ReadBackValues[14].Value = GetFwRevision(ver);
                                    break;
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.EEPROM_CUST_TRANSFER:
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.EEPROM_TRANSFER:
                                    {
                                        ushort uiEepromAddress;
                                        byte bEepromStatus;
                                        // The reply holds a two-byte address followed by data
                                        // bytes. A frame too short to carry them yields null,
                                        // which AddEepromData ignores.
                                        byte[] baEepromContent = RxMsg_ReadEepromData(obbetixMessage.baRxMessageData, out bEepromStatus, out uiEepromAddress);
                                        // Here IsWPFApp, not Application.Current, decides whether
                                        // the append is queued on the dispatcher.
                                        if (IsWPFApp)
                                        {
                                            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => AddEepromData(baEepromContent, uiEepromAddress)), null);
                                        }
                                        else
                                        {
                                            AddEepromData(baEepromContent, uiEepromAddress);
                                        }
                                    }
                                    break;
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.PS_CALIBR_CTRL:
                                    byte bCalibrStatus, bCalibrDataPointer;
                                    ushort uiCalibrData;
                                    // The returned word is 0xFFFF when the reply carries no value,
                                    // and it is still stored under the pointer taken from byte 8.
                                    uiCalibrData = RxMsg_ReadCalibrationData(obbetixMessage.baRxMessageData, out bCalibrStatus, out bCalibrDataPointer);
                                    UpdateCalibrationData(uiCalibrData, bCalibrDataPointer);
                                    break;
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.PS_DEBUG_STATUSWORDS:
                                    // Parsed twice, so DevReadBackData and CalReadBackData each
                                    // get their own array rather than sharing one.
                                    DevReadBackData.uiaDebugStatusWords = RxMsg_ReadDebugStatusWordValue(obbetixMessage.baRxMessageData, out bCalibrStatus);
                                    CalReadBackData.uiaCalDebugStatusWords = RxMsg_ReadDebugStatusWordValue(obbetixMessage.baRxMessageData, out bCalibrStatus);
                                    break;
                            }
                            // Every handled non-broadcast frame refreshes LastComTime and raises
                            // change notifications, even for matched channels with no case above.
                            DevReadBackData.LastComTime = DateTime.Now;
                            // Exceptions from the change notifications are swallowed, so frame
                            // handling still reaches the break below.
                            try
                            {
                                DevReadBackData.UpdateAllPropertyChanged();
                            }
                            catch { }
                            // Leaves the channel scan once the frame has been handled.
                            break;
                        }

                        // PID response to BCAST message. Just receiving a response is good enough //
                        else
                        {
                            // For broadcast replies only receipt matters. A set-voltage reply
                            // refreshes LastComTime and the notifications, a bootloader reply is
                            // forwarded, and other channels are ignored.
                            switch (bIdx_ChId_Ctl)
                            {
                                case (byte)GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.PS_VOUT_SET:
                                    // Update Read Back Values On all //
                                    DevReadBackData.LastComTime = DateTime.Now;
                                   DevReadBackData.UpdateAllPropertyChanged();
                                    break;
                                // Bootloader response
                                case (byte)Protocol_TCP3500_24S590.CTLCHANNEL.BOOTLOADER_CTRL:
                                    BldRxDelegate?.Invoke(obbetixMessage.bSenderAddress, obbetixMessage.baRxMessageData);
                                    break;                                
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a read request with the channel code, 0 as the read flag, then
        /// bReadArgsLengthInBytes zero bytes, and response request 1. bChannelID is used directly
        /// as the channel-table index, and the framed bytes are returned after SendMessage is
        /// called.
        /// </summary>
        public byte[] TxMsg_ReadChnannelVal(byte devAddr, byte bChannelID)
        {
            byte[] baTxMessageData = new byte[GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)bChannelID].bReadArgsLengthInBytes + 2];
            // Channel
            baTxMessageData[0] = GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)bChannelID].bChannel_code;
            // Argument {0=read, 1=write}
            baTxMessageData[1] = 0;
            byte[] baCompleteTxMessage = GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CreateCompleteTxMessage(devAddr, baTxMessageData, 1);
            SerialCom.SendMessage(baCompleteTxMessage, WAIT_REPLY);
            return baCompleteTxMessage;
        }
        /// <summary>
        /// Builds the same request as above, queued with the given priority.
        /// </summary>
        public byte[] TxMsg_ReadChnannelVal(byte subDevAddr, byte bChannelID, MsgPriority priority)
        {
            byte[] baTxMessageData = new byte[GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)bChannelID].bReadArgsLengthInBytes + 2];
            // Channel
            baTxMessageData[0] = GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)bChannelID].bChannel_code;
            // Argument {0=read, 1=write}
            baTxMessageData[1] = 0;
            byte[] baCompleteTxMessage = GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CreateCompleteTxMessage(subDevAddr, baTxMessageData, 1);
            SerialCom.SendMessage(baCompleteTxMessage, WAIT_REPLY, priority);
            return baCompleteTxMessage;
        }
        /// <summary>
        /// Builds the same request with argument bytes copied from data. data must hold at least
        /// bReadArgsLengthInBytes bytes or Array.Copy throws, and any extra bytes are not sent.
        /// </summary>
        public byte[] TxMsg_ReadChnannelVal(byte devAddr, byte bChannelID, byte[] data)
        {
            byte[] baTxMessageData = new byte[GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)bChannelID].bReadArgsLengthInBytes + 2];
            // Channel
            baTxMessageData[0] = GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)bChannelID].bChannel_code;
            // Argument {0=read, 1=write}
            baTxMessageData[1] = 0;

            Array.Copy(data, 0, baTxMessageData, 2, GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)bChannelID].bReadArgsLengthInBytes);
            byte[] baCompleteTxMessage = GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CreateCompleteTxMessage(devAddr, baTxMessageData, 1);
            SerialCom.SendMessage(baCompleteTxMessage, WAIT_REPLY);
            return baCompleteTxMessage;
        }

        /// <summary>
        /// Builds a write frame sized from bData rather than the table: channel code, 0x80 as the
        /// write flag, then the data. The response-request byte also decides whether SendMessage
        /// waits, and the frame goes at high priority.
        /// </summary>
        public void TxMsg_WriteChnannelVal(byte subDevAddr, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            byte[] baTxMessageData = new byte[bData.Length + 2];
            // Channel
            baTxMessageData[0] = GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)bChannelID].bChannel_code;
            // Argument {0=read, 1=write}
            baTxMessageData[1] = 0x80;
            // For channels with no write arguments in the table, zero bytes are sent in place of
            // bData.
            if (GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)bChannelID].bWriteArgsLengthInBytes > 0)
            {
               Array.Copy(bData, 0, baTxMessageData, 2, bData.Length);
            }
            byte[] baCompleteTxMessage = TCP3500_24S590.Protocol_TCP3500_24S590.CreateCompleteTxMessage(subDevAddr, baTxMessageData, bResponseRequest);
            SerialCom.SendMessage(baCompleteTxMessage, Convert.ToBoolean(bResponseRequest), MsgPriority.HIGH);
        }

        /// <summary>
        /// Sets the output voltage with a status word built from the flags: 0x04 enables output,
        /// 0x01 clears errors and 0x10 saves to EEPROM. For example, enabled and saved gives
        /// 0x0014.
        /// </summary>
        public void TxMsg_SetOutputVoltage(byte subDevAddr, UInt16 dVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            UInt16 STATUS = 0;
            if (bOutEnabled)
            {
                STATUS = (UInt16)0x04;
            }
            else
            {
                STATUS = (UInt16)0x00;
            }
            if (bClearErrors)
            {
                STATUS = (UInt16)(STATUS | (UInt16)0x01);
            }
            // Even if 2nd SCI send, please save user-entered Vout value //
            if(bSaveToEeprom)
            {
                STATUS = (UInt16)(STATUS | (UInt16)0x10);
            }

            // The framed write on the set-voltage channel fills indices 2 to 5, so the table must
            // give at least four write-argument bytes.
            if (!bSendOver2ndCOM)
            {
                // Send VOUT through PMBus
                byte[] baTxMessageData = new byte[GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.PS_VOUT_SET].bWriteArgsLengthInBytes + 2];
                // Channel
                baTxMessageData[0] = GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.PS_VOUT_SET].bChannel_code;
                // Argument {0=read, 1=write}
                baTxMessageData[1] = 0x80;


                // Voltage and status are sent big-endian, so 4800 becomes 0x12, 0xC0.
                baTxMessageData[2] = (byte)(dVoltage >> 8);
                baTxMessageData[3] = (byte)(dVoltage & 255);
                baTxMessageData[4] = (byte)(STATUS >> 8);
                baTxMessageData[5] = (byte)(STATUS & 255);

                byte[] baCompleteTxMessage = GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CreateCompleteTxMessage(subDevAddr, baTxMessageData, 1);
                SerialCom.SendMessage(baCompleteTxMessage, true, MsgPriority.HIGH);
            }
            else
            {
                // Send VOUT through 2ND SERIAL
                byte[] baTxMessageData = new byte[5];
                // Channel
                baTxMessageData[0] = GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.PS_VOUT_SET].bChannel_code;

                // The second-port path sends a bare five-byte frame without
                // CreateCompleteTxMessage: code, voltage high and low, and only the low status
                // byte, so status bits above 0xFF are not sent.
                baTxMessageData[1] = (byte)(dVoltage >> 8);
                baTxMessageData[2] = (byte)(dVoltage & 255);
                baTxMessageData[3] = (byte)(STATUS & 255);
                // CRC8 gets the buffer and a length of 4, and its result fills the last byte.
                baTxMessageData[4] = (byte)TCP3500_24S590.Protocol_TCP3500_24S590.CRC8(baTxMessageData, baTxMessageData.Length - 1);

                SerialCom.SendMessage(baTxMessageData, true, MsgPriority.HIGH);
            }
        }

        /// <summary>
        /// Packs the control flags into one word and writes it to the control status-word channel
        /// without waiting for a reply.
        /// </summary>
        public void TxMsg_Control(byte subDevAddr, bool enStandByMode, bool enSwInhibit, bool isTwoPhaseOperation, bool isThreePhaseOperation, bool enSWOVP, bool saveToEeprom)
        {
            int LocVal = 0;

            LocVal |= enStandByMode ? 0x0001 : 0x0000;
            LocVal |= enSwInhibit ? 0x0002 : 0x0000;
            LocVal |= isTwoPhaseOperation ? 0x0004 : 0x0000;
            LocVal |= isThreePhaseOperation ? 0x0008 : 0x0000;
            LocVal |= enSWOVP ? 0x0010 : 0x0000;
            // Bit 15 requests saving; for example, standby plus save gives 0x8001, sent as 0x80
            // then 0x01.
            LocVal |= saveToEeprom ? 0x8000 : 0x0000;

            byte[] baWriteArgs = new byte[2];
            baWriteArgs[0] = (byte)(LocVal >> 8);
            baWriteArgs[1] = (byte)LocVal;

            this.TxMsg_WriteChnannelVal(subDevAddr, (byte)GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.PS_STATUS_WORDS_CTRL, baWriteArgs, Convert.ToByte(NO_REPLY));
        }

        /// <summary>
        /// Returns true in every case.
        /// </summary>
        static public bool NoMoreMessagesExpected()
        {
            return (true);
        }

        // Bootloader functions
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, UInt16 uiBootControl,
                                                  UInt16 uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // The bootloader frame is code, 0x80, the low byte of uiBootControl, the packet number
            // big-endian, the packet bytes and a trailing CRC8 byte. The CRC lands in the last
            // slot only if the table gives four write-argument bytes, and the method returns true
            // whatever the send does.
            byte[] data = new byte[TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.BOOTLOADER_CTRL].bWriteArgsLengthInBytes + baPacketData.Length + 1];
            // Channel
            byte bIdx_ChId_Ctl = (byte)(int)TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.BOOTLOADER_CTRL;
            data[0] = TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)bIdx_ChId_Ctl].bChannel_code;
            data[1] = 0x80;
            data[2] = (byte)uiBootControl;
            data[3] = (byte)(uiPacketNumber >> 8);
            data[4] = (byte)(uiPacketNumber);
            for (int x = 0; x < baPacketData.Length; x++)
            {
                data[5 + x] = baPacketData[x];
            }
            // CRC8 is given the count of every byte before the final slot.
            data[5 + baPacketData.Length] = (byte)TCP3500_24S590.Protocol_TCP3500_24S590.CRC8(data, data.Length - 1);

            byte[] baCompleteTxMessage = TCP3500_24S590.Protocol_TCP3500_24S590.CreateCompleteTxMessage(bReceiverAddress, data, 1);
            SerialCom.SendMessage(baCompleteTxMessage, Convert.ToBoolean(WAIT_REPLY));

            return (true);
        }

        public static void ResetTxBuffer()
        {
        }

        /////////////////// Eeprom ///////////////////

        public void ReadEeprom()
        {
            // Requests 8 packets of 32 bytes, which is 256 bytes from address 0. Clearing
            // EepromContent first lets the replies append to an empty list.
            bReadEepromTotalPackets = 8;
            bReadEepromPacketIdx = 0;

            DevReadBackData.EepromContent.Clear();
            tmrSend.Interval = 100;
            bReadEeprom = true;
        }

        private void ReadEepromPacket()
        {
            if (bReadEepromPacketIdx < bReadEepromTotalPackets)
            {
                // The packet index times 32 gives the address, so packet 3 reads from 96. The next
                // request goes out on the next tick without waiting for this reply.
                TxMsg_ReadEepromData(BaseDevAddr, (ushort)(bReadEepromPacketIdx * 32), 32, false);
                bReadEepromPacketIdx++;
            }
            else
            {
                tmrSend.Interval = 100;
                // Clearing the flag stops later ticks from sending read packets.
                bReadEeprom = false;
            }
        }

        /// <summary>
        /// Starts a write of 16 packets of 16 bytes from EEPROM content read earlier. It returns
        /// false and starts nothing when EepromContent is empty.
        /// </summary>
        public bool WriteEeprom(bool customerOnly)
        {
            if (DevReadBackData.EepromContent.Count>0)
            {
                // Only emptiness is checked, yet the packets read entries 0 to 255, so
                // EepromContent needs 256 entries.
                bWriteEepromTotalPackets = 16;
                bWriteEepromPacketIdx = 0;
                bCustomerOnly = customerOnly;
                tmrSend.Interval = 100;
                bWriteEeprom = true;
                return true;
            }
            else
            {
                return false;
            }
        }

        private void WriteEepromPacket()
        {
            byte size = 16;
            byte[] eepromBytes = new byte[size];

            if (bWriteEepromPacketIdx < bWriteEepromTotalPackets)
            {
                for (int i = 0; i < eepromBytes.Length; i++)
                {
                    // Each entry's sValDec text is parsed back to a byte, so packet 2 sends
                    // entries 32 to 47 to address 32. Text that is not a number from 0 to 255
                    // makes Convert.ToByte throw.
                    eepromBytes[i] = Convert.ToByte(DevReadBackData.EepromContent[i + (size * bWriteEepromPacketIdx)].sValDec);
                }
                TxMsg_WriteEepromData(BaseDevAddr, (ushort)(bWriteEepromPacketIdx * size), (ushort)eepromBytes.Length, eepromBytes, bCustomerOnly);
                bWriteEepromPacketIdx++;
            }
            else
            {
                tmrSend.Interval = 100;
                bWriteEeprom = false;
            }
        }
        public bool IsWriteEepromInProgress()
        {
            return bWriteEeprom;
        }

        /// <summary>
        /// Each tick sends at most one read packet and one write packet; if both flags are set,
        /// both run in the same tick.
        /// </summary>
        private void tmrSend_Tick(object sender, EventArgs e)
        {
            if (bReadEeprom)
            {
                ReadEepromPacket();
            }

            if (bWriteEeprom)
            {
                WriteEepromPacket();
            }
        }

        /// <summary>
        /// Reads byte 7 as the control status and four big-endian words from bytes 8 to 15; bytes
        /// 0x01 and 0x02 at 8 and 9 give 0x0102 in element 0.
        /// </summary>
        public static ushort[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            ushort[] baDebugStatus = new ushort[4];
            bCtrlStatus = baRxMsgData[7];
            baDebugStatus[0] = (ushort)((((ushort)(baRxMsgData[9])) & 0x00ff) + (ushort)(((ushort)((baRxMsgData[8])) << 8)));
            baDebugStatus[1] = (ushort)((((ushort)(baRxMsgData[11])) & 0x00ff) + (ushort)(((ushort)((baRxMsgData[10])) << 8)));
            baDebugStatus[2] = (ushort)((((ushort)(baRxMsgData[13])) & 0x00ff) + (ushort)(((ushort)((baRxMsgData[12])) << 8)));
            baDebugStatus[3] = (ushort)((((ushort)(baRxMsgData[15])) & 0x00ff) + (ushort)(((ushort)((baRxMsgData[14])) << 8)));
            return baDebugStatus;
            
        }

        /// <summary>
        /// Formats bytes 8 to 13 as two-digit decimals in the form aa.bb.cc-dd.ee.ff, so 1, 2, 3,
        /// 0, 4, 10 gives "01.02.03-00.04.10". A frame too short throws inside the try and yields
        /// "DataError".
        /// </summary>
        private string GetFwRevision(byte [] data)
        {
            string ver;
            try
            {
                ver = (data[8] &0xff).ToString("00") + "." + (data[9] & 0xff).ToString("00") + "." + (data[10] & 0xff).ToString("00") + "-" +
                             (data[11] & 0xff).ToString("00") + "." + (data[12] & 0xff).ToString("00") + "." + (data[13] & 0xff).ToString("00");
            }
            catch
            {
                ver = "DataError";
            }
            return ver;
        }

        /// <summary>
        /// The read argument is the start address big-endian followed by the length in 16-bit
        /// words. 32 bytes are sent as 16, and an odd length rounds down.
        /// </summary>
        public void TxMsg_ReadEepromData(byte bDevAddr, ushort dataPointer, ushort uiLength, bool bCustomerOnly)
        {
            byte[] baProductID = new byte[3];
            // The enum value is cast to byte and later used as the channel-table index.
            byte eepromChannel = (byte)(bCustomerOnly ? Protocol_TCP3500_24S590.CTLCHANNEL.EEPROM_CUST_TRANSFER : Protocol_TCP3500_24S590.CTLCHANNEL.EEPROM_TRANSFER);

            baProductID[0] = (byte)(dataPointer >> 8);
            baProductID[1] = (byte)(dataPointer);
           
            baProductID[2] = (byte)(uiLength / 2);
            TxMsg_ReadChnannelVal(bDevAddr, eepromChannel, baProductID);
        }

        /// <summary>
        /// The write argument is the start address big-endian followed by the data. uiLength sizes
        /// the buffer, so baEepromData must not be longer than it, and response request 0 means
        /// SendMessage does not wait.
        /// </summary>
        public void TxMsg_WriteEepromData(byte bDevAddr, ushort dataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            byte[] baProductID = new byte[2 + uiLength];
            byte eepromChannel = (byte)(bCustomerOnly ? Protocol_TCP3500_24S590.CTLCHANNEL.EEPROM_CUST_TRANSFER : Protocol_TCP3500_24S590.CTLCHANNEL.EEPROM_TRANSFER);

            baProductID[0] = (byte)(dataPointer >> 8);
            baProductID[1] = (byte)(dataPointer);

            for (int x = 0; x < baEepromData.Length; x++)
            {
                baProductID[2 + x] = baEepromData[x];
            }
            TxMsg_WriteChnannelVal(bDevAddr, eepromChannel, baProductID, 0x00);
        }

        /// <summary>
        /// The data runs from byte 10 up to the byte before the last, so a 43-byte frame gives 32
        /// data bytes. Frames under 11 bytes yield null with address 0.
        /// </summary>
        public byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out ushort bEepromAddress)
        {
            byte bAddressLength = 2;
            byte[] baEepromData = null;

            bCtrlStatus = baRxMsgData[7];
            if (baRxMsgData.Length >= 8 + bAddressLength+1)
            {
                baEepromData = new byte[baRxMsgData.Length - 8 - bAddressLength - 1];
                bEepromAddress = (UInt16)((((byte)(baRxMsgData[8])) << 8) + (ushort)(((ushort)((byte)(baRxMsgData[9]))) & 0xff));
                Array.Copy(baRxMsgData, 8 + bAddressLength, baEepromData, 0, baEepromData.Length);
            }
            else
            {
                bEepromAddress = 0;
            }
            return baEepromData;
        }

        /// <summary>
        /// Appends entries with addresses counting up from uiAddress, so replies are stored in
        /// arrival order, not sorted by address. Convert.ToChar gives the character whose code is
        /// the byte value.
        /// </summary>
        public void AddEepromData(byte[] baStatus, UInt16 uiAddress)
        {
            if (baStatus != null)
            {
                for (int x = 0; x < baStatus.Length; x++)
                {
                    DevReadBackData.EepromContent.Add(new EepromData
                    {
                        sAddress = (uiAddress+x).ToString(),
                        sValHex = ((byte)baStatus[x]).ToString("X"),
                        sValAscii = Convert.ToChar(baStatus[x]).ToString(),
                        sValDec = baStatus[x].ToString()
                    });
                }
            }
        }

        /// <summary>
        /// Replaces the entry at index bAddress, treating list position as the EEPROM address;
        /// indices past the end are ignored.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            if (bAddress < DevReadBackData.EepromContent.Count)
            {
                DevReadBackData.EepromContent[bAddress] = new EepromData
                {
                    sAddress = bAddress.ToString(),
                    sValHex = bVal.ToString("X"),
                    sValAscii = Convert.ToChar(bVal).ToString(),
                    sValDec = bVal.ToString()
                };
            }
        }

        // CALIBRATION
        public ushort[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            // Sends a read request with the calibration pointer at byte 2. The reply arrives
            // through ExecuteRxedMessages, so this method itself returns null.
            byte[] data = new byte[2 + GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.PS_CALIBR_CTRL].bReadArgsLengthInBytes];
            // Channel
            data[0] = GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.PS_CALIBR_CTRL].bChannel_code;
            // Argument {0=read, 1=write}
            data[1] = 0;


            data[2] = bCalibPointer;


            byte[] baCompleteTxMessage = GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CreateCompleteTxMessage(bReceiverAddress, data, 1);
            SerialCom.SendMessage(baCompleteTxMessage, WAIT_REPLY, MsgPriority.HIGH);

            return null;
        }

        /// <summary>
        /// Byte 7 is the control status, byte 8 is returned as the pointer, and the value is bytes
        /// 9 and 10 big-endian.
        /// </summary>
        public static ushort RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            // 0=Ok // 1=Flash <-> eeprom     // 2=sample adc                     // 3=Update all adc in flash   // 4=write computed adc->temp in flash //
            // 5=virtual temp all sections   // 6=write update virtual temp      // 7=write all A/C constants    // 8= invalid data pointer              //
            byte CalibrStatus;
            bCalibrPointer = 0;
            bCtrlStatus = baRxMsgData[7];
            CalibrStatus = baRxMsgData[8];
            bCalibrPointer = CalibrStatus;
            // A value is read only when byte 1 exceeds 11; otherwise 0xFFFF is returned in place
            // of a value.
            if (baRxMsgData[1] > 11)
            {
                ushort CalibrValue = (ushort)((((ushort)(baRxMsgData[10])) & 0x00ff) + (ushort)(((ushort)(baRxMsgData[9])) << 8));
                return CalibrValue;
            }
            else
            {
                return 0xffff;
            }
        }

        public bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            // The write frame is code, 0x80, pointer, then uiData big-endian; for example, 1000 is
            // sent as 0x03, 0xE8. The method returns true whatever the send does.
            byte[] data = new byte[TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.PS_CALIBR_CTRL].bWriteArgsLengthInBytes + 2];
            // Channel
            data[0] = TCP3500_24S590.Protocol_TCP3500_24S590.saChannels[(int)TCP3500_24S590.Protocol_TCP3500_24S590.CTLCHANNEL.PS_CALIBR_CTRL].bChannel_code;
            // Argument {0=read, 1=write}
            data[1] = 0x80;

            // for PID_WRITE this is the calibration pointer and the 2bytes calibration data //
            data[2] = bCalibPointer;
            data[3] = (byte)(uiData >> 8);
            data[4] = (byte)(uiData & 255);

            byte[] baCompleteTxMessage = GardeRex_Devices.TCP3500_24S590.Protocol_TCP3500_24S590.CreateCompleteTxMessage(bReceiverAddress, data, 0);
            SerialCom.SendMessage(baCompleteTxMessage, WAIT_REPLY, MsgPriority.HIGH);

            return true;
        }

        public void UpdateCalibrationData(ushort uiValue, byte bCalibrPointer)
        {
            // Pointers from 17 up are dropped, and uiaCalibrationConstantsValues needs at least 17
            // elements for the ones kept.
            if (bCalibrPointer < 17)
            {
                ushort[] locCal = CalReadBackData.uiaCalibrationConstantsValues;
                locCal[bCalibrPointer] = uiValue;
                // The changed array is assigned back through the same member, so a setter there,
                // if present, runs.
                CalReadBackData.uiaCalibrationConstantsValues = locCal;
            }
        }
        /// <summary>
        /// Handlers get the sender address and the whole received frame.
        /// </summary>
        public delegate bool BldRxMsgDelegate(byte bRxAddr, byte[] baRxData);
    }
}
