/*
 * Runs a framed serial protocol with power supply modules over a primary port and a second port.
 * Builder methods pack a big-endian payload sized from the saCmds table. CreateCompleteTxMessage
 * adds the command code, word count and CRC, and SendMessage or SendMessage2ndCOM copy the frame
 * into a 40-slot ring. Once EnableSerialCom(true) starts them, a writer thread drains the rings
 * onto COMport and COMport2, holding all further sends after a reply-expecting message until a
 * frame arrives or the dispatcher timeout fires, and a reader thread parses byte pairs from
 * COMport, stores each completed frame and at once dispatches it to the devices in
 * DeviceManager.DevList. The threads coordinate through the static bRxEnable and
 * bMsgReplyTimeOuted flags, the ring indexes and the timer, with a lock only around the primary
 * transmit tail.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;

namespace GardeRex_Utility.TCP3500_1048S368G
{
    public static class SerialCom_TCP3500_1048S368G
    {
        /// <summary>
        /// Loop condition for ReadRxData; once cleared, the reader leaves at its next pass.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static bool bReadThreadEnable
        {
            get { return _bReadThreadEnable; }
            set { _bReadThreadEnable = value; }
        }
        /// <summary>
        /// ReadRxData keeps looping only while it is the thread stored here, so a reader left over
        /// from an earlier enable quits as soon as a new one replaces this field.
        /// </summary>
        public static Thread readThread;

        /// <summary>
        /// Loop condition for SendTxData, checked on every pass together with writeThread.
        /// </summary>
        public static bool _bWriteThreadEnable = false;
        public static bool bWriteThreadEnable
        {
            get { return _bWriteThreadEnable; }
            set { _bWriteThreadEnable = value; }

        }
        /// <summary>
        /// Same ownership test as readThread: only the thread stored here keeps sending.
        /// </summary>
        public static Thread writeThread;

        public static byte[] baDeviceAddressList;

        /// <summary>
        /// Each ring keeps one slot empty to tell full from empty, so at most 39 messages are
        /// pending; head equal to tail means empty.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;
        /// <summary>
        /// Filled by ReadRxData and emptied one entry per frame by SortRxedMessagesByAddress right
        /// after each store, so it normally holds at most one unread entry.
        /// </summary>
        public static Protocol_TCP3500_1048S368G.RxMessage[] RxMessageBuf = new Protocol_TCP3500_1048S368G.RxMessage[RX_MSG_BUF_SIZE];
        public static Protocol_TCP3500_1048S368G.TxMessage[] saTxMessageBuf = new Protocol_TCP3500_1048S368G.TxMessage[TX_MSG_BUF_SIZE];
        /// <summary>
        /// Byte indexes that wrap from 39 to 0; the producer moves the head and the consumer moves
        /// the tail.
        /// </summary>
        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;

        /// <summary>
        /// Transmit ring for the second port; SendTxData writes its messages without any reply wait
        /// and advances its tail without oTxTailLock.
        /// </summary>
        public static Protocol_TCP3500_1048S368G.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TCP3500_1048S368G.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;

        public static bool _bLockThread = true;

        /// <summary>
        /// True from the write of a reply-expecting message until ReadRxData parses a frame or
        /// SendTxData notices the timeout; while true, nothing is sent on either port.
        /// </summary>
        public static bool bRxEnable = false;

        /// <summary>
        /// Ticks every 10 ms on the application's UI dispatcher, so initializing this class needs
        /// Application.Current, and the reply timeout only advances while that dispatcher is
        /// running.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 10), DispatcherPriority.Normal, tmrMsgReplyTimeOut_Tick, Application.Current.Dispatcher);
        public static DispatcherTimer tmrSerial = new DispatcherTimer();

        /// <summary>
        /// Raised by the tick handler when the count passes the limit, and cleared by SendTxData or
        /// by disabling the timeout.
        /// </summary>
        private static bool bMsgReplyTimeOuted = false;
        private static UInt16 uiMsgReplyTimeOutTickCnt = 0;
        /// <summary>
        /// Limit in ticks, derived from milliseconds by MsgReplyTimeout.
        /// </summary>
        private static UInt16 uiMsgReplyTimeOut = 0;
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;
        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;
        private static winMainWindow _winMain;
        private static bool _bSerialComEnabled = false;

        /// <summary>
        /// Indexed by (byte)eCmdID, so rows must stay in the enum's order. bLengthInWords fixes
        /// each builder's payload size, e.g. 2 words give 4 bytes for CMDID_SET_VOUT. The two
        /// bootloader reply rows share code 0xF1 and differ only in length.
        /// </summary>
        public static SerialCom_TCP3500_1048S368G.sCommand[] saCmds = { 
                new sCommand( (byte)eCmdID.CMDID_SET_VOUT,                     (byte)CMD_CODE_SET_VOUT,                    2, 0xFF, 0xFF),
                new sCommand( (byte)eCmdID.CMDID_GET_VOUT,                     (byte)CMD_CODE_GET_VOUT,                    2, 0xFF, 0xFF),
                new sCommand( (byte)eCmdID.CMDID_GET_CHANNEL_VAL,              (byte)CMD_CODE_GET_CHANNEL_VAL,             3, 0xFF, 0xFF),
                new sCommand( (byte)eCmdID.CMDID_SEND_CHANNEL_VAL,             (byte)CMD_CODE_SEND_CHANNEL_VAL,            3, 0xFF, 0xFF),
                                                                                                                                      
                new sCommand( (byte)eCmdID.CMDID_BLD_WRITE,                    (byte)CMD_CODE_BLD_WRITE,                   3, 0xFF, 0xFF),
                new sCommand( (byte)eCmdID.CMDID_BLD_REPLY_STATUS,             (byte)CMD_CODE_BLD_REPLY,                   4, 0xFF, 0xFF),
                new sCommand( (byte)eCmdID.CMDID_BLD_REPLY_PACKET,             (byte)CMD_CODE_BLD_REPLY,                   3, 0xFF, 0xFF),
                                                                                                                                      
                new sCommand( (byte)eCmdID.CMDID_GET_STATUS_WORD,              (byte)CMD_CODE_GET_STATUS_WORD,             2, 0xFF, 0xFF),
                new sCommand( (byte)eCmdID.CMDID_SEND_STATUS_WORD,             (byte)CMD_CODE_SEND_STATUS_WORD,            6, 0xFF, 0xFF),
                                                                                                                                      
                new sCommand( (byte)eCmdID.CMDID_GET_CALIBRATION_DATA,         (byte)CMD_CODE_GET_CALIBRATION_DATA,        3, 0xFF, 0xFF),
                new sCommand( (byte)eCmdID.CMDID_SEND_CALIBRATION_DATA,        (byte)CMD_CODE_SEND_CALIBRATION_DATA,       3, 0xFF, 0xFF),
                                                                                                                                      
                new sCommand( (byte)eCmdID.CMDID_GET_EEPROM_DATA_CUSTOMER,     (byte)CMD_CODE_GET_EEPROM_DATA_CUSTOMER,    2, 0xFF, 0xFF),
                new sCommand( (byte)eCmdID.CMDID_SEND_EEPROM_DATA_CUSTOMER,    (byte)CMD_CODE_SEND_EEPROM_DATA_CUSTOMER,   6, 0xFF, 0xFF),
                new sCommand( (byte)eCmdID.CMDID_GET_EEPROM_DATA_INTERNAL,     (byte)CMD_CODE_GET_EEPROM_DATA_INTERNAL,    2, 0xFF, 0xFF),
                new sCommand( (byte)eCmdID.CMDID_SEND_EEPROM_DATA_INTERNAL,    (byte)CMD_CODE_SEND_EEPROM_DATA_INTERNAL,   6, 0xFF, 0xFF),
            };

        /// <summary>
        /// One row of saCmds: the builders read bLengthInWords, and CreateCompleteTxMessage takes
        /// the whole struct but uses only bCmd_code.
        /// </summary>
        public struct sCommand
        {
            public byte bCmd_id;
            public byte bCmd_code;
            public byte bLengthInWords;
            public byte bBitRW;
            public UInt16 bChannel;

            public sCommand(byte _bCmd_id, byte _bCmd_code, byte _bLengthInWords, byte _bBitRW, UInt16 _bChannel)
            {
                bCmd_code = _bCmd_code;
                bLengthInWords = _bLengthInWords;
                bBitRW = _bBitRW;
                bChannel = _bChannel;
                bCmd_id = _bCmd_id;
            }
        }

        /// <summary>
        /// Positions in saCmds; CMDID_TOTAL_CMD_COUNT comes out as 15, the number of table rows.
        /// </summary>
        public enum eCmdID
        {
            CMDID_SET_VOUT = 0,
            CMDID_GET_VOUT,
            CMDID_GET_CHANNEL_VAL,
            CMDID_SEND_CHANNEL_VAL,

            CMDID_BLD_WRITE,
            CMDID_BLD_REPLY_STATUS,
            CMDID_BLD_REPLY_PACKET,

            CMDID_GET_STATUS_WORD,
            CMDID_SEND_STATUS_WORD,

            CMDID_GET_CALIBRATION_DATA,
            CMDID_SEND_CALIBRATION_DATA,

            CMDID_GET_EEPROM_DATA_CUSTOMER,
            CMDID_SEND_EEPROM_DATA_CUSTOMER,
            CMDID_GET_EEPROM_DATA_INTERNAL,
            CMDID_SEND_EEPROM_DATA_INTERNAL,
            CMDID_TOTAL_CMD_COUNT
        }

        /// <summary>
        /// Values for frame byte 0. In the channel, status, calibration and both EEPROM pairs the
        /// query and reply codes differ by one, e.g. 0xE4 and 0xE5, and SortRxedMessagesByAddress
        /// switches on the reply codes.
        /// </summary>
        public const byte CMD_CODE_SET_VOUT = 0x81;     // 1 000 0001
        public const byte CMD_CODE_GET_VOUT = 0x82;     // 1 000 0010

        public const byte CMD_CODE_GET_CHANNEL_VAL = 0x83;      // 1 000 0011
        public const byte CMD_CODE_SEND_CHANNEL_VAL = 0x84;      // 1 000 0100

        public const byte CMD_CODE_BLD_WRITE = 0xF0;    // 1 111 0000
        public const byte CMD_CODE_BLD_REPLY = 0xF1;    // 1 111 0001

        public const byte CMD_CODE_GET_STATUS_WORD = 0xE0;  // 1 110 0000
        public const byte CMD_CODE_SEND_STATUS_WORD = 0xE1;  // 1 110 0001

        public const byte CMD_CODE_GET_CALIBRATION_DATA = 0xE4;  // 1 110 0100
        public const byte CMD_CODE_SEND_CALIBRATION_DATA = 0xE5;  // 1 110 0101

        public const byte CMD_CODE_GET_EEPROM_DATA_INTERNAL = 0xE8;  // 1 110 1000
        public const byte CMD_CODE_SEND_EEPROM_DATA_INTERNAL = 0xE9;  // 1 110 1001
        public const byte CMD_CODE_GET_EEPROM_DATA_CUSTOMER = 0xE6;  // 1 110 0110
        public const byte CMD_CODE_SEND_EEPROM_DATA_CUSTOMER = 0xE7;  // 1 110 0111

        /// <summary>
        /// Channel numbers fit one byte, the width TxMsg_GetChnannelVal writes at payload byte 1
        /// and RxMsg_SendChannelValue reads back from reply byte 3.
        /// </summary>
        public enum eChannelID
        {
            /* 00 */  CHNID_RSVD0 = 0x00,
            /* 01 */  CHNID_VOUT = 0x01,
            /* 02 */  CHNID_IOUT = 0x02,
            /* 03 */  CHNID_POUT = 0x03,
            /* 04 */  CHNID_VREF = 0x04,
            /* 05 */  CHNID_VIN_L1 = 0x05,
            /* 06 */  CHNID_VIN_L2 = 0x06,
            /* 07 */  CHNID_VIN_L3 = 0x07,
            /* 08 */  CHNID_FREQ_L1 = 0x08,
            /* 09 */  CHNID_FREQ_L2 = 0x09,
            /* 0A */  CHNID_FREQ_L3 = 0x0A,
            /* 0B */  CHNID_VINT = 0x0B,
            /* 0C */  CHNID_RSVD_0x0C = 0x0C,
            /* 0D */  CHNID_RSVD_0x0D = 0x0D,
            /* 0E */  CHNID_RSVD_0x0E = 0x0E,
            /* 0F */  CHNID_RSVD_0x0F = 0x0F,
            /* 10 */  CHNID_ERROR_INDICATOR1 = 0x10,
            /* 11 */  CHNID_ERROR_INDICATOR2 = 0x11,
            /* 12 */  CHNID_WARNING_INDICATOR = 0x12,
            /* 13 */  CHNID_PSU_ADDRESS_ASSIGNMENT = 0x13,
            /* 14 */  CHNID_PSU_ADDRESS_RESET = 0x14,
            /* 15 */  CHNID_FW_REV = 0x15,
            /* 16 */  CHNID_PSU_CONTROL = 0x16,
            /* 17 */  CHNID_RSVD_0x17 = 0x17,
            /* 18 */  CHNID_RSVD_0x18 = 0x18,
            /* 19 */  CHNID_RSVD_0x19 = 0x19,
            /* 1A */  CHNID_RSVD_0x1A = 0x1A,
            /* 1B */  CHNID_RSVD_0x1B = 0x1B,
            /* 1C */  CHNID_RSVD_0x1C = 0x1C,
            /* 1D */  CHNID_RSVD_0x1D = 0x1D,
            /* 1E */  CHNID_RSVD_0x1E = 0x1E,
            /* 1F */  CHNID_RSVD_TEST = 0x1F,
            /* 20 */  CHNID_TEMP_SENSOR0_AMBIENT = 0x20,
            /* 21 */  CHNID_TEMP_SENSOR1_PRIMARY = 0x21,
            /* 22 */  CHNID_TEMP_SENSOR2_SECONDARY = 0x22,
        }
        /// <summary>
        /// Bits of the control word that TxMsg_SetOutputVoltage sends first; they are OR-ed, e.g.
        /// OUT_ENABLED with CLEAR_ERRORS gives 0x05. Being byte constants they only reach the low
        /// byte, so the high byte sent is always zero.
        /// </summary>
        public const byte GLOBAL_CONTROL_SET_STANDBY = 0x0000;  // 0 000 0000 0000 0000
        public const byte GLOBAL_CONTROL_OUT_ENABLED = 0x0004;  // 0 000 0000 0000 0100
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = 0x0001;  // 0 000 0000 0000 0001
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = 0x0010;  // 0 000 0000 0001 0000

        /// <summary>
        /// Values are bit positions 0 to 15 within a 16-bit word, not masks: bit n is tested as
        /// (word &gt;&gt; n) &amp; 1, so PSCTRL_SAVE corresponds to mask 0x8000.
        /// </summary>
        public enum ePSControlWord      // PSU Control channel
        {
            PSCTRL_STANDBY      = 0x0,  // 1 = standby; 0 = Operation (dc/dc output is off)
            PSCTRL_INHIBIT      = 0x1,  // 1 = module inhibit; 0 = Operation (PSU output enabled)
            PSCTRL_2PHASE_OP    = 0x2,  // 1 = Overwrite 2-phase operation (only applicable in 3-phase variant)
                                        // 0 = no overwrite of HW command
            PSCTRL_3PHASE_OP    = 0x3,  // 1 = 3-phase operation (only applicable in 3-phase variant)
                                        // 0 = 2-phase operation
            PSCTRL_OVP_EN       = 0x4,  // 0 = Overvoltage protection shut down mode
                                        // 1 = Overvoltage protection hiccup mode

            PSCTRL_NA5 = 0x5,
            PSCTRL_NA6 = 0x6,
            PSCTRL_NA7 = 0x7,
            PSCTRL_NA8 = 0x8,
            PSCTRL_NA9 = 0x9,
            PSCTRL_NA10 = 0xa,
            PSCTRL_NA11 = 0xb,
            PSCTRL_NA12 = 0xc,
            PSCTRL_NA13 = 0xd,
            PSCTRL_NA14 = 0xe,
            PSCTRL_SAVE = 0xF,  // 1 = move all configuration data from temp memory to EEPROM; 
                                // 0 = No action required; Save ID is reset automatically after the saving 
                                //      procedure is finished, reading this register always returns ‘0’.
        }

        /// <summary>
        /// Bit positions as in ePSControlWord, e.g. PSSTS_ENABLE is bit 2, mask 0x0004.
        /// </summary>
        public enum ePSStatusWord
        {
            PSSTS_ERROR = 0x0, // 1 = At least one Error is present in the Module (meaning PSU shutdown mode 
                               //  may have activated); 0 = no Errors in the module
            PSSTS_WARNING = 0x1, //  1 = At least one Warning is present in the Module; 0 = no Warnings in 
                                 // the module
            PSSTS_ENABLE = 0x2, // 1 = DC/DC Output is On; 0= DC/DC Output is Off
            PSSTS_INHIBIT_HW = 0x3, // 1 = Module Inhibited by VIO line; 0 = Module Disabled by V I O line
            PSSTS_PRESENT = 0x4, // 1 = Module not present; 0 = Module present.
            PSSTS_INHIBIT_SW = 0x5, // 1 = Module Inhibited by I 2 C register; 0 = Module enabled by I 2 C 
                                    // register
            PSSTS_STANDBY = 0x6, 
            PSSTS_2PHASE = 0x7, // 1 = 2-phase operation; 0 = 3 -phase operation
            PSSTS_NA8 = 0x8,
            PSSTS_NA9 = 0x9,
            PSSTS_NA10 = 0xa,
            PSSTS_NA11 = 0xb,
            PSSTS_NA12 = 0xc,
            PSSTS_NA13 = 0xd,
            PSSTS_NA14 = 0xe,
            PSSTS_STATUSID = 0xF, // 1 = Unit data Saved into EEPROM; 0 = Unit data not saved into EEPROM. Set 
                                  //by writing 1 to bit15 in Channel0x16-2bytes long.
        }


        public const UInt16 CHN_VOUT_UNITS_EXP = 1000;      // volts
        public const UInt16 CHN_VINT_UNITS_EXP = 1000;      // volts
        public const UInt16 CHN_IOUT_UNITS_EXP = 100;       // amps

        /// <summary>
        /// Consecutive values 0 to 16, so CALIBID_COUNT is 17; CALIBID_WRITE_TO_EEPROM is 0xFF,
        /// outside that range.
        /// </summary>
        public enum eCalibConstID
        {
            CALIBID_GAIN_L1 = 0,
            CALIBID_GAIN_L2,
            CALIBID_GAIN_L3,

            CALIBID_PRIM_CURR_LIMIT,

            CALIBID_GAIN_VOUT_SET_1,
            CALIBID_OFFSET_VOUT_SET_1,
                
            CALIBID_GAIN_VINT,
            CALIBID_OFFSET_VINT,

            CALIBID_GAIN_VOUT,
            CALIBID_OFFSET_VOUT,

            CALIBID_GAIN_IOUT,
            CALIBID_OFFSET_IOUT,

            CALIBID_IOUT_PWM,
            CALIBID_VOUT_PWM,
            CALIBID_GAIN_VOUT_SET_2,
            CALIBID_OFFSET_VOUT_SET_2,
            CALIBID_CRC,
            CALIBID_COUNT,

            CALIBID_WRITE_TO_EEPROM = 0xFF
        }


        /// <summary>
        /// Starts or stops the reply timeout. The limit is the milliseconds divided by the 10 ms
        /// interval, e.g. 20 gives 2 ticks, and the tick handler fires once the count exceeds it,
        /// at the third tick, about 30 ms; 5 ms gives 0 and fires on the first tick. Enabling
        /// resets the count. When disabling, uiTimeOut1Ms is ignored and the flag is cleared only
        /// if the timer was still running.
        /// </summary>
        private static void MsgReplyTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if (enable)
            {
                uiMsgReplyTimeOut = (UInt16)(uiTimeOut1Ms / Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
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

        //msg reply time out
        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {
            // Runs on the UI dispatcher, not on the worker threads; it stops itself and leaves
            // bMsgReplyTimeOuted for SendTxData to act on.
            uiMsgReplyTimeOutTickCnt++;
            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
            }
        }

        //initial serial com comunication event
        private static void tmrSerial_Tick(object sender, EventArgs e)
        {

        }

        public static winMainWindow winMain
        {
            get { return _winMain; }
            set { _winMain = value; }
        }

        /// <summary>
        /// Keeps EnableSerialCom from starting a second pair of threads while one is running.
        /// </summary>
        public static bool bSerialComEnabled
        {
            get { return _bSerialComEnabled; }
            set { _bSerialComEnabled = value; }
        }

        /// <summary>
        /// Enabling while already enabled, or disabling while already disabled, does nothing and
        /// still returns true. Disabling clears the flags, which ends the read and write loops, and
        /// stops the timeout timer.
        /// </summary>
        public static bool EnableSerialCom(bool bEnable)
        {
            // A fresh pair of threads is made on each enable. The flags are set before Start so
            // the loops pass their first check, and a new thread is never in the Stopped state, so
            // Start always runs.
            if (bEnable && !bSerialComEnabled)
            {
                readThread = new Thread(ReadRxData);
                writeThread = new Thread(SendTxData);

                bReadThreadEnable = true;
                if (readThread.ThreadState != ThreadState.Stopped)
                {
                    readThread.Start();
                }
                else if (readThread.ThreadState == ThreadState.Stopped)
                {

                }

                bWriteThreadEnable = true;
                if (writeThread.ThreadState != ThreadState.Stopped)
                    writeThread.Start();

                // Priority is applied after Start; both workers run at Highest.
                writeThread.Priority = ThreadPriority.Highest;
                readThread.Priority = ThreadPriority.Highest;

                bSerialComEnabled = true;
                return true;
            }
            else if (!bEnable && bSerialComEnabled)
            {
                // The threads are not joined: each leaves at its next loop check, so a write in
                // progress can still finish after this returns.
                bSerialComEnabled = false;
                bReadThreadEnable = false;
                bWriteThreadEnable = false;

                tmrMsgReplyTimeOut.IsEnabled = false;
                tmrMsgReplyTimeOut.Stop();
                return true;
            }

            return true;
        }


        public static void TxMsg_SetOutputVoltage(UInt16 uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            // Payload is 2 words from saCmds, 4 bytes: control word then voltage.
            byte[] baTemp = new byte[saCmds[(byte)eCmdID.CMDID_SET_VOUT].bLengthInWords * 2];
            UInt16 uiTemp;

            byte[] baSentMessage2 = new byte[0];

            if (bOutEnabled)
                uiTemp = GLOBAL_CONTROL_OUT_ENABLED;
            else
                uiTemp = GLOBAL_CONTROL_SET_STANDBY;

            if (bClearErrors)
                uiTemp |= GLOBAL_CONTROL_CLEAR_ERRORS;

            if (bSaveToEeprom)
                uiTemp |= GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM;

            // Big-endian words. Example: enabled and clearing errors with uiVoltage 0x2EE0 gives
            // payload 00 05 2E E0 and, without swapping, frame 81 02 00 05 2E E0 followed by the
            // CRC.
            baTemp[0] = (byte)(uiTemp >> 8);
            baTemp[1] = (byte)(uiTemp & 0xFF);

            baTemp[2] = (byte)(uiVoltage >> 8);
            baTemp[3] = (byte)(uiVoltage & 0xFF);

            baSentMessage2 = CreateCompleteTxMessage(saCmds[(byte)eCmdID.CMDID_SET_VOUT], baTemp);
            // Queued with no reply wait, so the writer moves to the next message after its usual 8
            // ms pause.
            if (!bSendOver2ndCOM)
            {
                SendMessage(baSentMessage2, false);
            }
            else
            {
                SendMessage2ndCOM(baSentMessage2, false);
            }
        }

        /// <summary>
        /// uiData 0xFFFF selects a read, with the top address bit clear and zero data; any other
        /// value sets the top bit and sends uiData. The return is always null; any reply comes in
        /// through ReadRxData.
        /// </summary>
        public static UInt16[] TxMsg_GetStatusWord(byte bReceiverAddress, UInt16 uiData)
        {
            byte[] baTemp = new byte[saCmds[(byte)eCmdID.CMDID_GET_STATUS_WORD].bLengthInWords * 2];
            byte[] baSentMessage = new byte[0];

            if (uiData != 0xFFFF)
            {
                baTemp[0] = (byte)((bReceiverAddress & 0x7F) | 0x80);
                baTemp[1] = 0x00;
                baTemp[2] = (byte)(uiData >> 8);
                baTemp[3] = (byte)(uiData & 0xFF);
            }
            else
            {
                baTemp[0] = (byte)(bReceiverAddress & 0x7F);
                baTemp[1] = 0x00;
                baTemp[2] = 0x00;
                baTemp[3] = 0x00;
            }

            baSentMessage = CreateCompleteTxMessage(saCmds[(byte)eCmdID.CMDID_GET_STATUS_WORD], baTemp);
            SendMessage(baSentMessage, WAIT_REPLY);
            return null;
        }
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // Six header bytes plus the packet, plus one zero pad byte when the packet length is
            // odd so the word count stays exact: 5 data bytes give 12 bytes, 6 words. A null
            // packet throws at its Length.
            byte[] baTemp = new byte[saCmds[(byte)eCmdID.CMDID_BLD_WRITE].bLengthInWords * 2 + baPacketData.Length + baPacketData.Length % 2];
            baTemp[baTemp.Length - 1] = 0;
            byte[] baSentMessage = new byte[0];

            // Header words: address with the top bit set, boot control word, packet number; packet
            // data starts at byte 6.
            baTemp[0] = (byte)((bReceiverAddress & 0x7F) | 0x80);
            baTemp[1] = 0x00;
            baTemp[2] = (byte)(uiBootControl >> 8);
            baTemp[3] = (byte)(uiBootControl & 0xFF);
            baTemp[4] = (byte)(uiPacketNumber >> 8);
            baTemp[5] = (byte)(uiPacketNumber & 0xFF);

            for (int x = 0; x < baPacketData.Length; x++)
            {
                baTemp[x + 6] = baPacketData[x];
            }

            baSentMessage = CreateCompleteTxMessage(saCmds[(byte)eCmdID.CMDID_BLD_WRITE], baTemp);
            SendMessage(baSentMessage, bWaitReply);

            return true;
        }

        /// <summary>
        /// Unlike the other builders the address is not masked, so bReceiverAddress and uiRW are
        /// OR-ed exactly as given. Bytes 4 and 5 are zero filler of the 3-word payload, and the
        /// return is always null.
        /// </summary>
        public static UInt16[] TxMsg_GetChnannelVal(byte bReceiverAddress, byte bChannelID, UInt16 uiData, byte uiRW)
        {
            byte[] baTemp = new byte[saCmds[(byte)eCmdID.CMDID_GET_CHANNEL_VAL].bLengthInWords * 2];
            byte[] baSentMessage = new byte[0];
            baTemp[0] = (byte)(bReceiverAddress | uiRW);
            baTemp[1] = (byte)bChannelID;
            baTemp[2] = (byte)(uiData >> 8);
            baTemp[3] = (byte)(uiData & 0xFF);
            baTemp[4] = 0;
            baTemp[5] = 0;

            baSentMessage = CreateCompleteTxMessage(saCmds[(byte)eCmdID.CMDID_GET_CHANNEL_VAL], baTemp);
            SendMessage(baSentMessage, WAIT_REPLY);

            return null;
        }
        /// <summary>
        /// Non-empty baEepromData makes a write, with the top address bit set and the data after
        /// the 4 header bytes; empty makes a read of uiLength at bDataPointer. bCustomerOnly picks
        /// code 0xE6 over 0xE8.
        /// </summary>
        public static UInt16[] TxMsg_GetEepromData(byte bReceiverAddress, byte bDataPointer, UInt16 uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            byte[] baTemp; 
                
            if (bCustomerOnly)
            {
                baTemp = new byte[saCmds[(byte)eCmdID.CMDID_GET_EEPROM_DATA_CUSTOMER].bLengthInWords * 2 + baEepromData.Length];
            }
            else
            {
                baTemp = new byte[saCmds[(byte)eCmdID.CMDID_GET_EEPROM_DATA_INTERNAL].bLengthInWords * 2 + baEepromData.Length];
            }

            byte[] baSentMessage = new byte[0];

            if (baEepromData.Length != 0)
            {
                baTemp[0] = (byte)((bReceiverAddress & 0x7F) | 0x80);
                baTemp[1] = (byte)bDataPointer;
                baTemp[2] = (byte)(uiLength >> 8);
                baTemp[3] = (byte)(uiLength & 0xff);

                for (int x = 0; x < baEepromData.Length; x++)
                {
                    baTemp[4 + x] = baEepromData[x];
                }
            }
            else
            {
                baTemp[0] = (byte)(bReceiverAddress & 0x7F);
                baTemp[1] = (byte)bDataPointer;
                baTemp[2] = (byte)(uiLength >> 8);
                baTemp[3] = (byte)(uiLength & 0xff);
            }

            if (bCustomerOnly)
            {
                baSentMessage = CreateCompleteTxMessage(saCmds[(byte)eCmdID.CMDID_GET_EEPROM_DATA_CUSTOMER], baTemp);
            }
            else
            {
                baSentMessage = CreateCompleteTxMessage(saCmds[(byte)eCmdID.CMDID_GET_EEPROM_DATA_INTERNAL], baTemp);
            }

            SendMessage(baSentMessage, WAIT_REPLY);

            return null;
        }
        /// <summary>
        /// bWrite is OR-ed into the masked address, so the caller supplies the write bit; payload
        /// bytes 4 and 5 stay zero. Returns null.
        /// </summary>
        public static UInt16[] TxMsg_GetCalibrationData(byte bReceiverAddress, byte bCalibPointer, UInt16 uiData, byte bWrite)
        {
            byte[] baTemp = new byte[saCmds[(byte)eCmdID.CMDID_GET_CALIBRATION_DATA].bLengthInWords * 2];
            byte[] baSentMessage = new byte[0];
            baTemp[0] = (byte)((bReceiverAddress & 0x7F) | bWrite);
            baTemp[1] = (byte)bCalibPointer;
            baTemp[2] = (byte)(uiData >> 8);
            baTemp[3] = (byte)(uiData & 0xFF);

            baSentMessage = CreateCompleteTxMessage(saCmds[(byte)eCmdID.CMDID_GET_CALIBRATION_DATA], baTemp);
            SendMessage(baSentMessage, WAIT_REPLY);

            return null;
        }

        /// <summary>
        /// Reply layout: status word in bytes 0 and 1, data from byte 4. With 6 words the result
        /// has 9 bytes and the copy fills 8, leaving the last byte zero; baRxMsgData needs at least
        /// 12 bytes.
        /// </summary>
        public static byte[] RxMsg_SendStatusWord(byte[] baRxMsgData, out UInt16 uiStatus)
        {
            byte[] baEepromData = new byte[saCmds[(byte)eCmdID.CMDID_SEND_STATUS_WORD].bLengthInWords * 2 - 3];
            uiStatus = (UInt16)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            Array.Copy(baRxMsgData, 4, baEepromData, 0, saCmds[(byte)eCmdID.CMDID_SEND_STATUS_WORD].bLengthInWords * 2 - 3 - 1);
            return baEepromData;
        }

        /// <summary>
        /// Status in bytes 0 and 1, channel in byte 3, value big-endian in bytes 4 and 5. Example:
        /// 00 00, any byte, 01, 2E E0 gives status 0, channel 1, value 12000.
        /// </summary>
        public static UInt16 RxMsg_SendChannelValue(byte[] baRxMsgData, out UInt16 uiStatus, out byte bChannel)
        {
            byte[] baTemp = new byte[saCmds[(byte)eCmdID.CMDID_SEND_CHANNEL_VAL].bLengthInWords * 2 - 3];
            UInt16 uiData;
            uiStatus = (UInt16)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bChannel = baRxMsgData[3];
            uiData = (UInt16)((baRxMsgData[4] << 8) + baRxMsgData[5]);
            return uiData;
        }

        /// <summary>
        /// Data length is the reply length minus the 6 header bytes, e.g. 10 bytes give 4 bytes of
        /// data; below 6 bytes the negative size makes array creation throw OverflowException.
        /// </summary>
        public static byte[] RxMsg_SendEepromData(byte[] baRxMsgData, out UInt16 uiStatus, out byte bEepromAddress)
        {
            byte[] baEepromData = new byte[baRxMsgData.Length - 3 - 1 - 2];
            uiStatus = (UInt16)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bEepromAddress = baRxMsgData[3];
            Array.Copy(baRxMsgData, 6, baEepromData, 0, baEepromData.Length);

            return baEepromData;
        }

        /// <summary>
        /// Same layout as channel replies: pointer in byte 3, value big-endian in bytes 4 and 5.
        /// </summary>
        public static UInt16 RxMsg_SendCalibrationData(byte[] baRxMsgData, out UInt16 uiStatus, out byte bCalibrPointer)
        {
            byte[] baTemp = new byte[saCmds[(byte)eCmdID.CMDID_SEND_CALIBRATION_DATA].bLengthInWords * 2 - 3];
            UInt16 uiData;
            uiStatus = (UInt16)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bCalibrPointer = baRxMsgData[3];
            uiData = (UInt16)((baRxMsgData[4] << 8) + baRxMsgData[5]);
            return uiData;
        }

        /// <summary>
        /// Enqueue on the first port. The bytes are copied, so the caller may reuse its array. The
        /// head wraps from 39 to 0. A full queue refuses the message.
        /// </summary>
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // With tail 0 the head stops at 39, since moving to 40 would wrap onto the tail and
            // look empty; so 39 messages fit.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                return false;
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];

            for (int x = 0; x < baTxMessageData.Length; x++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[x] = baTxMessageData[x];
            }

            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;

            // The slot's bytes and flag are written before the head moves, because the writer only
            // reads slots between tail and head.
            bTxMessageBufHead++;
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
            {
                bTxMessageBufHead = 0;
            }

            return true;
        }

        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            // Same ring logic as SendMessage on the second port's buffer; bWaitReply is stored but
            // SendTxData does not read it for this port.
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
                return false;
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];

            for (int x = 0; x < baTxMessageData.Length; x++)
            {
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[x] = baTxMessageData[x];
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
        /// Drops every pending first-port message by moving the tail to the head; the second-port
        /// ring is untouched. A message already being written still goes out, and the check under
        /// the same lock in SendTxData keeps that send from moving the tail again.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }
        private static readonly object oTxTailLock = new object();

        /// <summary>
        /// Frame layout: command code, payload length in words by integer halving (6 bytes give 3),
        /// payload, then a 2-byte CRC, so a 4-byte payload makes an 8-byte frame.
        /// </summary>
        public static byte[] CreateCompleteTxMessage(sCommand sCmd, byte[] bTxdata)
        {
            byte[] baMessage = new byte[bTxdata.Length + 2 + 2];
            UInt16 uiCalculatedCrc16 = 0;
            baMessage[0] =sCmd.bCmd_code;
            baMessage[1] = (byte)(bTxdata.Length / 2);

            for (int x = 0; x < bTxdata.Length; x++)
            {
                baMessage[2 + x] = bTxdata[x];
            }

            // In little-endian mode each byte pair of header and payload is swapped before the
            // CRC, the code and length pair included, so 81 02 00 05 becomes 02 81 05 00; with an
            // odd payload the last byte stays in place.
            if (Protocol_TCP3500_1048S368G.bLittleEndian)
            {
                for (int x = 0; x < (bTxdata.Length + 2)/2; x++)
                {
                    byte bTemp = baMessage[x*2];
                    baMessage[2 * x] = baMessage[2 * x + 1];
                    baMessage[2 * x + 1] = bTemp;
                }
            }

            // The CRC covers header and payload as they will be sent, after any swap. The count is
            // cast to byte, so it spans the whole message only for payloads up to 253 bytes.
            uiCalculatedCrc16 = Protocol_TCP3500_1048S368G.CRC16(baMessage, (byte)(bTxdata.Length + 2));

            // CRC byte order follows the same mode: low byte first when little-endian, high byte
            // first otherwise.
            if (Protocol_TCP3500_1048S368G.bLittleEndian)
            {
                baMessage[baMessage.Length - 2] = (byte)(uiCalculatedCrc16 & 0xFF);
                baMessage[baMessage.Length - 1] = (byte)(uiCalculatedCrc16 >> 8);
            }
            else
            {
                baMessage[baMessage.Length - 1] = (byte)(uiCalculatedCrc16 & 0xFF);
                baMessage[baMessage.Length - 2] = (byte)(uiCalculatedCrc16 >> 8);
            }
                
            return baMessage;
        }

        public static UInt16 CalcCRC(byte[] data, byte data_len)
        {
            return 0;
        }

        public static void AddMessageTxBuff()
        {

        }

        public static void SendTxData()
        {
            // Leaves once the flag clears or another thread has replaced writeThread.
            while ((bWriteThreadEnable == true) && (Thread.CurrentThread == writeThread))
            {
                // Timeout while a reply is still awaited: give up on it so sending can resume.
                if (bMsgReplyTimeOuted && bRxEnable)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }

                // Sends only when no reply is awaited and the timer is off, at most one message
                // per port per pass followed by an 8 ms wait; while blocked it polls every 2 ms.
                if (!bRxEnable && !tmrMsgReplyTimeOut.IsEnabled)
                {
                    // Tail copied so the advance below can tell whether ResetTxBuffer moved it
                    // during the write.
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        // Timer and flag are set before the write, so a quick reply, which clears
                        // both in ReadRxData, cannot be overwritten by them afterwards and leave
                        // the queue waiting for the timeout. 20 ms gives about 30 ms.
                        if (saTxMessageBuf[bSentTail].bWaitReply)
                        {
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 20);
                            bRxEnable = true;
                        }

                        // After writing, the frame is logged through DevList[0] as outgoing, using
                        // frame byte 2 masked to 7 bits as the address, which is the first payload
                        // byte when no swap was done.
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                        ((Utility)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2]&0x7F), saTxMessageBuf[bSentTail].baTxMessage);

                        lock (oTxTailLock)
                        {
                            // Advances only if the tail is still where this send found it.
                            if (bTxMessageBufTail == bSentTail)
                            {
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                            }
                        }
                    }

                    // Second port: no reply wait, no lock, one message per pass.
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);
                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                        {
                            bTxMessageBufTail2ndCOM = 0;
                        }
                    }

                    Thread.Sleep(8);       // must wait a little bit before sending subsequent messages
                }

                Thread.Sleep(2);
            }
        }
        public static void ReadRxData()
        {
            byte bByteRx = 0;
            byte bByteRx2 = 0;

            Protocol_TCP3500_1048S368G.RxMessage rxMessageBuf;

            // Leaves once the flag clears or another thread has replaced readThread.
            while ((bReadThreadEnable == true) && (Thread.CurrentThread == readThread))
            {
                bool buf_word_available;
                // Each FIFO word yields two bytes; bByteRx2 goes to the parser first, and bByteRx
                // only when bByteRx2 did not complete a frame.
                while ((buf_word_available = COMport.GetFifoWord(out bByteRx, out bByteRx2)) == true)  // Read All Bytes
                {
                    if (Protocol_TCP3500_1048S368G.RxedMessageFrame(bByteRx2, out rxMessageBuf))   // evaluate the second byte first
                    {
                        // Any complete frame ends the reply wait, whatever its code; the
                        // millisecond argument is ignored when disabling.
                        bRxEnable = false;
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);

                        // Stored and then dispatched at once, so the tail catches up with the head
                        // before the next frame.
                        RxMessageBuf[bRxMessageBufHead] = rxMessageBuf;

                        bRxMessageBufHead++;

                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE) bRxMessageBufHead = 0;
                        SortRxedMessagesByAddress();

                        // Leaves the inner loop after one frame; remaining FIFO words are read
                        // after the 1 ms sleep.
                        break;
                    }
                    else if (Protocol_TCP3500_1048S368G.RxedMessageFrame(bByteRx, out rxMessageBuf))
                    {
                        bRxEnable = false;
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 20);
                        
                        RxMessageBuf[bRxMessageBufHead] = rxMessageBuf;

                        bRxMessageBufHead++;

                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE) bRxMessageBufHead = 0;
                        SortRxedMessagesByAddress();

                        break;
                    }
                }

                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Handles the entry at the tail: maps its reply code to the event ID given to devices
        /// (channel value 1, status word 2, bootloader 4, either EEPROM area 5, calibration 6),
        /// then consumes the entry. Any other code leaves ID 0 and null data, and the frame is
        /// still passed on.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte bCmdID = 0;
            byte[] baMessageData = null;
            byte bReceiverAddress = 0;
            
            if (bRxMessageBufHead != bRxMessageBufTail)
            {

                switch (RxMessageBuf[bRxMessageBufTail].bCmd_code)
                {
                    case CMD_CODE_SEND_CHANNEL_VAL:
                        baMessageData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bCmdID = 1;
                        break;
                    case CMD_CODE_SEND_STATUS_WORD:
                        baMessageData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bCmdID = 2;
                        break;
                    case CMD_CODE_BLD_REPLY:
                        baMessageData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bCmdID = 4;
                        bReceiverAddress = RxMessageBuf[bRxMessageBufTail].bReceiverAddress;

                        break;
                    case CMD_CODE_SEND_EEPROM_DATA_INTERNAL:
                        baMessageData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bCmdID = 5;
                        break;
                    case CMD_CODE_SEND_EEPROM_DATA_CUSTOMER:
                        baMessageData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bCmdID = 5;
                        break;

                    case CMD_CODE_SEND_CALIBRATION_DATA:
                        baMessageData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bCmdID = 6;
                        break;
                }
                    
                // Index 0 is the Utility log, so devices start at 1 and every later entry must
                // cast to Device_TCP3500_1048S368G. Devices in broadcast or search mode receive
                // every frame; the others only frames whose address equals bDevAddr.
                for (int x = 1; x < DeviceManager.DevList.Count; x++)
                {
                    if (((Device_TCP3500_1048S368G)DeviceManager.DevList[x]).bBroadCastEnabled || ((Device_TCP3500_1048S368G)DeviceManager.DevList[x]).bSearchEnabled)
                    {
                        DeviceManager.DevList[x].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bReceiverAddress, bCmdID, baMessageData);
                    }
                    else
                    {
                        if (RxMessageBuf[bRxMessageBufTail].bReceiverAddress == DeviceManager.DevList[x].bDevAddr)
                        {
                            DeviceManager.DevList[x].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bReceiverAddress, bCmdID, baMessageData);
                        }
                    }
                }

                ((Utility)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bReceiverAddress, baMessageData);

                // Consumes the entry, wrapping from 39 to 0.
                bRxMessageBufTail++;

                if (bRxMessageBufTail == RX_MSG_BUF_SIZE) bRxMessageBufTail = 0;
            }
        }

        /// <summary>
        /// True when the timer is off, no reply is awaited and the first-port queue is empty; the
        /// second-port queue is not checked.
        /// </summary>
        public static bool NoMoreMessagesExpected()
        {
            if ((!tmrMsgReplyTimeOut.IsEnabled) && (!bRxEnable) && (bTxMessageBufTail == bTxMessageBufHead))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
