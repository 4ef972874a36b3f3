/*
 * Builds outgoing request frames for the device and decodes values from received frames. Most
 * TxMsg_ methods fill a payload that starts with a channel code from saChannels and a control byte
 * (WRITE or 0). They then call CreateCompleteTxMessage, which puts the six-byte header in front
 * and adds the additive checksum at the end, and pass the frame to
 * GARDEREX_Library.SerialCom.SendMessage with a wait-reply flag. The RxMsg_ methods read whole
 * frames, as RxedMessageFrame stores them, at the absolute offsets in eFrameData.
 * SortRxedMessagesByAddress takes replies from the library's receive queue and passes each one to
 * the matching entries in DeviceManager.DevList.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Timers;
using System.Windows.Controls;
using System.Windows;
using JalraRen.INV_08_12_24;

namespace JalraRen.INV_08_12_24
{
    public static class SerialCom_INV_08_12_24
    {
#region TIMER
        const bool TMR_TIMEOUT_EN = true;
        const bool TMR_TIMEOUT_DIS = false;
#endregion

#region THREAD
        public static Thread readThread = null;
        public static Thread writeThread = null;
#endregion

#region SERIAL_COMMUNICATION
        public static Byte[] baDeviceAddressList = null;
#endregion

#region HEADER_FILE
#endregion


#region C#_FUNCTIONS
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

//#################################### BEGIN: Write methods ##################################################

        public static void TxMsg_SetPwmDuty(byte bDevAddr, UInt16 uiDuty, bool bReverseDirection, bool bEnable)
        {

            // A duty above 100 sends nothing and reports no error.
            if (uiDuty <= Protocol_INV_08_12_24.MAX_OUTPUT_PWM_VAL)
            {
                byte[] args = new byte[0];
                // The payload is channel 19's two write bytes plus the code and control byte, four
                // bytes in all, which makes an 11-byte frame.
                byte[] data = new byte[Protocol_INV_08_12_24.saChannels[(int)Protocol_INV_08_12_24.eChannelID.CHNID_MOTOR_CONTROL_REG].bWriteArgsLengthInBytes + 2];
                data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATA_CHANNEL - Protocol_INV_08_12_24.HEADER_LENGTH] = Protocol_INV_08_12_24.saChannels[(int)Protocol_INV_08_12_24.eChannelID.CHNID_MOTOR_CONTROL_REG].bChannel_code;
                data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_CONTROL_STAT - Protocol_INV_08_12_24.HEADER_LENGTH] = Protocol_INV_08_12_24.WRITE;
                // The duty fills the low 7 bits and the direction flag fills bit 7. Example: duty
                // 40 reversed gives 0x28 | 0x80 = 0xA8.
                data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 - Protocol_INV_08_12_24.HEADER_LENGTH] = (byte)((byte)(uiDuty & 0x7F) | Convert.ToByte(bReverseDirection) << 7);
                data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 - Protocol_INV_08_12_24.HEADER_LENGTH + 1] = Convert.ToByte(bEnable);

                GARDEREX_Library.SerialCom.SendMessage(CreateCompleteTxMessage(bDevAddr, data, Protocol_INV_08_12_24.NO_RESPONSE_REQUEST), NO_REPLY);
            }

        }


        public static void TxMsg_SetDebugWord(byte bDevAddr, byte bDebugWord)
        {

            byte[] args = new byte[0];
            // Four-byte payload on the PSU debug channel: the code, WRITE, a fixed first data
            // byte, then bDebugWord.
            byte[] data = new byte[Protocol_INV_08_12_24.saChannels[(int)Protocol_INV_08_12_24.eChannelID.CHNID_PSU_DEBUG].bWriteArgsLengthInBytes + 2];
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATA_CHANNEL - Protocol_INV_08_12_24.HEADER_LENGTH] = Protocol_INV_08_12_24.saChannels[(int)Protocol_INV_08_12_24.eChannelID.CHNID_PSU_DEBUG].bChannel_code;
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_CONTROL_STAT - Protocol_INV_08_12_24.HEADER_LENGTH] = Protocol_INV_08_12_24.WRITE;
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 - Protocol_INV_08_12_24.HEADER_LENGTH] = 165;
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 - Protocol_INV_08_12_24.HEADER_LENGTH + 1] = bDebugWord;

            GARDEREX_Library.SerialCom.SendMessage(CreateCompleteTxMessage(bDevAddr, data, Protocol_INV_08_12_24.NO_RESPONSE_REQUEST), WAIT_REPLY);

        }

        public static void TxMsg_SetOutputVoltage(byte bDevAddr, UInt16 uiVoltage, Boolean bOutEnabled, Boolean bClearErrors, Boolean bSendOver2ndCOM, Boolean bSaveToEeprom)
        {

            UInt16 uiGlblStatus;
            if (bOutEnabled)
            {
                uiGlblStatus = Protocol_INV_08_12_24.GLOBAL_CONTROL_OUT_ENABLED;
            }
            else
            {
                uiGlblStatus = Protocol_INV_08_12_24.GLOBAL_CONTROL_SET_STANDBY;
            }

            if (bClearErrors)
            {
                uiGlblStatus = (ushort)(uiGlblStatus | Protocol_INV_08_12_24.GLOBAL_CONTROL_CLEAR_ERRORS);
            }

            if (bSaveToEeprom == true)
            {
                uiGlblStatus = (ushort)(uiGlblStatus | Protocol_INV_08_12_24.GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM);
            }
        }

        public static ushort[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, UInt16 uiData)
        {

            // Four-byte payload: code 0xE8, WRITE, then uiData high byte first. Example: 0x1234
            // sends 0x12, 0x34.
            byte[] data = new byte[Protocol_INV_08_12_24.saChannels[(int)Protocol_INV_08_12_24.eChannelID.CHNID_DEBUG_STATUS_WORDS].bWriteArgsLengthInBytes + 2];
            byte[] args = new byte[0];


            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATA_CHANNEL - Protocol_INV_08_12_24.HEADER_LENGTH] = Protocol_INV_08_12_24.saChannels[(int)Protocol_INV_08_12_24.eChannelID.CHNID_DEBUG_STATUS_WORDS].bChannel_code;
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_CONTROL_STAT - Protocol_INV_08_12_24.HEADER_LENGTH] = Protocol_INV_08_12_24.WRITE;

            // 0xFFFF is sent as two zero bytes, not as 0xFF 0xFF.
            if (uiData != 0xFFFF)
            {
                data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 - Protocol_INV_08_12_24.HEADER_LENGTH] = (byte)(uiData >> 8);
                data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 - Protocol_INV_08_12_24.HEADER_LENGTH + 1] = (byte)(uiData & 0x00FF);
            }
            else
            {
                data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 - Protocol_INV_08_12_24.HEADER_LENGTH] = 0;
                data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 - Protocol_INV_08_12_24.HEADER_LENGTH + 1] = 0;
            }
            // The literal 1 equals RESPONSE_REQUEST. The method always returns null.
            GARDEREX_Library.SerialCom.SendMessage(CreateCompleteTxMessage(bReceiverAddress, data, 1), WAIT_REPLY);

            return null;
        }

        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // A null baPacketData throws here. Payload: code 0xEA, WRITE, the low byte of
            // uiBootControl, the packet number high byte then low byte, the packet data, then one
            // CRC8 byte. Example: 64 data bytes make 5 + 64 + 1 = 70 payload bytes and a 77-byte
            // frame.
            byte[] data = new byte[Protocol_INV_08_12_24.saChannels[(int)Protocol_INV_08_12_24.eChannelID.CHNID_BOOTLOAD_MODE].bWriteArgsLengthInBytes + baPacketData.Length + 1];
            byte[] args = new byte[0];

            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATA_CHANNEL - Protocol_INV_08_12_24.HEADER_LENGTH] = Protocol_INV_08_12_24.saChannels[(int)Protocol_INV_08_12_24.eChannelID.CHNID_BOOTLOAD_MODE].bChannel_code;
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_CONTROL_STAT - Protocol_INV_08_12_24.HEADER_LENGTH] = Protocol_INV_08_12_24.WRITE;
            data[(int)Protocol_INV_08_12_24.eBldFrameData.BLD_PACKET_STATUS1 - Protocol_INV_08_12_24.HEADER_LENGTH] = (byte)uiBootControl;
            data[(int)Protocol_INV_08_12_24.eBldFrameData.BLD_PACKET_STATUS2 - Protocol_INV_08_12_24.HEADER_LENGTH] = (byte)(uiPacketNumber >> 8);
            data[(int)Protocol_INV_08_12_24.eBldFrameData.BLD_LAST_PACKET_BYTE1 - Protocol_INV_08_12_24.HEADER_LENGTH] = (byte)(uiPacketNumber & 0x00FF);

            for (int i = 0; i < baPacketData.Length; i++)
            {
                data[(int)Protocol_INV_08_12_24.eBldFrameData.BLD_LAST_PACKET_BYTE2 - Protocol_INV_08_12_24.HEADER_LENGTH + i] = baPacketData[i];
            }

            // CRC8 covers payload indices 0 to length - 2, including the channel code and control
            // byte, and goes in the last payload byte. CreateCompleteTxMessage then adds the
            // frame's additive checksum on top.
            data[(int)Protocol_INV_08_12_24.eBldFrameData.BLD_LAST_PACKET_BYTE2 - Protocol_INV_08_12_24.HEADER_LENGTH + baPacketData.Length] = (byte)Protocol_INV_08_12_24.CRC8(data, data.Length - 1);//calculate CRC of packet datat

            GARDEREX_Library.SerialCom.SendMessage(CreateCompleteTxMessage(bReceiverAddress, data, Protocol_INV_08_12_24.RESPONSE_REQUEST), WAIT_REPLY);

            // Returns true whether or not the frame is delivered.
            return true;

        }


        public static ushort[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, UInt16 uiData)
        {
            // bChannelID indexes saChannels with no range check, so it must be below 25. Extra
            // read-argument bytes, such as the three of channel 20, are left as zero.
            byte[] data = new byte[Protocol_INV_08_12_24.saChannels[bChannelID].bReadArgsLengthInBytes + 2];
            byte[] args = new byte[0];
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATA_CHANNEL - Protocol_INV_08_12_24.HEADER_LENGTH] = Protocol_INV_08_12_24.saChannels[bChannelID].bChannel_code;
            // Control byte 0 is READ.
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_CONTROL_STAT - Protocol_INV_08_12_24.HEADER_LENGTH] = 0;

            GARDEREX_Library.SerialCom.SendMessage(CreateCompleteTxMessage(bReceiverAddress, data, Protocol_INV_08_12_24.RESPONSE_REQUEST), WAIT_REPLY);

            return null;
        }

        public static ushort[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            // The payload size is the channel's write-argument count plus 2, and exactly that many
            // bytes are copied from bData, which must hold at least that many. Example: channel 7
            // copies 6 bytes into an 8-byte payload.
            byte[] data = new byte[Protocol_INV_08_12_24.saChannels[bChannelID].bWriteArgsLengthInBytes + Protocol_INV_08_12_24.CHANNEL_CTRL_LENGTH];
            byte[] args = new byte[0];
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATA_CHANNEL - Protocol_INV_08_12_24.HEADER_LENGTH] = Protocol_INV_08_12_24.saChannels[bChannelID].bChannel_code;
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_CONTROL_STAT - Protocol_INV_08_12_24.HEADER_LENGTH] = Protocol_INV_08_12_24.WRITE;

            if (Protocol_INV_08_12_24.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
            {

                for (int i = 0; i < Protocol_INV_08_12_24.saChannels[bChannelID].bWriteArgsLengthInBytes; i++)
                {
                    // Arguments start at payload index 2, right after the control byte.
                    data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_CONTROL_STAT - Protocol_INV_08_12_24.HEADER_LENGTH + 1 + i] = bData[i];
                }
            }


            GARDEREX_Library.SerialCom.SendMessage(CreateCompleteTxMessage(bReceiverAddress, data, bResponseRequest), WAIT_REPLY);


            return null;
        }

        public static ushort[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, byte[] baEepromData, Boolean bCustomerOnly)
        {
            // Sized from the customer channel's two write bytes even when the static channel is
            // used, giving 2 + n + 2 bytes. With no data the channel code is not set, and payload
            // byte 0 stays 0.
            byte[] data = new byte[Protocol_INV_08_12_24.saChannels[(int)Protocol_INV_08_12_24.eChannelID.CHNID_RW_EEPROM_CUSTOM].bWriteArgsLengthInBytes + baEepromData.Length + 2];
            byte[] args = new byte[0];

            if (bCustomerOnly)
            {
                if (baEepromData.Length > 0)//transfer data
                {
                    data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATA_CHANNEL - Protocol_INV_08_12_24.HEADER_LENGTH] = Protocol_INV_08_12_24.saChannels[(int)Protocol_INV_08_12_24.eChannelID.CHNID_RW_EEPROM_CUSTOM].bChannel_code;
                }
            }
            else
            {
                if (baEepromData.Length > 0)//transfer data
                {
                    data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATA_CHANNEL - Protocol_INV_08_12_24.HEADER_LENGTH] = Protocol_INV_08_12_24.saChannels[(int)Protocol_INV_08_12_24.eChannelID.CHNID_RW_EEPROM_STATIC].bChannel_code;
                }
            }
            

            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_CONTROL_STAT - Protocol_INV_08_12_24.HEADER_LENGTH] = Protocol_INV_08_12_24.WRITE;
            // These eFrameData values index the payload directly, without subtracting
            // HEADER_LENGTH, so they land on payload bytes 2 and 3. bDataPointer is a byte, so the
            // high byte is always 0. Example: pointer 0x10 with three data bytes gives [code,
            // 0x80, 0x00, 0x10, d0, d1, d2].
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_RECEIVER_ADDR] = (byte)(bDataPointer >> 8);
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_SENDER_ADDR] = (byte)(bDataPointer & 0x00FF);

            for (int i = 0; i < baEepromData.Length; i++)
            {
                data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_SENDER_ADDR + 1 + i] = baEepromData[i];
            }

            GARDEREX_Library.SerialCom.SendMessage(CreateCompleteTxMessage(bReceiverAddress, data, Protocol_INV_08_12_24.NO_RESPONSE_REQUEST), WAIT_REPLY);


            return null;
        }

        public static ushort[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, Boolean bCustomerOnly)
        {
            // Five bytes: the code, 0 (READ), 0, the pointer, and the low byte of uiLength. Both
            // channels are sized from the customer channel's three read-argument bytes. Example:
            // pointer 0x20 and length 16 give [code, 0x00, 0x00, 0x20, 0x10].
            byte[] data = new byte[Protocol_INV_08_12_24.saChannels[(int)Protocol_INV_08_12_24.eChannelID.CHNID_RW_EEPROM_CUSTOM].bReadArgsLengthInBytes + 2];
            byte[] args = new byte[0];

            if (bCustomerOnly)
            {
                data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATA_CHANNEL - Protocol_INV_08_12_24.HEADER_LENGTH] = Protocol_INV_08_12_24.saChannels[(int)Protocol_INV_08_12_24.eChannelID.CHNID_RW_EEPROM_CUSTOM].bChannel_code;
            }
            else
            {
                data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATA_CHANNEL - Protocol_INV_08_12_24.HEADER_LENGTH] = Protocol_INV_08_12_24.saChannels[(int)Protocol_INV_08_12_24.eChannelID.CHNID_RW_EEPROM_STATIC].bChannel_code;
            }

            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_CONTROL_STAT - Protocol_INV_08_12_24.HEADER_LENGTH] = 0;
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_RECEIVER_ADDR] = (byte)(bDataPointer >> 8);
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_SENDER_ADDR] = (byte)(bDataPointer & 0x00FF);
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_SENDER_ADDR + 1] = (byte)(uiLength);

            GARDEREX_Library.SerialCom.SendMessage(CreateCompleteTxMessage(bReceiverAddress, data, Protocol_INV_08_12_24.RESPONSE_REQUEST), WAIT_REPLY);

            return null;
        }

        public static ushort[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {


            // Three bytes: code 0xE9, READ, and the calibration index at payload byte 2, which
            // eFrameData.PACKET_RECEIVER_ADDR (2) addresses without the header offset.
            byte[] data = new byte[Protocol_INV_08_12_24.saChannels[(int)Protocol_INV_08_12_24.eChannelID.CHNID_CALIBRATION_DATA].bReadArgsLengthInBytes + 2];
            byte[] args = new byte[0];
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATA_CHANNEL - Protocol_INV_08_12_24.HEADER_LENGTH] = Protocol_INV_08_12_24.saChannels[(int)Protocol_INV_08_12_24.eChannelID.CHNID_CALIBRATION_DATA].bChannel_code;
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_CONTROL_STAT - Protocol_INV_08_12_24.HEADER_LENGTH] = 0;
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_RECEIVER_ADDR] = bCalibPointer;

            GARDEREX_Library.SerialCom.SendMessage(CreateCompleteTxMessage(bReceiverAddress, data, Protocol_INV_08_12_24.RESPONSE_REQUEST), WAIT_REPLY);

            return null;
        }
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {


            // Five bytes: code 0xE9, WRITE, the index, then uiData high byte first. Example: index
            // 4 and value 1000 (0x03E8) give [0xE9, 0x80, 0x04, 0x03, 0xE8].
            byte[] data = new byte[Protocol_INV_08_12_24.saChannels[(int)Protocol_INV_08_12_24.eChannelID.CHNID_CALIBRATION_DATA].bWriteArgsLengthInBytes + 2];
            byte[] args = new byte[0];
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATA_CHANNEL - Protocol_INV_08_12_24.HEADER_LENGTH] = Protocol_INV_08_12_24.saChannels[(int)Protocol_INV_08_12_24.eChannelID.CHNID_CALIBRATION_DATA].bChannel_code;
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_CONTROL_STAT - Protocol_INV_08_12_24.HEADER_LENGTH] = Protocol_INV_08_12_24.WRITE;
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_RECEIVER_ADDR] = bCalibPointer;
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_SENDER_ADDR] = (byte)(uiData >> 8);
            data[(int)Protocol_INV_08_12_24.eFrameData.PACKET_SENDER_ADDR + 1] = (byte)(uiData & 0x00FF);

            // Sent with no response request and NO_REPLY. The true returned below means only that
            // the frame was passed on.
            GARDEREX_Library.SerialCom.SendMessage(CreateCompleteTxMessage(bReceiverAddress, data, Protocol_INV_08_12_24.NO_RESPONSE_REQUEST), NO_REPLY);

            return true;
        }

        /// <summary>
        /// baRxMsgData is a whole frame from the start byte. A length byte of 10 or less returns
        /// 0xFFFF. Otherwise bytes 8 and 9 form the value high byte first, so 0x01 0x2C gives 300.
        /// </summary>
        public static UInt16 RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            bCtrlStatus = baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_CONTROL_STAT];
            if (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_LENGTH] > 0x0A)
            {
                return (UInt16)((baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 1] & 0xFF) + (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1] << 8));
            }
            
            return 0xFFFF;
            
        }

        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            string strFWrevision = "";
            // Reads three groups of three bytes, at frame bytes 8-10, 11-13 and 14-16. Each byte
            // is printed as a two-digit decimal, the bytes in a group are joined by dots, and '-'
            // separates the groups. A marker pair in a group's first two bytes replaces the first
            // group with "NA-", drops the second group, or replaces the third with "NA". Example:
            // bytes 1 to 9 give "01.02.03-04.05.06-07.08.09". There is no length check, so the
            // array must reach index 16.
            if (((baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1]) & 0xFF) == 0x2C && (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 1] & 0xFF) == 0xAA)
            {
                strFWrevision = "NA-";
            }
            else
            {
                strFWrevision = (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1] & 0xFF).ToString("00") + "." + (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 1] & 0xFF).ToString("00") + "." + (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 2] & 0xFF).ToString("00") + "-";
            }
            if (!((baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 3] & 0xFF) == 0x2C && (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 4] & 0xFF) == 0xAA))
            {
                strFWrevision += (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 3] & 0xFF).ToString("00") + "." + (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 4] & 0xFF).ToString("00") + "." + (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 5] & 0xFF).ToString("00") + "-";
            }
            if ((baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 6] & 0xFF) == 0x04 && (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 7] & 0xFF) == 0xAA)
            {
                strFWrevision += "NA";
            }
            else
            {
                strFWrevision += (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 6] & 0xFF).ToString("00") + "." + (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 7] & 0xFF).ToString("00") + "." + (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 8] & 0xFF).ToString("00");
            }

            bCtrlStatus = baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_CONTROL_STAT];
            return strFWrevision;
        }


        public static ushort[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Reads four words from frame bytes 8 to 15, each high byte first. A shorter array
            // throws inside try, and null is returned. Below 8 bytes the read in the catch throws
            // as well, and that exception leaves the method.
            ushort[] dataUINT16 = new ushort[4];

            try
            {
                bCtrlStatus = baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_CONTROL_STAT];
                dataUINT16[0] = (UInt16)((baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 1] & 0xFF) + (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1] << 8));
                dataUINT16[1] = (UInt16)((baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 3] & 0xFF) + (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 2] << 8));
                dataUINT16[2] = (UInt16)((baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 5] & 0xFF) + (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 4] << 8));
                dataUINT16[3] = (UInt16)((baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 7] & 0xFF) + (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 6] << 8));
                return dataUINT16;
            }
            catch
            {
                bCtrlStatus = baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_CONTROL_STAT];
                dataUINT16 = null;
                return dataUINT16;
            }

        }

        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out UInt16 bEepromAddress)
        {
            byte[] baResult = null;

            // Read before the length check, so an array shorter than 8 bytes throws here.
            bCtrlStatus = baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_CONTROL_STAT];
            // Uses the array's length, not the frame's length byte. The 8 bytes up to the control
            // byte, the 2 address bytes and the checksum are removed, so a 15-byte frame yields 4
            // bytes from indices 10 to 13 and an 11-byte frame yields an empty array. Below 11
            // bytes, null is returned with address 0.
            if (baRxMsgData.Length >= 11)
            {
                baResult = new byte[baRxMsgData.Length - 8 - 2 - 1];
                bEepromAddress = (UInt16)((baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1] << 8) + (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 1] & 0xFF));
                Array.Copy(baRxMsgData, 10, baResult, 0, baResult.Length);
            }
            else
            {
                bEepromAddress = 0;
            }
            
            return baResult;
        }

        /// <summary>
        /// The calibration index at byte 8 is read before the length check, so the array must reach
        /// index 8. With a length byte above 11 the value is bytes 9 and 10, high byte first;
        /// otherwise it is 0xFFFF.
        /// </summary>
        public static UInt16 RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            bCalibrPointer = 0;
            bCtrlStatus = baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_CONTROL_STAT];

            bCalibrPointer = (byte)((baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1]) & 0xFF);

            if (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_LENGTH] > 0x0B)
            {
                return (UInt16)((baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 2] & 0xFF) + (baRxMsgData[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATABYTE1 + 1] << 8));
            }
            return 0xFFFF;
        }

        public static void ResetTxBuffer()
        {
            // Replaces the library's transmit queue with an empty one instead of draining it, so
            // queued frames are dropped. Code still holding the old queue object keeps using that
            // object.
            GARDEREX_Library.SerialCom.TxMessageBuf = new ConcurrentQueue<GARDEREX_Library.Protocol.TxMessage>();
        }
#endregion
#region PRIVATE_FUNCTIONS

        public static byte[] CreateCompleteTxMessage(Byte bReceiverAddr, Byte[] bTxdata, Byte bReplyRequest)
        {
            // The frame is 6 header bytes, then the payload, then 1 checksum byte. The same total,
            // 7 + payload, is written to the length byte. The payload length is cast to a byte
            // before the add, so the length byte matches the frame only for payloads up to 248
            // bytes.
            Byte[] txMessage = new Byte[bTxdata.Length + Protocol_INV_08_12_24.HEADER_LENGTH + Protocol_INV_08_12_24.CRC_LENGTH];
            UInt16 crc = 0;
            txMessage[(int)Protocol_INV_08_12_24.eFrameData.PACKET_STARTBYTE] = Protocol_INV_08_12_24.GLOBAL_ADDRESS;
            txMessage[(int)Protocol_INV_08_12_24.eFrameData.PACKET_LENGTH] = (byte)(Protocol_INV_08_12_24.PACKET_LENGTH_NODATA + (byte)bTxdata.Length);
            txMessage[(int)Protocol_INV_08_12_24.eFrameData.PACKET_RECEIVER_ADDR] = bReceiverAddr;
            txMessage[(int)Protocol_INV_08_12_24.eFrameData.PACKET_SENDER_ADDR] = Protocol_INV_08_12_24.SenderAddress;
            txMessage[(int)Protocol_INV_08_12_24.eFrameData.PACKET_STATUS] = bReplyRequest;
            txMessage[(int)Protocol_INV_08_12_24.eFrameData.PACKET_TOKEN] = 0x01;

            for (int i = 0; i < bTxdata.Length; i++)

            {
                txMessage[(int)Protocol_INV_08_12_24.eFrameData.PACKET_DATA_CHANNEL + i] = bTxdata[i];
            }
            // Sums every byte before the checksum, including the 0xFF start byte, and keeps the
            // low byte, which matches the parser's check. Example: FF 09 01 80 01 01 81 00 sums to
            // 0x20C, so 0x0C is appended.
            for (int i = 0; i < txMessage.Length - 1; i++)
            {
                crc = (UInt16)(crc + txMessage[i]);
            }
            txMessage[txMessage.Length - 1] = (byte)(crc & 0xFF);

            return txMessage;
        }

        /// <summary>
        /// Takes one queued reply per call and hands it to the devices whose address matches
        /// bSenderAddress. The parser fills that field from frame byte 3.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte npoll = 0x00;
            byte[] data = null;
            GARDEREX_Library.Protocol.RxMessage rxmsg = new Protocol_INV_08_12_24.RxMessage_INV_08_12_24();
            
            // Handles one message per call, so the queue is drained only by calling this
            // repeatedly.
            if (GARDEREX_Library.SerialCom.RxMessageBuf.Count != 0)
            {
                GARDEREX_Library.SerialCom.RxMessageBuf.TryDequeue(out rxmsg);
                data = rxmsg.baRxMessageData;
                npoll = 0x01;

                //Send messages to specific devices
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {


                    if ((!((Device_INV_08_12_24)DeviceManager.DevList[i]).bBroadCastEnabled) && (rxmsg.bSenderAddress == DeviceManager.DevList[i].bDevAddr))
                    {
                        // npoll is 1 here. data is the message's own frame array, from the start
                        // byte to the checksum, passed without copying.
                        DeviceManager.DevList[i].AddRxedEvent(rxmsg.bSenderAddress, npoll, data);
                    }
                }
                //Sending the message to the serial com device
                ((Utility)DeviceManager.DevList[0]).AddMessage(true, rxmsg.bSenderAddress, data);
            }

        }



        //threads counter for disable while close window. 
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;
        public static bool _bLockThread = true;
        public static bool bRxEnable = false;
#endregion
    }
}
