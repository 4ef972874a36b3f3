/*
 * Frames commands for TCP3500_1048G remote units, queues them in 40-slot ring buffers, and runs a
 * writer thread and a reader thread that move bytes through COMport and COMport2. The TxMsg_
 * methods build a payload of channel code, command and arguments. CreateCompleteTxMessage wraps it
 * with a header and an additive checksum, and SendMessage copies the frame into the first-port
 * queue; the second-port queue gets raw CRC8 frames instead. SendTxData sends one queued frame at
 * a time. For frames marked to wait, it holds further sends until ReadRxData assembles a frame or
 * the dispatcher-timer timeout fires. Received frames go into an Rx ring and are handed to devices
 * by sender address, first-port sends and received frames are logged through the Utility at
 * DevList[0], and the RxMsg_ methods decode fields from a received frame's bytes.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.IO.Ports;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows;
using PpmToPixelCsharp;
using System.Windows.Controls.DataVisualization.Charting;
using Microsoft.Win32;
using WpfAppUpdate;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Formatters.Binary;
using TCP3500_1048G;

namespace JalraRen.TCP3500_1048G
{
    /// <summary>
    /// All state is static, so there is one pair of worker threads and one set of queues per
    /// process, with queue indices touched by callers, the writer, the reader and the dispatcher
    /// timer.
    /// </summary>
    public static class SerialCom_TCP3500_1048G
    {
        /// <summary>
        /// Replaced by new Thread objects on each enable; the worker loops compare
        /// Thread.CurrentThread with these fields, so a thread whose object has been replaced
        /// leaves its loop.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;
        /// <summary>
        /// Loop flags for the workers; clearing them ends the loops at their next check, without
        /// joining the threads.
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

        /// <summary>
        /// Received-frame ring: the reader stores at bRxMessageBufHead and
        /// SortRxedMessagesByAddress consumes at bRxMessageBufTail, both wrapping at
        /// RX_MSG_BUF_SIZE.
        /// </summary>
        public static Protocol_TCP3500_1048G.RxMessage[] RxMessageBuf = new Protocol_TCP3500_1048G.RxMessage[40];
        /// <summary>
        /// First-port send ring: head == tail means empty, and one slot always stays free, so a
        /// full ring holds 39 frames.
        /// </summary>
        public static Protocol_TCP3500_1048G.TxMessage[] saTxMessageBuf = new Protocol_TCP3500_1048G.TxMessage[40];
        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Guards only the first-port Tx tail, which both ResetTxBuffer and the writer thread move.
        /// </summary>
        private static readonly object oTxTailLock = new object();

        /// <summary>
        /// Second-port ring with the same head and tail rules; it carries the raw CRC8 frames from
        /// the second-port branch of TxMsg_SetOutputVoltage.
        /// </summary>
        public static Protocol_TCP3500_1048G.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TCP3500_1048G.TxMessage[40];
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;

        public static bool _bLockThread = true;

        public static byte[] baDeviceAddressList;

        /// <summary>
        /// These sizes must match the array lengths above, because the indices wrap on them.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;

        /// <summary>
        /// Values for the bWaitReply argument of SendMessage.
        /// </summary>
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        /// <summary>
        /// Values for the enable argument of MsgReplyTimeout.
        /// </summary>
        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;

        /// <summary>
        /// True while the writer waits for a reply; SendTxData sets it, and it is cleared by
        /// ReadRxData on any complete frame or by SendTxData after a timeout.
        /// </summary>
        public static bool bRxEnable = false;
        /// <summary>
        /// Ticks every 10 ms on the application dispatcher, so Application.Current must exist when
        /// this class is first touched, and the Tick handler runs on the UI thread.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 10), DispatcherPriority.Normal, new EventHandler(tmrMsgReplyTimeOut_Tick), Application.Current.Dispatcher);
        public static DispatcherTimer tmrSerial = new DispatcherTimer();

        /// <summary>
        /// Raised by the Tick handler when a reply wait expires; the writer reads and clears it.
        /// </summary>
        private static bool bMsgReplyTimeOuted = false;
        /// <summary>
        /// Tick counter and limit, both in 10 ms ticks; MsgReplyTimeout sets the limit.
        /// </summary>
        private static ushort uiMsgReplyTimeOutTickCnt = 0;
        private static ushort uiMsgReplyTimeOut = 0;

        private static winMainWindow _winMain;
        #region Serial
        private static bool _bSerialComEnabled = false;

        //***********************ENABLEserialcom***********************************
        public static bool bSerialComEnabled
        {
            get { return _bSerialComEnabled; }
            set { _bSerialComEnabled = value; }
        }


        public static winMainWindow winMain
        {
            get { return _winMain; }
            set { _winMain = value; }
        }


        /// <summary>
        /// Enabling creates and starts new reader and writer threads at highest priority. Disabling
        /// only clears the loop flags, so it returns before the threads stop. A call that asks for
        /// the current state changes nothing, and every branch returns true.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            if ((bEnable == true) & (bSerialComEnabled == false))
            {
                readThread = new Thread(ReadRxData);
                writeThread = new Thread(SendTxData);

                //Start Serial Read/Write Thread
                bReadThreadEnable = true;
                // A newly created thread is Unstarted, so this check always lets Start run.
                if (readThread.ThreadState != System.Threading.ThreadState.Stopped)
                    readThread.Start();
                bWriteThreadEnable = true;
                if (writeThread.ThreadState != System.Threading.ThreadState.Stopped)
                    writeThread.Start();
                writeThread.Priority = ThreadPriority.Highest;
                readThread.Priority = ThreadPriority.Highest;
                bSerialComEnabled = true;
                return true;
            }

            else if ((bEnable == false) & (bSerialComEnabled == true))
            {
                //End Serial Read/Write Thread
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;
                return true;
            }
            else
            {
                //There is allready a status.
                return true;
            }
        }
        #endregion

        #region PC -> Remote unit

        /// <summary>
        /// Builds the flag word from the switches: 0x0004 when output is enabled, plus 0x0001 to
        /// clear errors and 0x0010 to save to EEPROM, so enabled with errors cleared gives 0x0005.
        /// The first-port frame requests a reply but is queued with bWaitReply false, so the writer
        /// does not pause for it.
        /// </summary>
        public static void TxMsg_SetOutputVoltage(byte bDevAddr, ushort uiVoltage, Boolean bOutEnabled, Boolean bClearErrors, Boolean bSendOver2ndCOM, Boolean bSaveToEeprom)
        {
            byte[] baTxMessage = new byte[0];
            byte[] baTmp = null;
            UInt16 uiWriteData = 0;

            if (bOutEnabled)
                uiWriteData = 0x0004;
            else
                uiWriteData = 0x0000;

            if (bClearErrors)
                uiWriteData |= 0x0001;

            if (bSaveToEeprom)
                uiWriteData |= 0x0010;

            if (!bSendOver2ndCOM)
            {
                // The payload is channel code, CMD_WRITE, voltage high/low and flag word high/low.
                // Indices run to 5, so the channel's write-argument length must be at least 4. A
                // voltage of 1000 (0x03E8) gives the bytes 0x03, 0xE8.
                baTmp = new byte[Protocol_TCP3500_1048G.saChannels[(byte)Protocol_TCP3500_1048G.CHANNEL_ID.ID_OUTPUT_VOLTAGE_SETPOINT].bWriteArgsLengthInBytes + 2];
                baTmp[0] = Protocol_TCP3500_1048G.saChannels[(byte)Protocol_TCP3500_1048G.CHANNEL_ID.ID_OUTPUT_VOLTAGE_SETPOINT].bChannel_code;
                baTmp[1] = (byte)Protocol_TCP3500_1048G.COMMAND.CMD_WRITE;
                baTmp[2] = (byte)(uiVoltage >> 8);
                baTmp[3] = (byte)uiVoltage;
                baTmp[4] = (byte)(uiWriteData >> 8);
                baTmp[5] = (byte)uiWriteData;
                baTxMessage = CreateCompleteTxMessage(bDevAddr, baTmp, (byte)Protocol_TCP3500_1048G.REPLY_REQUEST.REQ_NEEDED);
                SendMessage(baTxMessage, false);
            }
            else
            {
                // The second-port frame has no header and no additive checksum: channel code,
                // voltage high/low, only the low byte of the flag word, then a CRC8 over the first
                // four bytes.
                baTmp = new byte[5];
                baTmp[0] = Protocol_TCP3500_1048G.saChannels[(byte)Protocol_TCP3500_1048G.CHANNEL_ID.ID_OUTPUT_VOLTAGE_SETPOINT].bChannel_code;
                baTmp[1] = (byte)(uiVoltage >> 8);
                baTmp[2] = (byte)uiVoltage;
                baTmp[3] = (byte)uiWriteData;
                baTmp[4] = (byte)Protocol_TCP3500_1048G.CRC8(baTmp, baTmp.Length - 1);
                SendMessage2ndCOM(baTmp, false);
            }
        }

        /// <summary>
        /// Same payload as the first-port path of TxMsg_SetOutputVoltage, but the header asks for
        /// no reply and there is no second-port option.
        /// </summary>
        public static void TxMsg_SetOutputVoltageGlobal(byte bDevAddr, ushort uiVoltage, Boolean bOutEnabled, Boolean bClearErrors, Boolean bSaveToEeprom)
        {
            byte[] baTxMessage = new byte[0];
            byte[] baTmp = null;
            UInt16 uiWriteData = 0;

            if (bOutEnabled)
                uiWriteData = 0x0004;
            else
                uiWriteData = 0x0000;

            if (bClearErrors)
                uiWriteData |= 0x0001;

            if (bSaveToEeprom)
                uiWriteData |= 0x0010;

            baTmp = new byte[Protocol_TCP3500_1048G.saChannels[(byte)Protocol_TCP3500_1048G.CHANNEL_ID.ID_OUTPUT_VOLTAGE_SETPOINT].bWriteArgsLengthInBytes + 2];
            baTmp[0] = Protocol_TCP3500_1048G.saChannels[(byte)Protocol_TCP3500_1048G.CHANNEL_ID.ID_OUTPUT_VOLTAGE_SETPOINT].bChannel_code;
            baTmp[1] = (byte)Protocol_TCP3500_1048G.COMMAND.CMD_WRITE;
            baTmp[2] = (byte)(uiVoltage >> 8);
            baTmp[3] = (byte)uiVoltage;
            baTmp[4] = (byte)(uiWriteData >> 8);
            baTmp[5] = (byte)uiWriteData;
            baTxMessage = CreateCompleteTxMessage(bDevAddr, baTmp, (byte)Protocol_TCP3500_1048G.REPLY_REQUEST.REQ_NOT_NEEDED);
            SendMessage(baTxMessage, false);
        }

        /// <summary>
        /// Sends uiData big-endian to the debug status channel and queues the frame to wait for a
        /// reply. It always returns null; any answer arrives later through the reader thread.
        /// </summary>
        public static UInt16[] TxMsg_WriteDebugStatusWord(byte bReceiverAddress, ushort uiData)
        {
            byte[] baTxMessage = new byte[0];
            byte[] baTmp = new byte[Protocol_TCP3500_1048G.saChannels[(byte)Protocol_TCP3500_1048G.CHANNEL_ID.ID_READ_DEBUG_STATUS].bWriteArgsLengthInBytes];

            baTmp[0] = Protocol_TCP3500_1048G.saChannels[(byte)Protocol_TCP3500_1048G.CHANNEL_ID.ID_READ_DEBUG_STATUS].bChannel_code;
            baTmp[1] = (byte)Protocol_TCP3500_1048G.COMMAND.CMD_WRITE;

            // 0xFFFF is treated as a marker and goes out as 0x0000.
            if (uiData != 0xFFFF)
            {
                baTmp[2] = (byte)(uiData >> 8);
                baTmp[3] = (byte)uiData;
            }
            else
            {
                baTmp[2] = 0;
                baTmp[3] = 0;
            }
            baTxMessage = CreateCompleteTxMessage(bReceiverAddress, baTmp, (byte)Protocol_TCP3500_1048G.REPLY_REQUEST.REQ_NEEDED);
            SendMessage(baTxMessage, true);
            return null;
        }

        /// <summary>
        /// Only the low byte of uiBootControl is sent, and the packet number goes big-endian.
        /// Returns true even when SendMessage refuses the frame because the queue is full.
        /// </summary>
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            byte[] baTxMessage = new byte[0];
            // The last byte carries a CRC8 over everything before it, inside the normal frame and
            // its own checksum. With 4 declared argument bytes and a 64-byte packet, the array is
            // 70 bytes long and the CRC8 goes at index 69.
            byte[] baTmp = new byte[Protocol_TCP3500_1048G.saChannels[(byte)Protocol_TCP3500_1048G.CHANNEL_ID.ID_BOOTLOADER].bWriteArgsLengthInBytes + baPacketData.Length + 2];

            baTmp[0] = Protocol_TCP3500_1048G.saChannels[(byte)Protocol_TCP3500_1048G.CHANNEL_ID.ID_BOOTLOADER].bChannel_code;
            baTmp[1] = (byte)Protocol_TCP3500_1048G.COMMAND.CMD_WRITE;
            baTmp[2] = (byte)uiBootControl;
            baTmp[3] = (byte)(uiPacketNumber >> 8);
            baTmp[4] = (byte)uiPacketNumber;

            for (int i = 0; i < baPacketData.Length; i++)
            {
                baTmp[5 + i] = baPacketData[i];
            }

            baTmp[5 + baPacketData.Length] = (byte)Protocol_TCP3500_1048G.CRC8(baTmp, baTmp.Length - 1);

            baTxMessage = CreateCompleteTxMessage(bReceiverAddress, baTmp, (byte)Protocol_TCP3500_1048G.REPLY_REQUEST.REQ_NEEDED);
            SendMessage(baTxMessage, true);
            return true;

        }

        /// <summary>
        /// Only the channel code and CMD_READ are filled in; any read-argument bytes the channel
        /// declares stay zero. The value comes back later through the reader thread, so this
        /// returns null.
        /// </summary>
        public static UInt16[] TxMsg_ReadChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData)
        {
            byte[] baTxMessage = new byte[0];
            byte[] baTmp = new byte[Protocol_TCP3500_1048G.saChannels[bChannelID].bReadArgsLengthInBytes + 2];

            baTmp[0] = Protocol_TCP3500_1048G.saChannels[bChannelID].bChannel_code;
            baTmp[1] = (byte)Protocol_TCP3500_1048G.COMMAND.CMD_READ;

            baTxMessage = CreateCompleteTxMessage(bReceiverAddress, baTmp, (byte)Protocol_TCP3500_1048G.REPLY_REQUEST.REQ_NEEDED);
            SendMessage(baTxMessage, true);
            return null;
        }

        /// <summary>
        /// Copies exactly the channel's declared write-argument count from bData, so bData must
        /// hold at least that many bytes and extra bytes are ignored. bResponseRequest goes
        /// straight into the header's reply-request byte, while the frame is always queued to wait.
        /// </summary>
        public static UInt16[] TxMsg_WriteChnannelVal(byte bReceiverAddress, byte bChannelID, byte[] bData, byte bResponseRequest)
        {
            byte[] baTxMessage = new byte[0];
            byte[] baTmp = new byte[Protocol_TCP3500_1048G.saChannels[bChannelID].bWriteArgsLengthInBytes + 2];

            baTmp[0] = Protocol_TCP3500_1048G.saChannels[bChannelID].bChannel_code;
            baTmp[1] = (byte)Protocol_TCP3500_1048G.COMMAND.CMD_WRITE;

            if (Protocol_TCP3500_1048G.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
            {
                for (int i = 0; i < Protocol_TCP3500_1048G.saChannels[bChannelID].bWriteArgsLengthInBytes; i++)
                {
                    baTmp[2 + i] = bData[i];
                }
            }

            baTxMessage = CreateCompleteTxMessage(bReceiverAddress, baTmp, bResponseRequest);
            SendMessage(baTxMessage, true);
            return null;
        }

        /// <summary>
        /// bCustomerOnly picks the customer or factory EEPROM channel code, and with empty data the
        /// code byte stays 0. Data starts at index 4, after code, command and two address bytes.
        /// </summary>
        public static UInt16[] TxMsg_WriteEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, byte[] baEepromData, Boolean bCustomerOnly)
        {
            byte[] baTxMessage = new byte[0];
            byte[] baTmp = new byte[baEepromData.Length + Protocol_TCP3500_1048G.saChannels[(byte)Protocol_TCP3500_1048G.CHANNEL_ID.ID_WRITE_EEPROM].bWriteArgsLengthInBytes + 2];

            if (bCustomerOnly == true)
            {
                if (baEepromData.Length != 0)
                {
                    baTmp[0] = Protocol_TCP3500_1048G.saChannels[(byte)Protocol_TCP3500_1048G.CHANNEL_ID.ID_WRITE_EEPROM].bChannel_code;
                }
            }
            else
            {
                if (baEepromData.Length != 0)
                {
                    baTmp[0] = Protocol_TCP3500_1048G.saChannels[(byte)Protocol_TCP3500_1048G.CHANNEL_ID.ID_WRITE_EEPROM_FACTORY].bChannel_code;
                }
            }


            baTmp[1] = (byte)Protocol_TCP3500_1048G.COMMAND.CMD_WRITE;
            // bDataPointer is a byte, so this high address byte is 0 for every pointer.
            baTmp[2] = (byte)(bDataPointer >> 8);  //1: address High
            baTmp[3] = (byte)bDataPointer;        //1: address Low

            for (int i = 0; i < baEepromData.Length; i++)
            {
                baTmp[4 + i] = baEepromData[i];
            }

            // The header asks for no reply, yet the frame is queued to wait, so the writer holds
            // later frames until some frame arrives or the 20 ms timeout runs out.
            baTxMessage = CreateCompleteTxMessage(bReceiverAddress, baTmp, (byte)Protocol_TCP3500_1048G.REPLY_REQUEST.REQ_NOT_NEEDED);
            SendMessage(baTxMessage, true);
            return null;
        }

        public static UInt16[] TxMsg_ReadEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, Boolean bCustomerOnly)
        {
            byte[] baTxMessage = new byte[0];
            // The size comes from the customer channel's read-argument length whichever code is
            // used, and indices run to 4, so that length must be at least 3.
            byte[] baTmp = new byte[Protocol_TCP3500_1048G.saChannels[(byte)Protocol_TCP3500_1048G.CHANNEL_ID.ID_WRITE_EEPROM].bReadArgsLengthInBytes + 2];

            if (bCustomerOnly == true)
            {
                baTmp[0] = Protocol_TCP3500_1048G.saChannels[(byte)Protocol_TCP3500_1048G.CHANNEL_ID.ID_WRITE_EEPROM].bChannel_code;
            }
            else
            {
                baTmp[0] = Protocol_TCP3500_1048G.saChannels[(byte)Protocol_TCP3500_1048G.CHANNEL_ID.ID_WRITE_EEPROM_FACTORY].bChannel_code;
            }

            baTmp[1] = (byte)Protocol_TCP3500_1048G.COMMAND.CMD_READ;
            baTmp[2] = (byte)(bDataPointer >> 8);  //1: address High
            baTmp[3] = (byte)bDataPointer;        //1: address Low
            // Only the low byte of uiLength is sent, so 256 goes out as 0.
            baTmp[4] = (byte)uiLength;                //1: length 1 .. 255
            baTxMessage = CreateCompleteTxMessage(bReceiverAddress, baTmp, (byte)Protocol_TCP3500_1048G.REPLY_REQUEST.REQ_NEEDED);
            SendMessage(baTxMessage, true);
            return null;
        }

        /// <summary>
        /// Requests the value stored at bCalibPointer; the answer arrives through the reader
        /// thread, so this returns null.
        /// </summary>
        public static UInt16[] TxMsg_ReadCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] baTxMessage = new byte[0];
            byte[] baTmp = new byte[Protocol_TCP3500_1048G.saChannels[(byte)Protocol_TCP3500_1048G.CHANNEL_ID.ID_WRITE_CALIBRATION_DATA].bReadArgsLengthInBytes + 2];

            baTmp[0] = Protocol_TCP3500_1048G.saChannels[(byte)Protocol_TCP3500_1048G.CHANNEL_ID.ID_WRITE_CALIBRATION_DATA].bChannel_code;
            baTmp[1] = (byte)Protocol_TCP3500_1048G.COMMAND.CMD_READ;
            baTmp[2] = bCalibPointer;
            baTxMessage = CreateCompleteTxMessage(bReceiverAddress, baTmp, (byte)Protocol_TCP3500_1048G.REPLY_REQUEST.REQ_NEEDED);
            SendMessage(baTxMessage, true);
            return null;
        }

        /// <summary>
        /// Writes a 16-bit value big-endian after the calibration pointer without asking for a
        /// reply, and returns true whether or not the queue accepted the frame.
        /// </summary>
        public static bool TxMsg_WriteCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData)
        {
            byte[] baTxMessage = new byte[0];
            byte[] baTmp = new byte[Protocol_TCP3500_1048G.saChannels[(byte)Protocol_TCP3500_1048G.CHANNEL_ID.ID_WRITE_CALIBRATION_DATA].bWriteArgsLengthInBytes + 2];

            baTmp[0] = Protocol_TCP3500_1048G.saChannels[(byte)Protocol_TCP3500_1048G.CHANNEL_ID.ID_WRITE_CALIBRATION_DATA].bChannel_code;
            baTmp[1] = (byte)Protocol_TCP3500_1048G.COMMAND.CMD_WRITE;
            baTmp[2] = bCalibPointer;
            baTmp[3] = (byte)(uiData >> 8);
            baTmp[4] = (byte)uiData;

            baTxMessage = CreateCompleteTxMessage(bReceiverAddress, baTmp, (byte)Protocol_TCP3500_1048G.REPLY_REQUEST.REQ_NOT_NEEDED);
            SendMessage(baTxMessage, true);
            return true;
        }

        #endregion

        #region Remote unit -> PC

        //RxMsg_SendChannelValue
        //Master: Read Data from the Remote Unit.
        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Byte 1 is the total frame length and byte 7 the control status. The value sits
            // big-endian at bytes 8 and 9, so 0x01, 0x2C gives 300. A length of 10 or less returns
            // 0xFFFF.
            bCtrlStatus = baRxMsgData[7];

            //If the lenght is <= 10 , there is not data value field
            if (baRxMsgData[1] > 10)
            {
                ushort uiValue = (ushort)((baRxMsgData[9] & 0xFF) + (baRxMsgData[8] << 8));
                return uiValue;
            }
            return 0xFFFF;
        }

        /// <summary>
        /// Formats bytes 8 to 13 as two-digit numbers in the form aa.bb.cc-dd.ee.ff, so bytes
        /// 1,2,3,4,5,6 give "01.02.03-04.05.06"; values above 99 print three digits. There is no
        /// length check, so the frame must hold at least 14 bytes.
        /// </summary>
        public static string RxMsg_SendFwValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            //Unit firmware version doesn't have definite string size
            //save the value end let other method cut and modify it further.
            string DeviceValue = (baRxMsgData[8] & 0xFF).ToString("00") + "." + (baRxMsgData[9] & 0xFF).ToString("00") + "." + (baRxMsgData[10] & 0xFF).ToString("00") + "-" + (baRxMsgData[11] & 0xFF).ToString("00") + "." + (baRxMsgData[12] & 0xFF).ToString("00") + "." + (baRxMsgData[13] & 0xFF).ToString("00");
            bCtrlStatus = baRxMsgData[7];
            return DeviceValue;
        }

        //Master: Read Data from the Remote Unit.
        public static UInt16[] RxMsg_ReadDebugStatusWordValue(byte[] baRxMsgData, out byte bCtrlStatus)
        {
            // Reads four big-endian words from bytes 8 to 15 with no length check, so the frame
            // must be at least 16 bytes long.
            UInt16[] uiValues = new UInt16[4];
            bCtrlStatus = baRxMsgData[7];

            uiValues[0] = (ushort)((baRxMsgData[9] & 0xFF) + (baRxMsgData[8] << 8));
            uiValues[1] = (ushort)((baRxMsgData[11] & 0xFF) + (baRxMsgData[10] << 8));
            uiValues[2] = (ushort)((baRxMsgData[13] & 0xFF) + (baRxMsgData[12] << 8));
            uiValues[3] = (ushort)((baRxMsgData[15] & 0xFF) + (baRxMsgData[14] << 8));
            return uiValues;
        }

        public static byte[] RxMsg_ReadEepromData(byte[] baRxMsgData, out byte bCtrlStatus, out ushort bEepromAddress)
        {
            byte[] baRxdata = null;
            // Bytes 8 and 9 hold the EEPROM address big-endian, and data runs from byte 10 up to
            // but not including the last byte. A 20-byte frame yields 9 data bytes, indices 10 to
            // 18. Frames shorter than 11 bytes return null with address 0, and exactly 11 bytes
            // gives an empty array.
            bCtrlStatus = baRxMsgData[7];

            if (baRxMsgData.Length >= 11)
            {
                baRxdata = new byte[baRxMsgData.Length - 8 - 2 - 1];
                bEepromAddress = (ushort)((baRxMsgData[8] << 8) + (baRxMsgData[9] & 0xFF));
                Array.Copy(baRxMsgData, 10, baRxdata, 0, baRxdata.Length);
            }
            else
            {
                bEepromAddress = 0;
            }
            return baRxdata;
        }

        public static ushort RxMsg_ReadCalibrationData(byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer)
        {
            ushort uiValue = 0;
            // The pointer is at byte 8 and the value big-endian at bytes 9 and 10. When the length
            // byte is 11 or less, the pointer is still returned but the value is 0xFFFF.
            bCalibrPointer = 0;

            bCtrlStatus = baRxMsgData[7];
            bCalibrPointer = (byte)(baRxMsgData[8] & 0xFF);

            //If the lenght is <= 11 , there is not data value field
            if (baRxMsgData[1] > 11)
            {
                uiValue = (ushort)((baRxMsgData[10] & 0xFF) + (baRxMsgData[9] << 8));
                return uiValue;
            }
            return 0xFFFF;
        }

        #endregion

        /// <summary>
        /// Queues a copy of the frame; the caller's array can be reused. A full queue refuses the
        /// frame.
        /// </summary>
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // The full test keeps one slot empty: with head 39 and tail 0, (39+1)%40 is 0 and the
            // frame is refused.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
            {
                return false;
            }
            // The slot is filled before head advances, because the writer treats head != tail as a
            // ready frame.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];

            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            }

            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;

            bTxMessageBufHead++;

            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead = 0;
            }
            return true;
        }

        /// <summary>
        /// Same ring logic as SendMessage, but for the second-port queue; bWaitReply is stored, yet
        /// the writer does not read it for this queue.
        /// </summary>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
            {
                return false;
            }
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];

            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];
            }

            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;

            bTxMessageBufHead2ndCOM++;

            if (bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead2ndCOM = 0;
            }
            return true;
        }






        /// <summary>
        /// Drops every pending first-port frame by moving tail to head. A frame the writer is
        /// sending at that moment still goes out, and the writer's tail check then leaves the reset
        /// tail in place.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        /// <summary>
        /// Frame layout: start byte, total length, receiver, sender, reply request and message
        /// type, then the payload from MSG_HDR_SIZE, with the checksum in the last byte.
        /// </summary>
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            UInt16 uiCRC = 0;

            byte[] baTxMessage = new byte[bTxdata.Length + Protocol_TCP3500_1048G.MSG_HDR_SIZE + Protocol_TCP3500_1048G.MSG_CRC_SIZE];

            baTxMessage[0] = Protocol_TCP3500_1048G.START_OF_MSG;
            // The length covers header, checksum and payload and is cast to a byte, so only frames
            // under 256 bytes have a matching length byte.
            baTxMessage[1] = (byte)(Protocol_TCP3500_1048G.MSG_HDR_SIZE + Protocol_TCP3500_1048G.MSG_CRC_SIZE + (byte)bTxdata.Length);
            baTxMessage[2] = bReceiverAddr;
            baTxMessage[3] = Protocol_TCP3500_1048G.SenderAddress;
            baTxMessage[4] = bReplyRequest;
            baTxMessage[5] = (byte)Protocol_TCP3500_1048G.MSG_TYPE.DATA_MSG;

            for (int i = 0; i < bTxdata.Length; i++)
            {
                baTxMessage[(Protocol_TCP3500_1048G.MSG_HDR_SIZE)+i] = bTxdata[i];
            }

            //Calculate CRC
            for (int i = 0; i < baTxMessage.Length - 1; i++)
            {
                uiCRC += baTxMessage[i];
            }

            baTxMessage[baTxMessage.Length - 1] = (byte)(uiCRC & 0xFF);

            return baTxMessage;
        }

        /// <summary>
        /// Writer loop. When not waiting and no timeout is running, it sends at most one first-port
        /// frame and one second-port frame, then pauses 8 ms; otherwise it polls every 2 ms. A
        /// frame with bWaitReply starts a 20 ms timeout and sets bRxEnable, which blocks further
        /// sends until the reader gets a frame or the timeout fires.
        /// </summary>
        public static void SendTxData()
        {
            bRxEnable = false;

            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {
                // The timeout fired with no frame received, so the wait ends and the next frame
                // can go.
                if ((bMsgReplyTimeOuted == true) && (bRxEnable == true))
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }

                if ((bRxEnable == false) && (!tmrMsgReplyTimeOut.IsEnabled))
                {
                        //Send messages over first COM
                        byte bSentTail = bTxMessageBufTail;
                        // The tail is read once into bSentTail, so the send and the later tail
                        // update refer to the same slot even if ResetTxBuffer runs in between.
                        if (bTxMessageBufHead != bSentTail)
                        {
                            // Set before the write, so a reply the reader completes right away
                            // clears the wait instead of being overwritten by it.
                            if (saTxMessageBuf[bSentTail].bWaitReply == true)
                            {
                                MsgReplyTimeout(TMR_TIMEOUT_EN, 20);
                                bRxEnable = true;
                            }

                            // After writing, the frame is logged through the Utility at
                            // DevList[0], with the receiver byte masked to its low 7 bits.
                            COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                            (DeviceManager.DevList[0] as Utility).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 0x7F),saTxMessageBuf[bSentTail].baTxMessage);
                            // The tail moves on only if ResetTxBuffer has not moved it meanwhile.
                            lock (oTxTailLock)
                            {
                                if (bTxMessageBufTail == bSentTail)
                                {
                                    bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                                }
                            }
                        }
                        //Send messages over second COM
                        if(bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                        {
                            // Second-port frames never wait for a reply; one goes out per pass,
                            // after the first-port frame if there is one.
                            COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);

                            bTxMessageBufTail2ndCOM++;

                            if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                            {
                                bTxMessageBufTail2ndCOM = 0;
                            }
                        }
                        // Pause after each sending pass; frames that do not wait leave at least
                        // about 10 ms apart, 8 ms here plus 2 ms below.
                        Thread.Sleep(8);
                }
                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Reader loop: feeds every byte COMport has buffered into RxedMessageFrame, which reports
        /// when a whole frame is assembled, then sleeps 1 ms.
        /// </summary>
        public static void ReadRxData()
        {
            byte bRxByte = 0;

            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                while(COMport.GetFifoByte(out bRxByte))
                {
                    Protocol_TCP3500_1048G.RxMessage RxBuf;

                    if (Protocol_TCP3500_1048G.RxedMessageFrame(bRxByte, out RxBuf) == true)
                    {

                        // Any complete frame ends the current wait, whichever unit sent it, and
                        // stops the timeout; the 500 has no effect when disabling.
                        bRxEnable = false;
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);

                        // Each stored frame is dispatched at once, so the Rx ring normally holds
                        // at most one pending entry.
                        RxMessageBuf[bRxMessageBufHead] = RxBuf;

                        bRxMessageBufHead++;

                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                            bRxMessageBufHead = 0;

                        SortRxedMessagesByAddress();
                    }
                }
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Handles one frame at the Rx tail. DevList index 0 is the Utility logger and is skipped;
        /// every later entry is cast to Device_TCP3500_1048G, so all of them must be that type.
        /// Devices in broadcast or search mode get every frame, others only frames whose sender
        /// matches their bDevAddr, and the command id passed on is always 1.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte bRxCmdId = 0;
            byte[] baRxMsgData = null;

            if (bRxMessageBufHead != bRxMessageBufTail)
            {

                baRxMsgData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                bRxCmdId = 1;

                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                { 
                    if ((((Device_TCP3500_1048G)DeviceManager.DevList[i]).bBroadCastEnabled)||(((Device_TCP3500_1048G)DeviceManager.DevList[i]).bSearchEnabled))
                    {
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bRxCmdId, baRxMsgData);
                    }
                    else
                    {
                        if (RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr)
                        {
                            DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bSenderAddress, bRxCmdId, baRxMsgData);
                        }
                    }
                }

                (DeviceManager.DevList[0] as Utility).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bSenderAddress, baRxMsgData);

                bRxMessageBufTail++;

                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                    bRxMessageBufTail = 0;
            }
        }

        /// <summary>
        /// Converts milliseconds to 10 ms ticks by dividing by the timer interval. For 20 ms the
        /// limit is 2, and since the tick handler fires when the count exceeds the limit, the wait
        /// ends on the third tick, about 30 ms. Disabling clears the timeout flag only if the timer
        /// was running.
        /// </summary>
        private static void MsgReplyTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable == true)
            {
                uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;

            }
            else if (enable == false)
            {
                if (tmrMsgReplyTimeOut.IsEnabled)
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;
                }
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread. When the count passes the limit, it stops the timer and
        /// raises bMsgReplyTimeOuted, which the writer then uses to clear bRxEnable.
        /// </summary>
        static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {
            uiMsgReplyTimeOutTickCnt++;

            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
            }
        }

        static void tmrSerial_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// True when no reply wait or timeout is active and the first-port queue is empty; the
        /// second-port queue is not checked.
        /// </summary>
        public static bool NoMoreMessagesExpected()
        {
            if ((!tmrMsgReplyTimeOut.IsEnabled) && (bRxEnable == false) && (bTxMessageBufTail == bTxMessageBufHead))
                return true;
            else
                return false;
        }
    }
}
