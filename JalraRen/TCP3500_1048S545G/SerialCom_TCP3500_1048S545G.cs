/*
 * Runs the serial link to the power supply units. The TxMsg_ methods pack a command's data words,
 * CreateCompleteTxMessage frames them with command code, word count and CRC, and SendMessage or
 * SendMessage2ndCOM put the frame in a 40-entry ring. A write thread (SendTxData) sends both rings
 * to COMport and COMport2 and holds the main ring back while a reply is awaited. A read thread
 * (ReadRxData) feeds received bytes to the protocol parser, queues each finished frame and hands
 * it to SortRxedMessagesByAddress, which routes it to the device objects and the logger. The two
 * threads coordinate through bRxEnable and a 10 ms DispatcherTimer that ends a reply wait;
 * EnableSerialCom starts them, and the class must first be used after the WPF Application exists.
 */
using System;
using System.Windows;
using System.IO.Ports;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace JalraRen.TCP3500_1048S545G
{
    public static class SerialCom_TCP3500_1048S545G
    {

        /// <summary>
        /// Both thread loops end as soon as these fields no longer refer to the thread running
        /// them, so when EnableSerialCom replaces them any older thread stops even if its enable
        /// flag is still true.
        /// </summary>
        static public Thread readThread;
        static public Thread writeThread;

        /// <summary>
        /// Polled by the read and write loops on every pass; clearing them ends a loop at its next
        /// check rather than aborting the thread.
        /// </summary>
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;

        static public bool bReadThreadEnable
        { get { return _bReadThreadEnable; } set { _bReadThreadEnable = value; } }

        static public bool bWriteThreadEnable
        { get { return _bWriteThreadEnable; } set { _bWriteThreadEnable = value; } }


        /// <summary>
        /// Receive ring of RX_MSG_BUF_SIZE entries: ReadRxData writes at bRxMessageBufHead and
        /// SortRxedMessagesByAddress consumes at bRxMessageBufTail right afterwards, so it normally
        /// holds at most one unhandled frame. Head equal to tail means empty.
        /// </summary>
        static public Protocol_TCP3500_1048S545G.RxMessage[] RxMessageBuf = new Protocol_TCP3500_1048S545G.RxMessage[40];
        /// <summary>
        /// Transmit ring for COMport: SendMessage writes at bTxMessageBufHead and SendTxData sends
        /// from bTxMessageBufTail. Head equal to tail means empty, and one slot always stays free,
        /// so at most 39 messages can wait.
        /// </summary>
        static public Protocol_TCP3500_1048S545G.TxMessage[] saTxMessageBuf = new Protocol_TCP3500_1048S545G.TxMessage[40];
        static public byte bRxMessageBufTail = 0;
        static public byte bRxMessageBufHead = 0;
        static public byte bTxMessageBufTail = 0;
        static public byte bTxMessageBufHead = 0;
        /// <summary>
        /// Guards only the main tail index, so that ResetTxBuffer and the tail advance in
        /// SendTxData cannot interleave; the head index is updated without it.
        /// </summary>
        private static readonly object oTxTailLock = new object();

        /// <summary>
        /// Separate ring for COMport2 with the same head and tail rules; SendTxData never waits for
        /// a reply on this ring, whatever bWaitReply holds.
        /// </summary>
        static public Protocol_TCP3500_1048S545G.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TCP3500_1048S545G.TxMessage[40];
        static public byte bTxMessageBufTail2ndCOM = 0;
        static public byte bTxMessageBufHead2ndCOM = 0;

        static public byte[] baDeviceAddressList;
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;

        /// <summary>
        /// Passed as bWaitReply: WAIT_REPLY makes SendTxData hold the main queue until a reply
        /// frame arrives or the timeout expires.
        /// </summary>
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;

        static public bool _bLockThread = true;

        /// <summary>
        /// Set by SendTxData just before it writes a message that expects a reply, and cleared when
        /// ReadRxData completes a frame or when SendTxData handles a timeout; while it is true no
        /// main-queue message is sent.
        /// </summary>
        static public bool bRxEnable = false;
        const bool TMR_TIMEOUT_EN = true;
        const bool TMR_TIMEOUT_DIS = false;

        /// <summary>
        /// Ticks every 10 ms on the application's dispatcher, so tmrMsgReplyTimeOut_Tick runs on
        /// that thread. This static initializer reads Application.Current, so touching the class
        /// before the WPF application object exists fails. MsgReplyTimeout divides by this interval
        /// to turn milliseconds into ticks.
        /// </summary>
        static public System.Windows.Threading.DispatcherTimer tmrMsgReplyTimeOut = new System.Windows.Threading.DispatcherTimer(new TimeSpan(0,0,0,0,10),
                                                                                                DispatcherPriority.Normal, 
                                                                                                 tmrMsgReplyTimeOut_Tick,
                                                                                        System.Windows.Application.Current.Dispatcher);

        static public System.Windows.Threading.DispatcherTimer tmrSerial = new System.Windows.Threading.DispatcherTimer();


        /// <summary>
        /// Reply timeout state: uiMsgReplyTimeOut is the tick limit set by MsgReplyTimeout, the
        /// tick handler counts up to it, and bMsgReplyTimeOuted tells SendTxData that the wait
        /// ended without a reply.
        /// </summary>
        static private bool bMsgReplyTimeOuted = false;
        static private ushort uiMsgReplyTimeOutTickCnt = 0;
        static private ushort uiMsgReplyTimeOut = 0;

        //data indexes in list are same as in RLocs and CalibConstants of SC
        public enum eCalibConstID
        {
            CALIBID_GAIN_L1,						//0
            CALIBID_GAIN_L2,						//1
            CALIBID_GAIN_L3,						//2
            CALIBID_PRIM_CURR_LIMIT,				//3
            CALIBID_GAIN_VOUT_SET_1,				//4
            CALIBID_OFFSET_VOUT_SET_1,				//5
            CALIBID_GAIN_VINT,						//6
            CALIBID_OFFSET_VINT,					//7
            CALIBID_GAIN_VOUT,						//8
            CALIBID_OFFSET_VOUT,					//9
            CALIBID_GAIN_IOUT,						//10
            CALIBID_OFFSET_IOUT,					//11
            CALIBID_IOUT_PWM,						//12
            CALIBID_VOUT_PWM,						//13
            CALIBID_GAIN_VOUT_SET_2,				//14
            CALIBID_OFFSET_VOUT_SET_2,				//15
            CALIBID_CRC,							//16
            CALIBID_COUNT,							//17

            /// <summary>
            /// 0xFF lies well outside the 0 to CALIBID_COUNT range of the constant indexes, so it
            /// never coincides with a table slot.
            /// </summary>
            CALIBID_WRITE_TO_EEPROM = 0x0FF
        }


        /// <summary>
        /// Each value is the index of its command's entry in saCmds, so the order here and in
        /// saCmds must stay the same; CMDID_TOTAL_CMD_COUNT equals the number of entries.
        /// </summary>
        public enum eCmdID
        {
            CMDID_SET_VOUT,						// 0
            CMDID_GET_VOUT,						// 1
            CMDID_GET_CHANNEL_VAL,					// 2
            CMDID_SEND_CHANNEL_VAL,				// 3
            CMDID_BLD_WRITE,						// 4
            CMDID_BLD_REPLY_STATUS,				// 5
            CMDID_BLD_REPLY_PACKET,				// 6 
            CMDID_GET_STATUS_WORD,					// 7
            CMDID_SEND_STATUS_WORD,				// 8  
            CMDID_GET_CALIBRATION_DATA,			// 9
            CMDID_SEND_CALIBRATION_DATA,			// 10
            CMDID_GET_EEPROM_DATA_CUSTOMER,		// 11
            CMDID_SEND_EEPROM_DATA_CUSTOMER,		// 12
            CMDID_GET_EEPROM_DATA_INTERNAL,		// 13
            CMDID_SEND_EEPROM_DATA_INTERNAL,		// 14
            CMDID_TOTAL_CMD_COUNT					// 15
        }

        /// <summary>
        /// Codes carried in the first byte of each frame. The same values appear in saCmds and, as
        /// plain numbers, in the switch of SortRxedMessagesByAddress, so a change has to be made in
        /// all three places.
        /// </summary>
        public const byte CMD_CODE_SET_VOUT = 129;
        public const byte CMD_CODE_GET_VOUT = 130;
        public const byte CMD_CODE_GET_CHANNEL_VAL = 131;
        public const byte CMD_CODE_SEND_CHANNEL_VAL = 132;
        public const byte CMD_CODE_BLD_WRITE = 240;
        public const byte CMD_CODE_BLD_REPLY = 241;
        public const byte CMD_CODE_GET_STATUS_WORD = 224;
        public const byte CMD_CODE_SEND_STATUS_WORD = 225;
        public const byte CMD_CODE_GET_CALIBRATION_DATA = 228;
        public const byte CMD_CODE_SEND_CALIBRATION_DATA = 229;
        public const byte CMD_CODE_GET_EEPROM_DATA_INTERNAL = 232;
        public const byte CMD_CODE_SEND_EEPROM_DATA_INTERNAL = 233;
        public const byte CMD_CODE_GET_EEPROM_DATA_CUSTOMER = 230;
        public const byte CMD_CODE_SEND_EEPROM_DATA_CUSTOMER = 231;

        /// <summary>
        /// One command: its frame code and the size of its data part in 16-bit words, which the
        /// TxMsg_ methods multiply by two to size their data arrays.
        /// </summary>
        public struct sCommand
        {
            public byte bCmd_id;
            public byte bCmd_code;
            public byte bLengthInWords;
            public byte bBitRW;
            public ushort bChannel;
            public sCommand(byte _bCmd_id, byte _bCmd_code, byte _bLengthInWords, byte _bBitRW, ushort _bChannel) 
           {
                bCmd_code = _bCmd_code;
                bLengthInWords = _bLengthInWords;
                bBitRW = _bBitRW;
                bChannel = _bChannel;
                bCmd_id = _bCmd_id;
            }
        };

        /// <summary>
        /// Indexed by eCmdID; the first entry's literal 0 equals CMDID_SET_VOUT. Both bootloader
        /// reply entries use code 241 but declare 4 and 3 words, so which length applies depends on
        /// the eCmdID used, not on the code.
        /// </summary>
        public static sCommand[] saCmds = {
            //Serial commands
            new sCommand(              0,  129, 2, 0xff, 0xff), //Set Vout Command
		    new sCommand((byte)eCmdID.CMDID_GET_VOUT,  130, 2, 0xff, 0xff), //Get Vout Command
		    new sCommand((byte)eCmdID.CMDID_GET_CHANNEL_VAL,  131,	3, 0xff, 0xff), //Get Channel val Command
            new sCommand((byte)eCmdID.CMDID_SEND_CHANNEL_VAL,  132,	3, 0xff, 0xff), //Send Channel val Command
		    new sCommand((byte)eCmdID.CMDID_BLD_WRITE,  240,	3, 0xff, 0xff),//Bootloader Write Command
            new sCommand((byte)eCmdID.CMDID_BLD_REPLY_STATUS,  241,	4, 0xff, 0xff),//Bootloader Reply command for Status
            new sCommand((byte)eCmdID.CMDID_BLD_REPLY_PACKET,  241,	3, 0xff, 0xff),//Bootloader Reply command for Packet
		    new sCommand((byte)eCmdID.CMDID_GET_STATUS_WORD, 224, 2, 0xff, 0xff), //Get Status Word Comamnd
            new sCommand((byte)eCmdID.CMDID_SEND_STATUS_WORD, 225, 6, 0xff, 0xff), //Send status word Command
            new sCommand((byte)eCmdID.CMDID_GET_CALIBRATION_DATA, 228,	3, 0xff, 0xff),//Get Callibration data
            new sCommand((byte)eCmdID.CMDID_SEND_CALIBRATION_DATA, 229, 3, 0xff, 0xff),//Send Callibration data
            new sCommand((byte)eCmdID.CMDID_GET_EEPROM_DATA_CUSTOMER, 230,	2, 0xff, 0xff), //Get Eeprom data customer
            new sCommand((byte)eCmdID.CMDID_SEND_EEPROM_DATA_CUSTOMER, 231,	6, 0xff, 0xff),//Send Eeprom data customer
            new sCommand((byte)eCmdID.CMDID_GET_EEPROM_DATA_INTERNAL, 232, 2, 0xff, 0xff), //Get Eeprom data internal 
            new sCommand((byte)eCmdID.CMDID_SEND_EEPROM_DATA_INTERNAL, 233,	6, 0xff, 0xff)//Send Eeprom data internal
        };

        /// <summary>
        /// Channel byte values, sent as the second data byte of a channel request by
        /// TxMsg_GetChnannelVal and read back from byte 3 of a channel reply.
        /// </summary>
        public enum eChannelID
        {
            CHNID_RSVD0 = 0x00,			//Reserved
            CHNID_VOUT = 0x01,			//Output DC Voltage
            CHNID_IOUT = 0x02,			//Output DC Current
            CHNID_POUT = 0x03,			//Output Power 								(0 to 4000.0 Watt)
            CHNID_VREF = 0x04,			//V Ref 									(ZERO)
            CHNID_VIN_L1 = 0x05,			//Input AC RMS Voltage Line 1 				(0 to 300 Volt)
            CHNID_VIN_L2 = 0x06,			//Input AC RMS Voltage Line 2 				(0 to 300 Volt)
            CHNID_VIN_L3 = 0x07,			//Input AC RMS Voltage Line 3 				(0 to 300 Volt)
            CHNID_FREQ_L1 = 0x08,			//Line Frequency L1 						(0 to 300 Hz)
            CHNID_FREQ_L2 = 0x09,			//Line Frequency L2 						(0 to 300 Hz)
            CHNID_FREQ_L3 = 0x0A,			//Line Frequency L3 						(0 to 300 Hz)
            CHNID_VINT = 0x0B,			//Internal ARM Power Voltage 				(0 to 5.5 Volt)
            CHNID_RSVD_0x0C = 0x0C,			//Reserved
            CHNID_RSVD_0x0D = 0x0D,			//Reserved
            CHNID_RSVD_0x0E = 0x0E,			//Reserved
            CHNID_RSVD_0x0F = 0x0F,			//Reserved
            CHNID_ERROR_INDICATOR1 = 0x10,			//This channel contains a bit array of power supply faults which can be accessed
										//directly as opposed to the status word
            CHNID_ERROR_INDICATOR2 = 0x11,			//This channel contains a bit array of power supply faults which can be accessed
										//directly as opposed to the status word
            CHNID_WARNING_INDICATOR = 0x12,			//This channel contains a bit array of power supply warnings which can be accessed
										//directly as opposed to the status word
            CHNID_PSU_ADDRESS_ASSIGNMENT = 0x13,	//This channel is used to assign a unique address to a power supply unit
            CHNID_PSU_ADDRESS_RESET = 0x14,			//This channel can be used to reset the power supply unit addresses
            CHNID_FW_REV = 0x15,			//Used to return the firmware revision of the SC
            CHNID_PSU_CONTROL = 0x16,			//This channel can be used to control some features within the power supply including power on/off
            CHNID_RSVD_0x17 = 0x17,			//Reserved
            CHNID_RSVD_0x18 = 0x18,			//Reserved
            CHNID_RSVD_0x19 = 0x19,			//Reserved
            CHNID_RSVD_0x1A = 0x1A,			//Reserved
            CHNID_RSVD_0x1B = 0x1B,			//Reserved	
            CHNID_RSVD_0x1C = 0x1C,			//Reserved
            CHNID_RSVD_0x1D = 0x1D,			//Reserved	
            CHNID_RSVD_0x1E = 0x1E,			//Reserved
            CHNID_RSVD_TEST = 0x1F,			//This is a test channel
            CHNID_TEMP_SENSOR0_AMBIENT = 0x20,			//This is the inlet temp sensor
            CHNID_TEMP_SENSOR1_PRIMARY = 0x21,			//This is the primary side temp sensor
            CHNID_TEMP_SENSOR2_SECONDARY = 0x22,			//This is the secondary side temp sensor
        }

        /// <summary>
        /// The channels the device reads and writes, by the name its callers use; each value is
        /// the eChannelID channel byte sent after the address.
        /// </summary>
        public enum eChannel
        {
            eChannel_Vout_Value = eChannelID.CHNID_VOUT,
            eChannel_Iout_Value = eChannelID.CHNID_IOUT,
            eChannel_Pout_Value = eChannelID.CHNID_POUT,
            eChannel_Vref_Value = eChannelID.CHNID_VREF,
            eChannel_Vin_L12_Value = eChannelID.CHNID_VIN_L1,
            eChannel_Vin_L23_Value = eChannelID.CHNID_VIN_L2,
            eChannel_Vin_L31_Value = eChannelID.CHNID_VIN_L3,
            eChannel_Freq_L12_Value = eChannelID.CHNID_FREQ_L1,
            eChannel_Freq_L23_Value = eChannelID.CHNID_FREQ_L2,
            eChannel_Freq_L31_Value = eChannelID.CHNID_FREQ_L3,
            eChannel_Vint_Value = eChannelID.CHNID_VINT,
            eChannel_ErrorIndicator1 = eChannelID.CHNID_ERROR_INDICATOR1,
            eChannel_ErrorIndicator2 = eChannelID.CHNID_ERROR_INDICATOR2,
            eChannel_WarningIndicator = eChannelID.CHNID_WARNING_INDICATOR,
            eSelectedBusAddress = eChannelID.CHNID_PSU_ADDRESS_ASSIGNMENT,
            eResetBusAddress = eChannelID.CHNID_PSU_ADDRESS_RESET,
            eFwRev = eChannelID.CHNID_FW_REV,
            eChannel_ControlWord = eChannelID.CHNID_PSU_CONTROL,
            eDebugChan = eChannelID.CHNID_RSVD_TEST,
            eChannel_Tamb_Value = eChannelID.CHNID_TEMP_SENSOR0_AMBIENT,
            eChannel_Tsec_Value = eChannelID.CHNID_TEMP_SENSOR2_SECONDARY
        }

        /// <summary>
        /// Bit positions in the 16-bit control word, one per value.
        /// </summary>
        public enum ePSControlWord
        {
            PSCTRL_STANDBY =			0,	//0: charger should disable output voltage
            PSCTRL_INHIBIT =				1,	//1: charger should turn off ALL power conversion circuits
            PSCTRL_2PHASE_OP=				2,	//2: turn not valid bit
            PSCTRL_3PHASE_OP=				3,	//3:
            PSCTRL_OVP_EN=				4,	//4:
            PSCTRL_NA5=					5,	//5:
            PSCTRL_NA6=					6,	//6:
            PSCTRL_NA7=					7,	//7:
            PSCTRL_NA8=					8,	//8:
            PSCTRL_NA9=					9,	//9:
            PSCTRL_NA10=				10,	//10:
            PSCTRL_NA11=					11,	//11:
            PSCTRL_NA12=					12,	//12:
            PSCTRL_NA13=					13,	//13:
            PSCTRL_NA14=					14,	//14:
            PSCTRL_SAVE =                15 	//15: this bit has to be set to save the output voltage setting to the eeprom
        }

        /// <summary>
        /// Masks for the control word that TxMsg_SetOutputVoltage builds: 0x0004 is bit 2, 0x0001
        /// bit 0 and 0x0010 bit 4. They are declared as byte, so each is widened to ushort before
        /// being combined.
        /// </summary>
        public const byte GLOBAL_CONTROL_SET_STANDBY           = 0x0000;
        public const byte GLOBAL_CONTROL_OUT_ENABLED           = 0x0004;
        public const byte GLOBAL_CONTROL_CLEAR_ERRORS          = 0x0001;
        public const byte GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM   = 0x0010;

        public const ushort CHN_VOUT_UNITS_EXP = 1000;
        public const ushort CHN_VINT_UNITS_EXP = 1000;
        public const ushort CHN_IOUT_UNITS_EXP = 100;

        /// <summary>
        /// Bit positions in the 16-bit status word reported by the device, one per value.
        /// </summary>
        public enum ePSStatusWord
        {
            PSSTS_ERROR            = 0,	//0: device error
            PSSTS_WARNING          = 1,	//1: device warning
            PSSTS_ENABLE           = 2,	//2: device enabled
            PSSTS_INHIBIT_HW       = 3,	//3: inhibited by hardware
            PSSTS_PRESENT          = 4,		//4: this module is present
            PSSTS_INHIBIT_SW       = 5,		//5: inhibited by software					
            PSSTS_STANDBY          = 6,		//6: achicken is standby mode, dc voltage off
            PSSTS_2PHASE           = 7,		//7: commanded from master chicken power dual phase operation	    
            PSSTS_NA8              = 8,
            PSSTS_NA9              = 9,
            PSSTS_NA10             = 10,
            PSSTS_NA11             = 11,// 11:                       
            PSSTS_NA12             = 12,// 12:                          
            PSSTS_NA13             = 13,		// 13:                
            PSSTS_NA14             = 14,		// 14:                
            PSSTS_STATUSID	      = 15 	//15: this bit is always one	
        }

        //**** Init and Enable/Disable Serial com. channel ****
        public static bool EnableSerialCom(bool bEnable)
        {
            // Starting only when currently disabled makes repeated enable calls do nothing.
            // Threads are created new each time because a .NET Thread cannot be started twice.
            if (bEnable && !bSerialComEnabled)
            {
                readThread = new Thread(ReadRxData);
                writeThread = new Thread(SendTxData);

                // The enable flag is set before Start so that the loop condition already holds
                // when the new thread first checks it; a freshly created thread is Unstarted, so
                // the state check lets Start run.
                bReadThreadEnable = true;
                if (readThread.ThreadState != ThreadState.Stopped) { readThread.Start(); }
                else { var a = readThread.ThreadState; }
                                
                bWriteThreadEnable = true;
                if (writeThread.ThreadState != ThreadState.Stopped) { writeThread.Start(); }
                
                // New threads are foreground threads by default, so the process keeps running
                // until EnableSerialCom(false) ends these loops.
                writeThread.Priority = ThreadPriority.Highest;
                writeThread.Priority = ThreadPriority.Highest;
                readThread.Priority = ThreadPriority.Highest;

                bSerialComEnabled = true;
                return (true);
            }
            else if (!bEnable && bSerialComEnabled)
            {
                // Disabling clears the flag, stops the timer and clears the thread enable flags so
                // the read and send threads end.
                bSerialComEnabled = false;
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                tmrMsgReplyTimeOut.IsEnabled = false;
                tmrMsgReplyTimeOut.Stop();
                return (true);
            }
            else
            {
                // Enabling when already enabled, or disabling when already disabled, changes
                // nothing; every branch returns true.
                return (true);
            }
        }

        //**** set output voltage ****
       public static void TxMsg_SetOutputVoltage(ushort uiVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom)
        {
            //devaddress not included    
            byte[] baTxMessageData = new byte[saCmds[(int)eCmdID.CMDID_SET_VOUT].bLengthInWords * 2];
            ushort uiCtrlWord;
            byte[] baTxMessage = new byte[0];

            // The control word starts as 0x0004 when output is enabled and 0 otherwise, then the
            // clear-errors and save bits are OR-ed in. Example: enabled plus clear errors gives
            // 0x0005, and adding save gives 0x0015.
            if (bOutEnabled)
            {
                uiCtrlWord = (ushort)GLOBAL_CONTROL_OUT_ENABLED;
            }
            else
            {
                uiCtrlWord = 0;
            }
            if (bClearErrors)
            {
                uiCtrlWord |= (ushort)GLOBAL_CONTROL_CLEAR_ERRORS;
            }
            if (bSaveToEeprom)
            {
                uiCtrlWord |= (ushort)GLOBAL_CONTROL_SAVE_VOUT_TO_EEPROM;
            }

            // Data is two big-endian words, control word then voltage, with no address word.
            // Example: control 0x0005 and uiVoltage 0x1234 give 00 05 12 34, and the frame
            // declares 2 words.
            baTxMessageData[0] = (byte)(uiCtrlWord >> 8);
            baTxMessageData[1] = (byte)(uiCtrlWord & 0xFF);
            baTxMessageData[2] = (byte)(uiVoltage >> 8);
            baTxMessageData[3] = (byte)(uiVoltage & 0xFF);

            baTxMessage = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_SET_VOUT], baTxMessageData);
            // With bSendOver2ndCOM set the frame goes to the COMport2 ring, which is sent without
            // any reply handling.
            if (!bSendOver2ndCOM) SendMessage(baTxMessage, NO_REPLY);
            else SendMessage2ndCOM(baTxMessage, NO_REPLY);
        }

        //**** get status word ****
        public static ushort[] TxMsg_GetStatusWord(byte bReceiverAddress, ushort uiData)
        {
            byte[] baTxMessageData = new byte[saCmds[(int)eCmdID.CMDID_GET_STATUS_WORD].bLengthInWords * 2];
            byte[] baTxMessage = new byte[0];

            // Data is the address word and one data word. uiData 0xFFFF selects a plain request
            // with bit 7 of the address clear and the data word zero; any other value is sent with
            // bit 7 set. Example: address 5 and uiData 0x0102 give 85 00 01 02.
            if (uiData != 0xFFFF)
            {
                baTxMessageData[0] = (byte)((byte)(bReceiverAddress & 0x7F) | 0x80);
                baTxMessageData[1] = 0x00;
                baTxMessageData[2] = (byte)(uiData >> 8);
                baTxMessageData[3] = (byte)(uiData & 0xFF);
            }
            else
            {
                baTxMessageData[0] = (byte)(bReceiverAddress & 0x7F);
                baTxMessageData[1] = 0x00;
                baTxMessageData[2] = 0x00;
                baTxMessageData[3] = 0x00;
            }

            baTxMessage = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_GET_STATUS_WORD], baTxMessageData);
            SendMessage(baTxMessage, WAIT_REPLY);

            // Returns null; the reply arrives later through ReadRxData and is routed by
            // SortRxedMessagesByAddress, as for the other request methods.
            return (null);
        }

        //**** bootloader write command ****
        public static bool TxMsg_WriteBootloader(byte bReceiverAddress, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData, bool bWaitReply)
        {
            // Size is three header words (address, boot control, packet number) plus the packet,
            // rounded up to even length. Example: a 7-byte packet gives 6 + 7 + 1 = 14 bytes, sent
            // as 7 words with a trailing zero pad; a 64-byte packet gives 70 bytes. A null packet
            // throws here.
            byte[] baTxMessageData = new byte[saCmds[(int)eCmdID.CMDID_BLD_WRITE].bLengthInWords * 2 + baPacketData.Length + (baPacketData.Length % 2)];
            byte[] baTxMessage = new byte[0];

            baTxMessageData[baTxMessageData.Length - 1] = 0;

            // Bit 7 of the address byte is always set for this command, and the address itself is
            // cut to 7 bits.
            baTxMessageData[0] = (byte)((byte)(bReceiverAddress & 0x7F) | 0x80);
            baTxMessageData[1] = 0x00;
            baTxMessageData[2] = (byte)(uiBootControl >> 8);
            baTxMessageData[3] = (byte)(uiBootControl & 0xFF);
            baTxMessageData[4] = (byte)(uiPacketNumber >> 8);
            baTxMessageData[5] = (byte)(uiPacketNumber & 0xFF);
            for (int i = 0; i < baPacketData.Length; i++) { baTxMessageData[i + 6] = baPacketData[i]; }

            baTxMessage = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_BLD_WRITE], baTxMessageData);
            // bWaitReply comes from the caller here, so packets can be queued one after another
            // without the queue being held for a reply after each.
            SendMessage(baTxMessage, bWaitReply);

            return (true);
        }
        //**** channel commands ****
        public static ushort[] TxMsg_GetChnannelVal(byte bReceiverAddress, byte bChannelID, ushort uiData, byte uiRW)
        {
            // Data is three words: the address with the caller's uiRW bits OR-ed in without
            // masking, the channel byte, one data word, and a zero word. Example: address 3, uiRW
            // 0x80, channel 0x01 and data 0 give 83 01 00 00 00 00.
            byte[] baTxMessageData = new byte[saCmds[(int)eCmdID.CMDID_GET_CHANNEL_VAL].bLengthInWords * 2];
            byte[] baTxMessage = new byte[0];

            //first byte has to be device address
            baTxMessageData[0] = (byte)(bReceiverAddress | uiRW);
            baTxMessageData[1] = bChannelID;
            baTxMessageData[2] = (byte)(uiData >> 8);
            baTxMessageData[3] = (byte)(uiData & 0xFF);
            baTxMessageData[4] = 0;
            baTxMessageData[5] = 0;

            baTxMessage = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_GET_CHANNEL_VAL], baTxMessageData);
            SendMessage(baTxMessage, WAIT_REPLY);

            return (null);
        }

        /// <summary>
        /// bCustomerOnly picks both the data size and the command code (customer or internal area).
        /// A non-empty baEepromData is appended after the 4-byte header and bit 7 of the address is
        /// set; an empty one gives a 2-word request with only pointer and length. Example: 4 data
        /// bytes give 8 bytes, i.e. 4 words. A null array throws.
        /// </summary>
        public static ushort[] TxMsg_GetEepromData(byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly)
        {
            byte[] baTxMessageData;
            if(bCustomerOnly)
            {
                baTxMessageData = new byte[saCmds[(int)eCmdID.CMDID_GET_EEPROM_DATA_CUSTOMER].bLengthInWords * 2 + baEepromData.Length];
            }
            else
            {
                baTxMessageData = new byte[saCmds[(int)eCmdID.CMDID_GET_EEPROM_DATA_INTERNAL].bLengthInWords * 2 + baEepromData.Length];
            }            
            byte[] baTxMessage = new byte[0];


            if (baEepromData.Length != 0)             
            {
                baTxMessageData[0] = (byte)((byte)(bReceiverAddress & 0x7F) | 0x80);
                baTxMessageData[1] = bDataPointer;
                baTxMessageData[2] = (byte)(uiLength >> 8);
                baTxMessageData[3] = (byte)(uiLength & 0xFF);
                for (int i = 0; i < baEepromData.Length; i++) 
                { 
                    baTxMessageData[i + 4] = baEepromData[i]; 
                }
            }
            else
            {
                baTxMessageData[0] = (byte)(bReceiverAddress & 0x7F);
                baTxMessageData[1] = bDataPointer;
                baTxMessageData[2] = (byte)(uiLength >> 8);
                baTxMessageData[3] = (byte)(uiLength & 0xFF);
            }
 
            if (bCustomerOnly)
            {
                baTxMessage = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_GET_EEPROM_DATA_CUSTOMER], baTxMessageData);
            }
            else
            {
                baTxMessage = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_GET_EEPROM_DATA_INTERNAL], baTxMessageData);
            }
            SendMessage(baTxMessage, WAIT_REPLY);

            return (null);
        }

        /// <summary>
        /// bWrite is OR-ed into the masked address as given, so 0x80 sets bit 7 and 0 leaves it
        /// clear. The frame declares 3 words, and the last word stays zero.
        /// </summary>
        public static ushort[] TxMsg_GetCalibrationData(byte bReceiverAddress, byte bCalibPointer, ushort uiData, byte bWrite)
        {
            byte[] baTxMessageData = new byte[saCmds[(int)eCmdID.CMDID_GET_CALIBRATION_DATA].bLengthInWords * 2];
            byte[] baTxMessage = new byte[0];

            baTxMessageData[0] = (byte)((byte)(bReceiverAddress & 0x7F) | bWrite);
            baTxMessageData[1] = bCalibPointer;
            baTxMessageData[2] = (byte)(uiData >> 8);
            baTxMessageData[3] = (byte)(uiData & 0xFF);

            baTxMessage = CreateCompleteTxMessage(saCmds[(int)eCmdID.CMDID_GET_CALIBRATION_DATA], baTxMessageData);
            SendMessage(baTxMessage, WAIT_REPLY);

            return (null);
        }

        //**** reply commands ****
        public static byte[] RxMsg_SendStatusWord(byte[] baRxMsgData,  out ushort uiStatus)
        {
            // The reply data holds the status in bytes 0-1 (big-endian) and values from byte 4.
            // baVal gets 6 * 2 - 3 = 9 bytes but only the first 8 are copied from offset 4, so its
            // last byte stays 0; data shorter than 12 bytes makes Array.Copy throw.
            byte[] baVal = new byte[saCmds[(int)eCmdID.CMDID_SEND_STATUS_WORD].bLengthInWords* 2 - 3];
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            System.Array.Copy(baRxMsgData, 4, baVal, 0, baVal.Length-1);
            return baVal;
        }

        /// <summary>
        /// Reads a channel reply: status from bytes 0-1, channel from byte 3 and value from bytes
        /// 4-5, all big-endian. Example: bytes 4-5 of 0x01 0xF4 return 500. The data must hold at
        /// least 6 bytes.
        /// </summary>
        public static ushort RxMsg_SendChannelValue(byte[] baRxMsgData, out ushort uiStatus, out byte bChannel)
        {
            byte[] baVal = new byte[saCmds[(int)eCmdID.CMDID_SEND_CHANNEL_VAL].bLengthInWords * 2 - 3];
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bChannel = baRxMsgData[3];
            return ((ushort)((baRxMsgData[4] << 8) + baRxMsgData[5]));            
        }

        /// <summary>
        /// Returns everything after the 6-byte header, with status in bytes 0-1 and the EEPROM
        /// address in byte 3. Example: 14 data bytes give an 8-byte result copied from offset 6.
        /// Fewer than 6 bytes give a negative array size, which throws.
        /// </summary>
        public static byte[] RxMsg_SendEepromData(byte[] baRxMsgData,  out ushort uiStatus, out byte bEepromAddress)
        {
            byte[] baVal = new byte[baRxMsgData.Length - 3 - 1 - 2];
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bEepromAddress = baRxMsgData[3];
            System.Array.Copy(baRxMsgData, 6, baVal, 0, baVal.Length);
            return (baVal);
        }



        /// <summary>
        /// Uses the same layout as a channel reply, with byte 3 read as the calibration pointer and
        /// bytes 4-5 as the value.
        /// </summary>
        public static ushort RxMsg_SendCalibrationData(byte[] baRxMsgData, out ushort uiStatus, out byte bCalibrPointer)
        {
            byte[] baVal = new byte[saCmds[(int)eCmdID.CMDID_SEND_CHANNEL_VAL].bLengthInWords * 2 - 3];
            uiStatus = (ushort)((baRxMsgData[0] << 8) + baRxMsgData[1]);
            bCalibrPointer = baRxMsgData[3];
            return ((ushort)((baRxMsgData[4] << 8) + baRxMsgData[5]));            
        }


        //**** Transmitter functions
        public static bool SendMessage(byte[] baTxMessageData, bool bWaitReply)
        {
            // The queue is a ring of TX_MSG_BUF_SIZE entries; a full queue (39 pending) refuses
            // the message.
            if ((bTxMessageBufHead + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail)
                return (false);
            // The message is copied into a new array, so the caller may reuse its buffer after the
            // call. The entry is filled before the head moves, because SendTxData treats every
            // slot between tail and head as ready to send.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            }
            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;

            // Example: head 39 wraps to 0. With head 39 and tail 0 the full check, (39 + 1) % 40
            // == 0, would already have refused the message.
            bTxMessageBufHead++;
            if (bTxMessageBufHead == TX_MSG_BUF_SIZE) { bTxMessageBufHead = 0; }

            return (true);
        }

        public static bool SendMessage2ndCOM(byte[] baTxMessageData, bool bWaitReply)
        {
            // Same ring rules as SendMessage, applied to the COMport2 ring; no lock is taken on
            // either of its indexes.
            if ((bTxMessageBufHead2ndCOM + 1) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM)
                return (false);
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];
            for (int i = 0; i < baTxMessageData.Length; i++)
            {
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];
            }
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;

            bTxMessageBufHead2ndCOM++;
            if (bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE) { bTxMessageBufHead2ndCOM = 0; }

            return (true);
        }
        /// <summary>
        /// Drops every pending main-queue message by setting the tail to the head. Because the
        /// change is made under the lock, SendTxData sees that the tail has moved and does not
        /// advance it again after its current send; a message already being written still goes out.
        /// </summary>
        public static void ResetTxBuffer()
        {
            lock (oTxTailLock)
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }

        /// <summary>
        /// Frame layout: command code, data length in words (bytes / 2, rounded down), the data,
        /// then a 16-bit CRC over everything before it. Example: 4 data bytes give an 8-byte frame
        /// whose CRC covers the first 6.
        /// </summary>
        public static byte[] CreateCompleteTxMessage(sCommand sCmd, byte[] bTxdata)
        {
            byte[] baTxMessage = new byte[(((bTxdata.Length) + 2 + 2))];
            ushort usCRC = 0;
            byte bTemp;


            baTxMessage[0] = sCmd.bCmd_code;
            baTxMessage[1] = (byte)(bTxdata.Length / 2);

            for (int i = 0; i < (bTxdata.Length); i++)
            {
                baTxMessage[2 + i] = bTxdata[i];
            }

            // In little-endian mode each byte pair of the header and data is swapped before the
            // CRC, so code and word count change places and each data word goes low byte first.
            // Only (length + 2) / 2 pairs are swapped, so an odd trailing data byte stays in
            // place.
            if (Protocol_TCP3500_1048S545G.bLittleEndian)
            {
                for (int i = 0; i < ((bTxdata.Length + 2) / 2); i++)
                {
                    bTemp = baTxMessage[i * 2];
                    baTxMessage[i * 2] = baTxMessage[i * 2 + 1];
                    baTxMessage[i * 2 + 1] = bTemp;
                }
            }

            // The CRC is taken after any swap, over the bytes as they will be sent; the length is
            // passed as a byte.
            usCRC = Protocol_TCP3500_1048S545G.CRC16(baTxMessage, (byte)(2 + bTxdata.Length));

            // The CRC's byte order follows the same mode: low byte first when little-endian, high
            // byte first otherwise.
            if (Protocol_TCP3500_1048S545G.bLittleEndian)
            {
                baTxMessage[baTxMessage.Length - 2] = (byte)(usCRC & 0xFF);
                baTxMessage[baTxMessage.Length - 1] = (byte)(usCRC >> 8);
            }
            else
            {
                baTxMessage[baTxMessage.Length - 1] = (byte)(usCRC & 0xFF);
                baTxMessage[baTxMessage.Length - 2] = (byte)(usCRC >> 8);
            }

            return (baTxMessage);
        }

        public static ushort CalcCRC(byte[] data, byte data_len)
        {
            return 0;
        }
        public static void AddMessageTxBuff()
        {


        }

        //*********** Serial send/receive functions ************

        public static void SendTxData()
        {
            // On each pass the loop first clears a timed-out wait. Then, if no reply is pending
            // and the timer is off, it sends at most one main-queue message and one COMport2
            // message.
            while (bWriteThreadEnable && Thread.CurrentThread == writeThread)
            {
                // When the timer expired during a reply wait, the wait is dropped so that the next
                // queued message can go out; the flag is cleared so the timeout is handled only
                // once.
                if (bMsgReplyTimeOuted && bRxEnable)
                {
                    bRxEnable = false;
                    bMsgReplyTimeOuted = false;                    
                }

                // Both must be clear: other threads change bRxEnable and the timer one after the
                // other, and either one still set means a reply wait is under way.
                if (!bRxEnable && !tmrMsgReplyTimeOut.IsEnabled)
                {                    
                    // The tail is read once into bSentTail. If ResetTxBuffer moves the tail during
                    // the send, the later advance is skipped instead of jumping past messages
                    // queued after the reset.
                    byte bSentTail = bTxMessageBufTail;
                    if (bTxMessageBufHead != bSentTail)
                    {
                        // The timer is started and bRxEnable set before the write, so that a reply
                        // arriving at once finds the flag already set and clears it, rather than
                        // having it set again afterwards. The 20 ms argument becomes 20 / 10 = 2
                        // ticks, and the third tick ends the wait, about 30 ms after it starts.
                        if(saTxMessageBuf[bSentTail].bWaitReply) 
                        { 
                            MsgReplyTimeout(TMR_TIMEOUT_EN, 20);//0.2s;
                            bRxEnable = true;
                        }
                      
                        // After the write, the frame is logged through the Utility object at
                        // DevList index 0. Byte 2 of the frame, masked to 7 bits, serves as the
                        // address; this is the address byte when no byte swap was applied.
                        COMport.Write(saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage);
                        ((Utility)DeviceManager.DevList[0]).AddMessage(false, (byte)(saTxMessageBuf[bSentTail].baTxMessage[2] & 0x7F), saTxMessageBuf[bSentTail].baTxMessage);
                        lock (oTxTailLock)
                        {
                            if (bTxMessageBufTail == bSentTail)
                            {
                                bTxMessageBufTail = (byte)((bSentTail + 1) % TX_MSG_BUF_SIZE);
                            }
                        }
                    }
                    // The COMport2 ring is sent without reply handling, and only in passes where
                    // the main queue is not held.
                    if (bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM)
                    {
                        COMport2.Write(saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage);
                        bTxMessageBufTail2ndCOM++;
                        if (bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE) { bTxMessageBufTail2ndCOM = 0; }
                    }

                    
					// The 8 ms sleep after each sending pass plus the 2 ms sleep on every pass
					// keep main-queue sends at most about one per 10 ms.
					Thread.Sleep(8);
                }

                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Feeds each pair from GetFifoWord to the protocol parser, bAddress before bDummy. When a
        /// frame completes, it ends the reply wait, queues the frame, dispatches it at once and
        /// leaves the inner loop, then sleeps 1 ms before reading on.
        /// </summary>
        public static void ReadRxData()
        {
            byte bDummy=0;
            byte bAddress=0;
            Protocol_TCP3500_1048S545G.RxMessage rxThis;

            while (bReadThreadEnable && Thread.CurrentThread == readThread)
            {
                while (COMport.GetFifoWord(out bDummy, out bAddress))
                {
                    if(Protocol_TCP3500_1048S545G.RxedMessageFrame(bAddress, out rxThis))
                    {
                        // Clearing bRxEnable and stopping the timer lets SendTxData go on with the
                        // next message. When disabling, MsgReplyTimeout ignores its millisecond
                        // argument, so 500 here and 20 below have the same effect.
                        bRxEnable = false;

                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 500);

                        // No full check is made here; SortRxedMessagesByAddress consumes the entry
                        // right after it is written, so the ring does not fill in this flow.
                        RxMessageBuf[bRxMessageBufHead++] = rxThis;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE) { bRxMessageBufHead = 0; }

                        SortRxedMessagesByAddress();

                        break;
                    }
                    if (Protocol_TCP3500_1048S545G.RxedMessageFrame(bDummy, out rxThis))
                    {
                        bRxEnable = false;

                        MsgReplyTimeout(TMR_TIMEOUT_DIS, 20);

                        RxMessageBuf[bRxMessageBufHead++] = rxThis;
                        if (bRxMessageBufHead == RX_MSG_BUF_SIZE) { bRxMessageBufHead = 0; }

                        SortRxedMessagesByAddress();

                        break;
                    }
                }

                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Handles the oldest queued frame, if there is one, and maps its reply code to the channel
        /// number passed to the devices: 225 to 2, 132 to 1, 241 to 4, 233 and 231 to 5, and 229 to
        /// 6. Any other code is still delivered, with channel 0 and null data.
        /// </summary>
        public static void SortRxedMessagesByAddress()
        {
            byte bChannel = 0;
            byte[] baDataBytes = null;

            if (bRxMessageBufHead != bRxMessageBufTail)
            {
                byte bCmd_code = RxMessageBuf[bRxMessageBufTail].bCmd_code;

                switch(bCmd_code)
                
                {
                    case 225:
                    {
                        baDataBytes = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bChannel = 2;
                        break;
                    }
                    case 132:
                    {                        
                        baDataBytes = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bChannel = 1;
                        break;
                    }
                    case 241:
                    {
                        baDataBytes = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bChannel = 4;
                        break;
                    }
                    case 233:
                    {
                        baDataBytes = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bChannel = 5;
                        break;
                    }
                    case 231:
                    {
                        baDataBytes = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bChannel = 5;
                        break;
                    }
                    case 229:
                    {
                        baDataBytes = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                        bChannel = 6;
                        break;
                    }

                };

                // Starts at index 1 because index 0 holds the Utility logger. Every other entry is
                // cast to Device_TCP3500_1048S545G, so an entry of another type throws
                // InvalidCastException. Devices in broadcast or search mode get every frame; the
                // others get only frames whose address equals their bDevAddr.
                for (int i = 1; i < DeviceManager.DevList.Count; i++)
                {
                    if(((Device_TCP3500_1048S545G)DeviceManager.DevList[i]).bBroadCastEnabled || ((Device_TCP3500_1048S545G)DeviceManager.DevList[i]).bSearchEnabled)
                    {
                         DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bReceiverAddress, bChannel, baDataBytes);
                    }
                    else
                    {
                        if (RxMessageBuf[bRxMessageBufTail].bReceiverAddress == DeviceManager.DevList[i].bDevAddr)
                        {
                            DeviceManager.DevList[i].AddRxedEvent(RxMessageBuf[bRxMessageBufTail].bReceiverAddress, bChannel, baDataBytes);
                        }

                    }
                }
                ((Utility)DeviceManager.DevList[0]).AddMessage(true, RxMessageBuf[bRxMessageBufTail].bReceiverAddress, baDataBytes);

                // Moving the tail after dispatch frees the slot; with ReadRxData adding one frame
                // at a time, this leaves the ring empty again.
                bRxMessageBufTail++;
                if (bRxMessageBufTail == RX_MSG_BUF_SIZE) { bRxMessageBufTail = 0; }
            }
        }


                                
        //**** Timeout timer ****
        static void MsgReplyTimeout(bool enable, ushort uiTimeOut1Ms)
        {
            // Enabling turns milliseconds into ticks by integer division by the 10 ms interval: 20
            // gives 2, 500 gives 50, and anything under 10 gives 0, which times out on the first
            // tick. The timed-out flag and the counter are cleared before the timer starts.
            if (enable)
            {
                uiMsgReplyTimeOut = (ushort)(uiTimeOut1Ms / System.Convert.ToUInt16(tmrMsgReplyTimeOut.Interval.Milliseconds));

                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;

                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else if (!enable && tmrMsgReplyTimeOut.IsEnabled)
            {

                // Disabling acts only on a running timer and clears the timed-out flag; the tick
                // counter is reset on the next enable instead.
                tmrMsgReplyTimeOut.IsEnabled = false;

                bMsgReplyTimeOuted = false;

            }
        }

        /// <summary>
        /// Counts timer ticks while a reply is awaited; when the configured number of ticks
        /// has passed, the timer stops and the reply is marked as timed out so the
        /// transmit thread can go on with the next queued message.
        /// </summary>
        private static void tmrMsgReplyTimeOut_Tick(object sender, EventArgs e)
        {
            // With a limit of 2, counts 1 and 2 pass and the third tick ends the wait.
            uiMsgReplyTimeOutTickCnt++;
            if (uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut)
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
            }
        }

        private static bool _bSerialComEnabled = false;
        static public bool bSerialComEnabled
        { get { return _bSerialComEnabled; } set { _bSerialComEnabled = value; } }

        private static void tmrSerial_Tick(object sender, EventArgs e)
        {
           
        }

        static private winMainWindow _winMain = null;
        static public winMainWindow winMain
        { get { return _winMain; } set { _winMain = value; } }

       

        /// <summary>
        /// Reports idle only when no reply wait is running or pending and the main queue is empty;
        /// the COMport2 ring is not checked.
        /// </summary>
        public static bool NoMoreMessagesExpected()
        {

            if (!tmrMsgReplyTimeOut.IsEnabled && !bRxEnable && bTxMessageBufTail == bTxMessageBufHead)
                return true;
            else
                return false;
        }

    }
}
