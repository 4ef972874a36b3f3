/*
 * Builds command frames for a power supply's serial protocol, queues them, and moves frames
 * between two serial ports and the devices in DeviceManager.DevList. A TxMsg method packs a
 * big-endian payload and frames it with CreateCompleteTxMessage. The frame then goes to a 40-slot
 * ring through SendMessage or SendMessage2ndCOM. A write thread (SendTxData) sends one frame at a
 * time. When a frame expects a reply, it arms a 10 ms DispatcherTimer timeout and sends nothing
 * more until a reply or the timeout clears the wait. A read thread (ReadRxData) assembles frames,
 * queues them and dispatches each at once to devices with event flags. EnableSerialCom starts both
 * threads; threads and the timer share the static flags, and only the transmit tail is changed
 * under a lock.
 */
#region Using
using System;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
#endregion

namespace JalraRen.TCP3500_1048S101G
{
    /// <summary>
    /// module for initializing the high-speed serial port communications platform.
    /// Receiving and transmitting data through serial port
    /// </summary>
    public static class SerialCom_TCP3500_1048S101G
    {
        #region Common access members

        /// <summary>
        /// Thread running ReadRxData; its loop keeps going only while it is the thread stored here,
        /// so replacing this field makes an older read loop exit on its next check.
        /// </summary>
        public static Thread readThread;
        /// <summary>
        /// Thread running SendTxData; like readThread, a loop whose thread no longer matches this
        /// field stops.
        /// </summary>
        public static Thread writeThread;
        public static byte[] baDeviceAddressList;

        /// <summary>
        /// Loop condition for ReadRxData; clearing it lets the read loop finish its current pass
        /// and exit.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static bool bReadThreadEnable
        {
            get{return _bReadThreadEnable;}
            set{_bReadThreadEnable = value;}
        }
        /// <summary>
        /// Loop condition for SendTxData; clearing it stops the write loop after its current pass.
        /// </summary>
        public static bool _bWriteThreadEnable = false;
        public static bool bWriteThreadEnable
        {
            get { return _bWriteThreadEnable;}
            set { _bWriteThreadEnable = value; }
        }

        /// <summary>
        /// Receive ring: ReadRxData stores a parsed frame at the head and SortRxedMessagesByAddress
        /// consumes it from the tail right away. Head equal to tail means nothing is pending.
        /// </summary>
        public static Protocol_TCP3500_1048S101G.RxMessage[] RxMessageBuf = new Protocol_TCP3500_1048S101G.RxMessage[RX_MSG_BUF_SIZE];
        /// <summary>
        /// Primary transmit ring: SendMessage fills slots at the head and SendTxData sends from the
        /// tail. One slot always stays free so a full ring differs from an empty one, which leaves
        /// room for at most 39 queued frames.
        /// </summary>
        public static Protocol_TCP3500_1048S101G.TxMessage[] saTxMessageBuf = new Protocol_TCP3500_1048S101G.TxMessage[TX_MSG_BUF_SIZE];
        /// <summary>
        /// Ring indices are bytes in the range 0..39 and wrap to 0 when they reach the buffer size;
        /// the constant 40 fits a byte.
        /// </summary>
        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;

        /* COM2 messages are not queue, but add and send imediatelly! (OLD)*/
        public static Protocol_TCP3500_1048S101G.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TCP3500_1048S101G.TxMessage[TX_MSG_BUF_SIZE];
        /// <summary>
        /// Indices of the second-port ring; they follow the same head/tail rules as the primary
        /// ring, with head written by SendMessage2ndCOM and tail by SendTxData.
        /// </summary>
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;


        /// <summary>
        /// Tracks whether the threads were started, so EnableSerialCom ignores an enable while
        /// enabled and a disable while disabled.
        /// </summary>
        public static bool _bSerialComEnabled = false;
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

        /// <summary>
        /// Capacity of the receive ring; the byte-typed indices depend on it staying below 256.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;
        public static bool _bLockThread = true;
        /// <summary>
        /// Passed as bWaitReply: a queued frame marked true makes the write thread wait for a reply
        /// before it sends the next frame.
        /// </summary>
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        /// <summary>
        /// True while a reply is awaited. SendTxData sets it when it sends a WAIT_REPLY frame.
        /// ReadRxData clears it when any frame arrives, and SendTxData clears it after a timeout.
        /// While it is true, nothing is sent on either port.
        /// </summary>
        public static bool bRxEnable = false;

        /// <summary>
        /// Reply timeout timer with a 10 ms tick, bound to the application's dispatcher, so its
        /// ticks run on that dispatcher's thread and the timeout only advances while that
        /// dispatcher is processing. Creating this field needs System.Windows.Application.Current
        /// to exist.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 10), DispatcherPriority.Normal, tmrMsgReplyTimeOut_Tick, System.Windows.Application.Current.Dispatcher);
        /// <summary>
        /// Values for the enable argument of MsgReplyTimeout.
        /// </summary>
        const bool TMR_TIMEOUT_EN = true;
        const bool TMR_TIMEOUT_DIS = false;
        public static DispatcherTimer tmrSerial = new DispatcherTimer();
        /// <summary>
        /// Set by the timer tick when the reply limit is passed; SendTxData consumes it to release
        /// the reply wait.
        /// </summary>
        private static Boolean bMsgReplyTimeOuted = false;
        /// <summary>
        /// Ticks counted since the timeout was armed; reset on each arm and on expiry.
        /// </summary>
        private static UInt16 uiMsgReplyTimeOutTickCnt = 0;
        /// <summary>
        /// Limit in ticks, not milliseconds; MsgReplyTimeout converts the requested milliseconds
        /// into this value.
        /// </summary>
        private static UInt16 uiMsgReplyTimeOut = 0;

        #endregion
        #region Variables
        private static winMainWindow _winMain;
        #endregion

        #region Public
        public static winMainWindow winMain
        {
            get { return _winMain; }
            set { _winMain = value; }
        }
        #endregion

        #region CommandCodes
        /// <summary>
        /// Indexes into saCmds; the order must match the array rows, and CMDID_TOTAL_CMD_COUNT
        /// sizes the array.
        /// </summary>
        public enum eCmdID
        {
            CMDID_SET_VOUT,                     //  setting output voltage
            CMDID_GET_VOUT,                     //  Getting output voltage
            CMDID_GET_CHANNEL_VAL,              //  Getting channel data
            CMDID_SEND_CHANNEL_VAL,             //  Control word to requested channel
            CMDID_BLD_WRITE,                    //  write block of bytes to the PM bootloader
            CMDID_BLD_REPLY_STATUS,             //  replies of CMDID_BLD_WRITE
            CMDID_BLD_REPLY_PACKET,             //  replies of CMDID_BLD_WRITE
            CMDID_GET_STATUS_WORD,              //  Getting status data
            CMDID_SEND_STATUS_WORD,             //  send status data
            CMDID_GET_CALIBRATION_DATA,         //  Get calibration data
            CMDID_SEND_CALIBRATION_DATA,        //  Send calibration data
            CMDID_GET_EEPROM_DATA_CUSTOMER,     //  get EEPROM data (customer portion only)
            CMDID_SEND_EEPROM_DATA_CUSTOMER,    //  reply with EEPROM data (customer portion only)
            CMDID_GET_EEPROM_DATA_INTERNAL,     //  get EEPROM data (internal + customer)
            CMDID_SEND_EEPROM_DATA_INTERNAL,    //  reply with EEPROM data (internal + customer)
            CMDID_TOTAL_CMD_COUNT
        };
        /// <summary>
        /// One row of the command table. bCmd_code becomes the first frame byte, and bLengthInWords
        /// times two sets the payload size the TxMsg and RxMsg methods allocate. Every row in
        /// saCmds sets bBitRW and bChannel to 0xFF.
        /// </summary>
        public struct sCommand
        {
            public byte bCmd_id;
            public byte bCmd_code;
            public byte bLengthInWords;
            public byte bBitRW;
            public UInt16 bChannel;
            public sCommand (byte _bCmd_id, byte _bCmd_code, byte _bLengthInWords, byte _bBitRW, UInt16 _bChannel)
            {
                bCmd_code = _bCmd_code;
                bLengthInWords = _bLengthInWords;
                bBitRW = _bBitRW;
                bChannel = _bChannel;
                bCmd_id = _bCmd_id;
            }
        }
        /// <summary>
        /// Row i belongs to eCmdID value i. Both bootloader reply rows share code 0xF1 and differ
        /// only in length, so the code alone does not tell them apart.
        /// </summary>
        public static   sCommand[] saCmds = new sCommand[(int)eCmdID.CMDID_TOTAL_CMD_COUNT]{
                                            new sCommand((byte)eCmdID.CMDID_SET_VOUT,                   0x81, 2, 0xFF, 0xFF),
                                            new sCommand((byte)eCmdID.CMDID_GET_VOUT,                   0x82, 2, 0xFF, 0xFF),
                                            new sCommand((byte)eCmdID.CMDID_GET_CHANNEL_VAL,            0x83, 3, 0xFF, 0xFF), // rw bit ! 1000 0000 == reply
                                            new sCommand((byte)eCmdID.CMDID_SEND_CHANNEL_VAL,           0x84, 3, 0xFF, 0xFF), 
                                            new sCommand((byte)eCmdID.CMDID_BLD_WRITE,                  0xF0, 3, 0xFF, 0xFF),
                                            new sCommand((byte)eCmdID.CMDID_BLD_REPLY_STATUS,           0xF1, 4, 0xFF, 0xFF),
                                            new sCommand((byte)eCmdID.CMDID_BLD_REPLY_PACKET,           0xF1, 3, 0xFF, 0xFF),
                                            new sCommand((byte)eCmdID.CMDID_GET_STATUS_WORD,            0xE0, 2, 0xFF, 0xFF),
                                            new sCommand((byte)eCmdID.CMDID_SEND_STATUS_WORD,           0xE1, 6, 0xFF, 0xFF),
                                            new sCommand((byte)eCmdID.CMDID_GET_CALIBRATION_DATA,       0xE4, 3, 0xFF, 0xFF), // rw bit! 1000 0000 == PUT, else Get
                                            new sCommand((byte)eCmdID.CMDID_SEND_CALIBRATION_DATA,      0xE5, 3, 0xFF, 0xFF), 
                                            new sCommand((byte)eCmdID.CMDID_GET_EEPROM_DATA_CUSTOMER,   0xE6, 2, 0xFF, 0xFF), 
                                            new sCommand((byte)eCmdID.CMDID_SEND_EEPROM_DATA_CUSTOMER,  0xE7, 6, 0xFF, 0xFF), 
                                            new sCommand((byte)eCmdID.CMDID_GET_EEPROM_DATA_INTERNAL,   0xE8, 2, 0xFF, 0xFF), 
                                            new sCommand((byte)eCmdID.CMDID_SEND_EEPROM_DATA_INTERNAL,  0xE9, 6, 0xFF, 0xFF)

};
        /// <summary>
        /// Bit positions inside the 16-bit status word, bit 0 first.
        /// </summary>
        public enum ePSStatusWord
        {
            PSSTS_ERROR = 0,        //  0 = Error / Failure
            PSSTS_WARNING,          //  1 = Comm input / Temp / Over Voltage
            PSSTS_ENABLE,           //  2 = Output enabled
            PSSTS_INHIBIT_HW,       //  3 = Inhibit from HW dis b input
            PSSTS_PRESENT,            //  4 = AC line is present
            PSSTS_INHIBIT_SW,        //  5 = Software inhibit
            PSSTS_STANDBY,          //  6 = Clocks and control circuits are ON
            PSSTS_2PHASE,           //  7 = Phase flag
            PSSTS_NA8,              //  8 = Not Assigned
            PSSTS_NA9,              //  9 = Not Assigned
            PSSTS_NA10,             //  10 = Not Assigned
            PSSTS_NA11,             //  11 = Not Assigned
            PSSTS_NA12,             //  12 = Not Assigned
            PSSTS_NA13,             //  13 = Not Assigned
            PSSTS_NA14,             //  14 = Not Assigned
            PSSTS_STATUSID,         //  15 = Not Assigned
        };
        /// <summary>
        /// Bit positions inside the 16-bit control word, bit 0 first.
        /// </summary>
        public enum ePSControlWord
        {
            PSCTRL_STANDBY = 0,     //  0 = Turns on clocks and control circuits
            PSCTRL_INHIBIT,         //  1 = Disable Outputs in absence of HW inhibit input
            PSCTRL_2PHASE_OP,       //  2 = Enable single phase operation at low VAC
            PSCTRL_3PHASE_OP,       //  3 = Enable all three phases
            PSCTRL_OVP_EN,          //  4 = Enable OVP function
            PSCTRL_NA5,             //  5 = Not Assigned
            PSCTRL_NA6,             //  6 = Not Assigned
            PSCTRL_NA7,             //  7 = Not Assigned
            PSCTRL_NA8,             //  8 = Not Assigned
            PSCTRL_NA9,             //  9 = Not Assigned
            PSCTRL_NA10,            //  10 = Not Assigned
            PSCTRL_NA11,            //  11 = Not Assigned
            PSCTRL_NA12,            //  12 = Not Assigned
            PSCTRL_NA13,            //  13 = Not Assigned
            PSCTRL_NA14,            //  14 = Not Assigned
            PSCTRL_SAVE,            //  15 = Save present data to EEPROM
        };

        /// <summary>
        /// These codes repeat the saCmds table values; SortRxedMessagesByAddress switches on them,
        /// so each must equal the code the device sends back.
        /// </summary>
        public const byte CMD_CODE_SET_VOUT = 0x81;                 //  setting output voltage
        public const byte CMD_CODE_GET_VOUT = 0x82;                 //  Getting output voltage
        public const byte CMD_CODE_GET_CHANNEL_VAL = 0x83;          //  Getting channel data
        public const byte CMD_CODE_SEND_CHANNEL_VAL = 0x84;         //  Control word to requested channel
        public const byte CMD_CODE_BLD_WRITE = 0xF0;                //  gets block of bytes for the PM bootloader
        public const byte CMD_CODE_BLD_REPLY = 0xF1;                //  replies of CMD_CODE BLD_WRITE
        public const byte CMD_CODE_GET_STATUS_WORD = 0xE0;          //  Getting status data
        public const byte CMD_CODE_SEND_STATUS_WORD = 0xE1;         //  send status data
        public const byte CMD_CODE_GET_CALIBRATION_DATA = 0xE4;     //  Get calibration data
        public const byte CMD_CODE_SEND_CALIBRATION_DATA = 0xE5;    //  Send calibration data
        public const byte CMD_CODE_GET_EEPROM_DATA_INTERNAL = 0xE8;     //  get EEPROM data (internal + customer)
        public const byte CMD_CODE_SEND_EEPROM_DATA_INTERNAL = 0xE9;    //  reply with EEPROM data (internal + customer)
        public const byte CMD_CODE_GET_EEPROM_DATA_CUSTOMER = 0xE6;     //  get EEPROM data (customer portion only)
        public const byte CMD_CODE_SEND_EEPROM_DATA_CUSTOMER = 0xE7;    //  reply with EEPROM data (customer portion only)



        /// <summary>
        /// Bits OR'd into the control word by TxMsg_SetOutputVoltage. For example, output enabled,
        /// clear errors and save to EEPROM give 4 | 1 | 16 = 21 (0x0015).
        /// </summary>
        public const byte GLOBAL_CONTROL_SET_STANDBY = 0;       //  setting set to standby
        public const byte GLOBAL_CONTROL_OUT_ENABLED = 4;       //  setting Vout enabled
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS = 1;      //  setting clear errors
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM = 16;      //  setting save Vout in Eeprom

        #endregion

        #region public Enums
        /// <summary>
        /// Calibration pointer values for TxMsg_GetCalibrationData; CALIBID_COUNT is 17, the number
        /// of constants, and CALIBID_WRITE_TO_EEPROM (0xFF) lies outside that range.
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
        };
        /// <summary>
        /// Channel numbers sent as bChannelID; implicit values follow the hex names, e.g.
        /// CHNID_RSVD_0x0C is 12, CHNID_RSVD_0x17 is 23, and the three temperature sensors are 32,
        /// 33 and 34.
        /// </summary>
        public enum eChannelID
        {
            CHNID_RSVD0 = 0,
            CHNID_VOUT,
            CHNID_IOUT,
            CHNID_POUT,
            CHNID_VREF,
            CHNID_VIN_L1,
            CHNID_VIN_L2,
            CHNID_VIN_L3,
            CHNID_FREQ_L1,
            CHNID_FREQ_L2,
            CHNID_FREQ_L3,
            CHNID_VINT,
            CHNID_RSVD_0x0C,
            CHNID_RSVD_0x0D,
            CHNID_RSVD_0x0E,
            CHNID_RSVD_0x0F,
            CHNID_ERROR_INDICATOR1,
            CHNID_ERROR_INDICATOR2,
            CHNID_WARNING_INDICATOR,
            CHNID_PSU_ADDRESS_ASSIGNMENT,
            CHNID_PSU_ADDRESS_RESET,
            CHNID_FW_REV,
            CHNID_PSU_CONTROL,
            CHNID_RSVD_0x17,
            CHNID_RSVD_0x18,
            CHNID_RSVD_0x19,
            CHNID_RSVD_0x1A,
            CHNID_RSVD_0x1B,
            CHNID_RSVD_0x1C,
            CHNID_RSVD_0x1D,
            CHNID_RSVD_0x1E,
            CHNID_RSVD_TEST,
            CHNID_TEMP_SENSOR0_AMBIENT,
            CHNID_TEMP_SENSOR1_PRIMARY,
            CHNID_TEMP_SENSOR2_SECONDARY,
        };
        #endregion

        #region public constant
        /// <summary>
        /// Scale of raw channel values: a raw VOUT of 12000 means 12.000 V, and a raw IOUT of 250
        /// means 2.50 A.
        /// </summary>
        public const ushort CHN_VOUT_UNITS_EXP = 1000;  //  1V = 1000
        public const ushort CHN_VINT_UNITS_EXP = 1000;  //  1V = 1000
        public const ushort CHN_IOUT_UNITS_EXP = 100;   //  1Amp = 100
        #endregion
        #region public methods
        /********************************************
        *   This method Initialize a serial communication platform
        *   Arguments:  byte bEnable = TRUE -> start init
        *                              FALSE-> Restore old state
        *                              NOTHING in wrong case
        *   Returns:    bool
        ******************************************/
        public static bool EnableSerialCom(bool bEnable)
        {
            // If you want to start communications
            if (bEnable == true && bSerialComEnabled == false)
            {
                // Initialize thread
                readThread          = new Thread(ReadRxData);
                // New Thread objects are made on every enable; the old loops stop because their
                // thread no longer matches the field, even if the enable flags are already true
                // again.
                writeThread         = new Thread(SendTxData);
                // The flag is set before Start so the new loop's first condition check passes.
                bReadThreadEnable   = true;

                // A freshly constructed thread reports Unstarted, not Stopped, so Start is reached
                // here.
                if (readThread.ThreadState != ThreadState.Stopped)
                    readThread.Start();
                else
                {
                    ThreadState ts = readThread.ThreadState;
                }
                bWriteThreadEnable  = true;
                if (writeThread.ThreadState != ThreadState.Stopped)
                {
                    writeThread.Start();
                }
                // Priorities are set after Start on the running threads.
                writeThread.Priority = ThreadPriority.Highest;
                writeThread.Priority = ThreadPriority.Highest;
                readThread.Priority = ThreadPriority.Highest;

                // Restart Communications
                bSerialComEnabled = true;

            }
            else if (bEnable == false && bSerialComEnabled == true) // Stop communication
            {
                // Disabling only clears flags and stops the timer; the threads are not joined and
                // exit on their next loop check, a few milliseconds later.
                bSerialComEnabled = false;
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                tmrMsgReplyTimeOut.IsEnabled = false;
                tmrMsgReplyTimeOut.Stop();
            }
            // Returns true on every path, also when the call changes nothing.
            return true;
        }

        /* Fast MS component polling command for 3500-1048S101G
        * pDataOut[0]: 10b Command = 129 (0x81)
        * pDataOut[1]: Data Length in Words
        * pDataOut[2,3,4,5,...]: Data
        */
        public static void TxMsg_SetOutputVoltage(UInt16 uiVoltage, Boolean bOutEnabled, Boolean bClearErrors, Boolean bSendOver2ndCOM, Boolean bSaveToEeprom)
        {
            // Payload is two words: the control word and then the voltage, each high byte first,
            // with no receiver address. For example, 12000 (0x2EE0) with output enabled gives 00
            // 04 2E E0, framed as 81 02 00 04 2E E0 plus CRC before any endian swap.
            byte[] baTxDataBytes = new byte[saCmds[(int)eCmdID.CMDID_SET_VOUT].bLengthInWords * 2];
            UInt16 usTemp;

            byte[] tmp = new byte[0];
            if (bOutEnabled) usTemp = GLOBAL_CONTROL_OUT_ENABLED; else usTemp = GLOBAL_CONTROL_SET_STANDBY;
            if (bClearErrors) usTemp |= GLOBAL_CONTROL_CLEAR_ERRORS;
            if (bSaveToEeprom) usTemp |= GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM;
            baTxDataBytes[0] = (byte)(usTemp >> 8);
            baTxDataBytes[1] = (byte)(usTemp & 0xFF);
            baTxDataBytes[2] = (byte)(uiVoltage >> 8);
            baTxDataBytes[3] = (byte)(uiVoltage & 0xFF);
            tmp = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_SET_VOUT], baTxDataBytes);
            // Both ports queue the frame without a reply wait; the flag only picks the ring.
            if (!bSendOver2ndCOM)
            {
                SendMessage(tmp, false);
            }
            else
            {
                SendMessage2ndCOM(tmp, false);
            }
        }
        /* Fast MS component polling command for 3500-1048S101G
        * pDataOut[0]: 10b Command = 224 (0xE0)
        * pDataOut[1]: Data Length in Words
        * pDataOut[2,3,4,5,...]: Data
        */
        public static UInt16[] TxMsg_GetStatusWord(byte bReceiverAddress, UInt16 uiData)
        {
            // Payload is two words: the address byte, a zero byte and a 16-bit value.
            byte[] baTxDataBytes = new byte[saCmds[(int)eCmdID.CMDID_GET_STATUS_WORD].bLengthInWords * 2];

            byte[] tmp = new byte[0];
            // 0xFFFF selects a read: the address byte keeps its top bit clear and the value is
            // zero. Any other value sets the top bit (0x80) and sends the value; e.g. address 5
            // with 0x0001 gives 85 00 00 01. Addresses are masked to 0..127.
            if (uiData != 0xFFFF)   //NO SETTING command
            {
                baTxDataBytes[0] = (byte)((bReceiverAddress & 0x7F) | 0x80);
                baTxDataBytes[1] = 0x00;
                baTxDataBytes[2] = (byte)(uiData >> 8);
                baTxDataBytes[3] = (byte)(uiData & 0xFF);
            }
            else
            {
                baTxDataBytes[0] = (byte)(bReceiverAddress & 0x7F);
                baTxDataBytes[1] = 0x00;
                baTxDataBytes[2] = 0x00;
                baTxDataBytes[3] = 0x00;
            }
            tmp = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_GET_STATUS_WORD], baTxDataBytes);
            SendMessage(tmp, WAIT_REPLY);

            // The reply arrives through ReadRxData and the device events, not through this return
            // value, so null is returned.
            return null;

        }


        /* Fast MS component polling command for 3500-1048S101G
        * Command = 240 (0xF0)
        * Length in Words
        * Data
        */
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // Three header words (6 bytes) plus the packet, plus one pad byte when the packet
            // length is odd, so the payload stays whole words: 7 data bytes give 6 + 7 + 1 = 14
            // bytes and a length field of 7 words.
            byte[] baTxDataBytes = new byte[saCmds[(int)eCmdID.CMDID_BLD_WRITE].bLengthInWords * 2 + baPacketData.Length + (baPacketData.Length % 2)];
            // The pad byte is the last byte and is zero; with an even packet this byte is then
            // overwritten by the last data byte.
            baTxDataBytes[baTxDataBytes.Length-1] = 0;

            byte[] tmp = new byte[0];
            // The header is the address with the top bit set, a zero byte, the boot control word
            // and the packet number, each high byte first; the packet data starts at offset 6.
            baTxDataBytes[0] = (byte)((bReceiverAddress & 0x7F) | 0x80);
            baTxDataBytes[1] = 0x00;
            baTxDataBytes[2] = (byte)(uiBootControl >> 8);
            baTxDataBytes[3] = (byte)(uiBootControl & 0xFF);
            baTxDataBytes[4] = (byte)(uiPacketNumber >> 8);
            baTxDataBytes[5] = (byte)(uiPacketNumber & 0xFF);

            for (int i = 0; i < baPacketData.Length; i++)
                baTxDataBytes[i + 6] = baPacketData[i];

            tmp = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_BLD_WRITE], baTxDataBytes);
            SendMessage(tmp, bWaitReply);

            return true;
        }
        /* Fast MS component polling command for 3500-1048S101G
        * Command = 131 (0x83)
        * Length in Words
        * Data
        */
        public static UInt16[] TxMsg_GetChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData, byte uiRW)
        {
            // Payload is three words. The first byte ORs the address with uiRW unmasked, so the
            // caller supplies the top bit, and an address of 0x80 or more would set it too.
            // Example: read of channel 1 at address 3 gives 03 01 hi lo 00 00.
            byte[] baTxDataBytes = new byte[saCmds[(int)eCmdID.CMDID_GET_CHANNEL_VAL].bLengthInWords * 2];

            byte[] tmp = new byte[0];
            baTxDataBytes[0] = (byte)(bReceiverAddress | uiRW);
            baTxDataBytes[1] = bChannelID;
            baTxDataBytes[2] = (byte)(uiData >> 8);
            baTxDataBytes[3] = (byte)(uiData & 0xFF);
            baTxDataBytes[4] = 0x00;
            baTxDataBytes[5] = 0x00;
            tmp = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_GET_CHANNEL_VAL], baTxDataBytes);
            SendMessage(tmp, WAIT_REPLY);

            return null;
        }


        /* Fast MS component polling command for 3500-1048S101G
        * Command = 230 (0xE6) customer only, 232 (0xE8) internal
        * Length in Words
        * Data
        */
        public static UInt16[] TxMsg_GetEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            // Both EEPROM commands have a two-word header; any data bytes to write follow it, so
            // the payload is 4 plus the data length.
            byte[] baTxDataBytes;
            if (bCustomerOnly)
            {
                baTxDataBytes = new byte[saCmds[(int)eCmdID.CMDID_GET_EEPROM_DATA_CUSTOMER].bLengthInWords * 2 + baEepromData.Length];
            }
            else
            {
                baTxDataBytes = new byte[saCmds[(int)eCmdID.CMDID_GET_EEPROM_DATA_INTERNAL].bLengthInWords * 2 + baEepromData.Length];
            }

            byte[] tmp = new byte[0];            

            // Non-empty data makes a write with the address top bit set and the data copied from
            // offset 4. Empty data makes a read request, e.g. 16 bytes from pointer 0x20 at
            // address 2 gives 02 20 00 10.
            if (baEepromData.Length > 0)
            {
                baTxDataBytes[0] = (byte)((bReceiverAddress & 0x7F) | 0x80);
                baTxDataBytes[1] = (byte)(bDataPointer);
                baTxDataBytes[2] = (byte)(uiLength >> 8);
                baTxDataBytes[3] = (byte)(uiLength & 0xFF);
                for (int i = 0; i < baEepromData.Length; i++)
                    baTxDataBytes[4 + i] = baEepromData[i];
            }
            else
            {
                baTxDataBytes[0] = (byte)(bReceiverAddress & 0x7F);
                baTxDataBytes[1] = (byte)(bDataPointer);
                baTxDataBytes[2] = (byte)(uiLength >> 8);
                baTxDataBytes[3] = (byte)(uiLength & 0xFF);
            }
            // Customer and internal requests differ only in the command code, 0xE6 or 0xE8.
            if (bCustomerOnly)
            {
                tmp = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_GET_EEPROM_DATA_CUSTOMER], baTxDataBytes);
            }
            else
            {
                tmp = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_GET_EEPROM_DATA_INTERNAL], baTxDataBytes);
            }
            SendMessage(tmp, WAIT_REPLY);

            return null;
        }
        /* Fast MS component polling command for 3500-1048S101G
        * Command = 228 (0xE4)
        * Length in Words
        * Data
        */
        public static UInt16[] TxMsg_GetCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData, byte bWrite)
        {
            // Payload is three words; the last two bytes stay zero. bWrite is OR'd into the masked
            // address, so 0x80 requests a put and 0 a get, and bCalibPointer takes an
            // eCalibConstID value.
            byte[] baTxDataBytes = new byte[saCmds[(int)eCmdID.CMDID_GET_CALIBRATION_DATA].bLengthInWords * 2];

            byte[] tmp = new byte[0];
            baTxDataBytes[0] = (byte)((bReceiverAddress & 0x7F) | bWrite);
            baTxDataBytes[1] = (byte)bCalibPointer;
            baTxDataBytes[2] = (byte)(uiData >> 8);
            baTxDataBytes[3] = (byte)(uiData & 0xFF);
            tmp = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_GET_CALIBRATION_DATA], baTxDataBytes);
            SendMessage(tmp, WAIT_REPLY);

            return null;
        }
        /*  Reception part is directly copied here, not byte by byte,
        *   There is a need from inner part of the ReadRxData method,
        *   Because here is the right place for fast and effective decomposition of the received data
        *   which should be processed.
        *   Continuation of parsing will be on a DeviceManager level.
        *   At the DeviceManager first of all we only set EventFlags which are to be processed later on!
        *   This Method is Asynchronous receive method but looks like synchronous
        *  
        */

        // Component Polling
        public static byte[] RxMsg_SendStatusWord(byte[] baRxMsgData, out ushort uiStatus)
        {
            // The result has 9 bytes (6 words * 2 - 3), but only 8 are filled, from offsets 4..11
            // of the received data, so its last byte stays zero; the input must hold at least 12
            // bytes.
            byte[] baStatusBytes = new byte[saCmds[(int)eCmdID.CMDID_SEND_STATUS_WORD].bLengthInWords * 2 - 3];

            // The status word is read high byte first from bytes 0 and 1; the other RxMsg methods
            // read it the same way.
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            Array.Copy(baRxMsgData, 4, baStatusBytes, 0, saCmds[(int)eCmdID.CMDID_SEND_STATUS_WORD].bLengthInWords * 2 - 4);   //RSVD field is omitted 
                                                                  
            return baStatusBytes; 
        }

        // Component Polling
        public static UInt16 RxMsg_SendChannelValue(byte[] baRxMsgData, out ushort uiStatus, out byte bChannel)
        {
            byte[] baChannelBytes = new byte[saCmds[(int)eCmdID.CMDID_SEND_CHANNEL_VAL].bLengthInWords * 2 - 3];

            // Reads the channel from byte 3 and the value from bytes 4..5, high byte first, so at
            // least 6 bytes are needed. Example: ?? ?? ?? 01 2E E0 yields channel 1 and 12000,
            // i.e. 12.000 V with CHN_VOUT_UNITS_EXP.
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bChannel = (byte)(baRxMsgData[3]);
            return (UInt16) ((baRxMsgData[4] << 8) + baRxMsgData[5]);    

        }

        public static byte[] RxMsg_SendEepromData(byte[] baRxMsgData, out ushort uiStatus, out byte bEepromAddress)
        {
            // Everything after the first six bytes is returned, e.g. a 22-byte message yields 16
            // data bytes. Fewer than six bytes makes the array size negative and the allocation
            // throws.
            byte[] baChannelBytes = new byte[baRxMsgData.Length - 3 - 1-2]; //Status(2+1) Address(1) + ValuesCount*2
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bEepromAddress = (byte)(baRxMsgData[3]);
            Array.Copy(baRxMsgData, 6, baChannelBytes, 0, baChannelBytes.Length);
            
            return baChannelBytes;

        }

        /// <summary>
        /// Same layout as a channel value: the calibration pointer is at byte 3 and the 16-bit
        /// value is at bytes 4..5, high byte first.
        /// </summary>
        public static UInt16 RxMsg_SendCalibrationData(byte[] baRxMsgData, out ushort uiStatus, out byte bCalibrPointer)
        {
            byte[] baChannelBytes = new byte[saCmds[(int)eCmdID.CMDID_SEND_CHANNEL_VAL].bLengthInWords * 2 - 3];

            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bCalibrPointer = (byte)(baRxMsgData[3]);

            return (UInt16)((baRxMsgData[4] << 8) + baRxMsgData[5]);    
        }

        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            {
                // The frame is copied, so the caller may reuse its array. Head equal to tail means
                // the queue is empty; a full queue refuses the frame.
                if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                    return false;
                // The slot struct is changed in place through the array element. The head advances
                // only after the frame and its flag are stored, because SendTxData treats every
                // slot before the head as ready. Full example: head 39 and tail 0 give (39 + 1) %
                // 40 = 0, which equals the tail, so the frame is refused.
                saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];

                for (int i = 0; i < baTxMessageData.Length; i++)
                    saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
                saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;
                bTxMessageBufHead++;
                if (bTxMessageBufHead == TX_MSG_BUF_SIZE)
                {
                    bTxMessageBufHead = 0;
                }
            }
            return true;
        }
        /// <summary>
        /// Same ring logic as SendMessage for the second port; the stored bWaitReply is never read
        /// by SendTxData for this ring.
        /// </summary>
        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            {
                if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
                    return false;
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];

                for (int i = 0; i < baTxMessageData.Length; i++)
                    saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;
                bTxMessageBufHead2ndCOM++;
                if (bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE)
                {
                    bTxMessageBufHead2ndCOM = 0;
                }
            }
            return true;
        }

        /// <summary>
        /// Drops every queued primary frame by moving the tail to the head; a frame already being
        /// written still goes out.
        /// </summary>
        public static void ResetTxBuffer()
        {
            // Taken under the same lock SendTxData uses when it advances the tail, so a send that
            // finishes meanwhile cannot move the tail past this reset.
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        private static readonly object oTxTailLock = new object();

        #endregion

        /*  Transmission part is a plain old wrapper for formatting communication with TCP3500-1048S101G
         *  It has it's own TX Command IDs       
        */
        public static byte[] CreateCompleteTxMessage(sCommand sCmd, byte[] bTxdata)
        {
            // The frame is the command code, the payload length in words, the payload and two CRC
            // bytes; a 4-byte payload gives an 8-byte frame. The length byte is the payload length
            // divided by two with truncation, not the table value.
            byte[] baTxMessage = new byte[bTxdata.Length + 2 + 2];
            UInt16 uiCRC = 0;
            baTxMessage[0] = sCmd.bCmd_code;
            baTxMessage[1] = (byte)(bTxdata.Length / 2);

            for (int i = 0; i < bTxdata.Length; i++)
                baTxMessage[2 + i] = bTxdata[i];


            // In little-endian mode every 16-bit word of header and payload is byte-swapped in
            // place, the code/length pair included (81 02 becomes 02 81). With an odd payload
            // length the loop stops one byte short, so the final byte stays where it is.
            if (Protocol_TCP3500_1048S101G.bLittleEndian)
                for (int i = 0; i < (bTxdata.Length+2)/2; i+=1)
                {
                    byte top = baTxMessage[i * 2];
                    baTxMessage[i * 2] = baTxMessage[i * 2 + 1];
                    baTxMessage[i * 2 + 1] = top;
                }

            // The CRC covers the header and payload as they will be sent, after any swap; the
            // length argument is cast to byte, so it wraps for payloads over 253 bytes.
            uiCRC = Protocol_TCP3500_1048S101G.CRC16(baTxMessage, (byte)(bTxdata.Length + 2));

            // The CRC goes low byte first in little-endian mode, high byte first otherwise.
            if (Protocol_TCP3500_1048S101G.bLittleEndian)
            {
                baTxMessage[baTxMessage.Length - 2] = (byte)(uiCRC & 0xFF);
                baTxMessage[baTxMessage.Length-1] = (byte)(uiCRC >> 8);
            }
            else
            {
                baTxMessage[baTxMessage.Length - 1] = (byte)(uiCRC & 0xFF);
                baTxMessage[baTxMessage.Length - 2] = (byte)(uiCRC >> 8);
            }

            return baTxMessage;
        }

        public static ushort CalcCRC(byte[] data, byte data_len)
        {
            return 0;
        }

        public static void AddMessageTxBuff()
        {
        }

        /// <summary>
        /// Each pass first releases an expired reply wait, then, if no reply is awaited and the
        /// timer is stopped, sends at most one frame per port.
        /// </summary>
        public static void SendTxData()                                     // Exclusive access to serial port!
        {
            while (bWriteThreadEnable && Thread.CurrentThread == writeThread)
            {
                // The timeout flag only clears a wait that is still active; if a reply already
                // cleared bRxEnable, the flag is left for the next arming to reset.
                if (bMsgReplyTimeOuted && bRxEnable)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;
                }

                if (!bRxEnable && !tmrMsgReplyTimeOut.IsEnabled)
                {
                    // The tail is copied so the later lock can tell whether ResetTxBuffer moved it
                    // during the write.
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        // The timer is armed before the write: ReadRxData disarms it only if it is
                        // running, so a fast reply must find it enabled. 20 ms becomes 2 ticks,
                        // and expiry comes on the third tick, about 30 ms later.
                        if(saTxMessageBuf[bSentTail].bWaitReply)
                        {
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 20);
                            bRxEnable = true;
                        }
                        
                        // Logging casts DevList[0] to Utility, so entry 0 must be that type, and
                        // the frame must hold at least 3 bytes.
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                        ((Utility)(DeviceManager.DevList[0])).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 0x7F), saTxMessageBuf[bSentTail].baTxMessage);       // 2 is to point lower multiple message offset
                        // The tail moves on only if ResetTxBuffer has not moved it meanwhile.
                        lock (oTxTailLock)
                        {
                            if (bTxMessageBufTail == bSentTail)
                            {
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                            }
                        }
                    }
                    // The second ring is drained one frame per pass, inside the same gate, so a
                    // reply awaited on the first port also delays this port.
                    if(bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);
                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE)
                        {
                            bTxMessageBufTail2ndCOM = 0;
                        }
                    }
                    // Together with the 2 ms sleep below, consecutive send passes are at least
                    // about 10 ms apart.
                    Thread.Sleep(8);
                }
                Thread.Sleep(2);
            }
        }

        public static void ReadRxData()                                     // Exclusive access to serial port!
        {
            byte bSearchForAll = 0;
            byte bBLSearch = 0;
            

            while (bReadThreadEnable && Thread.CurrentThread == readThread)
            {
                Protocol_TCP3500_1048S101G.RxMessage sRxMessage;
                // Each call gives two values; bBLSearch is offered to the frame parser first and
                // bSearchForAll second, and the first completed frame wins.
                while (COMport.GetFifoWord(out bSearchForAll, out bBLSearch))
                {
                    if (Protocol_TCP3500_1048S101G.RxedMessageFrame(bBLSearch, out sRxMessage))
                    {
                        // Any completed frame ends the reply wait, whether or not it answers the
                        // last request; the millisecond arguments here do nothing, since disabling
                        // ignores them.
                        bRxEnable = false;
                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);
                                               
                        // The head advances without a fullness check. Each store is followed at
                        // once by SortRxedMessagesByAddress, which consumes one entry, so at most
                        // one entry is pending here.
                        RxMessageBuf[bRxMessageBufHead] = sRxMessage;
                        bRxMessageBufHead++;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                        {
                            bRxMessageBufHead = 0;
                        }

                        SortRxedMessagesByAddress();
                        // After a frame the inner loop stops and the thread sleeps 1 ms before
                        // draining the FIFO again.
                        break;
                    }
                     if (Protocol_TCP3500_1048S101G.RxedMessageFrame(bSearchForAll, out sRxMessage))
                     {
                         bRxEnable = false;
                         MsgReplyTimeout(TMR_TIMEOUT_DIS, (20));

                         RxMessageBuf[bRxMessageBufHead] = sRxMessage;
                         bRxMessageBufHead++;
                         if (bRxMessageBufHead == RX_MSG_BUF_SIZE)
                         {
                             bRxMessageBufHead = 0;
                         }

                         SortRxedMessagesByAddress();
                         break;
                     }
                }
                Thread.Sleep(1);
            }
        }


        /*  Method for sorting RXedMessages = Important to be broadcasted to all Device objects
         *  It will be better to put into a some kind of Class!! Not inside of the Wrapper..
         *  so that is just input to it not a so consistent operation
        */
        public static void SortRxedMessagesByAddress()
        {
            // Event flag bits: bit 0 channel value, bit 1 status word, bit 2 bootloader reply.
            // EEPROM replies use 0b101 and calibration replies 0b110. An unknown code leaves flags
            // 0 and data null, and it is still delivered and logged.
            byte eventFlags = 0; // Things we want to copy
            byte[] d = null;
            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                byte StatusCmd = RxMessageBuf[bRxMessageBufTail].bCmd_code;
                switch (StatusCmd)
                {
                    case CMD_CODE_SEND_STATUS_WORD:

                        d = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        eventFlags = 0b00000010; // Enable Monitoring of StatusWord

                        break;
                    case CMD_CODE_SEND_CHANNEL_VAL:

                        d = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        eventFlags = 0b00000001; // Enable Monitoring of ChannelValue

                        break;
                    case CMD_CODE_BLD_REPLY:
                        {
                            d = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                            eventFlags = 0b00000100; // Enable Monitoring of BootLoaderReply

                            byte status = RxMessageBuf[bRxMessageBufTail].bCmd_code;
                        }
                        break;
                    case CMD_CODE_SEND_EEPROM_DATA_INTERNAL:

                        d = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        eventFlags = 0b00000101;

                        break;
                    case CMD_CODE_SEND_EEPROM_DATA_CUSTOMER:

                        d = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        eventFlags = 0b00000101; // Enable Monitoring of ChannelValue and Eeprom

                        break;
                    case CMD_CODE_SEND_CALIBRATION_DATA:

                        d = RxMessageBuf[bRxMessageBufTail].baRxMessageData; 
                        eventFlags = 0b00000110;

                        break;
                    default: break;
                }
                // Index 0 is skipped because it holds the Utility logger; every later entry is
                // cast to Device_TCP3500_1048S101G. A device in broadcast or search mode gets
                // every frame; any other device gets only frames whose address equals its
                // bDevAddr.
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    if (((Device_TCP3500_1048S101G)(DeviceManager.DevList[i])).bBroadCastEnabled || ((Device_TCP3500_1048S101G)(DeviceManager.DevList[i])).bSearchEnabled)
                            DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bReceiverAddress, eventFlags, d);
                    else if (RxMessageBuf[bRxMessageBufTail].bReceiverAddress == DeviceManager.DevList[i].bDevAddr)
                            DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bReceiverAddress, eventFlags, d);
                }
                ((Utility)(DeviceManager.DevList[0])).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bReceiverAddress, d);

                // The tail moves only after delivery, so the entry stays valid for the whole
                // dispatch.
                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE)
                {
                    bRxMessageBufTail = 0;
                }


            }
        }


        private static void MsgReplyTimeout(bool enable, UInt16 uiTimeOut1Ms)
        {
            if(enable)
            {
                // Milliseconds become ticks by integer division by the interval's millisecond part
                // (10): 20 gives 2 and 500 gives 50, and anything below 10 gives 0, which expires
                // on the first tick.
                uiMsgReplyTimeOut           = (UInt16)(uiTimeOut1Ms / System.Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));
                bMsgReplyTimeOuted          = false;
                uiMsgReplyTimeOutTickCnt    = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else if(!enable && tmrMsgReplyTimeOut.IsEnabled)
            {
                // Disabling acts only on a running timer and also clears the timeout flag, so a
                // stopped wait leaves no stale expiry for SendTxData.
                tmrMsgReplyTimeOut.IsEnabled = false;
                bMsgReplyTimeOuted = false;
            }
        }
        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {
            // Runs on the dispatcher thread every 10 ms; with a limit of 2 the count passes on
            // ticks 1 and 2 and expires on tick 3.
            uiMsgReplyTimeOutTickCnt++;
            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt     = 0;
                bMsgReplyTimeOuted = true;
            }
        }
        private static void tmrSerial_Tick(object sender, EventArgs e)
        {
        }
        public static Boolean NoMoreMessagesExpected()
        {
            // True only when no timeout is running, no reply is awaited and the primary ring is
            // empty; the second-port ring is not checked.
            if (tmrMsgReplyTimeOut.IsEnabled == false &&
                bRxEnable == false && 
                bTxMessageBufTail == bTxMessageBufHead)
                return true;
            else
                return false;
        }
    }
}
