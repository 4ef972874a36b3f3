/*
 * Runs the host side of a framed serial protocol for TXP4000_1110G devices. The TxMsg_ methods
 * pack a channel code and its arguments into a payload, CreateCompleteTxMessage wraps that payload
 * in a checksummed frame, and SendMessage or SendMessage2ndCOM queue a copy in a 40-slot ring.
 * EnableSerialCom starts two threads. The write thread drains the rings to COMport and COMport2.
 * The read thread feeds COMport bytes to the protocol parser, stores each complete frame in a
 * receive ring and dispatches it through SortRxedMessagesByAddress. Two 100 ms DispatcherTimers
 * pace the exchange through shared static counters and flags: the reply timer holds further sends
 * until a frame arrives or it expires, and the receive timer resets the parser after a gap in
 * incoming bytes. The RxMsg_ methods decode a received frame's data area at offsets taken from
 * Protocol_TXP4000_1110G.
 */
using System;
using System.Windows.Threading;
using System.Threading;
using System.IO.Ports;
using Obbetix_BaseDevices;
using Obbetix_SerialCom;
using Obbetix_SerialCom.CommunicationProtocol;
using GardeRex_Devices.UtilityDevice.Device_TXP4000_1110G;
using GardeRex_Devices;
using System.Runtime.CompilerServices;
using System.Linq;


namespace JalraRen.TXP4000_1110G
{
    public static partial class SerialCom_TXP4000_1110G
    {
        /// <summary>
        /// The read loop polls this flag through bReadThreadEnable, so clearing it ends the loop at
        /// its next check instead of stopping the thread at once.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static Thread readThread;

        /// <summary>
        /// The write loop polls this flag through bWriteThreadEnable in the same way.
        /// </summary>
        public static bool _bWriteThreadEnable = false;
        public static Thread writeThread;

        /// <summary>
        /// Receive ring: ReadRxData stores each frame at bRxMessageBufHead and
        /// SortRxedMessagesByAddress consumes it at bRxMessageBufTail. Both indices stay in 0..39,
        /// and head equal to tail means the ring is empty.
        /// </summary>
        public static Protocol_TXP4000_1110G.RxMessage[] RxMessageBuf = new Protocol_TXP4000_1110G.RxMessage[40];
        /// <summary>
        /// Main-port transmit ring, filled at the head by SendMessage and drained at the tail by
        /// SendTxData.
        /// </summary>
        public static Protocol_TXP4000_1110G.TxMessage[] saTxMessageBuf = new Protocol_TXP4000_1110G.TxMessage[40];

        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Guards only the main transmit tail, so ResetTxBuffer and the write thread's tail advance
        /// can't interleave.
        /// </summary>
        private static readonly object oTxTailLock = new object();

        /// <summary>
        /// Transmit ring for COMport2, with the same head and tail rules as saTxMessageBuf but with
        /// no lock and no reset.
        /// </summary>
        public static Protocol_TXP4000_1110G.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TXP4000_1110G.TxMessage[40];
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;

        public static bool _bLockThread = true;
        public static bool bReadThreadEnable
        {
            get { return _bReadThreadEnable; }
            set { _bReadThreadEnable = value; }
        }
        public static bool bWriteThreadEnable
        {
            get { return _bWriteThreadEnable; }
            set { _bWriteThreadEnable = value; }
        }

        public static byte[] baDeviceAddressList;

        /// <summary>
        /// These sizes drive the wrap-around of every ring index and must equal the 40-element
        /// array lengths above.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;

        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;

        /// <summary>
        /// True while the write thread waits for a reply to a WAIT_REPLY frame. A received frame or
        /// an expired reply timer clears it.
        /// </summary>
        public static bool bRxEnable = false;

        /// <summary>
        /// Once EnableSerialCom configures it, each timer ticks every 100 ms. MsgReplyTimeout and
        /// MsgRxTimeout turn a millisecond limit into a tick count held in the fields below.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer();

        public static DispatcherTimer tmrMsgRxTimeout = new DispatcherTimer();

        /// <summary>
        /// Reply-timeout state: whether it has expired, the ticks counted so far and the limit in
        /// ticks.
        /// </summary>
        private static bool bMsgReplyTimeOuted = false;
        private static ushort uiMsgReplyTimeOutTickCnt = 0;
        private static ushort uiMsgReplyTimeOut = 0;

        private static bool bMsgRxTimeOuted = false;
        private static ushort uiMsgRxTimeOutTickCnt = 0;
        private static ushort uiMsgRxTimeOut = 0;

        private static winMainWindow _winMain;
        public static winMainWindow winMain
        {
            get { return _winMain; }
            set { _winMain = value; }
        }

        private static bool _bSerialComEnabled = false;
        public static bool bSerialComEnabled
        {
            get { return _bSerialComEnabled; }
            set { _bSerialComEnabled = value; }
        }


        /// <summary>
        /// Starts communication only from the disabled state with both worker flags clear, and
        /// returns false if either flag is still set. Disabling only clears the flags; each thread
        /// ends after its current pass. Every other case, such as enabling twice, returns true and
        /// does nothing.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            if (bEnable && (bSerialComEnabled == false))
            {
                if ((bReadThreadEnable == false) && (bWriteThreadEnable == false))
                {
                    // The new Thread objects replace the old references, so a loop still running
                    // from an earlier session sees Thread.CurrentThread differ and leaves its
                    // loop.
                    readThread = new Thread(ReadRxData);
                    writeThread = new Thread(SendTxData);

                    bReadThreadEnable = true;
                    // A freshly created thread is Unstarted, so these checks pass here. Each flag
                    // is set before its Start so the loop condition already holds when the loop
                    // begins.
                    if (readThread.ThreadState != ThreadState.Stopped) readThread.Start();
                    bWriteThreadEnable = true;
                    if (writeThread.ThreadState != ThreadState.Stopped) writeThread.Start();

                    writeThread.Priority = ThreadPriority.Highest;
                    readThread.Priority = ThreadPriority.Highest;

                    bSerialComEnabled = true;

                    // Removing the handler before adding it keeps a repeated enable from attaching
                    // it twice.
                    tmrMsgRxTimeout.Tick -= tmrMsgRxTimeout_Tick;
                    tmrMsgRxTimeout.Tick += tmrMsgRxTimeout_Tick;
                    tmrMsgRxTimeout.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    tmrMsgRxTimeout.Start();
                    // Start followed by IsEnabled = false leaves the timer configured but stopped.
                    // MsgRxTimeout switches it on later.
                    tmrMsgRxTimeout.IsEnabled = false;

                    tmrMsgReplyTimeOut.Tick -= tmrMsgReplyTimeOut_Tick;
                    tmrMsgReplyTimeOut.Tick += tmrMsgReplyTimeOut_Tick;
                    tmrMsgReplyTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    tmrMsgReplyTimeOut.Start();
                    tmrMsgReplyTimeOut.IsEnabled = false;

                    return true;
                }
                else
                    return false; //error Pending  'halting process untill worker has finished!'
            }
            else if (!bEnable && (bSerialComEnabled == true))
            {
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;
                return true;
            }
            return true;
        }

        /// <summary>
        /// Builds an output-control write. Control word bits: 0x0004 output on, 0x0001 clear
        /// errors, 0x0010 save to EEPROM, so enabled with clear errors gives 0x0005. The scaled
        /// voltage is truncated to a 16-bit value, so it has to fit 0..65535.
        /// </summary>
        public static void TxMsg_SetOutputVoltage(byte bDevAddr, double dVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            ushort uiChannelData;

            if (bOutEnabled) uiChannelData = 0x0004;
            else uiChannelData = 0x0000;

            if (bClearErrors) uiChannelData = (ushort)(uiChannelData | 0x0001);
            if (bSaveToEeprom) uiChannelData = (ushort)(uiChannelData | 0x0010);

            // Example: if uiUnit were 100, 12.5 V scales to 1250 = 0x04E2, which is sent as 0x04
            // and then 0xE2.
            dVoltage = dVoltage * Protocol_TXP4000_1110G.saChannels[(int)DeviceChannel_TXP4000_1110G.OUT_CONTROL].uiUnit;

            byte[] baTxMsg;

            if (!bSendOver2ndCOM)
            {
                // Main-port path: it writes six bytes, so the channel's write-argument length must
                // be at least 4. Header byte 4 requests a reply, but NO_REPLY keeps bRxEnable from
                // being set.
                baTxMsg = new byte[Protocol_TXP4000_1110G.saChannels[(int)DeviceChannel_TXP4000_1110G.OUT_CONTROL].bWriteArgsLengthInBytes + 2];
                baTxMsg[0] = Protocol_TXP4000_1110G.saChannels[(int)DeviceChannel_TXP4000_1110G.OUT_CONTROL].bChannel_code;
                baTxMsg[1] = 0x80;                                              //sets MsgType = write
                baTxMsg[2] = (byte)(((ushort)dVoltage) >> 8);                   // MSB
                baTxMsg[3] = (byte)(((ushort)dVoltage) & 0x00ff);               // LSB
                // All control bits lie in the low byte, so this high byte is always 0.
                baTxMsg[4] = (byte)((uiChannelData) >> 8);
                baTxMsg[5] = (byte)((uiChannelData) & 0x00ff);
                SerialCom_TXP4000_1110G.SendMessage(CreateCompleteTxMessage(bDevAddr, baTxMsg, 1), NO_REPLY);
            }
            else
            {
                // Second-port path uses a short unframed form: channel code, voltage, low control
                // byte and a CRC8 computed over the first four bytes. It has no header and no
                // additive checksum.
                byte[] baTxMsgMain = new byte[5];
                baTxMsgMain[0] = Protocol_TXP4000_1110G.saChannels[(int)DeviceChannel_TXP4000_1110G.OUT_CONTROL].bChannel_code;
                baTxMsgMain[1] = (byte)(((ushort)dVoltage) >> 8);               // MSB
                baTxMsgMain[2] = (byte)(((ushort)dVoltage) & 0x00ff);           // LSB
                baTxMsgMain[3] = (byte)(uiChannelData & 0x00ff);
                baTxMsgMain[4] = (byte)Protocol_TXP4000_1110G.CRC8(baTxMsgMain, baTxMsgMain.Length - 1);
                SerialCom_TXP4000_1110G.SendMessage2ndCOM(baTxMsgMain, NO_REPLY);
            }
        }


        /** functions for write messages **/

        #region functions for write messages

        public static ushort[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, ushort uiData)
        {
            byte[] baTxMsg = new byte[Protocol_TXP4000_1110G.saChannels[(int)DeviceChannel_TXP4000_1110G.DA_SOFTSTART_DEBUG_STATUSWORD].bWriteArgsLengthInBytes];

            baTxMsg[0] = Protocol_TXP4000_1110G.saChannels[(int)DeviceChannel_TXP4000_1110G.DA_SOFTSTART_DEBUG_STATUSWORD].bChannel_code;
            baTxMsg[1] = 0x80;                                              //sets MsgType = write

            // 0xffff is treated as a marker and sent as zero. Any other value goes out big-endian,
            // so 0x1234 is sent as 0x12 and then 0x34.
            if (uiData != 0xffff)
            {
                baTxMsg[2] = (byte)(uiData >> 8);
                baTxMsg[3] = (byte)(uiData & 0x00ff);
            }
            else
            {
                baTxMsg[2] = 0;
                baTxMsg[3] = 0;
            }
            // The frame is only queued and the method returns null. Any reply is decoded later
            // through the read thread.
            SerialCom_TXP4000_1110G.SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxMsg, 1), WAIT_REPLY);
            return null;
        }

        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // Layout: channel code, write marker, low byte of uiBootControl, packet number
            // big-endian, packet bytes from index 5, then a CRC8 over everything before it. The
            // CRC at index 5 + packet length is the last slot only when the channel's
            // write-argument length is 5. With a 16-byte packet the array then holds 22 bytes and
            // the CRC goes to index 21.
            byte[] baTxMsg = new byte[Protocol_TXP4000_1110G.saChannels[(int)DeviceChannel_TXP4000_1110G.BOOTLOADER].bWriteArgsLengthInBytes + baPacketData.Length + 1];

            baTxMsg[0] = Protocol_TXP4000_1110G.saChannels[(int)DeviceChannel_TXP4000_1110G.BOOTLOADER].bChannel_code;
            baTxMsg[1] = 0x80;                                              //sets MsgType = write

            baTxMsg[2] = (byte)(uiBootControl);
            baTxMsg[3] = (byte)(uiPacketNumber >> 8);
            baTxMsg[4] = (byte)(uiPacketNumber & 0x00ff);

            for (int i = 0; i < baPacketData.Length; i++)
            {
                baTxMsg[(int)5 + i] = baPacketData[i];
            }


            baTxMsg[5 + baPacketData.Length] = (byte)Protocol_TXP4000_1110G.CRC8(baTxMsg, baTxMsg.Length - 1);
            SerialCom_TXP4000_1110G.SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxMsg, 1), WAIT_REPLY);

            // SendMessage's result is not passed on, so true doesn't show whether the frame was
            // queued.
            return true;
        }

        public static ushort[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData)
        {
            // A read request carries only the channel code and the read marker. Any further
            // read-argument bytes stay zero, and bChannelID indexes saChannels directly.
            byte[] baTxMsg = new byte[Protocol_TXP4000_1110G.saChannels[(int)bChannelID].bReadArgsLengthInBytes + 2];

            baTxMsg[0] = Protocol_TXP4000_1110G.saChannels[(int)bChannelID].bChannel_code;
            baTxMsg[1] = 0x00;                                              //sets MsgType = read
            SerialCom_TXP4000_1110G.SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxMsg, 1), WAIT_REPLY);

            return null;
        }

        public static ushort[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            // Copies exactly the channel's write-argument length from bData, so bData must hold at
            // least that many bytes; extra bytes are ignored. bResponseRequest goes into header
            // byte 4 as given.
            byte[] baTxMsg = new byte[Protocol_TXP4000_1110G.saChannels[(int)bChannelID].bWriteArgsLengthInBytes + 2];

            baTxMsg[0] = Protocol_TXP4000_1110G.saChannels[(int)bChannelID].bChannel_code;
            baTxMsg[1] = 0x80;                                              //sets MsgType = write

            if (Protocol_TXP4000_1110G.saChannels[(int)bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int i = 0; i < Protocol_TXP4000_1110G.saChannels[(int)bChannelID].bWriteArgsLengthInBytes; i++)
                {
                    baTxMsg[(int)(2 + i)] = bData[i];
                }
            }

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxMsg, bResponseRequest), WAIT_REPLY);

            return null;
        }

        public static ushort[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            byte[] baTxMsg = new byte[baEepromData.Length + Protocol_TXP4000_1110G.saChannels[(int)DeviceChannel_TXP4000_1110G.USER_EEPROM].bWriteArgsLengthInBytes + 2];

            // bCustomerOnly selects the USER_EEPROM channel; otherwise USER_EEPROM_in_RO_Area is
            // used. With an empty baEepromData, byte 0 stays 0.
            if (bCustomerOnly == true)
            {
                if (baEepromData.Length != 0)
                    baTxMsg[0] = Protocol_TXP4000_1110G.saChannels[(int)DeviceChannel_TXP4000_1110G.USER_EEPROM].bChannel_code;
            }
            else
            {
                if (baEepromData.Length != 0)
                    baTxMsg[0] = Protocol_TXP4000_1110G.saChannels[(int)DeviceChannel_TXP4000_1110G.USER_EEPROM_in_RO_Area].bChannel_code;
            }
            baTxMsg[1] = 0x80;                                              //sets MsgType = write
            // bDataPointer is a byte, so this high byte is always 0 and byte 3 carries the whole
            // pointer. Data starts at index 4.
            baTxMsg[2] = (byte)(bDataPointer >> 8);
            baTxMsg[3] = (byte)(bDataPointer & 0x00ff);
            for (int i = 0; i < baEepromData.Length; i++)
            {
                baTxMsg[(int)(4 + i)] = (byte)(baEepromData[i]);
            }

            SerialCom_TXP4000_1110G.SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxMsg, 0), WAIT_REPLY);
            return null;
        }

        #endregion functions for write messages

        /** functions for read messages **/

        #region functions for read messages

        public static ushort[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, bool bCustomerOnly)
        {
            byte[] baTxMsg = new byte[Protocol_TXP4000_1110G.saChannels[(int)DeviceChannel_TXP4000_1110G.USER_EEPROM].bReadArgsLengthInBytes + 2];

            if (bCustomerOnly == true) baTxMsg[0] = Protocol_TXP4000_1110G.saChannels[(int)DeviceChannel_TXP4000_1110G.USER_EEPROM].bChannel_code;
            else baTxMsg[0] = Protocol_TXP4000_1110G.saChannels[(int)DeviceChannel_TXP4000_1110G.USER_EEPROM_in_RO_Area].bChannel_code;
            baTxMsg[1] = 0x00;                                              //sets MsgType = read
            baTxMsg[2] = (byte)(bDataPointer >> 8);
            baTxMsg[3] = (byte)(bDataPointer & 0x00ff);
            // Only the low byte of uiLength is sent, so 300 goes out as 44.
            baTxMsg[4] = (byte)(uiLength);

            SerialCom_TXP4000_1110G.SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxMsg, 1), WAIT_REPLY);
            return null;
        }

        public static ushort[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] baTxMsg = new byte[Protocol_TXP4000_1110G.saChannels[(int)DeviceChannel_TXP4000_1110G.CALIBRATION].bReadArgsLengthInBytes + 2];

            baTxMsg[0] = Protocol_TXP4000_1110G.saChannels[(int)DeviceChannel_TXP4000_1110G.CALIBRATION].bChannel_code;
            baTxMsg[1] = 0x00;                                              //sets MsgType = read
            // Read layout: channel code, read marker and the single-byte calibration pointer.
            baTxMsg[2] = bCalibPointer;

            SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxMsg, 1), WAIT_REPLY);

            return null;
        }

        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] baTxMsg = new byte[Protocol_TXP4000_1110G.saChannels[(int)DeviceChannel_TXP4000_1110G.CALIBRATION].bWriteArgsLengthInBytes + 2];

            baTxMsg[0] = Protocol_TXP4000_1110G.saChannels[(int)DeviceChannel_TXP4000_1110G.CALIBRATION].bChannel_code;
            baTxMsg[1] = 0x80;                                              //sets MsgType = write
            baTxMsg[2] = bCalibPointer;
            // The value is sent big-endian, so 500 = 0x01F4 goes out as 0x01, 0xF4. Header byte 4
            // is 0, and NO_REPLY leaves bRxEnable unset.
            baTxMsg[3] = (byte)(uiData >> 8);
            baTxMsg[4] = (byte)(uiData & 0x00ff);


            SerialCom_TXP4000_1110G.SendMessage(CreateCompleteTxMessage(bReceiverAddress, baTxMsg, 0), NO_REPLY);
            return true;
        }
        #endregion functions for read messages

        /** functions for receiving messages **/

        #region functions for receiving messages

        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // The control status is read before any check, so every frame must reach
            // ControlStatusAddress.
            bCtrlStatus = baRxMsgData[(int)(Protocol_TXP4000_1110G.ControlStatusAddress)];
            // Byte 1 must exceed 10 for a value to be read before the checksum. Otherwise 0xffff
            // means no value. Bytes 0x12 and 0x34 give 0x1234.
            if (baRxMsgData[1] > 10)
                return (ushort)((ushort)(baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 1)] & 0x00ff) + (baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 0)] << 8));
            else
                return 0xffff;
        }

        /// <summary>
        /// Formats six bytes from the data start as two-digit groups, so bytes 1,2,3,4,5,6 become
        /// "01.02.03-04.05.06". A byte of 100 or more prints as three digits.
        /// </summary>
        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            string sFirmwareVersion;
            sFirmwareVersion = (baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 0)] & 0x00ff).ToString("00") + "." +
            (baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 1)] & 0x00ff).ToString("00") + "." +
            (baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 2)] & 0x00ff).ToString("00") + "-" +
            (baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 3)] & 0x00ff).ToString("00") + "." +
            (baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 4)] & 0x00ff).ToString("00") + "." +
            (baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 5)] & 0x00ff).ToString("00");
            bCtrlStatus = baRxMsgData[(int)(Protocol_TXP4000_1110G.ControlStatusAddress)];
            return sFirmwareVersion;
        }

        public static ushort[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            ushort[] uiDebugStatusData;
            uiDebugStatusData = new ushort[4];
            bCtrlStatus = baRxMsgData[(int)(Protocol_TXP4000_1110G.ControlStatusAddress)];
            // Decodes four big-endian words from the eight bytes at the data start; 0x12 followed
            // by 0x34 gives 0x1234. No length field is consulted, so the frame must reach data
            // start + 7.
            uiDebugStatusData[0] = (ushort)((ushort)((baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress) + 1]) & 0x00ff) + (ushort)((baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress) + 0]) << 8));
            uiDebugStatusData[1] = (ushort)((ushort)(baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 3)] & 0x00ff) + (ushort)(baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 2)] << 8));
            uiDebugStatusData[2] = (ushort)((ushort)(baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 5)] & 0x00ff) + (ushort)(baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 4)] << 8));
            uiDebugStatusData[3] = (ushort)((ushort)(baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 7)] & 0x00ff) + (ushort)(baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 6)] << 8));
            return uiDebugStatusData;
        }

        /// <summary>
        /// fetch EepromData address and data from RxMessage
        /// </summary>
        /// <param name="baRxMsgData"></param>
        /// <param name="bCtrlStatus"></param>
        /// <param name="bEepromAddress">Eeprom-Address will be extracted from RxMessage. It belongs to the bytes following CtrlStatus. It contains the 1st Byte-Address value of the Eeprom-Data</param>
        /// <returns></returns>
        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out ushort bEepromAddress)
        {
            byte[] baEepromData = null;
            bCtrlStatus = baRxMsgData[(int)(Protocol_TXP4000_1110G.ControlStatusAddress)];

            // Requires room for the two address bytes and one trailing byte after the data start.
            // Shorter frames return null with address 0.
            if (baRxMsgData.Length >= (int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 3))
            {
                // Data length is the frame length minus the data start, the two address bytes and
                // the final checksum byte. If the data start were 6, a 15-byte frame would give
                // 15-6-2-1 = 6 bytes, copied from index 8. A frame of exactly start + 3 bytes
                // gives an empty array.
                baEepromData = new byte[baRxMsgData.Length - (int)Protocol_TXP4000_1110G.DeviceDataStartAddress - 2 - 1];

                bEepromAddress = (ushort)(((ushort)(baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 0)]) << 8) + ((ushort)(baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 1)] & 0x00ff)));

                // fetch EepromData from RxMessage
                Array.Copy(baRxMsgData, (int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 2), baEepromData, 0, baEepromData.Length);
                return baEepromData;
            }
            else
            {
                bEepromAddress = 0;
                return baEepromData;
            }
        }

        public static ushort RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            bCalibrPointer = 0;
            bCtrlStatus = baRxMsgData[(int)(Protocol_TXP4000_1110G.ControlStatusAddress)];
            // The pointer is the byte at the data start, and the value follows big-endian at the
            // next two bytes.
            bCalibrPointer = (byte)(baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 0)] & 0x00ff);

            // Byte 1 must exceed 11, one more than the limit in RxMsg_SendChannelValue, before the
            // value is read; otherwise 0xffff is returned.
            if (baRxMsgData[1] > 11)
                return (ushort)((ushort)(baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 2)] & 0x00ff) + (baRxMsgData[(int)(Protocol_TXP4000_1110G.DeviceDataStartAddress + 1)] << 8));
            else
                return 0xffff;
        }

        #endregion functions for receiving messages

        /** some general methods of serial communication **/

        #region some general methods

        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // The data is copied, so the caller may reuse its array. Head equal to tail reads as
            // empty, so no more than 39 frames may be waiting in the 40-slot ring; a 40th is dropped.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                return false;
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            }
            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;
            // The head moves only after the slot is filled, because the write thread treats head
            // != tail as a frame ready to send.
            bTxMessageBufHead++;
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
                bTxMessageBufHead = 0;
            return true;
        }

        /// <summary>
        /// Same ring rules as SendMessage, but for COMport2. It returns false when 39 frames are
        /// already waiting.
        /// </summary>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
                return false;
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];
            }
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;
            bTxMessageBufHead2ndCOM++;
            if (bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE)
                bTxMessageBufHead2ndCOM = 0;
            return true;
        }

        /// <summary>
        /// Drops every queued main-port frame by moving the tail up to the head. The lock pairs
        /// with the tail update in SendTxData, and the 2nd-port queue is left untouched.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        /// <summary>
        /// combine all fix components of a message (header, constant length part, crc etc) with the dynamic part and returns the data array 
        /// </summary>
        /// <param name="bReceiverAddr">address of receiver (release, technology-module...)</param>
        /// <param name="bTxdata">dynamic data array</param>
        /// <returns>complete message byte array</returns>
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            // Frame layout: 0xff start byte, total length, receiver, sender, reply-request byte,
            // medium 1, payload, then an additive checksum. The length byte counts every byte
            // including the checksum, so a 3-byte payload gives 10.
            byte[] baTxMessage = new byte[bTxdata.Length + 6 + 1];

            ushort uiChecksum = 0;

            baTxMessage[0] = 0xff; //start byte
            // The length fits in a byte only for payloads up to 248 bytes; longer ones wrap.
            baTxMessage[1] = (byte)(7 + (byte)bTxdata.Length); //message length
            baTxMessage[2] = bReceiverAddr;
            baTxMessage[3] = Protocol_TXP4000_1110G.SenderAddress;
            baTxMessage[4] = bReplyRequest; //Hold-Immediate / Byte0   
            baTxMessage[5] = 1; //Medium

            for (int i = 0; i < bTxdata.Length; i++)
            {
                baTxMessage[6 + i] = bTxdata[i];
            }

            // calculate complete checksum before appending crc byte!
            for (int i = 0; i < baTxMessage.Length - 1; i++)
            {
                uiChecksum += baTxMessage[i];
            }

            // Only the low 8 bits of the sum are kept. Overflow of the ushort sum doesn't change
            // them, since 65536 is a multiple of 256. A sum of 0x02B7 gives checksum 0xB7.
            baTxMessage[(int)(baTxMessage.Length - 1)] = (byte)(uiChecksum & 0x00ff);

            return baTxMessage;
        }

        /// <summary>
        /// Write-thread loop. A frame goes out only when no reply is awaited and the reply timer is
        /// stopped. Because that timer is armed before every write, the next frame waits until a
        /// received frame stops it or it expires after about 600 ms. The 2nd-port queue is served
        /// inside the same gate, one frame per pass.
        /// </summary>
        public static void SendTxData()
        {
            bRxEnable = false;
            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {
                // Clears a pending wait once the reply timeout has fired.
                if ((bMsgReplyTimeOuted == true) && (bRxEnable == true))
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }
                if ((bRxEnable == false) && (tmrMsgReplyTimeOut.IsEnabled == false))
                {
                    // The tail is read once, so the write, the log entry and the advance all use
                    // the same slot even if ResetTxBuffer moves the tail meanwhile.
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        // 500 ms is 5 ticks of the 100 ms timer; the tick handler expires on the
                        // sixth tick.
                        MsgReplyTimeout(TMR_TIMEOUT_EN, 500);
                        // After writing, the frame is logged to DevList[0], which must be a
                        // Utility. The address logged is receiver byte 2 with its top bit cleared,
                        // and false marks it as sent, as opposed to true for received frames.
                        SerialCom_TXP4000_1110G.COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                        ((Utility)(DeviceManager.DevList[0])).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 0x7F), saTxMessageBuf[bSentTail].baTxMessage);

                        // For a WAIT_REPLY frame the timer restarts after the write, and bRxEnable
                        // then holds further sends.
                        if (saTxMessageBuf[bSentTail].bWaitReply == true)
                        {
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 500);
                            bRxEnable = true;
                        }

                        // A ResetTxBuffer during the write has already moved the tail; it is then
                        // left where the reset put it.
                        lock (oTxTailLock)
                        {
                            if (bTxMessageBufTail == bSentTail)
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                        }

                        // Flips this flag once per main-port frame sent.
                        COMport.ComBinding.bComActivity = !COMport.ComBinding.bComActivity;
                    }

                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        SerialCom_TXP4000_1110G.COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);

                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                            bTxMessageBufTail2ndCOM = 0;

                    }
                    Thread.Sleep(8); //why 8? - to avoid, that sometime a message might be missed
                }
                // This sleep runs on every pass, including blocked ones, so the loop polls rather
                // than spins.
                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Read-thread loop: each pass drains every buffered COMport byte, then sleeps 1 ms.
        /// </summary>
        public static void ReadRxData()
        {
            byte Data;
            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {

                while (SerialCom_TXP4000_1110G.COMport.GetFifoByte(out Data))
                {
                    // Every byte restarts the 200 ms receive timeout, which is 2 ticks and expires
                    // on the third. A gap of roughly 300 ms inside a partial frame therefore makes
                    // the tick handler reset the parser.
                    MsgRxTimeout(TMR_TIMEOUT_EN, 200);
                    Protocol_TXP4000_1110G.RxMessage RxMessageData;
                    // RxedMessageFrame keeps its parse state across calls and returns true when
                    // Data completes a frame.
                    if (Protocol_TXP4000_1110G.RxedMessageFrame(Data, out RxMessageData))
                    {
                        // Any complete frame counts as the reply: the wait flag and the reply
                        // timer are cleared so SendTxData can send the next frame.
                        bRxEnable = false;
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);
                        RxMessageBuf[bRxMessageBufHead] = RxMessageData;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                            bRxMessageBufHead = 0;
                        MsgRxTimeout(TMR_TIMEOUT_DIS, 200);
                        // Dispatching right after storing keeps the receive ring's tail close
                        // behind its head.
                        SortRxedMessagesByAddress();
                    }
                }
                Thread.Sleep(1);
            }
        }


        /// <summary>
        /// Handles one message, the one at the tail, per call. Each device from index 1 with
        /// broadcast disabled and an address matching the sender gets an event, and every such
        /// entry must be a Device_TXP4000_1110G or the cast throws. The frame is then logged to
        /// DevList[0] and the tail advances.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte bLength = 0;
            byte[] baData = null;

            if (bRxMessageBufHead != bRxMessageBufTail) //if there is a message in Buf
            {
                baData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                // The length passed to AddRxedEvent is always 1, whatever the frame size.
                bLength = 1;

                for (int i = 1; i < DeviceManager.DevList.Count; i++) //device[0] is utility bus
                {
                    if (((Device_TXP4000_1110G)(DeviceManager.DevList[i])).bBroadCastEnabled == false)
                    {
                        if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr)
                        {
                            DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bLength, baData);
                        }
                    }
                }
                ((Utility)(DeviceManager.DevList[0])).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, baData);

                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                    bRxMessageBufTail = 0;
            }
            return;
        }

        /// <summary>
        /// Enabling restarts the count at zero and sets the limit in ticks, so 500 ms / 100 ms = 5.
        /// Interval.Milliseconds is only the sub-second part of the TimeSpan, so the interval needs
        /// a nonzero part below one second or the integer division throws.
        /// </summary>
        private static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable)
            {
                uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else if (!enable)
            {
                // Disabling does nothing when the timer is already stopped, so an expired flag set
                // by the tick stays set.
                if (tmrMsgReplyTimeOut.IsEnabled == true)
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;
                }
            }
        }

        /// <summary>
        /// Expires when the count exceeds the limit, that is on tick limit + 1. It then stops the
        /// timer, marks the timeout, ends the wait and calls COMport.InitFifo.
        /// </summary>
        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {
            uiMsgReplyTimeOutTickCnt = (ushort)(uiMsgReplyTimeOutTickCnt + 1);
            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
                bRxEnable = false;
                SerialCom_TXP4000_1110G.COMport.InitFifo();
            }
        }

        /// <summary>
        /// Same tick-count scheme as MsgReplyTimeout, applied to the per-byte receive timeout.
        /// </summary>
        private static void MsgRxTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable)
            {
                uiMsgRxTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgRxTimeout.Interval.Milliseconds));
                bMsgRxTimeOuted = false;
                uiMsgRxTimeOutTickCnt = 0;
                tmrMsgRxTimeout.IsEnabled = true;
            }
            else if (!enable)
            {
                if (tmrMsgRxTimeout.IsEnabled == true)
                {
                    tmrMsgRxTimeout.IsEnabled = false;
                    bMsgRxTimeOuted = false;
                }
            }
        }

        /// <summary>
        /// On expiry ResetRxedMessageFrame discards the partly parsed frame, so parsing starts over
        /// with the next byte.
        /// </summary>
        private static void tmrMsgRxTimeout_Tick(object sender, EventArgs e)
        {
            uiMsgRxTimeOutTickCnt = (ushort)(uiMsgRxTimeOutTickCnt + 1);
            if (uiMsgRxTimeOutTickCnt > uiMsgRxTimeOut)
            {
                tmrMsgRxTimeout.IsEnabled = false;
                uiMsgRxTimeOutTickCnt = 0;
                bMsgRxTimeOuted = true;
                Protocol_TXP4000_1110G.ResetRxedMessageFrame();
            }
        }



        #endregion some general methods
    }
}
