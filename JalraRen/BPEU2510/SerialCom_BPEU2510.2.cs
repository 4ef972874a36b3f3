using System;
using System.Windows;
using System.IO.Ports;
using System.Threading;
using System.Windows.Threading;
using JalraRen.BPEU2510.BootLoader;

namespace JalraRen.BPEU2510
{
    public static class SerialCom_BPEU2510
    {
        public static System.Threading.Thread readThread = null;
        public static System.Threading.Thread writeThread = null;
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;

        public static byte[] baDeviceAddressList;

        // Rx data Buffer
        public const byte RX_MSG_BUF_SIZE = 40;
        public static Protocol_BPEU2510.RxMessage[] RxMessageBuf = new Protocol_BPEU2510.RxMessage[RX_MSG_BUF_SIZE];
        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;

        // Tx data Buffer
        public const byte TX_MSG_BUF_SIZE = 40;
        public static Protocol_BPEU2510.TxMessage[] saTxMessageBuf = new Protocol_BPEU2510.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        private static readonly object oTxTailLock = new object();

        public static Protocol_BPEU2510.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_BPEU2510.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;

        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;
        const bool TMR_TIMEOUT_EN = true;
        const bool TMR_TIMEOUT_DIS = false;

        public static bool _bLockThread = true;

        public static bool bRxEnable = false;
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer();
        public static DispatcherTimer tmrMsgRxTimeout = new DispatcherTimer();
        static bool bMsgReplyTimeOuted = false;
        static ushort uiMsgReplyTimeOutTickCnt = 0;
        static ushort uiMsgReplyTimeOut = 0;

        static bool bMsgRxTimeOuted = false;
        static ushort uiMsgRxTimeOutTickCnt = 0;
        static ushort uiMsgRxTimeOut = 0;

        static bool _bSerialComEnabled = false;

        //*****************************************************************************
        // Public properties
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

        public static bool bSerialComEnabled
        {
            get { return _bSerialComEnabled; }
            set { _bSerialComEnabled = value; }
        }

        static winMainWindow _winMain;
        public static winMainWindow winMain
        {
            get { return _winMain; }
            set { _winMain = value; }
        }

        //*******************************************************************
        // Enables Serial Comunication
        // It create two threads for reading and writting the serial conection
        public static bool EnableSerialCom(bool bEnable)
        {
            if (bEnable && !bSerialComEnabled)
            {
                if (!bReadThreadEnable && !bWriteThreadEnable)
                {
                    // Both threads are created together and only when neither flag is set. Each
                    // loop polls its own flag, so disabling only clears the flags and lets the
                    // loops end on their own.
                    readThread = new System.Threading.Thread(ReadRxData);
                    writeThread = new System.Threading.Thread(SendTxData);

                    bReadThreadEnable = true;
                    // A new thread is Unstarted, never Stopped, so this check always passes here.
                    if (readThread.ThreadState != ThreadState.Stopped)
                        readThread.Start();

                    bWriteThreadEnable = true;
                    if (writeThread.ThreadState != ThreadState.Stopped)
                        writeThread.Start();

                    writeThread.Priority = ThreadPriority.Highest;
                    readThread.Priority = ThreadPriority.Highest;
                    bSerialComEnabled = true;

                    // The handlers are removed before they are subscribed, so an enable after a
                    // disable does not make them fire twice per tick.
                    tmrMsgRxTimeout.Tick -= tmrMsgRxTimeout_Tick;
                    tmrMsgRxTimeout.Tick += tmrMsgRxTimeout_Tick;
                    tmrMsgRxTimeout.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    // Start followed by IsEnabled = false leaves the timer idle. It is armed later
                    // by MsgRxTimeout or MsgReplyTimeout.
                    tmrMsgRxTimeout.Start();
                    tmrMsgRxTimeout.IsEnabled = false;

                    // Timer for check of Message reply Timeouting 
                    tmrMsgReplyTimeOut.Tick -= tmrMsgReplyTimeOut_Tick;
                    tmrMsgReplyTimeOut.Tick += tmrMsgReplyTimeOut_Tick;
                    tmrMsgReplyTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
                    tmrMsgReplyTimeOut.Start();
                    tmrMsgReplyTimeOut.IsEnabled = false;

                    return (true);
                }
                else
                {
                    return (false);
                }
            }
            else if (!bEnable && bSerialComEnabled)
            {
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;
                return (true);
            }
            return (true);
        }

        //*********************************************************************
        // Prepares the message to be sent and send it to the com port
        public static void TxMsg_SetPwmDuty(byte bDevAddr, ushort uiDuty, bool bReverseDirection, bool bEnable)
        {
            // Duty values above 100 are ignored without sending anything.
            if (uiDuty <= 100)
            {
                byte[] TxData1Channel = new byte[0];
                byte[] baTxMessage = new byte[Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channel.PWM_CHANNEL].bWriteArgsLengthInBytes + 2];

                baTxMessage[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channel.PWM_CHANNEL].bChannel_code;
                // 0x80 marks a write; read requests put 0x00 here.
                baTxMessage[1] = 0x80;
                // Bits 0-6 carry the duty (0-100 fits in 7 bits) and bit 7 carries the direction.
                // For example, 50 reversed gives 0xB2.
                baTxMessage[2] = (byte)((uint)(uiDuty & 0x7F) | (Convert.ToByte(bReverseDirection) << 7));
                baTxMessage[3] = (byte)(Convert.ToByte(bEnable));		// PWM_Enable

                TxData1Channel = CreateCompleteTxMessage(bDevAddr, baTxMessage, 0);
                SendMessage(TxData1Channel, false);
            }
        }

        //**************************************************
        // Debug Control Word write
        public static void TxMsg_SetDebugWord(byte bDevAddr, byte bDebugWord)
        {
            byte[] TxDataChannel = new byte[0];
            byte[] baTxMessage = new byte[Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channel.DEBUG_CTRL_WORD].bWriteArgsLengthInBytes + 2];

            baTxMessage[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channel.DEBUG_CTRL_WORD].bChannel_code;
            baTxMessage[1] = 0x80;
            // The debug word follows a fixed 0xA5 byte.
            baTxMessage[2] = 0xA5;
            baTxMessage[3] = bDebugWord;
            TxDataChannel = CreateCompleteTxMessage(bDevAddr, baTxMessage, 0);
            SendMessage(TxDataChannel, false);
        }

        //******************************************************************************************************
        // Builds the output control bits
        public static void TxMsg_SetOutputVoltage(byte bDevAddr, ushort uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            ushort uiOutCtrlBits = 0;

            if (bOutEnabled)
            {
                uiOutCtrlBits |= 0x0004; // OC out enabled
            }
            if (bClearErrors)
            {
                uiOutCtrlBits |= 0x0001; // Clear errors flag
            }
            if (bSaveToEeprom)
            {
                uiOutCtrlBits |= 0x0010; // Store to EEPROM
            }
        }

        //*******************************************************
        // Writes the debug status word
        public static ushort[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, ushort uiData)
        {
            byte[] baTxMessage = new byte[Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channel.DEBUG_STAT_WORD].bWriteArgsLengthInBytes + 2];
            byte[] TxBytes = new byte[0];
            baTxMessage[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channel.DEBUG_STAT_WORD].bChannel_code;
            baTxMessage[1] = 0x80;

            // 0xFFFF is sent as zero data.
            if (uiData != 0xFFFF)
            {
                baTxMessage[2] = (byte)(uiData >> 8);
                baTxMessage[3] = (byte)(uiData & 0xFF);
            }
            else
            {
                baTxMessage[2] = 0x00;
                baTxMessage[3] = 0x00;
            }

            // Create entire message
            TxBytes = CreateCompleteTxMessage(bReceiverAddress, baTxMessage, 1);

            // Sends message ready for transmision over the serial port
            // It includes flag to indicate if reply from device id required
            SendMessage(TxBytes, true);
            return (null);
        }

        //*******************************************************
        // bootloader writes the control data to the receiver device
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // Sized as the channel write arguments, the packet data and one trailing CRC8 byte.
            // The CRC8 covers every byte before it, including the channel code and the 0x80 write
            // marker.
            byte[] baTxMessage = new byte[Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channel.BOOTLOADER].bWriteArgsLengthInBytes + baPacketData.Length + 1]; // argument size plus CRC
            byte[] TxBytes = new byte[0];

            baTxMessage[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channel.BOOTLOADER].bChannel_code;
            baTxMessage[1] = 0x80;
            baTxMessage[2] = (byte)(uiBootControl);
            baTxMessage[3] = (byte)(uiPacketNumber >> 8);
            baTxMessage[4] = (byte)(uiPacketNumber & 0xFF);


            for (int i = 0; i < baPacketData.Length; i++) // data block
            {
                // The packet data starts after the channel code, write marker, control byte and
                // two bytes of packet number.
                baTxMessage[5 + (uint)i] = baPacketData[i];
            }

            baTxMessage[5 + baPacketData.Length] = (byte)Protocol_BPEU2510.CRC8(baTxMessage, baTxMessage.Length - 1);

            // Create entire message
            TxBytes = CreateCompleteTxMessage(bReceiverAddress, baTxMessage, 1);

            // Sends message ready for transmision over the serial port
            // It always includes flag to indicate that replay is requested
            SendMessage(TxBytes, true);
            return (true);

        }

        //*******************************************************
        public static ushort[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData)
        {
            byte[] baTxMessage = new byte[Protocol_BPEU2510.saChannels[bChannelID].bReadArgsLengthInBytes + 2];
            byte[] TxBytes = new byte[0];

            // Subchannel id
            baTxMessage[0] = Protocol_BPEU2510.saChannels[bChannelID].bChannel_code;
            baTxMessage[1] = 0x0;

            // Create entire message
            TxBytes = CreateCompleteTxMessage(bReceiverAddress, baTxMessage, 1);

            // Sends message ready for transmision over the serial port
            // It includes flag to indicate if reply from device id required
            SendMessage(TxBytes, true);
            return (null);
        }

        //******************************************************************************************************
        // Prepares the message to be sent and send it to the com port
        public static ushort[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            byte[] baTxMessage = new byte[Protocol_BPEU2510.saChannels[bChannelID].bWriteArgsLengthInBytes + 2];
            byte[] TxBytes = new byte[0];

            // Subchannel id
            baTxMessage[0] = Protocol_BPEU2510.saChannels[bChannelID].bChannel_code;

            // Write operation
            baTxMessage[1] = 0x80;                                                  // Write operation
            if (Protocol_BPEU2510.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
            {
                // bData must hold at least the channel's write argument length.
                for (int i = 0; i < Protocol_BPEU2510.saChannels[bChannelID].bWriteArgsLengthInBytes; i++)
                {
                    baTxMessage[2 + i] = bData[i];
                }
            }
            // Create entire message
            TxBytes = CreateCompleteTxMessage(bReceiverAddress, baTxMessage, bResponseRequest);

            // Sends message ready for transmision over the serial port
            // It includes flag to indicate if reply from device id required
            SendMessage(TxBytes, true);
            return (null);
        }

        //*******************************************************
        // Writes the EEPROM data
        public static ushort[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            // Sized from the customer channel's write argument length, whichever channel is
            // chosen.
            byte[] baTxMessage = new byte[baEepromData.Length + Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channel.EE_DATA_ARRAY_CUST].bWriteArgsLengthInBytes + 2];
            byte[] TxBytes = new byte[0];

            if (bCustomerOnly)
            {
                // With empty data the channel byte is left at 0.
                if (baEepromData.Length > 0)
                {
                    baTxMessage[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channel.EE_DATA_ARRAY_CUST].bChannel_code;
                }
            }
            else
            {
                if (baEepromData.Length > 0)
                {
                    baTxMessage[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channel.EE_DATA_ARRAY_CUST_SBE].bChannel_code;
                }
            }

            baTxMessage[1] = 0x80;
            // bDataPointer is a byte, so this high byte is always 0.
            baTxMessage[2] = (byte)((uint)(bDataPointer >> 8));         // EEPROM address high
            baTxMessage[3] = (byte)(bDataPointer & 0xFF);               // EEPROM address low

            for (int i = 0; i < baEepromData.Length; i++)
            {
                baTxMessage[(uint)4 + i] = baEepromData[i];    // EEPROM data
            }

            // Create entire message
            TxBytes = CreateCompleteTxMessage(bReceiverAddress, baTxMessage, 0);

            // Sends message ready for transmision over the serial port
            // It includes flag to indicate if reply from device id required
            SendMessage(TxBytes, true);
            return (null);
        }

        //*******************************************************
        // Requests the EEPROM data
        public static ushort[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, bool bCustomerOnly)
        {
            byte[] baTxMessage = new byte[Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channel.EE_DATA_ARRAY_CUST].bReadArgsLengthInBytes + 2];
            byte[] TxBytes = new byte[0];

            if (bCustomerOnly)
            {
                baTxMessage[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channel.EE_DATA_ARRAY_CUST].bChannel_code;
            }
            else
            {
                baTxMessage[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channel.EE_DATA_ARRAY_CUST_SBE].bChannel_code;
            }

            baTxMessage[1] = 0x00;
            baTxMessage[2] = (byte)((uint)(bDataPointer >> 8));      // EEPROM address high
            baTxMessage[3] = (byte)(bDataPointer & 0xFF);            // EEPROM address low
            // Only the low 8 bits of the length are sent.
            baTxMessage[4] = (byte)(uiLength);                       // EEPROM read length

            // Create entire message
            TxBytes = CreateCompleteTxMessage(bReceiverAddress, baTxMessage, 1);

            // Sends message ready for transmision over the serial port
            // It includes flag to indicate if reply from device id required
            SendMessage(TxBytes, true);
            return (null);
        }

        //*******************************************************************
        // Calibration data write/read control
        //*******************************************************************
        // Sends the command for reading the calibration data
        public static ushort[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] baTxMessage = new byte[Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channel.CALIB_DATA].bReadArgsLengthInBytes + 2];
            byte[] TxBytes = new byte[0];

            // Subchannel id
            baTxMessage[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channel.CALIB_DATA].bChannel_code;
            baTxMessage[1] = 0x0;
            baTxMessage[2] = bCalibPointer;

            // Create entire message
            TxBytes = CreateCompleteTxMessage(bReceiverAddress, baTxMessage, 1);

            // Sends message ready for transmision over the serial port
            // It includes flag to indicate if reply from device id required
            SendMessage(TxBytes, true);
            return (null);
        }

        //******************************************************************
        // Sends the calibration data addressed by the calibration pointer for the particural
        // device addressed by bReceiverAdress
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] baTxMessage = new byte[Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channel.CALIB_DATA].bWriteArgsLengthInBytes + 2];
            byte[] TxBytes = new byte[0];

            // Subchannel id
            baTxMessage[0] = Protocol_BPEU2510.saChannels[(byte)Protocol_BPEU2510.Channel.CALIB_DATA].bChannel_code;

            // Write operation
            baTxMessage[1] = 0x80;
            baTxMessage[2] = bCalibPointer;
            baTxMessage[3] = (byte)(uiData >> 8);
            baTxMessage[4] = (byte)(uiData & 0xFF);

            // Create entire message
            TxBytes = CreateCompleteTxMessage(bReceiverAddress, baTxMessage, 0);

            // Sends message ready for transmision over the serial port
            // It doesn't wait for response
            SendMessage(TxBytes, false);
            return (true);
        }

        //****************************************************
        // Processes one rxed message
        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            //Provides the instant control status byte
            bCtrlStatus = baRxMsgData[7];

            // Provides the response on control
            // Minimal length is 11 for rx, so both value bytes come before the checksum
            if (baRxMsgData[1] > 10)
            {
                // Big-endian: byte 8 is high and byte 9 is low. For example, 0x01 and 0x2C give
                // 300.
                ushort uiOutputInformation = (ushort)((ushort)(baRxMsgData[9] & 0xff) + (baRxMsgData[8] << 8));
                return (uiOutputInformation);
            }
            else
                return (0xFFFF);
        }

        //*******************************************************
        // Reads the FW version 
        // Process one rxed message from BPEU 
        public static String RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            String strVer;

            // Nine bytes, 8 to 16, each two digits, grouped in threes as
            // aa.bb.cc-dd.ee.ff-gg.hh.ii.
            strVer = (baRxMsgData[8] & 0xFF).ToString("00") + "." +
            (baRxMsgData[9] & 0xFF).ToString("00") + "." +
            (baRxMsgData[10] & 0xFF).ToString("00") + "-" +
            (baRxMsgData[11] & 0xFF).ToString("00") + "." +
            (baRxMsgData[12] & 0xFF).ToString("00") + "." +
            (baRxMsgData[13] & 0xFF).ToString("00") + "-" +
            (baRxMsgData[14] & 0xFF).ToString("00") + "." +
            (baRxMsgData[15] & 0xFF).ToString("00") + "." +
            (baRxMsgData[16] & 0xFF).ToString("00");

            bCtrlStatus = baRxMsgData[7];


            return (strVer);

        }

        //*******************************************************
        // Writes the debug status word received on out parameters
        public static ushort[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            ushort[] uiOutputInformation = new ushort[4];
            bCtrlStatus = baRxMsgData[7];
            // Four big-endian words from bytes 8 to 15. The frame must hold at least 16 bytes.
            uiOutputInformation[0] = (ushort)((ushort)(baRxMsgData[9] & 0xff) + (baRxMsgData[8] << 8));
            uiOutputInformation[1] = (ushort)((ushort)(baRxMsgData[11] & 0xff) + (baRxMsgData[10] << 8));
            uiOutputInformation[2] = (ushort)((ushort)(baRxMsgData[13] & 0xff) + (baRxMsgData[12] << 8));
            uiOutputInformation[3] = (ushort)((ushort)(baRxMsgData[15] & 0xff) + (baRxMsgData[14] << 8));
            return (uiOutputInformation);
        }

        //*******************************************************
        // Writes the EEPROM value received on out parameters
        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out ushort bEepromAddress)
        {
            byte[] baEepromData = null;

            // Instant control status byte
            bCtrlStatus = baRxMsgData[7];

            if (baRxMsgData.Length >= 11)
            {
                // Data length is the frame minus 8 header bytes, 2 address bytes and 1 checksum.
                // An 11-byte frame gives an empty array; a shorter one gives null and address 0.
                baEepromData = new byte[baRxMsgData.Length - 8 - 2 - 1];
                bEepromAddress = (ushort)((baRxMsgData[8] << 8) + (ushort)(baRxMsgData[9] & 0xff));
                Array.Copy(baRxMsgData, 10, baEepromData, 0, baEepromData.Length);
            }
            else
            {
                bEepromAddress = 0;
            }

            // Return the information
            return (baEepromData);
        }

        //****************************************************
        public static ushort RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            ushort uiOutputInformation = 0;
            bCalibrPointer = 0;

            //Provides the instant control status byte
            bCtrlStatus = baRxMsgData[7];
            bCalibrPointer = (byte)(baRxMsgData[8] & 0xff);

            // Provides the response on control
            // Minimal length is 12 for rx, so both value bytes come before the checksum
            if (baRxMsgData[1] > 11)
            {
                // Byte 8 is the calibration pointer, and bytes 9-10 are the big-endian value.
                uiOutputInformation = (ushort)((ushort)(baRxMsgData[10] & 0xff) + (baRxMsgData[9] << 8));
                return (uiOutputInformation);
            }
            else
                return (0xFFFF);
        }

        #region Communnication Threads

        //*******************************************************************
        // Prepares the small message by creating a structure for sending over the serial port
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
            {
                return (false);
            }
            // Copy message buffer into special structure for transmission over serial port
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            }

            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;

            // Increment fifo count
            bTxMessageBufHead++;
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead = 0;
            }

            return (true);
        }

        //*******************************************************************
        // Prepares the small message by creating a structure for sending over the serial port
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
            {
                return (false);
            }
            // Copy message buffer into special structure for transmission over serial port
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];
            }

            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;

            // Increment fifo count
            bTxMessageBufHead2ndCOM++;
            if (bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead2ndCOM = 0;
            }

            return (true);
        }

        //**********************************************************
        // Resets Tx Message FIFO
        public static void ResetTxBuffer()
        {
            // Pending frames are dropped by moving the tail up to the head. The slots themselves
            // are not cleared.
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead; // empties fifo for new transmision
            }
        }

        //*******************************************************************
        // Creates complete transmission message including the checksum
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            // Frame layout: 0xFF, length, receiver, sender, reply flag, constant 1, payload, then
            // one checksum byte. That is 6 header bytes plus 1 trailing byte.
            byte[] baTxEssage = new byte[bTxdata.Length + 6 + 1];

            // Message head setup
            ushort uiCRC = 0;
            baTxEssage[0] = 0xFF;
            // The length byte counts the whole frame: six header bytes, the payload and the
            // checksum byte. A 4-byte payload gives 11. A payload over 248 bytes wraps this byte.
            baTxEssage[1] = (byte)(7 + (byte)bTxdata.Length);
            baTxEssage[2] = bReceiverAddr;
            baTxEssage[3] = Protocol_BPEU2510.SenderAddress;
            baTxEssage[4] = bReplyRequest;
            baTxEssage[5] = 1;

            // Add data
            for (int i = 0; i < bTxdata.Length; i++)
            {
                baTxEssage[6 + (uint)i] = bTxdata[i];
            }

            // Calculate CRC
            for (int i = 0; i < (baTxEssage.Length - 1); i++)
            {
                // The checksum is the plain byte sum of every byte before it, including the 0xFF
                // start byte, truncated to 8 bits. For example, a sum of 0x1F3 is stored as 0xF3.
                // Summing into a ushort is enough because only the low byte is kept.
                uiCRC += baTxEssage[i];
            }
            baTxEssage[baTxEssage.Length - 1] = (byte)(uiCRC & 0xff);

            return (baTxEssage);
        }


        /// <summary>
        /// Writer thread loop. It sends queued frames and paces the send so that a reply can be
        /// awaited.
        /// </summary>
        static public void SendTxData()
        {
            bRxEnable = false;
            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {
                // Check that last Message has been propely transmitted
                if (bMsgReplyTimeOuted && bRxEnable)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }

                // Only one message that awaits a reply is in flight at a time. A new frame goes
                // out only after the reply arrives (the reader clears bRxEnable and stops the
                // timer) or after the reply timeout expires.
                if ((bRxEnable == false) && !tmrMsgReplyTimeOut.IsEnabled)
                {
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        // Setup waiting for response from receiver
                        if (saTxMessageBuf[bSentTail].bWaitReply)
                        {
                            // The timer is armed before bRxEnable is set and before the write, so
                            // the guard above stays closed until this message is answered or times
                            // out.
                            MsgReplyTimeout(true, 20);// Give time for Reply, after this timeot the Rx wil be disabled
                            bRxEnable = true;
                        }

                        // Send message from Message buffer over serial port
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);

                        // Add Message toLog
                        ((Utility)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 0x7F), saTxMessageBuf[bSentTail].baTxMessage);

                        // Increment fifo count, unless ResetTxBuffer moved the tail meanwhile
                        lock (oTxTailLock)
                        {
                            if (bTxMessageBufTail == bSentTail)
                            {
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                            }
                        }
                        // This toggles on each sent frame and is only an activity indicator.
                        COMport.ComBinding.bComActivity = !COMport.ComBinding.bComActivity;
                    }

                    // Is there something to send on 2ND COM?
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        // Send message from Message buffer over serial port
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);

                        // Increment fifo count
                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                        {
                            bTxMessageBufTail2ndCOM = 0;
                        }
                    }

                    // Wait for reply arrival
                    System.Threading.Thread.Sleep(8);
                }
                System.Threading.Thread.Sleep(2);
            }
        }

        //*******************************************************************
        // Continuous reading from serial com port
        public static void ReadRxData()
        {
            byte bReadByte = 0;

            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                while (COMport.GetFifoByte(out bReadByte))
                {
                    // Each received byte restarts the receive timer, so a frame that stops partway
                    // gets its parser reset instead of gluing onto the next frame.
                    MsgRxTimeout(true, 200);

                    Protocol_BPEU2510.RxMessage RxMessage;
                    if (Protocol_BPEU2510.RxedMessageFrame(bReadByte, out RxMessage))
                    {
                        // A complete frame ends the reply wait at once, so the writer may send the
                        // next queued message.
                        bRxEnable = false; // Messages are isolated (not overlapping one another)
                        MsgReplyTimeout(false, 500);

                        // Add to Receiving fifo
                        RxMessageBuf[bRxMessageBufHead] = RxMessage;
                        bRxMessageBufHead++;
                        
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE) 
                            bRxMessageBufHead = 0;

                        MsgRxTimeout(false, 200);

                        // This drains at most one queued message per received frame, so the tail
                        // normally follows the head one for one.
                        SortRxedMessagesByAddress();
                    }
                }
                System.Threading.Thread.Sleep(1);
            }
        }

        //*******************************************************************
        // Check availible messages in the Rx fifo
        public static void SortRxedMessagesByAddress()
        {
            byte bChannel = 0;
            byte[] baMsgData = null;

            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                //Get message
                baMsgData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;

                // The channel passed on to devices is always 1 here.
                bChannel = (byte)1;

                // Message has been received! Find where to put it to! Start from 1 - skip utility object
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    // If BroadCast is Enabled, skip other devices (optimization)
                    if (((Device_BPEU2510)DeviceManager.DevList[i]).bBroadCastEnabled)
                    {
                        continue;
                    }

                    // Finds for Response destinatin device in the list of connected Devices
                    if ((RxMessageBuf[bRxMessageBufTail].bSenderAddress) == DeviceManager.DevList[i].bDevAddr)
                    {
                        DeviceManager.DevList[i].AddRxedEvent((byte)RxMessageBuf[bRxMessageBufTail].bSenderAddress, bChannel, baMsgData);
                    }
                }

                ((Utility)DeviceManager.DevList[0]).AddMessage(true, (byte)RxMessageBuf[bRxMessageBufTail].bSenderAddress, baMsgData);

                // Increment Rx Fifo
                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE) bRxMessageBufTail = 0;
            }
        }

        //***********************************************************************************************
        // Enables or disables timeout for messang reply watching 
        static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable)
            {
                // Tick count for the reply timeout, with a 100 ms interval: 20 ms gives 0 and 500
                // ms gives 5. The tick handler fires once the count exceeds this value, so the
                // real wait is about (n+1) ticks, which means 20 ms waits one tick, roughly 100
                // ms.
                uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else if (!enable)
            {
                if (tmrMsgReplyTimeOut.IsEnabled)
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;
                }
            }
        }

        //**************************************************
        // Time out logging
        static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {
            uiMsgReplyTimeOutTickCnt++;
            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                // Once the timeout expires, the timer stops, the wait flag is cleared and the port
                // input FIFO is emptied, so stale bytes from the late reply are not parsed as the
                // next frame.
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
                // Reset Tx Rx state machines
                bRxEnable = false;
                // This runs on the UI thread, because the DispatcherTimer fires there.
                COMport.InitFifo();
            }
        }

        //***********************************************************************************************
        // Enables or disables timeout for Rx Message watching - to not stuck in reception if something wrong happens
        static void MsgRxTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable)
            {
                // Tick count for the receive timeout: 200 ms / 100 ms = 2. The handler resets the
                // frame parser on the third tick after the last byte, roughly 300 ms of silence.
                uiMsgRxTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgRxTimeout.Interval.Milliseconds));
                bMsgRxTimeOuted = false;
                uiMsgRxTimeOutTickCnt = 0;
                tmrMsgRxTimeout.IsEnabled = true;
            }
            else if (!enable)
            {
                if (tmrMsgRxTimeout.IsEnabled)
                {
                    tmrMsgRxTimeout.IsEnabled = false;
                    bMsgRxTimeOuted = false;
                }
            }
        }

        //**************************************************
        // Time out logging for reception
        static void tmrMsgRxTimeout_Tick(object sender, EventArgs e)
        {
            uiMsgRxTimeOutTickCnt++;
            if (uiMsgRxTimeOutTickCnt > uiMsgRxTimeOut)
            {
                // The timer stops itself so it fires once per stalled frame, until the next
                // received byte re-arms it.
                tmrMsgRxTimeout.IsEnabled = false;
                uiMsgRxTimeOutTickCnt = 0;
                bMsgRxTimeOuted = true;
                // Reset Rx state machine - start to wait for a new message
                Protocol_BPEU2510.ResetRxedMessageFrame();
            }
        }

        #endregion
    }
}
