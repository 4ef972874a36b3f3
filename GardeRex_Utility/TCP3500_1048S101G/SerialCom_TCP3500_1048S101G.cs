/*
 * Builds, queues, transmits and receives framed command messages for devices reached through a
 * serial port, and hands each received reply to the device objects. A TxMsg_ method packs a
 * payload and passes it to CreateCompleteTxMessage, which adds the command code, the word count
 * and a CRC16. SendMessage then places the frame in a 40-slot ring buffer, and SendTxData drains
 * that ring on a write thread. That thread sends one frame at a time and holds off while a reply
 * is awaited, with a dispatcher-timer timeout bounding the wait. ReadRxData reassembles frames
 * from the port FIFO on a read thread, and SortRxedMessagesByAddress routes each frame to the
 * device list by address and numeric event id. EnableSerialCom must be called first, because it
 * creates and starts both threads.
 */
using System;
using System.Linq;
using GardeRex_Utility;
using System.Threading;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
 


namespace GardeRex_Utility.TCP3500_1048S101G
{
    public static class SerialCom_TCP3500_1048S101G
    {
        /// <summary>
        /// Backing flag for the read-thread loop; ReadRxData checks it on every pass, so clearing
        /// it ends that thread after its current sleep.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static bool bReadThreadEnable
        {
            get
            {
                return _bReadThreadEnable;
            }
            set
            {
                _bReadThreadEnable = value;
            }
        }
        public static bool _bWriteThreadEnable = false;
        public static bool bWriteThreadEnable
        {
            get
            {
                return _bWriteThreadEnable;
            }
            set
            {
                _bWriteThreadEnable = value;
            }
        }
        /// <summary>
        /// Each loop also checks that the current thread is still the one stored here, so a thread
        /// left from an earlier enable exits once a new one replaces it.
        /// </summary>
        public static Thread readThread;
        public static Thread writeThread;

        /// <summary>
        /// Received frames wait here from ReadRxData until SortRxedMessagesByAddress dispatches
        /// them; outgoing frames wait in the Tx ring until SendTxData writes them.
        /// </summary>
        public static Protocol_TCP3500_1048S101G.RxMessage[] RxMessageBuf = new Protocol_TCP3500_1048S101G.RxMessage[40];
        public static Protocol_TCP3500_1048S101G.TxMessage[] saTxMessageBuf = new Protocol_TCP3500_1048S101G.TxMessage[40];
        /// <summary>
        /// Ring indexes: head is the next slot to write and tail the next slot to read, and head
        /// equal to tail means the ring is empty.
        /// </summary>
        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;

        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;

        /// <summary>
        /// A second ring for frames that go out on the second port; SendTxData writes these without
        /// waiting for any reply.
        /// </summary>
        public static Protocol_TCP3500_1048S101G.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TCP3500_1048S101G.TxMessage[40];
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;


        public static bool _bLockThread = true;

        /// <summary>
        /// Both rings wrap at this size, and the full test keeps one slot free, so each ring holds
        /// at most 39 pending frames.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;
        /// <summary>
        /// True while a sent frame awaits its reply; SendTxData sends nothing from the first ring
        /// while this is set.
        /// </summary>
        public static bool bRxEnable = false;

        public static byte[] baDeviceAddressList;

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

        #region Programming Model & Constants

        /// <summary>
        /// One row of the command table: its code byte goes first in a frame, and twice its word
        /// count sizes the fixed part of the payload.
        /// </summary>
        public struct sCommand
        {
            public byte bCmd_id;
            public byte bCmd_code;
            public byte bLengthInWords;
            public byte bBitRW;
            /// <summary>
            /// Every row of saCmds sets this and bBitRW to 0xFF.
            /// </summary>
            public UInt16 bChannel;

            public sCommand(byte _bCmd_id, byte _bCmd_code, byte _bLengthInWords, byte _bBitRW, UInt16 _bChannel)
            {
                this.bCmd_code = _bCmd_code;
                this.bLengthInWords = _bLengthInWords;
                this.bBitRW = _bBitRW;
                this.bChannel = _bChannel;
                this.bCmd_id = _bCmd_id;
            }

        }
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;

        /// <summary>
        /// Ticks every 10 ms on the application dispatcher, so the field initialiser needs the WPF
        /// Application to exist when the class is first used. The tick only advances a counter that
        /// MsgReplyTimeout arms.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 10), DispatcherPriority.Normal, tmrMsgReplyTimeOut_Tick, Application.Current.Dispatcher);
        public static DispatcherTimer tmrSerial = new DispatcherTimer();
        /// <summary>
        /// Set by the timer tick when a reply wait expires; SendTxData reads it to stop waiting.
        /// </summary>
        private static bool bMsgReplyTimeOuted = false;
        /// <summary>
        /// Ticks counted since the wait was armed; the wait expires once this passes
        /// uiMsgReplyTimeOut.
        /// </summary>
        private static UInt16 uiMsgReplyTimeOutTickCnt = 0;
        private static UInt16 uiMsgReplyTimeOut = 0;
        //--------------------------------------------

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

        /// <summary>
        /// The last member is pinned to 0xFF, so it stays apart from the running count that
        /// CALIBID_COUNT marks.
        /// </summary>
        public enum eCalibConstID { CALIBID_GAIN_L1, CALIBID_GAIN_L2, CALIBID_GAIN_L3, CALIBID_PRIM_CURR_LIMIT, CALIBID_GAIN_VOUT_SET_1, CALIBID_OFFSET_VOUT_SET_1, CALIBID_GAIN_VINT, CALIBID_OFFSET_VINT, CALIBID_GAIN_VOUT, CALIBID_OFFSET_VOUT, CALIBID_GAIN_IOUT, CALIBID_OFFSET_IOUT, CALIBID_IOUT_PWM, CALIBID_VOUT_PWM, CALIBID_GAIN_VOUT_SET_2, CALIBID_OFFSET_VOUT_SET_2, CALIBID_CRC, CALIBID_COUNT, CALIBID_WRITE_TO_EEPROM = 0xFF };
        /// <summary>
        /// Values run from 0 to 15 and index saCmds directly, so the table rows must stay in this
        /// order.
        /// </summary>
        public enum eCmdID { CMDID_SET_VOUT, CMDID_GET_VOUT, CMDID_GET_CHANNEL_VAL, CMDID_SEND_CHANNEL_VAL, CMDID_BLD_WRITE, CMDID_BLD_REPLY_STATUS, CMDID_BLD_REPLY_PACKET, CMDID_GET_STATUS_WORD, CMDID_SEND_STATUS_WORD, CMDID_GET_CALIBRATION_DATA, CMDID_SEND_CALIBRATION_DATA, CMDID_GET_EEPROM_DATA_CUSTOMER, CMDID_SEND_EEPROM_DATA_CUSTOMER, CMDID_GET_EEPROM_DATA_INTERNAL, CMDID_SEND_EEPROM_DATA_INTERNAL, CMDID_TOTAL_CMD_COUNT };
        public enum eChannelID { CHNID_RSVD0, CHNID_VOUT, CHNID_IOUT, CHNID_POUT, CHNID_VREF, CHNID_VIN_L1, CHNID_VIN_L2, CHNID_VIN_L3, CHNID_FREQ_L1, CHNID_FREQ_L2, CHNID_FREQ_L3, CHNID_VINT, CHNID_RSVD_0x0C, 
                                 CHNID_RSVD_0x0D, CHNID_RSVD_0x0E, CHNID_RSVD_0x0F, CHNID_ERROR_INDICATOR1, CHNID_ERROR_INDICATOR2, CHNID_WARNING_INDICATOR, 
                                 CHNID_PSU_ADDRESS_ASSIGNMENT, CHNID_PSU_ADDRESS_RESET, CHNID_FW_REV, CHNID_PSU_CONTROL, CHNID_RSVD_0x17, CHNID_RSVD_0x18, 
                                 CHNID_RSVD_0x19, CHNID_RSVD_0x1A, CHNID_RSVD_0x1B, CHNID_RSVD_0x1C, CHNID_RSVD_0x1D, CHNID_RSVD_0x1E, CHNID_RSVD_TEST, 
                                 CHNID_TEMP_SENSOR0_AMBIENT, CHNID_TEMP_SENSOR1_PRIMARY, CHNID_TEMP_SENSOR2_SECONDARY};

        public enum ePSControlWord { PSCTRL_STANDBY, PSCTRL_INHIBIT, PSCTRL_2PHASE_OP, PSCTRL_3PHASE_OP, PSCTRL_OVP_EN, PSCTRL_NA5, PSCTRL_NA6, PSCTRL_NA7, 
                                     PSCTRL_NA8, PSCTRL_NA9, PSCTRL_NA10, PSCTRL_NA11, PSCTRL_NA12, PSCTRL_NA13, PSCTRL_NA14, PSCTRL_SAVE};

        public enum ePSStatusWord { PSSTS_ERROR, PSSTS_WARNING, PSSTS_ENABLE, PSSTS_INHIBIT_HW, PSSTS_PRESENT, PSSTS_INHIBIT_SW, PSSTS_STANDBY, PSSTS_2PHASE, 
                                    PSSTS_NA8, PSSTS_NA9, PSSTS_NA10, PSSTS_NA11, PSSTS_NA12, PSSTS_NA13, PSSTS_NA14, PSSTS_STATUSID};
        
        /// <summary>
        /// The first byte of every frame; SortRxedMessagesByAddress switches on the SEND_ and
        /// BLD_REPLY codes to choose an event id.
        /// </summary>
        public const byte CMD_CODE_SET_VOUT = 0x81;
        public const byte CMD_CODE_GET_VOUT = 0x82;
        public const byte CMD_CODE_GET_CHANNEL_VAL = 0x83;
        public const byte CMD_CODE_SEND_CHANNEL_VAL = 0x84;
        public const byte CMD_CODE_BLD_WRITE = 0xF0;
        public const byte CMD_CODE_BLD_REPLY = 0xF1;
        public const byte CMD_CODE_GET_STATUS_WORD = 0xE0;
        public const byte CMD_CODE_SEND_STATUS_WORD = 0xE1;
        public const byte CMD_CODE_GET_CALIBRATION_DATA = 0xE4;
        public const byte CMD_CODE_SEND_CALIBRATION_DATA = 0xE5;
        public const byte CMD_CODE_GET_EEPROM_DATA_INTERNAL = 0xE8;
        public const byte CMD_CODE_SEND_EEPROM_DATA_INTERNAL = 0xE9;
        public const byte CMD_CODE_GET_EEPROM_DATA_CUSTOMER = 0xE6;
        public const byte CMD_CODE_SEND_EEPROM_DATA_CUSTOMER = 0xE7;
        /// <summary>
        /// Flags that TxMsg_SetOutputVoltage combines with OR into the control word: standby or
        /// output-enabled, plus clear-errors and save-to-EEPROM.
        /// </summary>
        public const byte GLOBAL_CONTROL_SET_STANDBY = 0x00;
        public const byte GLOBAL_CONTROL_OUT_ENABLED = 0x04;
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = 0x01;
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = 0x10;

        public const ushort CHN_VOUT_UNITS_EXP = 1000;
        public const ushort CHN_VINT_UNITS_EXP = 1000;
        public const ushort CHN_IOUT_UNITS_EXP = 100;


        /// <summary>
        /// Rows are looked up by casting an eCmdID to an index, so row n must describe enum value
        /// n; both bootloader reply rows share code 0xF1.
        /// </summary>
        public static sCommand[] saCmds = new sCommand[]{
            new sCommand((byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_SET_VOUT, (byte)SerialCom_TCP3500_1048S101G.CMD_CODE_SET_VOUT,  (byte)(2), ((byte)0xFF), 0xFF),
            new sCommand((byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_GET_VOUT, (byte)SerialCom_TCP3500_1048S101G.CMD_CODE_GET_VOUT,  (byte)(2), ((byte)0xFF), 0xFF),
            new sCommand((byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_GET_CHANNEL_VAL, (byte)SerialCom_TCP3500_1048S101G.CMD_CODE_GET_CHANNEL_VAL,  (byte)(3), ((byte)0xFF), 0xFF),
            new sCommand((byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_SEND_CHANNEL_VAL, (byte)SerialCom_TCP3500_1048S101G.CMD_CODE_SEND_CHANNEL_VAL, (byte)(3), ((byte)0xFF), 0xFF),
            new sCommand((byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_BLD_WRITE, (byte)SerialCom_TCP3500_1048S101G.CMD_CODE_BLD_WRITE,  (byte)(3), ((byte)0xFF), 0xFF),
            new sCommand((byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_BLD_REPLY_STATUS, (byte)SerialCom_TCP3500_1048S101G.CMD_CODE_BLD_REPLY,   (byte)(4), ((byte)0xFF), 0xFF),
            new sCommand((byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_BLD_REPLY_PACKET, (byte)SerialCom_TCP3500_1048S101G.CMD_CODE_BLD_REPLY,   (byte)(3), ((byte)0xFF), 0xFF),
            new sCommand((byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_GET_STATUS_WORD, (byte)SerialCom_TCP3500_1048S101G.CMD_CODE_GET_STATUS_WORD, (byte)(2), ((byte)0xFF), 0xFF),
            new sCommand((byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_SEND_STATUS_WORD, (byte)SerialCom_TCP3500_1048S101G.CMD_CODE_SEND_STATUS_WORD, (byte)(6), ((byte)0xFF), 0xFF),
            new sCommand((byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_GET_CALIBRATION_DATA, (byte)SerialCom_TCP3500_1048S101G.CMD_CODE_GET_CALIBRATION_DATA, (byte)(3), ((byte)0xFF), 0xFF),
            new sCommand((byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_SEND_CALIBRATION_DATA, (byte)SerialCom_TCP3500_1048S101G.CMD_CODE_SEND_CALIBRATION_DATA, (byte)(3), ((byte)0xFF), 0xFF),
            new sCommand((byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_GET_EEPROM_DATA_CUSTOMER, (byte)SerialCom_TCP3500_1048S101G.CMD_CODE_GET_EEPROM_DATA_CUSTOMER, (byte)(2), ((byte)0xFF), 0xFF),
            new sCommand((byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_SEND_EEPROM_DATA_CUSTOMER, (byte)SerialCom_TCP3500_1048S101G.CMD_CODE_SEND_EEPROM_DATA_CUSTOMER, (byte)(6), ((byte)0xFF), 0xFF),
            new sCommand((byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_GET_EEPROM_DATA_INTERNAL, (byte)SerialCom_TCP3500_1048S101G.CMD_CODE_GET_EEPROM_DATA_INTERNAL, (byte)(2), ((byte)0xFF), 0xFF),
            new sCommand((byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_SEND_EEPROM_DATA_INTERNAL, (byte)SerialCom_TCP3500_1048S101G.CMD_CODE_SEND_EEPROM_DATA_INTERNAL, (byte)(6), ((byte)0xFF), 0xFF)};

        #endregion

        #region Control Utility Functions
        /// <summary>
        /// Enables/Disables this serial-com object.
        /// It has to be enabled by external module prior send and/or receive from this object;
        /// </summary>
        /// <param name="bEnable"></param>
        public static bool EnableSerialCom(bool bEnable)
        {
            // Threads are only created when switching from disabled to enabled. Disabling stops
            // the reply timer and clears the thread loop flags so both threads end.
            if (bEnable && !bSerialComEnabled)
            {
                // A new thread object is only made on a switch from disabled to enabled, so
                // calling this twice with true does not start a second pair.
                readThread = new Thread(ReadRxData);
                writeThread = new Thread(SendTxData);
                bReadThreadEnable = true;
                // A thread object just made is Unstarted rather than Stopped, so this test passes
                // and Start always runs here.
                if (readThread.ThreadState != ThreadState.Stopped)
                {
                    readThread.Start();
                }

                bWriteThreadEnable = true;
                if( writeThread.ThreadState != ThreadState.Stopped)
                    writeThread.Start();
                // Both priorities are raised after the threads have started.
                writeThread.Priority = ThreadPriority.Highest;
                readThread.Priority = ThreadPriority.Highest;
                bSerialComEnabled = true;
                return true;

            }
            else if (!bEnable && bSerialComEnabled)
            {
                // Clearing the loop flags lets both threads end on their next pass; the reply
                // timer is stopped so it cannot set a timeout flag later.
                bSerialComEnabled = false;
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                // Each path, including a call that changes nothing, returns true.
                tmrMsgReplyTimeOut.IsEnabled = false;
                tmrMsgReplyTimeOut.Stop();
                return true;
            }

            return true;

        }

        public static void TxMsg_SetOutputVoltage(ushort uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            // SET_VOUT is two words long, so the payload is four bytes: the control word, then the
            // voltage, each high byte first.
            byte[] baTxData = new byte[saCmds[(byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_SET_VOUT].bLengthInWords * 2];
            ushort uiGlobalControl;
            byte[] baCompleteTxMessage = new byte[0];

            // Worked example: output enabled with clear-errors gives 0x04 | 0x01 = 0x0005, and
            // adding save-to-EEPROM gives 0x0015.
            if (bOutEnabled)
                uiGlobalControl = SerialCom_TCP3500_1048S101G.GLOBAL_CONTROL_OUT_ENABLED;
            else
                uiGlobalControl = SerialCom_TCP3500_1048S101G.GLOBAL_CONTROL_SET_STANDBY;
            if (bClearErrors)
                uiGlobalControl |= SerialCom_TCP3500_1048S101G.GLOBAL_CONTROL_CLEAR_ERRORS;
            if (bSaveToEeprom)
                uiGlobalControl |= GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM;
            // Example: control 0x0005 and voltage 0x5DC0 give the payload 00 05 5D C0 before
            // framing.
            baTxData[0] = (byte)(uiGlobalControl >> 8);
            baTxData[1] = (byte)(uiGlobalControl & 0xFF);
            baTxData[2] = (byte)(uiVoltage >> 8);
            baTxData[3] = (byte)(uiVoltage & 0xFF);
            // No reply is requested on either port, so this frame never arms the reply timeout.
            baCompleteTxMessage = CreateCompleteTxMessage(saCmds[(byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_SET_VOUT], baTxData);

            if (!bSendOver2ndCOM)
            {
                SerialCom_TCP3500_1048S101G.SendMessage(baCompleteTxMessage, SerialCom_TCP3500_1048S101G.NO_REPLY);
            }
            else
            {
                SerialCom_TCP3500_1048S101G.SendMessage2ndCOM(baCompleteTxMessage, SerialCom_TCP3500_1048S101G.NO_REPLY);
            }

        }

        /// <summary>
        /// Queues a status-word request that waits for a reply and always returns null; the answer
        /// arrives later through ReadRxData as event 2.
        /// </summary>
        public static ushort[] TxMsg_GetStatusWord(byte bReceiverAddress, ushort uiData)
        {
            byte[] baTxData = new byte[saCmds[(byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_GET_STATUS_WORD].bLengthInWords * 2];
            byte[] baCompleteTxMessage = new byte[0];

            // The sentinel 0xFFFF selects the form with bit 7 of the address byte cleared and zero
            // data; any other value sets bit 7 and carries the value in bytes 2 and 3.
            if (uiData != 0xFFFF)
            {
                baTxData[0] = (byte)((bReceiverAddress & 0x7F) | 0x80);
                baTxData[1] = 0;
                baTxData[2] = (byte)(uiData >> 8);
                baTxData[3] = (byte)(uiData & 0xFF);
            }
            else
            {
                // The address is masked to seven bits in both branches, so bit 7 comes only from
                // the branch taken.
                baTxData[0] = (byte)(bReceiverAddress & 0x7F);       //Receivier ID;
                baTxData[1] = (byte)(0);//Reserved
                baTxData[2] = (byte)(0);
                baTxData[3] = (byte)(0);
            }
            baCompleteTxMessage = CreateCompleteTxMessage(saCmds[(byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_GET_STATUS_WORD], baTxData);
            SendMessage(baCompleteTxMessage, WAIT_REPLY);

            return null;
        }

        /// <summary>
        /// Sends one bootloader packet: a six-byte header with address, boot control and packet
        /// number, followed by the packet bytes padded to an even length.
        /// </summary>
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // Example: five packet bytes give 3*2 + 5 + 1 = 12 bytes, so the word count set later
            // comes out as a whole 6; an even packet length adds no padding.
            byte[] baTxData = new byte[saCmds[(byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_BLD_WRITE].bLengthInWords * 2 + baPacketData.Length + (baPacketData.Length % 2)];
            baTxData[baTxData.Length - 1] = 0;//Set zero to last byte unconditionally just in case there are not enough packet-data bytes
            byte[] baCompleteTxMessage = new byte[0];
            // Bit 7 is always set on the address in this command.
            baTxData[0] = (byte)((bReceiverAddress & 0x7F) | 0x80);       //Receivier ID;
            baTxData[1] = (byte)(0);//Reserved
            baTxData[2] = (byte)(uiBootControl >> 8);
            baTxData[3] = (byte)(uiBootControl & 0xFF);

            // The packet number follows the control word high byte first, and the packet data
            // begins at offset 6.
            baTxData[4] = (byte)(uiPacketNumber >> 8);
            baTxData[5] = (byte)(uiPacketNumber & 0xFF);
            for (int i = 0; i < baPacketData.Length; i++)
            {
                baTxData[i + 6] = baPacketData[i];
            }
            baCompleteTxMessage = CreateCompleteTxMessage(saCmds[(byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_BLD_WRITE], baTxData);
            SendMessage(baCompleteTxMessage, bWaitReply);

            return true;
        }

        /// <summary>
        /// Queues a channel read or write that waits for a reply and always returns null; the
        /// channel value comes back through ReadRxData as event 1.
        /// </summary>
        public static ushort[] TxMsg_GetChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData, byte uiRW)
        {
            byte[] baTxData = new byte[saCmds[(byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_GET_CHANNEL_VAL].bLengthInWords * 2];
            byte[] baCompleteTxMessage = new byte[0];

            // The address is not masked here, so the caller must keep it to seven bits when uiRW
            // supplies bit 7.
            baTxData[0] = (byte)(bReceiverAddress | uiRW);
            baTxData[1] = bChannelID;
            baTxData[2] = (byte)(uiData >> 8);
            baTxData[3] = (byte)(uiData & 0xFF);
            baTxData[4] = (byte)(0);//Reserved
            baTxData[5] = (byte)(0);//Reserved
            baCompleteTxMessage = CreateCompleteTxMessage(saCmds[(byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_GET_CHANNEL_VAL], baTxData);
            // The two reserved bytes complete the three words that the command table gives for
            // this code.
            SendMessage(baCompleteTxMessage, WAIT_REPLY);

            return null;

        }
        /// <summary>
        /// Both EEPROM variants share one layout and differ only in the command code: a four-byte
        /// header of address, data pointer and length, then any data bytes.
        /// </summary>
        public static ushort[] TxMsg_GetEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            byte[] baTxData;
            // Example: eight data bytes give 2*2 + 8 = 12 bytes of payload.
            if (bCustomerOnly)
            {
                baTxData = new byte[saCmds[(byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_GET_EEPROM_DATA_CUSTOMER].bLengthInWords * 2 + baEepromData.Length];
            }
            else
            {
                baTxData = new byte[saCmds[(byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_GET_EEPROM_DATA_INTERNAL].bLengthInWords * 2 + baEepromData.Length];
            }
            byte[] baCompleteTxMessage = new byte[0];

            // With data present, bit 7 of the address is set and the bytes follow the header; with
            // no data, bit 7 is cleared and only the header goes out.
            if (baEepromData.Length != 0)
            {
                baTxData[0] = (byte)((bReceiverAddress & 0x7F) | 0x80);
                baTxData[1] = bDataPointer;
                baTxData[2] = (byte)(uiLength >> 8);
                baTxData[3] = (byte)(uiLength & 0xFF);
                for (int i = 0; i < baEepromData.Length; i++)
                {
                    baTxData[4 + i] = baEepromData[i];
                }
            }
            else
            {
                baTxData[0] = (byte)(bReceiverAddress & 0x7F);//Receivier ID
                baTxData[1] = bDataPointer;
                baTxData[2] = (byte)(uiLength >> 8);
                // Casting to byte keeps the low eight bits, the same result as the mask used in
                // the other branch.
                baTxData[3] = (byte)(uiLength);

            }
            // The same flag as above picks the command row, so the frame code matches the payload
            // size chosen.
            if (bCustomerOnly)
            {
                baCompleteTxMessage = CreateCompleteTxMessage(saCmds[(byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_GET_EEPROM_DATA_CUSTOMER], baTxData);
            }
            else
            {
                baCompleteTxMessage = CreateCompleteTxMessage(saCmds[(byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_GET_EEPROM_DATA_INTERNAL], baTxData);
            }
            SendMessage(baCompleteTxMessage, WAIT_REPLY);

            return null;
        }

        /// <summary>
        /// Queues a calibration read or write that waits for a reply and always returns null; the
        /// reply comes back as event 6.
        /// </summary>
        public static ushort[] TxMsg_GetCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData, byte bWrite)
        {
            byte[] baTxData = new byte[saCmds[(byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_GET_CALIBRATION_DATA].bLengthInWords * 2];
            byte[] baCompleteTxMessage = new byte[0];

            // The address is cut to seven bits before bWrite is merged in, so bWrite alone
            // supplies bit 7.
            baTxData[0] = (byte)((bReceiverAddress & 0x7F) | bWrite);
            baTxData[1] = bCalibPointer;
            baTxData[2] = (byte)(uiData >> 8);
            baTxData[3] = (byte)(uiData & 0xFF);
            baCompleteTxMessage = CreateCompleteTxMessage(saCmds[(byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_GET_CALIBRATION_DATA], baTxData);
            SendMessage(baCompleteTxMessage, WAIT_REPLY);

            return null;
        }

        #endregion Control Utility Functions

        #region Rx Processing Functions

        /// <summary>
        /// Reads the status from bytes 0 and 1 and returns the bytes that follow the header; the
        /// input needs at least twelve bytes.
        /// </summary>
        public static byte[] RxMsg_SendStatusWord(byte[] baRxMsgData, out ushort uiStatus)
        {
            // SEND_STATUS_WORD is six words long, so the buffer is 6*2 - 3 = 9 bytes; the copy
            // below fills the first 8, from offset 4 onwards, and leaves the last one zero.
            byte[] baBuffer = new byte[saCmds[(byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_SEND_STATUS_WORD].bLengthInWords * 2 - 3];
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            Array.Copy(baRxMsgData, 4, baBuffer, 0, saCmds[(byte)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_SEND_STATUS_WORD].bLengthInWords * 2 - 3 - 1);
            return baBuffer;

        }

        /// <summary>
        /// Decodes a channel reply: the status from bytes 0 and 1, the channel id from byte 3, and
        /// the value from bytes 4 and 5, high byte first.
        /// </summary>
        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out ushort uiStatus, out byte bChannel)
        {
            ushort uiChannelValue;
            byte[] baBuffer = new byte[saCmds[(int)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_SEND_CHANNEL_VAL].bLengthInWords * 2 - 3];
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            // Example: the bytes 00 00 xx 01 2E E0 give status 0, channel 1 and value 0x2EE0 =
            // 12000.
            bChannel = (byte)(baRxMsgData[3]);
            uiChannelValue = (ushort)((baRxMsgData[4] << 8) + baRxMsgData[5]);
            return uiChannelValue;
        }

        /// <summary>
        /// Returns every byte from offset 6 to the end, sets the status from bytes 0 and 1 and the
        /// address from byte 3; the input needs at least six bytes.
        /// </summary>
        public static byte[] RxMsg_SendEepromData(byte[] baRxMsgData, out ushort uiStatus, out byte bEepromAddress)
        {
            //It is only Status + Data
            byte[] baBuffer = new byte[baRxMsgData.Length - 3 - 1 - 2];
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bEepromAddress = baRxMsgData[3];
            // Example: a 14-byte input gives an 8-byte result holding bytes 6 to 13.
            Array.Copy(baRxMsgData, 6, baBuffer, 0, baBuffer.Length);
            return baBuffer;

        }
        /// <summary>
        /// Uses the same positions as RxMsg_SendChannelValue: the status from bytes 0 and 1, the
        /// pointer from byte 3, and the value from bytes 4 and 5.
        /// </summary>
        public static ushort RxMsg_SendCalibrationData(byte[] baRxMsgData, out ushort uiStatus, out byte bCalibrPointer)
        {
            ushort uiCalibrationData;
            byte[] baBuffer = new byte[saCmds[(int)SerialCom_TCP3500_1048S101G.eCmdID.CMDID_SEND_CHANNEL_VAL].bLengthInWords * 2 - 3];
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bCalibrPointer = (byte)(baRxMsgData[3]);
            uiCalibrationData = (ushort)((baRxMsgData[4] << 8) + baRxMsgData[5]);
            return uiCalibrationData;
        }

        #endregion Rx Processing Functions

        #region Tx Processing Functions

        /// <summary>
        /// Called by the caller's thread and drained by the write thread; the frame is copied in,
        /// so the caller may reuse its array.
        /// </summary>
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // Enqueues a copy of the message at the head of the ring. A full ring refuses the
            // message.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                return false;
            // Head advances only after the slot is fully written, so the write thread never sees a
            // half-filled entry through a head change.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            }
            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;
            // Being a byte, head wraps through the size test rather than the modulo used in the
            // full check; both give the same 40-slot ring.
            bTxMessageBufHead++;
            if (bTxMessageBufHead == RX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead = 0;
            }
            return true;
        }
        /// <summary>
        /// Same ring logic as SendMessage, applied to the second-port queue, which SendTxData
        /// empties without waiting for replies.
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
            {
                bTxMessageBufHead2ndCOM = 0;
            }
            return true;
        }
        /// <summary>
        /// Use this function in order to make sure that all the tx messages not sent yet are lost
        /// </summary>
        public static void ResetTxBuffer()
        {
            // Setting tail to head empties the ring at once; the write thread moves tail forward
            // only under this same lock and only if tail still equals the slot it sent, so a reset
            // made during a write is not undone.
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }
        private static readonly object oTxTailLock = new object();

        /// <summary>
        /// Frame layout: code byte, payload length in words, the payload, then a two-byte CRC16
        /// taken over everything before it.
        /// </summary>
        public static byte[] CreateCompleteTxMessage(sCommand sCmd, byte[] bTxdata)
        {
            byte[] baMsg = new byte[bTxdata.Length + 2 + 2];//Command Code, length + 2bytes for CRC
            ushort uiCRC16 = 0;
            baMsg[0] = sCmd.bCmd_code;
            // The length is the payload byte count halved, so an odd payload length is rounded
            // down; TxMsg_WriteBootloader pads its payload to avoid this.
            baMsg[1] = (byte)(bTxdata.Length / 2);
            //Copy data into message buffer
            for (int i = 0; i < bTxdata.Length; i++)
            {
                baMsg[i + 2] = bTxdata[i];
            }

            // In little-endian mode each byte pair from offset 0 is swapped, so the code byte and
            // the length byte also trade places.
            if (Protocol_TCP3500_1048S101G.bLittleEndian)
            {
                // Example: a four-byte payload gives (4+2)/2 = 3 swaps, over pairs 0-1, 2-3 and
                // 4-5, which covers the header and all the data.
                for (int i = 0; i < ((bTxdata.Length + 2) / 2); i++)
                {
                    byte temp = baMsg[i * 2];
                    baMsg[2 * i] = baMsg[2 * i + 1];
                    baMsg[2 * i + 1] = temp;
                }
            }

            // The CRC runs over the header plus payload after any swap, so it matches the bytes as
            // they go on the wire; the count is cast to byte.
            uiCRC16 = Protocol_TCP3500_1048S101G.CRC16(baMsg, (byte)(bTxdata.Length + 2));

            // The CRC goes low byte first in little-endian mode and high byte first otherwise.
            if (Protocol_TCP3500_1048S101G.bLittleEndian)
            {
                baMsg[baMsg.Length - 2] = (byte)(uiCRC16 & 0xFF);
                baMsg[baMsg.Length - 1] = (byte)(uiCRC16 >> 8);
            }
            else
            {
                baMsg[baMsg.Length - 1] = (byte)(uiCRC16 & 0xFF);
                baMsg[baMsg.Length - 2] = (byte)(uiCRC16 >> 8);
            }
            return baMsg;
        }

        public static ushort CalcCRC(byte[] data, byte data_len)
        {
            return 0;
        }

        public static void AddMessageTxBuff()
        {
         

        }


        /// <summary>
        /// Write-thread loop: it clears an expired reply wait, then sends at most one frame from
        /// each ring per pass.
        /// </summary>
        public static void SendTxData()
        {
            // Leaves the loop when the flag is cleared or when EnableSerialCom has swapped in a
            // newer thread object.
            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {
                // A timeout that fires while a reply is still awaited abandons the wait, so the
                // next frame can go out without that reply.
                if (bMsgReplyTimeOuted && bRxEnable)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }
                // Frames on both rings are sent only when no reply is awaited and the timeout
                // timer is off.
                if (!(bRxEnable || tmrMsgReplyTimeOut.IsEnabled))
                {
                    // The tail is read once into a local, so the lock below can tell whether
                    // ResetTxBuffer moved it during the write.
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        // The wait is armed before the write, so a reply that arrives fast still
                        // finds bRxEnable set; 20 ms at a 10 ms tick means expiry on the third
                        // tick.
                        if (saTxMessageBuf[bSentTail].bWaitReply)
                        {
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 20);
                            bRxEnable = true;
                        }

                        // After the write, the frame goes to the log on device 0, with byte 2
                        // masked to seven bits as the address.
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                        ((Utility)DeviceManager.DevList[0]).AddMessage(false, (byte)((byte)0x7F & saTxMessageBuf[bSentTail].baTxMessage[2]), saTxMessageBuf[bSentTail].baTxMessage);

                        // Tail moves on only if no reset happened in between; after a reset the
                        // ring is already empty.
                        lock (oTxTailLock)
                        {
                            if (bTxMessageBufTail == bSentTail)
                            {
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                            }
                        }
                    }
                    // The second ring is emptied one frame per pass and never arms the reply wait.
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);
                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                        {
                            bTxMessageBufTail2ndCOM = 0;
                        }

                    }
                    // This 8 ms pause runs only on passes that were allowed to send; every pass
                    // also takes the 2 ms sleep below.
                    Thread.Sleep(8);

                }

                Thread.Sleep(2);
            }


        }
#endregion

        #region Read Thread

        /// <summary>
        /// Read-thread loop: pulls two bytes at a time from the port FIFO into the frame parser and
        /// dispatches each complete frame at once.
        /// </summary>
        public static void ReadRxData()
        {
            byte bLastRxedByte = 0;
            byte bRxedByte = 0;
            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                // Each FIFO read yields two bytes; bRxedByte goes to the parser first and
                // bLastRxedByte only if the first did not finish a frame.
                while (COMport.GetFifoWord(out bLastRxedByte, out bRxedByte))
                {
                    Protocol_TCP3500_1048S101G.RxMessage RxedMessage;

                    // A finished frame ends the reply wait, cancels the timeout, enters the
                    // receive ring and is routed at once.
                    if (Protocol_TCP3500_1048S101G.RxedMessageFrame(bRxedByte, out RxedMessage))
                    {
                        bRxEnable = false;
                        // When disabling, the time argument is ignored; only a running timer is
                        // switched off.
                        MsgReplyTimeout(false, 500);
                        RxMessageBuf[bRxMessageBufHead] = RxedMessage;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                            bRxMessageBufHead = 0;
                        // Routing happens on the read thread, so AddRxedEvent and AddMessage run
                        // there as well.
                        SortRxedMessagesByAddress();
                        break;
                    }
                    else if (Protocol_TCP3500_1048S101G.RxedMessageFrame(bLastRxedByte, out RxedMessage))
                    {
                        bRxEnable = false;
                        MsgReplyTimeout(false, 20);
                        RxMessageBuf[bRxMessageBufHead] = RxedMessage;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                            bRxMessageBufHead = 0;
                        SortRxedMessagesByAddress();
                        break;
                    }
                }
                // The break after a frame leads here, so each pass dispatches at most one frame
                // before a 1 ms sleep.
                Thread.Sleep(1);
            }
        }
        #endregion
        /// <summary>
        /// This function is called after a message has been received to pass it
        /// to the connected device objects. A device object has to 
        /// use its input Rx buffer to process command needed for the device.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            // Handles at most one message per call, the one at the tail, then advances the tail.
            byte bEventId = 0;
            byte[] RxedData = null;
            byte bRxingDevAddress = 0;

            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                // Maps the reply code to an event id: status word 2, channel value 1, bootloader
                // 4, either EEPROM kind 5, calibration 6. Any other code keeps id 0 and null data.
                switch (RxMessageBuf[bRxMessageBufTail].bCmd_code)
                {
                    case CMD_CODE_SEND_STATUS_WORD:
                        {
                            RxedData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                            bEventId = 2;
                        }
                        break;
                    case CMD_CODE_SEND_CHANNEL_VAL:
                        {
                            RxedData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                            bEventId = 1;
                        }
                        break;
                    // Only this case also records the address from the frame.
                    case CMD_CODE_BLD_REPLY:
                        {
                            RxedData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                            bEventId = 4;
                            bRxingDevAddress = RxMessageBuf[bRxMessageBufTail].bReceiverAddress;
                        }
                        break;
                    case CMD_CODE_SEND_EEPROM_DATA_INTERNAL:
                        {
                            RxedData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                            bEventId = 5;
                        }
                        break;
                    case CMD_CODE_SEND_EEPROM_DATA_CUSTOMER:
                        {
                            RxedData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                            bEventId = 5;
                        }
                        break;
                    case CMD_CODE_SEND_CALIBRATION_DATA:
                        {
                            RxedData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                            bEventId = 6;
                        }
                        break;
                    default:
                        break;
                }

                // Index 0 is skipped here because it is the log object cast to Utility below;
                // every later entry is cast to Device_TCP3500_1048S101G.
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    // Devices in broadcast or search mode get every message whatever its address;
                    // the rest get only messages whose address matches bDevAddr.
                    if (((Device_TCP3500_1048S101G)DeviceManager.DevList[i]).bBroadCastEnabled || ((Device_TCP3500_1048S101G)DeviceManager.DevList[i]).bSearchEnabled)
                    {
                        DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bReceiverAddress, bEventId, RxedData);
                    }
                    else
                    {
                        if ((byte)(RxMessageBuf[bRxMessageBufTail].bReceiverAddress) == DeviceManager.DevList[i].bDevAddr)
                        {
                            DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bReceiverAddress, bEventId, RxedData);

                        }
                    }
                }

                ((Utility)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bReceiverAddress, RxedData);





                // The tail is advanced after dispatch, and with one frame added per call the ring
                // is normally empty afterwards.
                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)bRxMessageBufTail = 0;

            }

        }

        #region Message Reply Timeout
        /// <summary>
        /// Arming turns a time in ms into a tick count. Example: 20 ms at a 10 ms interval gives a
        /// limit of 2, and the wait expires on the third tick.
        /// </summary>
        private static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            if (enable)
            {
                // This divides by the millisecond part of the interval, so the interval must stay
                // non-zero and under one second.
                uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;


            }
            else if (!enable)
            {
                // Disarming clears the timeout flag, so a late tick cannot be read as a timeout of
                // the wait just ended.
                if (tmrMsgReplyTimeOut.IsEnabled)
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;

                }
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread; once the count passes the limit, it stops the timer and
        /// raises the flag that SendTxData reads.
        /// </summary>
        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {
            uiMsgReplyTimeOutTickCnt++;
            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
            }
        }
        #endregion


        private static void tmrSerial_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// True only when no reply is awaited, the timeout timer is off and the first Tx ring is
        /// empty; the second-port ring is not checked.
        /// </summary>
        public static bool NoMoreMessagesExpected()
        {
            if ((!(tmrMsgReplyTimeOut.IsEnabled || bRxEnable)) && (bTxMessageBufTail == bTxMessageBufHead))
            {
                return true;
            }
            else
            {
                return false;
            }
        }



        /// <summary>
        /// Backing field for bSerialComEnabled, which EnableSerialCom uses to tell a real switch
        /// from a repeated call.
        /// </summary>
        private static bool _bSerialComEnabled = false;




    }
}
