/*
 * Runs serial traffic for the test device over two worker threads. SendTxData drains a 40-slot Tx
 * ring, one frame at a time, to COMport, plus a second ring for COMport2. ReadRxData feeds
 * received bytes to the protocol parser, stores each finished frame in an Rx ring and dispatches
 * it to the devices at once. Two DispatcherTimers with 100 ms ticks bound the wait for a reply and
 * the gap between received bytes. The TxMsg_ methods build payloads that CreateCompleteTxMessage
 * wraps into frames for SendMessage, and the RxMsg_ methods decode fields from received frames.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;


using System.Diagnostics;

using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Threading;

namespace JalraRen.TestDev
{
    /// <summary>
    /// All state is static and shared by the UI thread, both worker threads and the dispatcher
    /// timer ticks. Apart from the Tx tail lock, ring indexes and flags are read and written
    /// without locking.
    /// </summary>
    public static class SerialCom_TestDev
    {
        /// <summary>
        /// Each worker loop also checks that it is still the thread stored here. Replacing these
        /// references on a later enable therefore ends any older loop that is still running.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;

        /// <summary>
        /// The worker loops keep running only while these flags are true. Clearing them makes the
        /// threads exit after their current pass.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;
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

        // Decoded and Ready Rx messages
        public static Protocol_TestDev.RxMessage[] RxMessageBuf = new Protocol_TestDev.RxMessage[RX_MSG_BUF_SIZE];
        // Tx FIFO buffer
        public static Protocol_TestDev.TxMessage[] saTxMessageBuf = new Protocol_TestDev.TxMessage[TX_MSG_BUF_SIZE];
        // Buffer indexes
        public static byte bRxMessageBufTail = 0;
        /// <summary>
        /// Ring indexes run from 0 to 39. Head equal to tail means the ring is empty, and entries
        /// from the tail up to just before the head are waiting.
        /// </summary>
        public static byte bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Guards only the primary Tx tail, so ResetTxBuffer and the advance after a write in
        /// SendTxData cannot interleave.
        /// </summary>
        private static readonly object oTxTailLock = new object();
        // Tx 2nd com port FIFO buffer
        public static Protocol_TestDev.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TestDev.TxMessage[TX_MSG_BUF_SIZE];
        // Buffer indexes
        public static byte bTxMessageBufTail2ndCOM = 0;
        /// <summary>
        /// A separate ring for frames going to COMport2, drained by the same write thread without a
        /// reply wait.
        /// </summary>
        public static byte bTxMessageBufHead2ndCOM = 0;
        // Constant buffers sizes
        public const byte RX_MSG_BUF_SIZE = 40;
        /// <summary>
        /// Because one slot always stays free to tell full from empty, each Tx ring holds at most
        /// 39 frames.
        /// </summary>
        public const byte TX_MSG_BUF_SIZE = 40;

        public static bool _bLockThread = true;
        public static byte[] baDeviceAddressList;
        /// <summary>
        /// True while the write thread is waiting for a reply. While it is set, SendTxData starts
        /// no new primary transmission.
        /// </summary>
        public static bool bRxEnable = false;

        /// <summary>
        /// Queue flags for SendMessage: WAIT_REPLY makes the writer hold off until a frame arrives
        /// or the reply timeout expires.
        /// </summary>
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;

        /// <summary>
        /// Both timers get their 100 ms interval and Tick handler in EnableSerialCom. The timeout
        /// helpers divide by that interval, so they may run only after serial communication has
        /// been enabled.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer();
        public static DispatcherTimer tmrMsgRxTimeout = new DispatcherTimer();
        private static bool bMsgReplyTimeOuted = false;
        /// <summary>
        /// Tick counters and limits in timer ticks. A limit is the requested milliseconds divided
        /// by the 100 ms interval.
        /// </summary>
        private static UInt16 uiMsgReplyTimeOutTickCnt = 0;
        private static UInt16 uiMsgReplyTimeOut = 0;
        private static bool bMsgRxTimeOuted = false;
        private static UInt16 uiMsgRxTimeOutTickCnt = 0;
        private static UInt16 uiMsgRxTimeOut = 0;

        private static winMainWindow _winMain;
        public static winMainWindow winMain
        {
            get
            {
                return _winMain;
            }
            set
            {
                _winMain = value;
            }
        }

        public static bool bSerialComEnabled
        {
            get
            {
                return _bSerialComEnabled;
            }
            set
            {
                _bSerialComEnabled = value;
            }
        }
        static bool _bSerialComEnabled = false;

        /// <summary>
        /// Returns true when the requested state already holds or was reached. It returns false
        /// only when enabling is requested while either thread flag is still set.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            if (bEnable && (bSerialComEnabled == false))
            {
                if ((bReadThreadEnable == false) && (bWriteThreadEnable == false))
                {
                    // Fresh Thread objects are created on each enable, so a previous run's threads
                    // stop at their next loop check because they no longer match these references.
                    readThread = new Thread(ReadRxData);
                    writeThread = new Thread(SendTxData);
                    bReadThreadEnable = true;
                    if (readThread.ThreadState != System.Threading.ThreadState.Stopped) readThread.Start();
                    bWriteThreadEnable = true;
                    if (writeThread.ThreadState != System.Threading.ThreadState.Stopped) writeThread.Start();
                    // Priority is raised after Start, so both loops may run briefly at normal
                    // priority.
                    writeThread.Priority = ThreadPriority.Highest;
                    readThread.Priority = ThreadPriority.Highest;
                    bSerialComEnabled = true;

                    // Removing the handler before adding it keeps repeated enables from attaching
                    // it twice.
                    tmrMsgRxTimeout.Tick -= new EventHandler(tmrMsgRxTimeout_Tick);
                    tmrMsgRxTimeout.Tick += new EventHandler(tmrMsgRxTimeout_Tick);
                    tmrMsgRxTimeout.Interval = new TimeSpan(0, 0, 0, 0, 100); // 100 mili sec per tick
                    tmrMsgRxTimeout.Start();
                    // Start then IsEnabled = false leaves the timer configured but idle.
                    // MsgRxTimeout and MsgReplyTimeout switch it on when needed.
                    tmrMsgRxTimeout.IsEnabled = false;

                    tmrMsgReplyTimeOut.Tick -= new EventHandler(tmrMsgReplyTimeOut_Tick);
                    tmrMsgReplyTimeOut.Tick += new EventHandler(tmrMsgReplyTimeOut_Tick);
                    tmrMsgReplyTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100); // 100 mili sec per tick
                    tmrMsgReplyTimeOut.Start();
                    tmrMsgReplyTimeOut.IsEnabled = false;

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (!bEnable && bSerialComEnabled)
            {
                // Disabling only clears the flags. The threads exit on their own at the next loop
                // check, and the timers keep their state.
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;

                return true;
            }
            else return true;
        }

        /// <summary>
        /// The control word sets 0x04 when output is enabled, 0x01 to clear errors and 0x10 to save
        /// to EEPROM. For example, enabled output with a save gives 0x14.
        /// </summary>
        public static void TxMsg_SetOutputVoltage(byte bDevAddr, double dVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            byte[] baTx_msg;
            UInt16 uiCtrl = 0;

            // Plain assignment here resets the word, so the OR steps below only add bits.
            if (bOutEnabled) uiCtrl = 0x04;
            else uiCtrl = 0x00;
            if (bClearErrors) uiCtrl |= 0x01;
            if (bSaveToEeprom) uiCtrl |= 0x10;

            // Scales the voltage into device units and later truncates it to UInt16. If uiUnit
            // were 100, 12.5 would become 1250 = 0x04E2, sent as 0x04 then 0xE2.
            dVoltage *= Protocol_TestDev.saChannels[(int)Protocol_TestDev.CHANNEL.CH_SET01].uiUnit;
            if (!bSendOver2ndCOM)
            {
                // Bytes 2 to 5 are written directly, so this channel's bWriteArgsLengthInBytes
                // must be at least 4.
                baTx_msg = new byte[Protocol_TestDev.saChannels[(int)Protocol_TestDev.CHANNEL.CH_SET01].bWriteArgsLengthInBytes + 2];
                baTx_msg[0] = Protocol_TestDev.saChannels[(int)Protocol_TestDev.CHANNEL.CH_SET01].bChannel_code;
                // Write requests in this file put 0x80 in the second payload byte, and read
                // requests put 0x00 there.
                baTx_msg[1] = 0x80;
                baTx_msg[2] = (byte)(((UInt16)dVoltage) >> 8);
                baTx_msg[3] = (byte)(((UInt16)dVoltage) & 0xFF);
                baTx_msg[4] = (byte)(uiCtrl >> 8);
                baTx_msg[5] = (byte)(uiCtrl & 0xFF);
                baTx_msg = CreateCompleteTxMessage(bDevAddr, baTx_msg, Protocol_TestDev.WAIT_FOR_RESPOND);
                SendMessage(baTx_msg, NO_REPLY);

            }
            else
            {
                // The second port gets a bare 5-byte frame with no header. It carries the code,
                // the voltage, only the low control byte and a CRC8.
                baTx_msg = new byte[5];
                baTx_msg[0] = Protocol_TestDev.saChannels[(int)Protocol_TestDev.CHANNEL.CH_SET01].bChannel_code;
                baTx_msg[1] = (byte)(((UInt16)dVoltage) >> 8);
                baTx_msg[2] = (byte)(((UInt16)dVoltage) & 0xFF);
                baTx_msg[3] = (byte)(uiCtrl & 0xFF);
                // The CRC8 covers the first four bytes, and the result fills the last byte.
                baTx_msg[4] = (byte)Protocol_TestDev.CRC8(baTx_msg, baTx_msg.Length - 1);
                SendMessage2ndCOM(baTx_msg, NO_REPLY);
            }
        }
        /// <summary>
        /// The reply arrives later through ReadRxData, so this method always returns null.
        /// </summary>
        public static UInt16[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, UInt16 uiData)
        {
            byte[] baTx_data = new byte[Protocol_TestDev.saChannels[(int)Protocol_TestDev.CHANNEL.CH_DEBUG].bWriteArgsLengthInBytes];
            byte[] baTx_msg = new byte[0];

            baTx_data[0] = Protocol_TestDev.saChannels[(int)Protocol_TestDev.CHANNEL.CH_DEBUG].bChannel_code;
            baTx_data[1] = 0x80;
            // A value of 0xFFFF is sent as 0x0000.
            if (uiData != (UInt16)0xFFFF)
            {
                baTx_data[2] = (byte)(uiData >> 8);
                baTx_data[3] = (byte)(uiData);
            }
            else
            {
                baTx_data[2] = 0x00;
                baTx_data[3] = 0x00;
            }
            baTx_msg = CreateCompleteTxMessage(bReceiverAddress, baTx_data, Protocol_TestDev.WAIT_FOR_RESPOND);


            SendMessage(baTx_msg, WAIT_REPLY);

            // Returns null on every path. Decoded values come from RxMsg_ReadDebugStatusWordValue
            // when the reply arrives.
            return null;
        }
        /// <summary>
        /// Always queues with WAIT_REPLY and returns true, whether or not the queue accepted the
        /// frame.
        /// </summary>
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // The layout writes 5 header bytes, then the packet, then a CRC8. The CRC lands on the
            // final byte only when bWriteArgsLengthInBytes is 5.
            byte[] baTx_data = new byte[Protocol_TestDev.saChannels[(int)Protocol_TestDev.CHANNEL.CH_BOOTLOADER].bWriteArgsLengthInBytes+ baPacketData.Length+1];
            byte[] baTx_msg = new byte[0];

            baTx_data[0] = Protocol_TestDev.saChannels[(int)Protocol_TestDev.CHANNEL.CH_BOOTLOADER].bChannel_code;
            baTx_data[1] = 0x80;
            baTx_data[2] = (byte)uiBootControl;
            baTx_data[3] = (byte)(uiPacketNumber >> 8);
            baTx_data[4] = (byte)(uiPacketNumber & 0xFF);
            for (int i = 0; i < baPacketData.Length; i++)
            {
                baTx_data[5 + i] = baPacketData[i];
            }
            // The CRC8 covers everything before it: code, write marker, control, packet number and
            // packet data. The frame checksum from CreateCompleteTxMessage is added on top of it.
            baTx_data[5 + baPacketData.Length] = (byte)Protocol_TestDev.CRC8(baTx_data, baTx_data.Length - 1);
            
            baTx_msg = CreateCompleteTxMessage(bReceiverAddress, baTx_data, Protocol_TestDev.WAIT_FOR_RESPOND);
            
            SendMessage(baTx_msg, WAIT_REPLY);
       
            return true;
        }
        /// <summary>
        /// bChannelID indexes saChannels directly, so it must be a valid channel index. The read
        /// arguments after the two leading bytes stay zero.
        /// </summary>
        public static UInt16[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, UInt16 uiData)
        {
            // The size is the read-argument length plus the code byte and the 0x00 marker byte.
            byte[] baTx_data = new byte[Protocol_TestDev.saChannels[(int)bChannelID].bReadArgsLengthInBytes+2];
            byte[] baTx_msg = new byte[0];

            baTx_data[0] = Protocol_TestDev.saChannels[(int)bChannelID].bChannel_code;
            baTx_data[1] = 0x00;
            baTx_msg = CreateCompleteTxMessage(bReceiverAddress, baTx_data, Protocol_TestDev.WAIT_FOR_RESPOND);


            SendMessage(baTx_msg, WAIT_REPLY);

            return null;
        }
        /// <summary>
        /// Exactly bWriteArgsLengthInBytes bytes are copied from bData, so bData must be at least
        /// that long. Channels with zero write arguments send only the code and 0x80.
        /// </summary>
        public static UInt16[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            byte[] baTx_data = new byte[Protocol_TestDev.saChannels[(int)bChannelID].bWriteArgsLengthInBytes + 2];
            byte[] baTx_msg = new byte[0];

            baTx_data[0] = Protocol_TestDev.saChannels[(int)bChannelID].bChannel_code;
            baTx_data[1] = 0x80;

            if (Protocol_TestDev.saChannels[(int)bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int i = 0; i < Protocol_TestDev.saChannels[(int)bChannelID].bWriteArgsLengthInBytes; i++)
                {
                    baTx_data[2 + i] = bData[i];
                }
            }
            // bResponseRequest goes into the frame's reply-request byte. The queue entry below is
            // always WAIT_REPLY either way.
            baTx_msg = CreateCompleteTxMessage(bReceiverAddress, baTx_data, bResponseRequest);

            SendMessage(baTx_msg, WAIT_REPLY);

            return null;
        }
        /// <summary>
        /// bCustomerOnly selects the customer EEPROM channel code, and otherwise the nameplate
        /// channel code. With empty data, byte 0 stays 0.
        /// </summary>
        public static UInt16[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            byte[] baTx_data = new byte[baEepromData.Length + Protocol_TestDev.saChannels[(int)Protocol_TestDev.CHANNEL.CH_EEPROM_DATA_WR].bWriteArgsLengthInBytes + 2];
            byte[] baTx_msg = new byte[0];

            // The two branches set only the channel code. All following bytes are laid out the
            // same way.
            if (bCustomerOnly)
            {
                if (baEepromData.Length != 0)
                {
                    baTx_data[0] = Protocol_TestDev.saChannels[(int)Protocol_TestDev.CHANNEL.CH_EEPROM_DATA_WR].bChannel_code;    
                }
            }
            else 
            {
                if (baEepromData.Length != 0)
                {
                    baTx_data[0] = Protocol_TestDev.saChannels[(int)Protocol_TestDev.CHANNEL.CH_NAMEPLATE_DATA_WR].bChannel_code;
                }
            }
            
            baTx_data[1] = 0x80;
            // bDataPointer is a byte, so the high address byte is always 0. Data then starts at
            // payload offset 4.
            baTx_data[2] = (byte)(bDataPointer >> 8);
            baTx_data[3] = (byte)(bDataPointer & 0xFF);

            for (int i = 0; i < baEepromData.Length; i++)
            {
                baTx_data[4 + i] = baEepromData[i];
            }

            // The frame asks for no response, but the queue entry is WAIT_REPLY. The writer
            // therefore holds until a frame arrives or the 500 ms timeout passes.
            baTx_msg = CreateCompleteTxMessage(bReceiverAddress, baTx_data, Protocol_TestDev.WITHOUT_RESPONSE);


            SendMessage(baTx_msg, WAIT_REPLY);

            return null;
        }
        /// <summary>
        /// The buffer is sized from the customer channel's read-argument length in both cases, and
        /// bytes 2 to 4 are written directly.
        /// </summary>
        public static UInt16[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, bool bCustomerOnly)
        {
            byte[] baTx_data = new byte[Protocol_TestDev.saChannels[(int)Protocol_TestDev.CHANNEL.CH_EEPROM_DATA_WR].bReadArgsLengthInBytes + 2];
            byte[] baTx_msg = new byte[0];

            if (bCustomerOnly)
            {
                baTx_data[0] = Protocol_TestDev.saChannels[(int)Protocol_TestDev.CHANNEL.CH_EEPROM_DATA_WR].bChannel_code;
            }
            else
            {
                baTx_data[0] = Protocol_TestDev.saChannels[(int)Protocol_TestDev.CHANNEL.CH_NAMEPLATE_DATA_WR].bChannel_code;
            }
            baTx_data[1] = 0x00;
            baTx_data[2] = (byte)(bDataPointer >> 8);
            baTx_data[3] = (byte)(bDataPointer & 0xFF);
            // Only the low byte of uiLength is sent, so a request of 300 goes out as 44.
            baTx_data[4] = (byte)(uiLength);

            baTx_msg = CreateCompleteTxMessage(bReceiverAddress, baTx_data, Protocol_TestDev.WAIT_FOR_RESPOND);
            SendMessage(baTx_msg, WAIT_REPLY);

            return null;
        }
        /// <summary>
        /// The pointer selects which calibration value the device returns. uiData does not reach
        /// the frame.
        /// </summary>
        public static UInt16[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData)
        {
            byte[] baTx_data = new byte[Protocol_TestDev.saChannels[(int)Protocol_TestDev.CHANNEL.CH_CALIB_VOLTAGE5V_OFFSET].bReadArgsLengthInBytes + 2];
            byte[] baTx_msg = new byte[0];

            baTx_data[0] = Protocol_TestDev.saChannels[(int)Protocol_TestDev.CHANNEL.CH_CALIB_VOLTAGE5V_OFFSET].bChannel_code;
            baTx_data[1] = 0x00;
            // The calibration pointer is the first argument byte after the code and the 0x00
            // marker.
            baTx_data[2] = bCalibPointer;
            baTx_msg = CreateCompleteTxMessage(bReceiverAddress, baTx_data, Protocol_TestDev.WAIT_FOR_RESPOND);


            SendMessage(baTx_msg, WAIT_REPLY);

            return null;
        }
        /// <summary>
        /// Sends the pointer and then the value big-endian; for example, 0x1234 goes out as 0x12,
        /// 0x34. It is queued with NO_REPLY and always returns true.
        /// </summary>
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer,UInt16 uiData)
        {
            byte[] baTx_data = new byte[Protocol_TestDev.saChannels[(int)(Protocol_TestDev.CHANNEL.CH_CALIB_VOLTAGE5V_OFFSET)].bWriteArgsLengthInBytes + 2];
            byte[] baTx_msg = new byte[0];

            baTx_data[0] = Protocol_TestDev.saChannels[(int)Protocol_TestDev.CHANNEL.CH_CALIB_VOLTAGE5V_OFFSET].bChannel_code; 
            baTx_data[1] = 0x80;
            baTx_data[2] = bCalibPointer;
            // The value occupies payload bytes 3 and 4, so the channel's write-argument length
            // must be at least 3.
            baTx_data[3] = (byte)(uiData >> 8);
            baTx_data[4] = (byte)(uiData & 0xFF);
            baTx_msg = CreateCompleteTxMessage(bReceiverAddress, baTx_data, Protocol_TestDev.WITHOUT_RESPONSE);

            SendMessage(baTx_msg, NO_REPLY);

            return true;
        }
        /// <summary>
        /// The status byte sits at offset 7. When the length byte is above 10 the value is read
        /// big-endian from offsets 8 and 9, otherwise 0xFFFF is returned.
        /// </summary>
        public static UInt16 RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            bCtrlStatus = baRxMsgData[7];

            // A frame length of 11 covers 6 header bytes, the code, the status, 2 value bytes and
            // the checksum. Shorter frames have no value.
            if (baRxMsgData[1] > 10)
            {
                UInt16 rxSttVal = (UInt16)((((UInt16)(baRxMsgData[9] & 0xFF)) + (baRxMsgData[8] << 8)));

                return rxSttVal;
            }
            else
            {
                return 0xFFFF;
            }
        }
        /// <summary>
        /// Bytes 8 to 13 are each printed as two decimal digits in the form a.b.c-d.e.f. For
        /// example, 1,2,3,4,5,6 gives "01.02.03-04.05.06", and a byte above 99 prints three digits.
        /// </summary>
        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // The frame must be at least 14 bytes long, or indexing throws.
            string sFwVer = ((UInt16)((baRxMsgData[8] & 0xFF))).ToString("00") + "." + 
                                  ((UInt16)((baRxMsgData[9] & 0xFF))).ToString("00") + "." + 
                                  ((UInt16)((baRxMsgData[10] & 0xFF))).ToString("00") + "-" + 
                                  ((UInt16)((baRxMsgData[11] & 0xFF))).ToString("00") + "." + 
                                  ((UInt16)((baRxMsgData[12] & 0xFF))).ToString("00") +  "." +
                                  ((UInt16)((baRxMsgData[13] & 0xFF))).ToString("00"); ;
   
            bCtrlStatus = baRxMsgData[7];
            return sFwVer;
        }
        /// <summary>
        /// Four big-endian words are read from offsets 8 to 15, so the frame must be at least 16
        /// bytes long. Byte 8 is the high byte of word 0.
        /// </summary>
        public static UInt16[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        { 
            UInt16[] saOutput = new UInt16[4];
            bCtrlStatus = baRxMsgData[7];
            saOutput[0] = (UInt16)((((UInt16)(baRxMsgData[9] & 0xFF)) + (baRxMsgData[8] << 8)));
            saOutput[1] = (UInt16)((((UInt16)(baRxMsgData[11] & 0xFF)) + (baRxMsgData[10] << 8)));
            saOutput[2] = (UInt16)((((UInt16)(baRxMsgData[13] & 0xFF)) + (baRxMsgData[12] << 8)));
            saOutput[3] = (UInt16)((((UInt16)(baRxMsgData[15] & 0xFF)) + (baRxMsgData[14] << 8)));

            return saOutput;
         }
        /// <summary>
        /// Returns null with address 0 when the frame is shorter than 11 bytes. Otherwise it
        /// returns the data between the 2-byte address and the trailing checksum.
        /// </summary>
        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out UInt16 bEepromAddress)
        {
            byte[] baOutput = null;
            
            bCtrlStatus = baRxMsgData[7];
            if (baRxMsgData.Length >= 11)
            {
                // Subtracts 8 bytes up to and including the status, 2 address bytes and 1 checksum
                // byte. A 15-byte frame yields 4 data bytes, taken from offsets 10 to 13.
                baOutput = new byte[baRxMsgData.Length - 8 - 2 - 1];
                bEepromAddress = (UInt16)((baRxMsgData[8] << 8) + (UInt16)(baRxMsgData[9] & 0xFF));
                Array.Copy(baRxMsgData, 10, baOutput, 0, baOutput.Length);
            }
            else
            {
                bEepromAddress = 0x00;
            }
            
            return baOutput;
         }
        /// <summary>
        /// Byte 8 is the calibration pointer and bytes 9 and 10 hold the big-endian value. Without
        /// that value, 0xFFFF is returned.
        /// </summary>
        public static UInt16 RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        { 
            UInt16 rxCalibVal = 0; 
            bCalibrPointer = 0;
            bCtrlStatus = baRxMsgData[7];
            bCalibrPointer = (byte)(baRxMsgData[8] & 0xFF);
            // 12 bytes are needed: 6 header bytes, code, status, pointer, 2 value bytes and
            // checksum. The check is on the length byte, not on the array length.
            if (baRxMsgData[1] > 11)
            {
                rxCalibVal = (UInt16)((((UInt16)(baRxMsgData[10] & 0xFF)) + (baRxMsgData[9] << 8)));
                return rxCalibVal;
            }
            else
            {
                return 0xFFFF;
            }
        }

        /// <summary>
        /// Copies the frame into the next ring slot and moves the head on. Head and tail are bytes
        /// that wrap at 40; a frame that would make the head equal the tail (the queue looking
        /// empty) is dropped.
        /// </summary>
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // With head 39 and tail 0, (39 + 1) % 40 equals 0, so the frame is dropped and false
            // is returned.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail) { return false; }
            // The payload is copied into a new array, so the caller may reuse its array after this
            // returns.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            }
            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;
             
            // The head moves only after the slot is filled, because SendTxData treats every slot
            // before the head as ready to send.
            bTxMessageBufHead++;
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE) { bTxMessageBufHead = 0; }
            return true;

        }

        /// <summary>
        /// Same ring logic as SendMessage on the second port's buffer. bWaitReply is stored, but
        /// the writer does not wait on this ring.
        /// </summary>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM) { return false; }
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];
            }
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;
            bTxMessageBufHead2ndCOM++;
            if (bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE) { bTxMessageBufHead2ndCOM = 0; }
            return true;
        }

        /// <summary>
        /// Discards every queued primary frame by making the tail equal the head. A frame already
        /// being written still goes out.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        // Create complete Tx message from byte array payload
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            // The frame adds 6 header bytes and 1 checksum byte to the payload.
            byte[] baTxDataPayload = new byte[(bTxdata.Length + 6 + 1)];
            UInt16 checkSum = 0x00;

            baTxDataPayload[0] = 0xFF; // SOM
            // The length byte counts the whole frame, so a 4-byte payload gives 11. The cast
            // limits the total to 255.
            baTxDataPayload[1] = (byte)(7 + (byte)bTxdata.Length); // Message length
            baTxDataPayload[2] = bReceiverAddr;
            baTxDataPayload[3] = Protocol_TestDev.SenderAddress;
            baTxDataPayload[4] = bReplyRequest;
            baTxDataPayload[5] = 0x01;
            for (int i = 0; i < bTxdata.Length; i++) baTxDataPayload[6 + i] = bTxdata[i];
            // The checksum is the low byte of the sum of every byte before it. Header bytes
            // summing to 0x1FF would therefore store 0xFF.
            for (int i = 0; i < baTxDataPayload.Length - 1; i++)
            {
                checkSum += baTxDataPayload[i];
            }
            baTxDataPayload[baTxDataPayload.Length - 1] = (byte)(checkSum & 0xFF);
            return baTxDataPayload;

        }

        //Send Tx data to 'Board UI' through COM port
        public static void SendTxData()
        {
            // Starts each run with no reply pending.
            bRxEnable = false;
            // The loop ends when the flag is cleared or when a newer write thread has replaced
            // writeThread.
            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {
                // A reply timeout that expired while waiting releases the wait, so the next frame
                // can be sent.
                if ((bMsgReplyTimeOuted == true) && (bRxEnable == true))
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }

                // Sending also waits for the reply timer to stop. Because the timer is armed for
                // NO_REPLY frames too, consecutive frames are spaced by a reply or by the timeout.
                if ((bRxEnable == false) && (tmrMsgReplyTimeOut.IsEnabled == false))
                {
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        // Armed before the write so that a fast reply disabling the timer cannot
                        // be missed. 500 ms at 100 ms ticks expires once the count passes 5, after
                        // about six ticks.
                        MsgReplyTimeout(TMR_TIMEOUT_EN, 500);
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                        ((Utility)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & ~(byte)0x80), saTxMessageBuf[bSentTail].baTxMessage);
                        // Frames that expect a reply re-arm the timer after the write and mark the
                        // writer as waiting.
                        if (saTxMessageBuf[bSentTail].bWaitReply) { MsgReplyTimeout(TMR_TIMEOUT_EN, 500); bRxEnable = true; }
                        // A ResetTxBuffer during the write has already moved the tail; it is then
                        // left where the reset put it.
                        lock (oTxTailLock) { if (bTxMessageBufTail == bSentTail) { bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE); } }
                        // Flipping this flag on each sent frame signals port activity, no matter
                        // what it was before.
                        COMport.ComBinding.bComActivity = !COMport.ComBinding.bComActivity;
                    }
                    // At most one frame per pass goes to the second port, with no timeout or reply
                    // wait.
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);
                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE) { bTxMessageBufTail2ndCOM = 0; }
                    }
                    // The shorter sleep below runs on every pass, including passes that are
                    // blocked by a pending reply.
                    Thread.Sleep(8);
                }
                Thread.Sleep(2);
            }
        }
        //Read Rx data into FIFO from 'Board UI' through COM port
        public static void ReadRxData()
        {
            // Reused for each byte read from the port's receive FIFO.
            byte fifo_out = 0;

            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                // Drains every byte that is currently buffered before sleeping, so a frame split
                // across reads is fed through in order.
                while (COMport.GetFifoByte(out fifo_out))
                {
                    // Each byte restarts the inter-byte timeout. If no byte arrives for about 300
                    // ms, the parser is reset.
                    MsgRxTimeout(TMR_TIMEOUT_EN, 200);
                    Protocol_TestDev.RxMessage rx_msg;
                    if (Protocol_TestDev.RxedMessageFrame(fifo_out, out rx_msg))
                    {
                        // A complete frame ends any reply wait and stops the reply timer. The
                        // writer may then send at its next pass.
                        bRxEnable = false;
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);
                        RxMessageBuf[bRxMessageBufHead] = rx_msg;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE) bRxMessageBufHead = 0;
                        MsgRxTimeout(TMR_TIMEOUT_DIS, 200);
                        // Called once per stored frame, so each call consumes the entry just
                        // added.
                        SortRxedMessagesByAddress();
                    }
                }
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Handles the oldest unprocessed frame only and does nothing when the ring is empty.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte slaveNr = 0;
            byte[] baRxMsgData = null;

            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                baRxMsgData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                // Every delivery passes slave number 1.
                slaveNr = 1;

                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    // Entries from index 1 onward are cast to Device_TestDev. Devices with
                    // broadcast enabled are skipped, and the others receive the frame only when
                    // their address matches the sender.
                    if (((Device_TestDev)DeviceManager.DevList[i]).bBroadCastEnabled == true)
                    {
                    }
                    else
                    {
                        if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr)
                        {
                            DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, slaveNr, baRxMsgData);
                        }
                    }
                }
                ((Utility)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, baRxMsgData);
                
                // Every frame is logged to device 0 as received before the tail moves on, whether
                // or not any device matched.
                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE) bRxMessageBufTail = 0;
            }
        }

        /// <summary>
        /// The limit is a tick count: 500 ms over a 100 ms interval gives 5. Disabling also clears
        /// the expired flag, but only if the timer was running.
        /// </summary>
        private static void MsgReplyTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable == TMR_TIMEOUT_EN)
            {
                // Integer division truncates, so 450 ms would also give 4 ticks.
                uiMsgReplyTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else if (enable == TMR_TIMEOUT_DIS)
            {
                if (tmrMsgReplyTimeOut.IsEnabled == true)
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;
                }
            }
        }
        /// <summary>
        /// Runs on the dispatcher thread. The count must exceed the limit, so a limit of 5 expires
        /// on the sixth tick.
        /// </summary>
        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {
            uiMsgReplyTimeOutTickCnt++;
            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
                bRxEnable = false;
                // Expiry clears the reply wait and reinitialises the port FIFO. Bytes of a late or
                // partial reply are dropped before the next send.
                COMport.InitFifo();
            }
        }

        /// <summary>
        /// Same tick-limit arithmetic as the reply timeout. 200 ms gives 2 ticks, so expiry comes
        /// on the third tick.
        /// </summary>
        private static void MsgRxTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable == TMR_TIMEOUT_EN)
            {
                // Re-arming resets the count, so the limit runs from the latest byte.
                uiMsgRxTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgRxTimeout.Interval.Milliseconds));
                bMsgRxTimeOuted = false;
                uiMsgRxTimeOutTickCnt = 0;
                tmrMsgRxTimeout.IsEnabled = true;
            }
            else if (enable == TMR_TIMEOUT_DIS)
            {
                if (tmrMsgRxTimeout.IsEnabled == true)
                {
                    tmrMsgRxTimeout.IsEnabled = false;
                    bMsgRxTimeOuted = false;
                }
            }
        }
        /// <summary>
        /// Counts idle ticks between received bytes, on the dispatcher thread.
        /// </summary>
        private static void tmrMsgRxTimeout_Tick(object sender, EventArgs e)
        {
            uiMsgRxTimeOutTickCnt++;
            if (uiMsgRxTimeOutTickCnt > uiMsgRxTimeOut)
            {
                tmrMsgRxTimeout.IsEnabled = false;
                uiMsgRxTimeOutTickCnt = 0;
                bMsgRxTimeOuted = true;
                // Resets the frame parser, so a frame cut off mid-stream is not merged with the
                // bytes of the next frame.
                Protocol_TestDev.ResetRxedMessageFrame();
            }
        }
    }
}
