/*
 * Builds framed commands for devices on a serial link, queues them in ring buffers and sends them
 * from a worker thread; a second worker thread assembles received bytes into frames and hands each
 * frame to the matching device objects. The TxMsg_ methods build a payload,
 * CreateCompleteTxMessage wraps it in a header and checksum, and SendMessage copies it into the
 * queue that SendTxData drains to COMport. SendTxData sends one frame, then waits until ReadRxData
 * completes a reply frame or the reply timer expires. Two DispatcherTimers count 100 ms ticks, one
 * for reply waits and one for half-received frames. EnableSerialCom must run first, since it
 * starts both threads and hooks up both timers.
 */
using System;
using JalraRen;
using System.Threading; //used for thread
using System.Windows.Threading; //used for timer

namespace JalraRen.TXP4000_1110G
{
    //TXP SerialCom structure
    public static class SerialCom_TXP4000_1110G
    {

        #region voids
        /// <summary>
        /// Returns false only when asked to enable while a thread flag is still set but the link is
        /// not marked enabled; every other call returns true. Each enable creates new Thread
        /// objects. Each loop also checks that it is still the thread stored in readThread or
        /// writeThread, so replacing them ends any older loop.
        /// </summary>
        public static bool EnableSerialCom( bool bEnable )
        {
            if ( bEnable && !bSerialComEnabled ) //Initialize if not initialized
            {
                if ( ( !bReadThreadEnable ) && ( !bWriteThreadEnable ) )
                {
                    readThread = new Thread( ReadRxData );
                    writeThread = new Thread( SendTxData );
                    // The flag is set before Start so the thread's while-condition holds on its
                    // first check; set afterwards, the loop could exit at once.
                    bReadThreadEnable = true;
                    if( readThread.ThreadState != ThreadState.Stopped )
                        readThread.Start();
                    bWriteThreadEnable = true;
                    if ( writeThread.ThreadState != ThreadState.Stopped )
                        writeThread.Start();
                    writeThread.Priority = ThreadPriority.Highest;
                    readThread.Priority = ThreadPriority.Highest;
                    bSerialComEnabled = true;

                    // Removing the handler before adding it keeps exactly one subscription when
                    // the link is enabled again after a disable. Removing a handler that is not
                    // attached does nothing.
                    tmrMsgRxTimeout.Tick -= new EventHandler( tmrMsgRxTimeout_Tick );
                    tmrMsgRxTimeout.Tick += new EventHandler( tmrMsgRxTimeout_Tick );
                    // 100 ms is the tick unit. MsgReplyTimeout and MsgRxTimeout divide their
                    // millisecond limits by this interval.
                    tmrMsgRxTimeout.Interval = new TimeSpan( 0, 0, 0, 0, 100 );
                    tmrMsgRxTimeout.Start();
                    // Start followed by IsEnabled = false leaves the timer hooked up but stopped,
                    // until a timeout helper enables it.
                    tmrMsgRxTimeout.IsEnabled = false;

                    tmrMsgReplyTimeOut.Tick -= new EventHandler( tmrMsgReplyTimeOut_Tick );
                    tmrMsgReplyTimeOut.Tick += new EventHandler( tmrMsgReplyTimeOut_Tick );
                    tmrMsgReplyTimeOut.Interval = new TimeSpan( 0, 0, 0, 0, 100 );
                    tmrMsgReplyTimeOut.Start();
                    tmrMsgReplyTimeOut.IsEnabled = false;

                    return true;
                }
                else return false;
            }
            else if ( !bEnable && bSerialComEnabled ) //Deinitialize if initialized
            {
                // Only the flags are cleared. The threads are not joined, so each ends at its next
                // loop check and may still be finishing a pass when this returns.
                bReadThreadEnable = false;
                bWriteThreadEnable = false;
                bSerialComEnabled = false;
                return true;
            }
            return true;
        }
        #endregion

        #region Tx message functions

        //Set output voltage
        public static void TxMsg_SetOutputVoltage( byte bDevAddr, double dVoltage, bool bOutEnabled, bool bClearErrors, bool bSendOver2ndCOM, bool bSaveToEeprom )
        {
            // Control bits: 0x04 output on, 0x01 clear errors, 0x10 save to EEPROM. For example,
            // output on with clear errors gives 0x05.
            ushort uiCtrlFlags;
            if ( bOutEnabled ) uiCtrlFlags = 0x04; else uiCtrlFlags = 0;
            if ( bClearErrors ) uiCtrlFlags |= 0x01;
            if ( bSaveToEeprom ) uiCtrlFlags |= 0x10;
            // Converts the voltage into raw counts using the channel's unit factor. If that factor
            // were 100, 12.34 would become 1234; the ushort casts below drop the fraction.
            dVoltage *= Protocol_TXP4000_1110G.saChannels[(int)Protocol_TXP4000_1110G.enChannelIDs.VSENSE_A_VALUE].uiUnit;

            if ( !bSendOver2ndCOM )
            {
                byte[] baTxMsgBuf = new byte[0];
                // The layout is channel code, read/write byte, then the write arguments. Indexes
                // up to 5 are written, so the channel's write length must be at least 4.
                byte[] baPayload = new byte[Protocol_TXP4000_1110G.saChannels[(int)Protocol_TXP4000_1110G.enChannelIDs.VSENSE_A_VALUE].bWriteArgsLengthInBytes + 2];

                baPayload[0] = Protocol_TXP4000_1110G.saChannels[(int)Protocol_TXP4000_1110G.enChannelIDs.VSENSE_A_VALUE].bChannel_code;
                // 0x80 marks a write; the read builders in this class put 0 here.
                baPayload[1] = ( byte ) 0x80; //Set bits[6..0]
                // Big-endian, high byte first: 1234 (0x04D2) goes out as 0x04 then 0xD2.
                baPayload[2] = ( byte ) ( ( ushort ) dVoltage >> 8 );
                baPayload[3] = ( byte ) ( ( ushort ) dVoltage & 0xff );
                baPayload[4] = ( byte ) ( uiCtrlFlags >> 8 );
                baPayload[5] = ( byte ) ( uiCtrlFlags & 0xff );

                baTxMsgBuf = CreateCompleteTxMessage( bDevAddr, baPayload, 1 );
                // Queued without a reply wait. The send thread still arms the reply timer before
                // every write, so the next frame is held until a frame arrives or the timer runs
                // out.
                SendMessage( baTxMsgBuf, false ); //do not wait reply
            }
            else
            {
                // Frames for the second port get no header from CreateCompleteTxMessage. Only the
                // low flag byte is sent, and every flag bit set above fits in it.
                byte[] baPayload = new byte[5];

                baPayload[0] = Protocol_TXP4000_1110G.saChannels[(int)Protocol_TXP4000_1110G.enChannelIDs.VSENSE_A_VALUE].bChannel_code;
                baPayload[1] = ( byte ) ( ( ushort ) dVoltage >> 8 );
                baPayload[2] = ( byte ) ( ( ushort ) dVoltage & 0xff );
                baPayload[3] = ( byte ) ( uiCtrlFlags & 0xff );
                // The length passed is 4, so the CRC covers bytes 0 to 3 and is stored in the last
                // byte.
                baPayload[4] = ( byte ) Protocol_TXP4000_1110G.CRC8( baPayload, baPayload.Length - 1 );

                SendMessage2ndCOM( baPayload, false ); //do not wait reply
            }
        }




        //Write DebugStatusWord
        public static ushort[] TxMsg_WriteDebugStatusWord( byte bReceiverAddress, ushort uiData )
        {
		
            // Channel code, write marker, then the 16-bit word big-endian.
            byte[] baPayload = new byte[Protocol_TXP4000_1110G.saChannels	[(int)Protocol_TXP4000_1110G.enChannelIDs.DEBUG_STATUS_WORD].bWriteArgsLengthInBytes + 2];
            byte[] baTxBuffer = new byte[0];

            baPayload[0] = Protocol_TXP4000_1110G.saChannels	[(int)Protocol_TXP4000_1110G.enChannelIDs.DEBUG_STATUS_WORD].bChannel_code;
            baPayload[1] = ( byte ) 0x80; //Set bits[6..0]
            // The value 0xFFFF is not sent as is; it is replaced by 0x0000.
            if ( uiData != 0xFFFF )
            {
                baPayload[2] = ( byte ) ( uiData >> 8 );
                baPayload[3] = ( byte ) ( uiData & 0xff );
            }
            else
            {
                baPayload[2] = 0;
                baPayload[3] = 0;
            }

            baTxBuffer = CreateCompleteTxMessage( bReceiverAddress, baPayload, 1 );
            SendMessage( baTxBuffer, true ); //Wait reply
            // Always returns null. The reply reaches the device objects through ReadRxData and
            // SortRxedMessagesByAddress, not through this return value.
            return null;
        }

        //write prepared message to Txmessage buffer
        public static bool TxMsg_WriteBootloader
        (
            byte bReceiverAddress, 
            ushort uiBootControl,
            ushort uiPacketNumber,
            byte[] baPacketData,
            bool bWaitReply 
        )
        {

            // The packet data starts at index 5, so this layout assumes bWriteArgsLengthInBytes is
            // 5. The extra byte holds a CRC8 over every payload byte before it.
            byte[] baPayload = new byte[Protocol_TXP4000_1110G.saChannels	[(int)Protocol_TXP4000_1110G.enChannelIDs.BOOT_LOADER].bWriteArgsLengthInBytes 
                + baPacketData.Length + 1];//crc8
            // With a 3-byte packet, the payload is 5 + 3 + 1 = 9 bytes: data at indexes 5 to 7 and
            // the CRC at 8.
            byte[] baTxMsgBuf = new byte[0];

            //build message
            baPayload[0] = Protocol_TXP4000_1110G.saChannels	[(int)Protocol_TXP4000_1110G.enChannelIDs.BOOT_LOADER].bChannel_code;
            baPayload[1] = ( byte ) 0x80; //Set bits[6..0]
            // Only the low byte of uiBootControl fits here.
            baPayload[2] = ( byte )( uiBootControl ); //Set bits[6..0]
            // The packet number is big-endian, so packet 258 (0x0102) is sent as 0x01, 0x02.
            baPayload[3] = ( byte ) ( uiPacketNumber >> 8 );
            baPayload[4] = ( byte ) ( uiPacketNumber & 0xff );

            for ( int i = 0; i <= baPacketData.Length-1; i++)
            {
                baPayload[5+i] = baPacketData[i];
            }

            baPayload[5+baPacketData.Length] = ( byte ) Protocol_TXP4000_1110G.CRC8( baPayload, baPayload.Length-1);
            baTxMsgBuf = CreateCompleteTxMessage( bReceiverAddress, baPayload, 1 );
            SendMessage( baTxMsgBuf, true );
            return true;
        }

        //Read channel value
        public static ushort[] TxMsg_ReadChnannelVal( byte bReceiverAddress, byte bChannelID, ushort uiData )
        {
            // bChannelID indexes saChannels directly. Only the code and the read marker are set;
            // any read-argument bytes stay 0.
            byte[] baPayload = new byte[Protocol_TXP4000_1110G.saChannels	[(int)bChannelID].bReadArgsLengthInBytes + 2];
            byte[] baTxBuffer = new byte[0];

            baPayload[0] = Protocol_TXP4000_1110G.saChannels	[(int)bChannelID].bChannel_code;
            baPayload[1] = 0; 

            baTxBuffer = CreateCompleteTxMessage( bReceiverAddress, baPayload, 1 );
            SendMessage( baTxBuffer, true ); //Wait reply
            return null;
        }

        //Write channel value
        public static ushort[] TxMsg_WriteChnannelVal( byte bReceiverAddress, byte bChannelID, byte[] bData ,byte bResponseRequest )
        {
            // bData must hold at least the channel's write-argument length, or the copy loop
            // throws IndexOutOfRangeException.
            byte[] baPayload = new byte[Protocol_TXP4000_1110G.saChannels	[(int)bChannelID].bWriteArgsLengthInBytes + 2];
            byte[] baTxMsgBuf = new byte[0];

            baPayload[0] = Protocol_TXP4000_1110G.saChannels	[(int)bChannelID].bChannel_code;
            baPayload[1] = ( byte ) 0x80; //Set bits[6..0]
            
            if ( Protocol_TXP4000_1110G.saChannels	[(int)bChannelID].bWriteArgsLengthInBytes > 0 )
            {
                for ( int i = 0; i < Protocol_TXP4000_1110G.saChannels[(int)bChannelID].bWriteArgsLengthInBytes; i++ )
                {
                    baPayload[2 + i] = bData[i];
                }
            }

            // Unlike the other builders, this passes the caller's response request straight into
            // header byte 4.
            baTxMsgBuf = CreateCompleteTxMessage( bReceiverAddress, baPayload, bResponseRequest );
            SendMessage( baTxMsgBuf, true ); //Wait reply
            return null;
        }

        //Write EEPROM value
        public static ushort[] TxMsg_WriteEepromData( byte bReceiverAddress, byte bDataPointer, ushort uiLength, byte[] baEepromData, bool bCustomerOnly )
        {
            // Room for code, marker, the write arguments and the data. The data is copied from
            // index 4, right after the two pointer bytes.
            byte[] baPayload = new byte[baEepromData.Length + Protocol_TXP4000_1110G.saChannels[(int)Protocol_TXP4000_1110G.enChannelIDs.CUSTOMER_EEPROM_CONTENT].bWriteArgsLengthInBytes + 2];
            byte[] baTxMsgBuf = new byte[0];

            // When baEepromData is empty, neither branch sets baPayload[0], so it stays 0.
            if ( bCustomerOnly )
            {
                if ( baEepromData.Length != 0 )
                {
                    baPayload[0] = Protocol_TXP4000_1110G.saChannels[(int)Protocol_TXP4000_1110G.enChannelIDs.CUSTOMER_EEPROM_CONTENT].bChannel_code;
                }
            }
            else
            {
                if ( baEepromData.Length != 0 )
                {
                    baPayload[0] = Protocol_TXP4000_1110G.saChannels[(int)Protocol_TXP4000_1110G.enChannelIDs.SERVICE_EEPROM_CONTENT].bChannel_code;
                }
            }

            baPayload[1] = ( byte ) 0x80; //Set bits[6..0]
            // bDataPointer is a byte, so shifting it by 8 always gives 0. The high address byte is
            // 0 and the pointer goes in the low byte.
            baPayload[2] = ( byte ) ( bDataPointer >> 8 );
            baPayload[3] = ( byte ) ( bDataPointer & 0xff );
            for ( int i = 0; i < baEepromData.Length; i++ )
            {
                baPayload[4 + i] = baEepromData[i];
            }

            // Header byte 4 asks for no response, yet the message is queued with a reply wait.
            // SendTxData holds until a frame arrives or the reply timer expires.
            baTxMsgBuf = CreateCompleteTxMessage( bReceiverAddress, baPayload, 0 );
            SendMessage( baTxMsgBuf, true ); //Wait reply
            return null;
        }

        //Read EEPROM value
        public static ushort[] TxMsg_ReadEepromData( byte bReceiverAddress, byte bDataPointer, ushort uiLength, bool bCustomerOnly )
        {
            // Both EEPROM areas are sized from the customer channel's read length. Indexes 0 to 4
            // are written, so that length must be at least 3.
            byte[] baPayload = new byte[Protocol_TXP4000_1110G.saChannels[(int)Protocol_TXP4000_1110G.enChannelIDs.CUSTOMER_EEPROM_CONTENT].bReadArgsLengthInBytes +2];
            byte[] baTxMsgBuf = new byte[0];

            if ( bCustomerOnly )
            {
                baPayload[0] = Protocol_TXP4000_1110G.saChannels[(int)Protocol_TXP4000_1110G.enChannelIDs.CUSTOMER_EEPROM_CONTENT].bChannel_code;
            }
            else
            {
                baPayload[0] = Protocol_TXP4000_1110G.saChannels[(int)Protocol_TXP4000_1110G.enChannelIDs.SERVICE_EEPROM_CONTENT].bChannel_code;
            }

            baPayload[1] = ( byte ) 0; //Read
            baPayload[2] = ( byte ) ( bDataPointer >> 8 );
            baPayload[3] = ( byte ) ( bDataPointer & 0xff );
            // Only the low byte of uiLength is sent: 300 goes out as 44.
            baPayload[4] = ( byte ) uiLength;

            baTxMsgBuf = CreateCompleteTxMessage( bReceiverAddress, baPayload, 1 );
            SendMessage( baTxMsgBuf, true ); //Wait reply
            return null;
        }

        //Read Calirbation datat
        public static ushort[] TxMsg_ReadCalibrationData( byte bReceiverAddress, byte bCalibPointer, ushort uiData )
        {
            byte[] baPayload = new byte[Protocol_TXP4000_1110G.saChannels[(int)Protocol_TXP4000_1110G.enChannelIDs.CALIBRATION_DATA].bReadArgsLengthInBytes +2];
            byte[] baTxBuffer = new byte[0];

            baPayload[0] = Protocol_TXP4000_1110G.saChannels[(int)Protocol_TXP4000_1110G.enChannelIDs.CALIBRATION_DATA].bChannel_code;
            baPayload[1] = ( byte ) 0; //Read
            // The read request carries just the calibration pointer after the read marker.
            baPayload[2] = bCalibPointer;

            baTxBuffer = CreateCompleteTxMessage(bReceiverAddress, baPayload, 1 );
            SendMessage( baTxBuffer, true ); //Wait reply
            return null;
        }

        //Write Calirbation datat
        public static bool TxMsg_WriteCalibrationData( byte bReceiverAddress, byte bCalibPointer, ushort uiData )
        {
            byte[] baPayload = new byte[Protocol_TXP4000_1110G.saChannels[(int)Protocol_TXP4000_1110G.enChannelIDs.CALIBRATION_DATA].bWriteArgsLengthInBytes +2];
            byte[] baTxMsgBuf = new byte[0];

            baPayload[0] = Protocol_TXP4000_1110G.saChannels[(int)Protocol_TXP4000_1110G.enChannelIDs.CALIBRATION_DATA].bChannel_code;
            baPayload[1] = ( byte ) 0x80; //Set bits[6..0]
            // Pointer first, then the 16-bit value big-endian.
            baPayload[2] = bCalibPointer;
            baPayload[3] = ( byte ) ( uiData >> 8 );
            baPayload[4] = ( byte ) ( uiData & 0xff );

            baTxMsgBuf = CreateCompleteTxMessage( bReceiverAddress, baPayload, 0 );
            // No response is requested and none is awaited, but the reply timer armed before the
            // write still holds the next send.
            SendMessage( baTxMsgBuf, false ); //do not wait reply
            return true;
        }


        #endregion

        #region read message functions

        //read send value command
        public static ushort RxMsg_SendChannelValue( byte[] baRxMsgData, out byte bCtrlStatus )
        {
            // Byte 7 of the received frame is returned as bCtrlStatus. It is read before any
            // length check, so the array needs at least 8 bytes.
            bCtrlStatus = baRxMsgData[7];

            // byte[1] is the frame byte count. More than 10 means the value bytes 8 and 9 come
            // before the checksum, read big-endian, so 0x01 0x2C gives 300. Otherwise 0xFFFF
            // signals no value.
            if ( baRxMsgData[1]>10 )
            {
                ushort uiReturnVal = ( ushort ) ( ( ushort ) ( baRxMsgData[9] & 0xff ) + ( baRxMsgData[8] << 8 ) );
                return uiReturnVal;
            }
            else
            {
                return 0xFFFF;
            }
        }

        //read FirmwareVersionID
        public static string RxMsg_SendFwValue( byte[] baRxMsgData, out byte bCtrlStatus )
        {
            // Six bytes, 8 to 13, are each printed with at least two digits. Bytes 1,2,3,4,5,6
            // give "01.02.03-04.05.06", and a byte above 99 prints three digits. The array must
            // hold at least 14 bytes.
            string sFirmwareVersion = ( baRxMsgData[8] & 0xff ).ToString("00" ) + "."
                + ( baRxMsgData[9] & 0xff ).ToString( "00" ) + "."
                + ( baRxMsgData[10] & 0xff ).ToString( "00" )+ "-"
                + ( baRxMsgData[11] & 0xff ).ToString( "00" ) + "."
                + ( baRxMsgData[12] & 0xff ).ToString( "00" ) + "."
                + ( baRxMsgData[13] & 0xff ).ToString( "00" );


            bCtrlStatus = baRxMsgData[7];
            return sFirmwareVersion;
        }

        //read DebugStatus
        public static ushort[] RxMsg_ReadDebugStatusWordValue( byte[] baRxMsgData, out byte bCtrlStatus )
        {
            // Reads four big-endian words from bytes 8 to 15 without checking the frame length, so
            // the array must hold at least 16 bytes.
            ushort[] swValue = new ushort[4];
            bCtrlStatus = baRxMsgData[7];
            swValue[0] = ( ushort ) ( ( ushort ) ( baRxMsgData[9] & 0xff ) + ( baRxMsgData[8] << 8 ) ); //VMON
            swValue[1] = ( ushort ) ( ( ushort ) ( baRxMsgData[11] & 0xff ) + ( baRxMsgData[10] << 8 ) ); //PMON
            swValue[2] = ( ushort ) ( ( ushort ) ( baRxMsgData[13] & 0xff ) + ( baRxMsgData[12] << 8 ) ); //VSET
            swValue[3] = ( ushort ) ( ( ushort ) ( baRxMsgData[15] & 0xff ) + ( baRxMsgData[14] << 8 ) ); //CtrlStatus
            return swValue;
        }

        //read EEPROM value
        public static byte[] RxMsg_ReadEepromData( byte[] baRxMsgData, out byte bCtrlStatus, out ushort bEepromAddress )
        {
            byte[] baReturnVal = null;

            bCtrlStatus = baRxMsgData[7];
            // Checks the array length, not the count byte at index 1.
            if ( baRxMsgData.Length >= 4 + 6 + 1 ) //lenghth>=11)
            {
                // Removes 8 bytes of header, code and status, 2 address bytes and 1 checksum. A
                // 20-byte frame gives 9 data bytes copied from index 10, and an 11-byte frame
                // gives an empty array. Shorter frames return null with address 0.
                baReturnVal = new byte[baRxMsgData.Length - 8 - 2 - 1];
                bEepromAddress = ( ushort ) ( ( baRxMsgData[8] << 8 ) + ( ushort ) ( baRxMsgData[9] & 0xff ) );
                Array.Copy( baRxMsgData, 10, baReturnVal, 0, baReturnVal.Length );
            }
            else
            {
                bEepromAddress = 0;
            }

            return baReturnVal;
        }

        //read calibration value
        public static ushort RxMsg_ReadCalibrationData( byte[] baRxMsgData, out byte bCtrlStatus, out byte bCalibrPointer )
        {
            ushort uiReturnVal = 0;
            bCalibrPointer = 0;
            bCtrlStatus = baRxMsgData[7];
            // The pointer is set even when the frame is too short to hold a value and 0xFFFF is
            // returned.
            bCalibrPointer = ( byte ) ( baRxMsgData[8] & 0xff );

            // The pointer sits at byte 8 and the value at bytes 9 and 10, before the checksum, so
            // the count must exceed 11.
            if ( baRxMsgData[1] > 11 )
            {
                uiReturnVal = ( ushort ) ( ( ushort ) ( baRxMsgData[10] & 0xff ) + ( baRxMsgData[9] << 8 ) );
                return uiReturnVal;
            }
            else
            {
                return 0xFFFF;
            }
        }
        #endregion

        #region send functions
        /// <summary>
        /// Each ring keeps one slot empty to tell full from empty, so at most 39 messages wait in a
        /// 40-slot buffer.
        /// </summary>
        public const byte RX_MSG_BUF_SIZE = 40;
        public const byte TX_MSG_BUF_SIZE = 40;
        /// <summary>
        /// Named values for the bWaitReply argument of SendMessage.
        /// </summary>
        public const bool WAIT_REPLY = true;
        public const bool NO_REPLY = false;
        private const bool TMR_TIMEOUT_EN = true;
        private const bool TMR_TIMEOUT_DIS = false;
        public static byte[] baDeviceAddressList;
        /// <summary>
        /// Filled at the head and drained at the tail, both from the read thread. ReadRxData stores
        /// a frame and SortRxedMessagesByAddress consumes the oldest one.
        /// </summary>
        public static Protocol_TXP4000_1110G.RxMessage[] RxMessageBuf = new Protocol_TXP4000_1110G.RxMessage[RX_MSG_BUF_SIZE];
        public static Protocol_TXP4000_1110G.TxMessage[] saTxMessageBuf = new Protocol_TXP4000_1110G.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bRxMessageBufTail = 0;
        public static byte bRxMessageBufHead = 0;
        public static byte bTxMessageBufTail = 0;
        public static byte bTxMessageBufHead = 0;
        /// <summary>
        /// Guards only tail updates, which both ResetTxBuffer and SendTxData make. Head updates in
        /// SendMessage happen without the lock.
        /// </summary>
        private static readonly object oTxTailLock = new object();

        /// <summary>
        /// Queue for the second port. SendTxData drains it one entry per sending pass, with no
        /// reply wait or timer.
        /// </summary>
        public static Protocol_TXP4000_1110G.TxMessage[] saTxMessageBuf2ndCOM = new Protocol_TXP4000_1110G.TxMessage[TX_MSG_BUF_SIZE];
        public static byte bTxMessageBufTail2ndCOM = 0;
        public static byte bTxMessageBufHead2ndCOM = 0;

        //write prepared message to Txmessage buffer
        public static bool SendMessage( byte[] baTxMessageData, bool bWaitReply )
        {
            // The message is copied, so the caller may reuse its array. Head equal to tail means
            // the queue is empty, so a message that would make them equal is dropped. The head
            // wraps at TX_MSG_BUF_SIZE.
            if ( ( bTxMessageBufHead + 1 ) % TX_MSG_BUF_SIZE == bTxMessageBufTail )
            {
                return false;
            }
            // Returns false and drops the message when the queue is full. Otherwise the message is
            // copied into a fresh array in the head slot.
            saTxMessageBuf[bTxMessageBufHead].baTxMessage = new byte[baTxMessageData.Length];
            for ( int i = 0; i < baTxMessageData.Length; i++ )
            {
                saTxMessageBuf[bTxMessageBufHead].baTxMessage[i] = baTxMessageData[i];
            }

            saTxMessageBuf[bTxMessageBufHead].bWaitReply = bWaitReply;
            bTxMessageBufHead++;

            if ( bTxMessageBufHead == TX_MSG_BUF_SIZE )
            {
                bTxMessageBufHead = 0;
            }
            return true;
        }

        //write prepared message to Txmessage buffer
        public static bool SendMessage2ndCOM ( byte[] baTxMessageData, bool bWaitReply )
        {
            // Same ring logic as SendMessage, applied to the second port's queue and indexes.
            if ( ( bTxMessageBufHead2ndCOM + 1 ) % TX_MSG_BUF_SIZE == bTxMessageBufTail2ndCOM )
            {
                return false;
            }
            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage = new byte[baTxMessageData.Length];
            for ( int i = 0; i < baTxMessageData.Length; i++ )
            {
                saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].baTxMessage[i] = baTxMessageData[i];
            }

            saTxMessageBuf2ndCOM[bTxMessageBufHead2ndCOM].bWaitReply = bWaitReply;
            bTxMessageBufHead2ndCOM++;

            if ( bTxMessageBufHead2ndCOM == TX_MSG_BUF_SIZE )
            {
                bTxMessageBufHead2ndCOM = 0;
            }
            return true;
        }

        //clear txbuffer
        public static void ResetTxBuffer()
        {
            // Moving the tail to the head discards every pending message. A frame already being
            // written still goes out, and SendTxData sees the changed tail and does not advance
            // it.
            lock ( oTxTailLock )
            {
                bTxMessageBufTail = bTxMessageBufHead;
            }
        }
        #endregion
        //create message from tx data
        public static byte[] CreateCompleteTxMessage( byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest )
        {
            // The frame is a 6-byte header, then the payload, then one checksum byte.
            byte[] baReturnMessage = new byte[bTxdata.Length + 6+1];
            // The sum is kept in a ushort, but only its low byte is used, so wrapping past 65535
            // would not change the result.
            ushort uiTmp = ( byte )0;

            baReturnMessage[0] = 0xFF;
            // Counts every byte, checksum included. A payload above 248 bytes overflows the byte
            // and is stored truncated.
            baReturnMessage[1] = ( byte ) ( 7 + ( byte ) bTxdata.Length ); //byte count is 6+bTxdata.Length + 1(checksum)
            baReturnMessage[2] = bReceiverAddr; //Receiver adddr
            baReturnMessage[3] = Protocol_TXP4000_1110G.SenderAddress; //Sender addr
            baReturnMessage[4] = bReplyRequest; //Response request
            baReturnMessage[5] = ( byte ) 1; //qos

            for ( int i = 0; i < bTxdata.Length; i++ )
            {
                baReturnMessage[6 + i] = bTxdata[i];
            }

            //add checksum
            for ( int i = 0; i < baReturnMessage.Length - 1; i++ )
            {
                // The checksum is the sum of all preceding bytes modulo 256. Header FF 09 05 01 01
                // 01 with payload 10 00 sums to 288 (0x120), so the checksum is 0x20.
                uiTmp += baReturnMessage[i];
            }

            baReturnMessage[baReturnMessage.Length - 1] = ( byte ) ( uiTmp & 0xff );

            return baReturnMessage;
        }

        //thread functions
        //send tx data thread
        public static void SendTxData() //executed in separate thread
        {
            // bRxEnable is true while a reply is awaited; ReadRxData and the reply timer tick
            // clear it.
            bRxEnable = false;
            while ( bWriteThreadEnable && ( Thread.CurrentThread == writeThread ) )
            {
                //check timeout
                if ( bMsgReplyTimeOuted && bRxEnable )
                {
                    // A timeout while waiting ends the wait so the queue can move on.
                    bRxEnable = false; //re enable
                    bMsgReplyTimeOuted = false; //reset timeout flag
                }

                // Sends only when no reply is awaited and the reply timer is stopped. This timer
                // is stopped by ReadRxData on a complete frame or by its tick on expiry.
                if ( !bRxEnable && !tmrMsgReplyTimeOut.IsEnabled ) //wait until rx is replied (or if timeout is asserted)
                {
                    // A snapshot of the tail lets the code after the write tell whether
                    // ResetTxBuffer moved it meanwhile.
                    byte bSentTail = bTxMessageBufTail;
                    if ( bTxMessageBufHead != bSentTail ) //if buffer is not empty
                    {
                        // The timer is armed before every write, even for messages that want no
                        // reply, then the frame is written to COMport and logged on device 0 as
                        // outgoing. The receiver address byte has bit 7 masked off for the log.
                        MsgReplyTimeout( true, 500 );
                        //send
                        COMport.Write( saTxMessageBuf[bSentTail].baTxMessage.Length, saTxMessageBuf[bSentTail].baTxMessage );
                        ( (Utility) DeviceManager.DevList[0]).AddMessage( false, (byte) (saTxMessageBuf[bSentTail].baTxMessage[2]&0x7F), saTxMessageBuf[bSentTail].baTxMessage );
                        // Marks a reply as awaited so the next complete received frame clears the
                        // wait.
                        if ( saTxMessageBuf[bSentTail].bWaitReply )
                        {
                            MsgReplyTimeout( true, 500);
                            bRxEnable = true;
                        }

                        //move buffer pointer, unless ResetTxBuffer moved it during the write
                        lock ( oTxTailLock )
                        {
                            // Advances past the sent slot only if the tail is unchanged, so a
                            // concurrent reset is not overwritten.
                            if ( bTxMessageBufTail == bSentTail )
                            {
                                bTxMessageBufTail = ( byte ) ( ( bSentTail + 1 ) % TX_MSG_BUF_SIZE );
                            }
                        }

                        //com activity
                        COMport.ComBinding.bComActivity = !COMport.ComBinding.bComActivity;
                    }

                    // Second-port frames go out in the same gated pass, with no lock, timer or
                    // reply wait.
                    if ( bTxMessageBufHead2ndCOM != bTxMessageBufTail2ndCOM ) //if buffer is not empty
                    {
                        COMport2.Write( saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage.Length, saTxMessageBuf2ndCOM[bTxMessageBufTail2ndCOM].baTxMessage );
                        bTxMessageBufTail2ndCOM++;
                        if ( bTxMessageBufTail2ndCOM == TX_MSG_BUF_SIZE )
                        {
                            bTxMessageBufTail2ndCOM = 0;
                        }
                    }
                    // Passes that attempt a send sleep 10 ms in all; passes blocked by a wait
                    // sleep only the 2 ms below.
                    System.Threading.Thread.Sleep(8);
                }
                System.Threading.Thread.Sleep( 2 );
            }
        }
        public static bool _bLockThread = true;
        /// <summary>
        /// Shared by both worker threads and the reply timer's tick handler.
        /// </summary>
        public static bool bRxEnable = false;
        /// <summary>
        /// DispatcherTimer ticks run on the dispatcher it belongs to, not on the worker threads
        /// that enable or stop it.
        /// </summary>
        public static DispatcherTimer tmrMsgReplyTimeOut = new DispatcherTimer();
        public static DispatcherTimer tmrMsgRxTimeout = new DispatcherTimer();
        private static bool bMsgReplyTimeOuted = false;
        /// <summary>
        /// Tick counter and limit for the reply wait; the timeout is reached when the counter
        /// exceeds the limit.
        /// </summary>
        private static ushort uiMsgReplyTimeOutTickCnt = 0;
        private static ushort uiMsgReplyTimeOut = 0;
        private static bool bMsgRxTimeOuted = false;
        /// <summary>
        /// Tick counter and limit for the gap between received bytes of one frame.
        /// </summary>
        private static ushort uiMsgRxTimeOutTickCnt = 0;
        private static ushort uiMsgRxTimeOut = 0;

        //thread
        public static Thread readThread;
        public static Thread writeThread;
        /// <summary>
        /// Plain wrappers over the public backing fields declared just below.
        /// </summary>
        public static bool bReadThreadEnable { get { return _bReadThreadEnable; } set { _bReadThreadEnable = value; } }
        public static bool bWriteThreadEnable { get { return _bWriteThreadEnable; } set { _bWriteThreadEnable = value; } }
        public static bool _bReadThreadEnable = false;
        public static bool _bWriteThreadEnable = false;
        public static bool bSerialComEnabled { get { return _bSerialComEnabled; } set { _bSerialComEnabled = value; } }
        private static bool _bSerialComEnabled = false;
        //TXP Interface
        public static winMainWindow winMain { get { return _winMain; } set { _winMain = value; } }
        private static winMainWindow _winMain;
        //read message thread
        public static void ReadRxData() //executed in separate thread
        {
            byte bRxByte = 0;
            
            // Drains every byte COMport has buffered, then sleeps 1 ms before polling again.
            while ( bReadThreadEnable && ( Thread.CurrentThread == readThread ) )
            {
                //read com data
                while ( COMport.GetFifoByte( out bRxByte ) )
                {
                    // Each byte restarts the 200 ms inter-byte timer, so a frame that stops
                    // halfway is dropped once the line stays silent.
                    MsgRxTimeout( true, 200 );

                    Protocol_TXP4000_1110G.RxMessage msgRx;

                    // RxedMessageFrame returns true when this byte completes a frame. Any complete
                    // frame then ends the reply wait, whichever device sent it.
                    if (Protocol_TXP4000_1110G.RxedMessageFrame( bRxByte, out msgRx ) )
                    {
                        //add buffers
                        bRxEnable = false;
                        MsgReplyTimeout( false, 500 );
                        // No full check is needed here, because each stored frame is dispatched
                        // right away, so the tail keeps pace with the head.
                        RxMessageBuf[bRxMessageBufHead] = msgRx;
                        bRxMessageBufHead++;
                        if ( bRxMessageBufHead == RX_MSG_BUF_SIZE ) bRxMessageBufHead = 0;
                        // The frame is complete, so the inter-byte timer is stopped.
                        MsgRxTimeout( false, 200 );
                        SortRxedMessagesByAddress();
                    }
                }

                Thread.Sleep( 1 );
            }
        }

        public static void SortRxedMessagesByAddress()
        {
            byte bChannelID = 0;
            byte[] baData = null;
            

            // Handles only the oldest stored frame. Each call follows one stored frame, so one
            // frame is handled per call.
            if ( bRxMessageBufHead != bRxMessageBufTail )
            {
                baData = RxMessageBuf[bRxMessageBufTail].baRxMessageData;
                // Every frame is passed to AddRxedEvent with channel ID 1.
                bChannelID = 1;

                // Index 0 of DevList is the broadcast and log device and gets every frame below.
                // The loop delivers a frame only to units whose address matches its sender
                // address.
                for ( int i = 1; i < DeviceManager.DevList.Count; i++ ) //send data to devices except first one (broadcast device)
                {
                    // Casting each entry to Device_TXP4000_1110G throws InvalidCastException if
                    // the list holds another type at index 1 or higher.
                    if ( ( ( Device_TXP4000_1110G) DeviceManager.DevList[i] ).bBroadCastEnabled ) //skip broadcash device.
                    {
                        continue;
                    }
                    else
                    {
                        if ( RxMessageBuf[bRxMessageBufTail].bSenderAddress == DeviceManager.DevList[i].bDevAddr )
                        {
                            DeviceManager.DevList[i].AddRxedEvent( RxMessageBuf[bRxMessageBufTail].bSenderAddress, bChannelID, baData );
                        }
                    }
                }

                ( ( Utility ) ( DeviceManager.DevList[0] ) ).AddMessage( true
                                                                            , RxMessageBuf[bRxMessageBufTail].bSenderAddress
                                                                            , baData ); //send to broadcash device
                // Device 0 logs the frame as incoming even when no device matched, and then the
                // frame is released.
                bRxMessageBufTail++;
                if ( bRxMessageBufTail == RX_MSG_BUF_SIZE ) bRxMessageBufTail = 0;
            }
        }

        //RX timeout
        private static void MsgReplyTimeout( bool enable, ushort uiTimeOut1Ms )
        {
            // Converts milliseconds into 100 ms ticks: 500 gives 5. The tick handler fires only
            // when the count exceeds 5, so expiry comes on the sixth tick, about 600 ms.
            if ( enable )  //enable timer
            {
                uiMsgReplyTimeOut = ( ushort ) ( uiTimeOut1Ms / Convert.ToUInt16( tmrMsgReplyTimeOut.Interval.Milliseconds ) );
                bMsgReplyTimeOuted = false;
                uiMsgReplyTimeOutTickCnt = 0;
                tmrMsgReplyTimeOut.IsEnabled = true;
            }
            else if ( !enable ) //disable timer
            {
                // Stopping clears the timeout flag only when the timer is running. A timeout that
                // has already fired keeps its flag until the next enable.
                if ( tmrMsgReplyTimeOut.IsEnabled )
                {
                    tmrMsgReplyTimeOut.IsEnabled = false;
                    bMsgReplyTimeOuted = false;
                }
            }
        }

        /// <summary>
        /// On expiry it stops the timer, records the timeout, ends the reply wait and calls
        /// COMport.InitFifo. Once the timer is off, SendTxData may send the next frame.
        /// </summary>
        private static void tmrMsgReplyTimeOut_Tick( object sender, EventArgs e )  //timer run out
        {
            uiMsgReplyTimeOutTickCnt++;
            if ( uiMsgReplyTimeOutTickCnt > uiMsgReplyTimeOut )
            {
                tmrMsgReplyTimeOut.IsEnabled = false;
                uiMsgReplyTimeOutTickCnt = 0;
                bMsgReplyTimeOuted = true;
                bRxEnable = false;
                COMport.InitFifo();
            }
        }

        /// <summary>
        /// 200 ms gives a limit of 2 ticks, so a half frame is dropped on the third tick, about 300
        /// ms after the last byte.
        /// </summary>
        private static void MsgRxTimeout( bool enable, ushort uiTimeOut1Ms )
        {
            if ( enable )  //enable timer
            {
                uiMsgRxTimeOut = ( ushort ) ( uiTimeOut1Ms / Convert.ToUInt16( tmrMsgRxTimeout.Interval.Milliseconds ) );
                bMsgRxTimeOuted = false;
                uiMsgRxTimeOutTickCnt = 0;
                tmrMsgRxTimeout.IsEnabled = true;
            }
            else if ( !enable ) //disable timer
            {
                if ( tmrMsgRxTimeout.IsEnabled )
                {
                    tmrMsgRxTimeout.IsEnabled = false;
                    bMsgRxTimeOuted = false;
                }
            }
        }

        /// <summary>
        /// On expiry, ResetRxedMessageFrame clears the frame being assembled, so the next byte
        /// starts a new frame.
        /// </summary>
        private static void tmrMsgRxTimeout_Tick( object sender, EventArgs e )  //timer run out
        {
            uiMsgRxTimeOutTickCnt++;
            if ( uiMsgRxTimeOutTickCnt > uiMsgRxTimeOut )
            {
                tmrMsgRxTimeout.IsEnabled = false;
                uiMsgRxTimeOutTickCnt = 0;
                bMsgRxTimeOuted = true;
                Protocol_TXP4000_1110G.ResetRxedMessageFrame();
            }
        }
    }
}
