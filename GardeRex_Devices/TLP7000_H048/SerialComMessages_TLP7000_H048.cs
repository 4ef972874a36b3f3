/*
 * Sends channel read and write requests to one device over GARDEREX_Library.SerialCom and decodes
 * its replies into DevReadBackData. Each outgoing payload is a channel code from
 * Protocol_TLP7000_H048.saChannels, a read/write byte and optional arguments, framed by
 * CreateCompleteTxMessage with bDevAddr. ExecuteRxedMessages matches byte 6 of each incoming frame
 * against the same table and stores the decoded values at fixed indexes of ReadBackValues or in
 * the status-word arrays. A 100 ms timer moves 256-byte EEPROM reads and writes forward in eight
 * 32-byte packets; ReadEeprom and WriteEeprom only set the state that each tick consumes. Messages
 * from the FenriTro uploader are carried on channel 35 through TxMsg_Bld, and their replies go
 * back to the uploader through BldRxDelegate.
 */
namespace GardeRex_Devices.TLP7000_H048
{
    using System;
    using System.Linq;
    using System.Text;

    public class SerialComMessages_TLP7000_H048
    {
        /// <summary>
        /// Passed to SerialCom.SendMessage as its second argument; both read-request overloads pass
        /// WAIT_REPLY.
        /// </summary>
        public const Boolean WAIT_REPLY  = true;
        public const Boolean NO_REPLY    = false;

        const Boolean TMR_TIMEOUT_EN  = true;
        const Boolean TMR_TIMEOUT_DIS = false;
        /// <summary>
        /// When true, EEPROM rows decoded from channel 34 replies are added through
        /// System.Windows.Application.Current.Dispatcher rather than on the thread that handles the
        /// reply, so a WPF Application must exist at that point.
        /// </summary>
        public Boolean IsWPFApp = false;
        /// <summary>
        /// Backing field for bEnableLogToFile; while true, several reply handlers in
        /// ExecuteRxedMessages also write a value into LogToFile.saFileLogValues.
        /// </summary>
        Boolean _bEnableLogToFile = false;
        /// <summary>
        /// Receives channel 35 reply payloads rebuilt as ZennoTec.Message. The address constructor
        /// binds it to uploadObj.ProcessMsg; after the parameterless constructor it stays null and
        /// those payloads are dropped.
        /// </summary>
        ZennoTec.MessageDelegate BldRxDelegate;
        Boolean useTestValues = false;

        /// <summary>
        /// Address placed in every outgoing frame and compared with the sender address of every
        /// reply; the two global write methods set it to 0xFF for the duration of one send and then
        /// restore it.
        /// </summary>
        public Byte bDevAddr
        {
            get
            {
                return _bDevAddr;
            }
            set
            {
                _bDevAddr = value;
            }
        }

        public Boolean bEnableLogToFile
        {
            get
            {
                return _bEnableLogToFile;
            }
            set
            {
                _bEnableLogToFile = value;
            }
        }

        Byte _bDevAddr;
        public LogFile_TLP7000_H048 LogToFile = new LogFile_TLP7000_H048();
        /// <summary>
        /// State of the timer-driven EEPROM read: the active flag, the number of packets to request
        /// and the index of the next packet. ReadEeprom sets these fields and ReadEepromPacket
        /// advances them.
        /// </summary>
        Boolean bReadEeprom = false;
        Byte bReadEepromTotalPackets;
        Byte bReadEepromPacketIdx;

        /// <summary>
        /// State of the timer-driven EEPROM write, handled like the read state;
        /// bWriteEepromCustomerOnly is passed through to TxMsg_WriteEepromData, where true selects
        /// channel 33 and false selects channel 34.
        /// </summary>
        Boolean bWriteEeprom = false;
        Boolean bWriteEepromCustomerOnly = false;
        Byte bWriteEepromTotalPackets;
        Byte bWriteEepromPacketIdx;

        /// <summary>
        /// Uploader whose outgoing messages pass through TxMsg_Bld and whose incoming messages
        /// arrive through BldRxDelegate; the address constructor configures it and links both
        /// directions.
        /// </summary>
        public FenriTro.Uploader uploadObj = new FenriTro.Uploader();

        /// <summary>
        /// Target of every decoded reply; ExecuteRxedMessages raises UpdateAllPropertyChanged on it
        /// after each handled read reply so that bound views refresh.
        /// </summary>
        public BindingData_TLP7000_H048 DevReadBackData = new BindingData_TLP7000_H048();

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so ReadEepromPacket and
        /// WriteEepromPacket run outside the caller's thread.
        /// </summary>
        System.Timers.Timer tmrSend = new System.Timers.Timer();

        public Byte DataIdx = 8;

        /// <summary>
        /// Does none of the setup done in the address constructor: ReadBackValues is not filled,
        /// the timer never starts so ReadEeprom and WriteEeprom send nothing, and both uploader
        /// delegates stay null.
        /// </summary>
        public SerialComMessages_TLP7000_H048()
        {
        }

        public SerialComMessages_TLP7000_H048(Byte address)
        {
            bDevAddr = address;
            // ExecuteRxedMessages and Assign_Rx_FWData write into this array by fixed index, so
            // inserting or reordering entries changes what each reply updates. Indexes 0 to 30
            // start as numeric zero, 31 to 39 as a single space, 40 to 46 as numeric zero, and 47
            // to 56 as empty strings, 57 entries in all.
            DevReadBackData.ReadBackValues = new ZennoTec.ReadBackValue[]{
                new ZennoTec.ReadBackValue("Vout", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("Iout", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("Pout", (double)0, 0x0, true, true),
                
                new ZennoTec.ReadBackValue("Voutset", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("Ioutset", (double)0, 0x0, true, true),
                
                new ZennoTec.ReadBackValue("Vin12", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("Vin23", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("Vin31", (double)0, 0x0, true, true),
                
                new ZennoTec.ReadBackValue("Freq1", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("Freq2", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("Freq3", (double)0, 0x0, true, true),
                
                new ZennoTec.ReadBackValue("IcurrL1", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("IcurrL2", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("IcurrL3", (double)0, 0x0, true, true),
                
                new ZennoTec.ReadBackValue("Pin", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("VbusPfc", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("Ipfc", (double)0, 0x0, true, true),
                
                new ZennoTec.ReadBackValue("VbusRef", (double)0, 0x0, true, true),
                
                new ZennoTec.ReadBackValue("CanStatus", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("Second.BiasVolt.", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("CurrentShareLocal", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("CurrentShareOthers", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("InputLlcCurrent", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("InputBusCurrent", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("Free", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("Freet", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("Vstby", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("Istby", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("Fanspeed", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("Vmargin", (double)0, 0x0, true, true),
                new ZennoTec.ReadBackValue("VmarginDuty", (double)0, 0x0, true, true),

                new ZennoTec.ReadBackValue("SigAppRev", " ", 0x0, false, true),
                new ZennoTec.ReadBackValue("SigBootRev", " ", 0x0, false, true),
                new ZennoTec.ReadBackValue("SigHardwareRev", " ", 0x0, false, true),
                                                     
                new ZennoTec.ReadBackValue("AcAppRev", " ", 0x0, false, true),
                new ZennoTec.ReadBackValue("AcBootRev", " ", 0x0, false, true),
                new ZennoTec.ReadBackValue("AcHardwareRev", " ", 0x0, false, true),
                                                     
                new ZennoTec.ReadBackValue("DcAppRev", " ", 0x0, false, true),
                new ZennoTec.ReadBackValue("DcBootRev", " ", 0x0, false, true),
                new ZennoTec.ReadBackValue("DcHardwareRev", " ", 0x0, false, true),

                new ZennoTec.ReadBackValue("Psu", (double)0, 0x0, false, true),
                new ZennoTec.ReadBackValue("Addr", (double)0, 0x0, false, true),
                new ZennoTec.ReadBackValue("SigTamb", (double)0, 0x0, false, true),
                new ZennoTec.ReadBackValue("AcTamb", (double)0, 0x0, false, true),
                new ZennoTec.ReadBackValue("DcTamb", (double)0, 0x0, false, true),
                new ZennoTec.ReadBackValue("AcMcu", (double)0, 0x0, false, true),
                new ZennoTec.ReadBackValue("DcMcu", (double)0, 0x0, false, true),

                new ZennoTec.ReadBackValue("SigMachineState", "", 0x0, false, false),
                new ZennoTec.ReadBackValue("SigShutDownRsn", "", 0x0, false, false),
                new ZennoTec.ReadBackValue("SigStartupFailRsn", "", 0x0, false, false),
                new ZennoTec.ReadBackValue("DcMachineState", "", 0x0, false, false),
                new ZennoTec.ReadBackValue("DcShutDownRsn", "", 0x0, false, false),
                new ZennoTec.ReadBackValue("DcStartupFailRsn", "", 0x0, false, false),
                new ZennoTec.ReadBackValue("AcMachineState", "", 0x0, false, false),
                new ZennoTec.ReadBackValue("AcShutDownRsn", "", 0x0, false, false),
                new ZennoTec.ReadBackValue("AcStartupFailRsn", "", 0x0, false, false),

                new ZennoTec.ReadBackValue("SerialNumber", "", 0x0, false, false)
            };

            // The timer runs from construction onward at 100 ms; each tick does nothing unless a
            // read or a write flag is set.
            tmrSend.Elapsed += new System.Timers.ElapsedEventHandler(tmrSend_Tick);
            tmrSend.Interval = 100;
            tmrSend.Start();

            // Target settings handed to the uploader; ProductId evaluates to 11 * 256 = 2816
            // (0x0B00).
            uploadObj.config.ProcesorType = FenriTro.HexFileUtility.eProcesorType.eTexas;
            uploadObj.config.InfoAddressFw = 0x9FD00;
            uploadObj.config.InfoAddressBld = 0x87FE0;
            uploadObj.config.ProductId = 11*256;
            uploadObj.config.SubdeviceId = 1;
            uploadObj.config.MsgDataLen = 64;
            uploadObj.config.PacketSize = 32;

            // Links both directions: channel 35 replies reach uploadObj.ProcessMsg, and messages
            // the uploader sends are passed to TxMsg_Bld, which frames them on channel 35.
            BldRxDelegate = new ZennoTec.MessageDelegate(uploadObj.ProcessMsg);
            uploadObj.TxMsgDelegate = new ZennoTec.MessageDelegate(TxMsg_Bld);
        }

        /// <summary>
        /// Returns true for 0 to 126 and false for 127 to 255, including the 0xFF used for global
        /// writes. A Byte cannot be negative, so the first test always holds.
        /// </summary>
        public Boolean CheckAddressRange(Byte address)
        {
            if ((address >= 0) && (address < 127))
            { return true; }
            return false;
        }

        /// <summary>
        /// Builds the read payload as channel code, then 0x00 (read), then room for the channel's
        /// read arguments, which stay zero here. For a channel with no read arguments the payload
        /// is just two bytes. The frame requests a reply (0x01) and is returned so callers can
        /// inspect or log what was sent.
        /// </summary>
        public byte[] TxMsg_ReadChnannelVal(Byte bChannelID)
        {
            byte[] byte_array = new byte[Protocol_TLP7000_H048.saChannels[bChannelID].bReadArgsLengthInBytes + 2];

            byte_array[0] = Protocol_TLP7000_H048.saChannels[bChannelID].bChannel_code;
            byte_array[1] = 0x00;

            byte[] PacketByteArray = Protocol_TLP7000_H048.CreateCompleteTxMessage(bDevAddr, byte_array, 0x01);
            GARDEREX_Library.SerialCom.SendMessage(PacketByteArray, WAIT_REPLY);
            return PacketByteArray;
        }

        /// <summary>
        /// Same layout as the overload above, with data copied in from index 2. data.Length must
        /// not exceed the channel's bReadArgsLengthInBytes, otherwise Array.Copy throws. Shorter
        /// data leaves the remaining argument bytes zero. TxMsg_ReadEepromData passes three bytes
        /// through this overload.
        /// </summary>
        public byte[] TxMsg_ReadChnannelVal(Byte bChannelID, Byte[] data)
        {
            byte[] byte_array = new byte[Protocol_TLP7000_H048.saChannels[bChannelID].bReadArgsLengthInBytes + 2];

            byte_array[0] = Protocol_TLP7000_H048.saChannels[bChannelID].bChannel_code;
            byte_array[1] = 0x00;
            Array.Copy(data, 0, byte_array, 2, data.Length);

            byte[] PacketByteArray = Protocol_TLP7000_H048.CreateCompleteTxMessage(bDevAddr, byte_array, 0x01);
            GARDEREX_Library.SerialCom.SendMessage(PacketByteArray, WAIT_REPLY);
            return PacketByteArray;
        }

        /// <summary>
        /// The payload is the channel code, 0x80 marking a write, then bData. bResponseRequest is
        /// passed to the framing as the response-request byte, and any nonzero value also makes
        /// SendMessage wait for a reply. For a channel whose table entry lists no write arguments,
        /// bData is not copied, but the payload still has bData.Length zero bytes after the header.
        /// </summary>
        public void TxMsg_WriteChnannelVal(Byte bChannelID, Byte[] bData, Byte bResponseRequest)
        {
            byte[] byte_array = new byte[bData.Length + 2];

            byte_array[0] = Protocol_TLP7000_H048.saChannels[bChannelID].bChannel_code;
            byte_array[1] = 0x80; //Bit 7.. RW.. Bit 0...R7

            if (Protocol_TLP7000_H048.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
            {
                Array.Copy(bData, 0, byte_array, 2, bData.Length);
            }

            GARDEREX_Library.SerialCom.SendMessage(Protocol_TLP7000_H048.CreateCompleteTxMessage(bDevAddr, byte_array, (byte)bResponseRequest), Convert.ToBoolean(bResponseRequest));
        }

        /// <summary>
        /// Converts an engineering value to the raw integer the channel expects by dividing by its
        /// resolution. The cast drops any fraction, so 4.999 becomes 4. For example, 48.5 with dRes
        /// 0.01 gives 4850 (0x12F2), sent as 0x12, 0xF2. If the argument length is anything other
        /// than 2 or 4, the array stays empty.
        /// </summary>
        public void TxMsg_WriteChnannelVal(Byte bChannelID, Double val, Byte bResponseRequest)
        {
            byte[] outputByteArray = new byte[0];

            val = val / Protocol_TLP7000_H048.saChannels[bChannelID].dRes;

            if (Protocol_TLP7000_H048.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
            {
                if (Protocol_TLP7000_H048.saChannels[bChannelID].bWriteArgsLengthInBytes == 2)
                { outputByteArray = BitConverter.GetBytes((UInt16)val); }
                else if (Protocol_TLP7000_H048.saChannels[bChannelID].bWriteArgsLengthInBytes == 4)
                { outputByteArray = BitConverter.GetBytes((UInt32)val); }
                // BitConverter returns bytes in host order, least significant first on
                // little-endian machines; reversing them puts the most significant byte first on
                // the wire.
                outputByteArray = outputByteArray.Reverse().ToArray();
            }

            TxMsg_WriteChnannelVal(bChannelID, outputByteArray, bResponseRequest);
        }

        /// <summary>
        /// Same conversion as the two-argument overload, but it returns without sending anything
        /// when val times the channel resolution equals zero, so this overload never transmits a
        /// value of zero. The coef argument is replaced by that product before it is read.
        /// </summary>
        public void TxMsg_WriteChnannelVal(Byte bChannelID, Double val, Double coef, Byte bResponseRequest)
        {
            byte[] outputByteArray = new byte[0];

            coef = val * Protocol_TLP7000_H048.saChannels[bChannelID].dRes;
            if (coef == 0)
            {
                return;
            }

            val = val / Protocol_TLP7000_H048.saChannels[bChannelID].dRes;

            if (Protocol_TLP7000_H048.saChannels[bChannelID].bWriteArgsLengthInBytes > 0)
            {
                if (Protocol_TLP7000_H048.saChannels[bChannelID].bWriteArgsLengthInBytes == 2)
                { outputByteArray = BitConverter.GetBytes((UInt16)val); }
                else if (Protocol_TLP7000_H048.saChannels[bChannelID].bWriteArgsLengthInBytes == 4)
                { outputByteArray = BitConverter.GetBytes((UInt32)val); }
                outputByteArray = outputByteArray.Reverse().ToArray();
            }

            TxMsg_WriteChnannelVal(bChannelID, outputByteArray, bResponseRequest);
        }

        /// <summary>
        /// Sends the scaled write to broadcast address 0xFF by swapping bDevAddr for one call and
        /// then restoring it. While the swap lasts, ExecuteRxedMessages compares senders with 0xFF.
        /// The returned array is always empty.
        /// </summary>
        public UInt16[] TxMsg_WriteChnannelValGlobal(Byte bChannelID, Double val, Double coef, Byte bResponseRequest)
        {
            Byte oldDevAddr = bDevAddr;
            bDevAddr = 0xFF;
            
            TxMsg_WriteChnannelVal(bChannelID, val, coef, bResponseRequest);
            
            bDevAddr = oldDevAddr;
            UInt16[] outData = new UInt16[0];
            return outData;
        }

        /// <summary>
        /// Byte-array variant of the broadcast write: it swaps bDevAddr the same way and also
        /// returns an empty array.
        /// </summary>
        public UInt16[] TxMsg_WriteChnannelValGlobal(Byte bChannelID, Byte[] bData, Byte bResponseRequest)
        {
            Byte oldDevAddr = bDevAddr;
            bDevAddr = 0xFF;

            TxMsg_WriteChnannelVal(bChannelID, bData, bResponseRequest);

            bDevAddr = oldDevAddr;
            UInt16[] outData = new UInt16[0];
            return outData;
        }

        public void TxMsg_Control(Boolean enSwEnable,  
                                  Boolean enSwInhibit, 
                                  Boolean isTwoPhaseOperation,
                                  Boolean enMarginPin,
                                  Boolean enHiccup,
                                  Boolean activeCurrShare,
                                  Boolean enStbyOutMode24V,
                                  Boolean saveToEeprom,
                                  Boolean enSwEnableMask,
                                  Boolean enSwInhibitMask,
                                  Boolean isTwoPhaseOperationMask,
                                  Boolean enMarginPinMask, 
                                  Boolean enHiccupMask,              
                                  Boolean activeCurrShareMask,
                                  Boolean enStbyOutMode24VMask,
                                  Boolean saveToEepromMask)
        {
            // Bits 0 to 6 hold the seven feature flags in parameter order and bit 15 holds
            // saveToEeprom. Each false branch adds zero whatever its shift, so the sum sets
            // exactly the bits of the flags that are true.
            int control = 0;
            control += enSwEnable ? (1 << 0) : (0 << 0);
            control += enSwInhibit ? (1 << 1) : (0 << 0);
            control += isTwoPhaseOperation ? (1 << 2) : (0 << 1);
            control += enMarginPin ? (1 << 3) : (0 << 2);
            control += enHiccup ? (1 << 4) : (0 << 3);
            control += activeCurrShare ? (1 << 5) : (0 << 4);
            control += enStbyOutMode24V ? (1 << 6) : (0 << 5);
            
            control += saveToEeprom ? (1 << 15) : (0 << 15);


            // Uses the same bit layout as control, so each mask bit pairs with the control bit at
            // the same position.
            int controlMask = 0;
            controlMask += enSwEnableMask ? (1 << 0) : (0 << 0);
            controlMask += enSwInhibitMask ? (1 << 1) : (0 << 0);
            controlMask += isTwoPhaseOperationMask ? (1 << 2) : (0 << 1);
            controlMask += enMarginPinMask ? (1 << 3) : (0 << 2);
            controlMask += enHiccupMask ? (1 << 4) : (0 << 3);
            controlMask += activeCurrShareMask ? (1 << 5) : (0 << 4);
            controlMask += enStbyOutMode24VMask ? (1 << 6) : (0 << 5);

            controlMask += saveToEepromMask ? (1 << 15) : (0 << 15);

            // Both words go high byte first. With only enSwEnable and saveToEeprom set, control is
            // 0x8001, sent as 0x80, 0x01. With every mask flag set, controlMask is 0x807F, sent as
            // 0x80, 0x7F.
            byte[] bData = new byte[4];
            bData[0] = (byte)(control >> 8);
            bData[1] = (byte)(control);
            bData[2] = (byte)(controlMask >> 8);
            bData[3] = (byte)(controlMask);

            // Writes channel 24 without requesting a reply; reading channel 24 returns a word that
            // is stored in uiControlWord[0].
            TxMsg_WriteChnannelVal((byte)24, bData, Convert.ToByte(false));
        }

        /// <summary>
        /// Sends the two bytes cmd and arg as a write on channel 30 and does not request a reply.
        /// </summary>
        public void TxMsg_PrivateCommand(Byte cmd, Byte arg)
        {
            byte[] outputByteArray = new byte[2];
            outputByteArray[0] = cmd;
            outputByteArray[1] = arg;
          
            TxMsg_WriteChnannelVal(30, outputByteArray, Convert.ToByte(false));
        }

        /// <summary>
        /// Requests uiLength bytes starting at dataPointer; the arguments are pointer high byte,
        /// pointer low byte and length. The length is cast to a byte, so 256 would be sent as 0.
        /// The method always returns null. The data comes back later through ExecuteRxedMessages,
        /// where channel id 34 replies are appended to EepromContent.
        /// </summary>
        public UInt16[] TxMsg_ReadEepromData(Byte bDevAddr, UInt16 dataPointer, UInt16 uiLength, Boolean bCustomerOnly)
        {
            Byte channelNumber;

            Byte[] outputByteArray = new byte[3];

            if (bCustomerOnly == true)
            { channelNumber = 33; }
            else
            { channelNumber = 34; }

            outputByteArray[0] = (byte)(dataPointer >> 8);
            outputByteArray[1] = (byte)(dataPointer & 0xFF);
            outputByteArray[2] = (byte)uiLength;

            TxMsg_ReadChnannelVal(channelNumber, outputByteArray);
            return null;
        }

        /// <summary>
        /// The payload is pointer high byte, pointer low byte, length byte, then the data from
        /// index 3. baEepromData must not be longer than uiLength or the copy loop runs past the
        /// array. The write is sent without requesting a reply, and the method returns null.
        /// </summary>
        public UInt16[] TxMsg_WriteEepromData(Byte bDevAddr, UInt16 dataPointer, UInt16 uiLength, Byte[] baEepromData, Boolean bCustomerOnly)
        {
            Byte channelNumber = 0;

            Byte[] outputByteArray = new byte[3+uiLength];

            if (baEepromData.Length > 0)
            {
                if (bCustomerOnly == true)
                { channelNumber = 33; }
                else
                { channelNumber = 34; }
            }

            outputByteArray[0] = (byte)(dataPointer >> 8);
            outputByteArray[1] = (byte)(dataPointer & 0xFF);
            outputByteArray[2] = (byte)uiLength;
            for (int i=0; i<baEepromData.Length; i++)
            {
                outputByteArray[3+i] = baEepromData[i];
            }

            TxMsg_WriteChnannelVal(channelNumber, outputByteArray, 0x00);
            return null;
        }

        public Boolean TxMsg_WriteDebugStatusWord(Byte address, UInt16 data)
        {
            return true;
        }

        /// <summary>
        /// Carries an uploader message over channel 35: the payload is msg.Cmd followed by
        /// msg.Data, and WaitForReplay becomes the response-request byte. Replies come back through
        /// the case 35 paths in ExecuteRxedMessages.
        /// </summary>
        internal void TxMsg_Bld(ZennoTec.Message msg)
        {
            Byte[] baDataByteArray = new byte[msg.Data.Length + 1];
            baDataByteArray[0] = msg.Cmd;
            Array.Copy(msg.Data, 0, baDataByteArray, 1, msg.Data.Length);
            TxMsg_WriteChnannelVal((Byte)35, baDataByteArray, Convert.ToByte(msg.WaitForReplay));
        }

        /// <summary>
        /// The control status is taken from byte 2. For a 20-byte frame the result has 20 - 9 = 11
        /// bytes. The loop runs byte_offset from 8 to 13 and copies frame bytes 8 to 13 into result
        /// indexes 4 to 9, leaving indexes 0 to 3 and 10 at zero. A frame shorter than 9 bytes
        /// gives a negative array size, which throws.
        /// </summary>
        public byte[] RxMsg_ReadRequstData(byte[] baRxMessageData, out Byte bCtrlStatus)
        {
            bCtrlStatus = 0xFF;
            Int32 end = baRxMessageData.Length;
            int value_offset;
            int byte_offset;

            byte[] read_status_value = new byte[end - (6 + 1) - 2];


            if (baRxMessageData != null)
            {
                bCtrlStatus = baRxMessageData[2];

            }

            value_offset = 2;

            for (byte_offset = 6 + 2; byte_offset < end - (6); byte_offset++)
            {
                read_status_value[(byte_offset - (6)) + value_offset] = baRxMessageData[byte_offset];
            }

            return read_status_value;
        }

        /// <summary>
        /// Byte 7 is read before the length check, so a frame shorter than 8 bytes throws. From 11
        /// bytes upward, bytes 8 and 9 give the address, high byte first, and the content runs from
        /// byte 10, Length - 11 bytes long. A 43-byte frame therefore yields 32 bytes. Shorter
        /// frames return null with address 0.
        /// </summary>
        public Byte[] RxMsg_ReadEepromData(Byte[] baRxMsgData, out Byte bCtrlStatus, out UInt16 bEepromAddress)
        {
            Byte[] baEepromContent = null;
            bCtrlStatus = baRxMsgData[7];
            if (baRxMsgData.Length >= 11)
            {
                baEepromContent = new Byte[baRxMsgData.Length - 8 - 2 - 1];
                bEepromAddress = (UInt16)((baRxMsgData[8] << 8) + (baRxMsgData[9] & 0xFF));
                Array.Copy(baRxMsgData, 10, baEepromContent, 0, baEepromContent.Length);
            }
            else
            {
                bEepromAddress = 0;
            }
            return baEepromContent;
        }

        public byte[] RxMsg_ReadCalibrationData(UInt16 baRxMessageData, out Byte bCtrlStatus, out Byte bCalibrPointer)
        {
            bCalibrPointer = 0xFF;
            bCtrlStatus = 0xFF;

            return null;
        }

        public UInt16 RxMsg_ReadCalibrationData(Byte[] baRxMessageData, out Byte bCtrlStatus, out Byte bCalibrPointer)
        {
            bCalibrPointer = 0xFF;
            bCtrlStatus = 0xFF;

            return (UInt16)1;
        }

        public UInt16[] RxMsg_ReadDebugStatusWordValue(Byte[] baRxMessageData, out Byte bCtrlStatus)
        {
            bCtrlStatus = 0xFF;
            return null;
        }

        /// <summary>
        /// The value at bytes 8 and 9 is read high byte first: 0x12, 0x34 give 0x1234. Byte 1 must
        /// exceed 10 (both bytes before the checksum) for those bytes to be read; otherwise 0xFFFF
        /// is returned, so 0xFFFF also means no value.
        /// </summary>
        public UInt16 RxMsg_SendChannelValue(Byte[] baRxMsgData, out Byte bCtrlStatus)
        {
            // Byte 7 is the same byte whose bit 7 ExecuteRxedMessages uses to tell read replies
            // from write replies.
            bCtrlStatus = baRxMsgData[7];
            if (baRxMsgData[1] > 10)
            {
                return (UInt16)((baRxMsgData[9] & 0xFF) + (baRxMsgData[8] << 8));
            }

            return (UInt16)0xFFFF;
        }

        /// <summary>
        /// Appends one row per byte in arrival order, so EepromContent index equals EEPROM address
        /// only when the packets arrive in order starting at 0. The address and the decimal value
        /// are decimal strings. The hex form has no padding, so 0x0A gives "A". The ASCII form is
        /// the char with the same code. A null array adds nothing.
        /// </summary>
        public void AddEepromData(Byte[] baStatus, UInt16 uiAddress)
        {
            if (baStatus != null)
            {
                for (int i = 0; i < baStatus.Length; i++)
                {
                    DevReadBackData.EepromContent.Add(new EepromData()
                    {
                        sAddress = (uiAddress + i).ToString(),
                        sValHex = baStatus[i].ToString("X"),
                        sValAscii = Convert.ToChar(baStatus[i]).ToString(),
                        sValDec = baStatus[i].ToString()
                    });
                }
            }
        }

        /// <summary>
        /// Replaces one existing row and ignores addresses at or beyond the current row count.
        /// Because bAddress is a Byte, only rows 0 to 255 can be reached.
        /// </summary>
        public void UpdateEepromData(Byte bVal, Byte bAddress)
        {
            if(bAddress< DevReadBackData.EepromContent.Count)
                DevReadBackData.EepromContent[bAddress] = new EepromData()
                { sAddress = (bAddress).ToString(),
                    sValHex =(bVal).ToString("X"), 
                    sValAscii =Convert.ToChar(bVal).ToString(), 
                    sValDec = (bVal).ToString() 
                };
        }
        public Boolean ExportEepromTable(String sFileName)
        {
            return true;
        }

        /// <summary>
        /// Only frames whose sender address equals bDevAddr are handled; all others are dropped
        /// silently. Byte 6 carries the channel code. Bit 7 of byte 7 separates data replies to
        /// reads (clear) from replies to writes (set). The payload starts at byte 8.
        /// </summary>
        public void ExecuteRxedMessages(GARDEREX_Library.Protocol.RxMessage message)
        {
            GARDEREX_Library.Protocol.RxMessage RxedData = message;
            if (message.bSenderAddress == bDevAddr)
            {
                Byte CommandCode = 0;
                Byte CommandId = 0;

                UInt16 uint16_value = 0;
                Byte ctrlStatus;
                UInt16 i16EepromAddress;

                // Payload decoding starts at byte 8. Each decoder consumes bytes with
                // data_offset++, and C# evaluates arguments left to right, so in each two-byte
                // call the first byte read is the one at the lower offset.
                Byte data_offset = 8;
                CommandCode = RxedData.baRxMessageData[6];
                // Scans the first 36 entries of saChannels for the code in byte 6 and switches on
                // that entry's bChannel_id, not on the table position. The break at the end stops
                // the scan after the first match.
                for (int cmd = 0; cmd < 36; cmd++)
                {
                    if (CommandCode == Protocol_TLP7000_H048.saChannels[cmd].bChannel_code)
                    {
                        CommandId = (Byte)Protocol_TLP7000_H048.saChannels[cmd].bChannel_id;

                        if ((RxedData.baRxMessageData[7] & 0x80) != 0x80)//Specific rx received
                        {
                            byte[] bData;
                            switch (CommandId)
                            {
                                // Stores the control word, which RxMsg_SendChannelValue reads high
                                // byte first. An empty reply gives 0xFFFF.
                                case 24:
                                    uint16_value = RxMsg_SendChannelValue(RxedData.baRxMessageData, out ctrlStatus);
                                    DevReadBackData.uiControlWord[0] = uint16_value;
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[11].sVal = uint16_value.ToString();
                                    }
                                    
                                    break;

                                // Version reply; Assign_Rx_FWData decodes it straight from the
                                // frame into entries 31 to 39.
                                case 23:
                                    bData = RxMsg_ReadRequstData(RxedData.baRxMessageData, out ctrlStatus);
                                    Assign_Rx_FWData(RxedData.baRxMessageData, ctrlStatus);
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[11].sVal = uint16_value.ToString();
                                    }
                                    DevReadBackData.UpdateAllPropertyChanged();

                                    break;
                                
                                ///////////////////////readback values//////////////////////
                                case 6:
                                    DevReadBackData.ReadBackValues[0].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsUInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], Protocol_TLP7000_H048.saChannels[6].dRes, 2);
                                    break;

                                case 7:
                                    DevReadBackData.ReadBackValues[1].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], Protocol_TLP7000_H048.saChannels[7].dRes, 2);
                                    break;

                                case 8:
                                    DevReadBackData.ReadBackValues[2].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], Protocol_TLP7000_H048.saChannels[8].dRes, 0);
                                    break;

                                // Channels 0 and 1 fill entries 3 and 4, labelled Voutset and
                                // Ioutset; the log write records uint16_value, which is still 0 on
                                // this path.
                                case 0:
                                    DevReadBackData.ReadBackValues[3].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsUInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], Protocol_TLP7000_H048.saChannels[0].dRes, 2);
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[1].sVal = uint16_value.ToString();
                                    }
                                    break;

                                case 1:
                                    DevReadBackData.ReadBackValues[4].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], Protocol_TLP7000_H048.saChannels[1].dRes, 2);
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[1].sVal = uint16_value.ToString();
                                    }
                                    break;

                                // Fills entry 14, labelled Pin, using the resolution of table
                                // entry 8.
                                case 9:
                                    DevReadBackData.ReadBackValues[14].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], Protocol_TLP7000_H048.saChannels[8].dRes, 0);
                                    break;

                                // Three consecutive two-byte values at bytes 8 to 13 fill entries
                                // 5, 6 and 7; all three use channel 10's resolution.
                                case 10:
                                    DevReadBackData.ReadBackValues[5].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsUInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], Protocol_TLP7000_H048.saChannels[10].dRes, 2);
                                    DevReadBackData.ReadBackValues[6].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsUInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], Protocol_TLP7000_H048.saChannels[10].dRes, 2);
                                    DevReadBackData.ReadBackValues[7].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsUInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], Protocol_TLP7000_H048.saChannels[10].dRes, 2);
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[11].sVal = uint16_value.ToString();
                                    }
                                    break;

                                // Bytes 8 to 13 fill entries 8, 9 and 10 with channel 11's
                                // resolution; channel 12 below fills entries 11, 12 and 13 the
                                // same way as signed values.
                                case 11:
                                    DevReadBackData.ReadBackValues[8].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsUInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], Protocol_TLP7000_H048.saChannels[11].dRes, 2);
                                    DevReadBackData.ReadBackValues[9].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsUInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], Protocol_TLP7000_H048.saChannels[11].dRes, 2);
                                    DevReadBackData.ReadBackValues[10].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsUInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], Protocol_TLP7000_H048.saChannels[11].dRes, 2);
                                    break;

                                case 12:
                                    DevReadBackData.ReadBackValues[11].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], Protocol_TLP7000_H048.saChannels[12].dRes, 2);
                                    DevReadBackData.ReadBackValues[12].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], Protocol_TLP7000_H048.saChannels[12].dRes, 2);
                                    DevReadBackData.ReadBackValues[13].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], Protocol_TLP7000_H048.saChannels[12].dRes, 2);
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[11].sVal = uint16_value.ToString();
                                    }
                                    break;

                                // Channels 13 and 14 are only decoded and, when logging is on,
                                // logged; nothing is stored in DevReadBackData.
                                case 13:
                                    uint16_value = RxMsg_SendChannelValue(RxedData.baRxMessageData, out ctrlStatus);
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[11].sVal = uint16_value.ToString();
                                    }
                                    break;

                                case 14:
                                    uint16_value = RxMsg_SendChannelValue(RxedData.baRxMessageData, out ctrlStatus);
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[11].sVal = uint16_value.ToString();
                                    }
                                    break;

                                // Uses a fixed resolution of 0.02 rather than a table value: an
                                // unsigned word into entry 26 and a signed word into entry 27.
                                case 15:
                                    DevReadBackData.ReadBackValues[26].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsUInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], 0.02, 2);
                                    DevReadBackData.ReadBackValues[27].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], 0.02, 2);
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[11].sVal = uint16_value.ToString();
                                    }
                                    break;

                                // Also uses the fixed 0.02 resolution, filling entries 15 and 16.
                                case 16:
                                    DevReadBackData.ReadBackValues[15].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsUInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], 0.02, 2);
                                    DevReadBackData.ReadBackValues[16].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], 0.02, 2);
                                    break;

                                // The first value is a two-byte word; the second is a single byte
                                // times 0.5, so a raw 37 becomes 18.5, and only three payload
                                // bytes are read.
                                case 17:
                                    DevReadBackData.ReadBackValues[29].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsUInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], 0.02, 2);
                                    DevReadBackData.ReadBackValues[30].Value = RxedData.baRxMessageData[data_offset++] * 0.5;
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[11].sVal = uint16_value.ToString();
                                    }
                                    break;

                                // The 18 payload bytes form three 6-byte blocks in the order Sig,
                                // AC, DC. Each block holds a word sent low byte first, a one-byte
                                // word, then machine state, shutdown reason and startup-fail
                                // reason for StateConverter. Bytes 0x34, 0x12 give 0x1234. AC
                                // states go to entries 53 to 55 and DC states to 50 to 52,
                                // matching the array labels.
                                case 18:
                                    bData = RxedData.baRxMessageData;
                                    DevReadBackData.StatusWordsOverallStatusSig[0] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                    DevReadBackData.StatusWordsOverallStatusSig[1] = bData[data_offset++];

                                    DevReadBackData.ReadBackValues[47].Value = TLP7000_H048.DeviceStates_TLP7000_H048.StateConverter(bData[data_offset++], Protocol_TLP7000_H048.eReadbackValue.eSigMachineState);
                                    DevReadBackData.ReadBackValues[48].Value = TLP7000_H048.DeviceStates_TLP7000_H048.StateConverter(bData[data_offset++], Protocol_TLP7000_H048.eReadbackValue.eSigShutDownRsn);
                                    DevReadBackData.ReadBackValues[49].Value = TLP7000_H048.DeviceStates_TLP7000_H048.StateConverter(bData[data_offset++], Protocol_TLP7000_H048.eReadbackValue.eSigStartupFailRsn);

                                    DevReadBackData.StatusWordsOverallStatusAC[0] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                    DevReadBackData.StatusWordsOverallStatusAC[1] = bData[data_offset++];

                                    DevReadBackData.ReadBackValues[53].Value = TLP7000_H048.DeviceStates_TLP7000_H048.StateConverter(bData[data_offset++], Protocol_TLP7000_H048.eReadbackValue.eAcMachineState);
                                    DevReadBackData.ReadBackValues[54].Value = TLP7000_H048.DeviceStates_TLP7000_H048.StateConverter(bData[data_offset++], Protocol_TLP7000_H048.eReadbackValue.eAcShutDownRsn);
                                    DevReadBackData.ReadBackValues[55].Value = TLP7000_H048.DeviceStates_TLP7000_H048.StateConverter(bData[data_offset++], Protocol_TLP7000_H048.eReadbackValue.eAcStartupFailRsn);

                                    DevReadBackData.StatusWordsOverallStatusDC[0] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                    DevReadBackData.StatusWordsOverallStatusDC[1] = bData[data_offset++];

                                    DevReadBackData.ReadBackValues[50].Value = TLP7000_H048.DeviceStates_TLP7000_H048.StateConverter(bData[data_offset++], Protocol_TLP7000_H048.eReadbackValue.eDcMachineState);
                                    DevReadBackData.ReadBackValues[51].Value = TLP7000_H048.DeviceStates_TLP7000_H048.StateConverter(bData[data_offset++], Protocol_TLP7000_H048.eReadbackValue.eDcShutDownRsn);
                                    DevReadBackData.ReadBackValues[52].Value = TLP7000_H048.DeviceStates_TLP7000_H048.StateConverter(bData[data_offset++], Protocol_TLP7000_H048.eReadbackValue.eDcStartupFailRsn);

                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[11].sVal = uint16_value.ToString();
                                    }
                                    
                                    break;

                                // Twelve payload bytes make six words, each sent low byte first,
                                // two per block in the order Sig, AC, DC.
                                case 19:
                                    bData = RxedData.baRxMessageData;
                                    DevReadBackData.StatusWordsDetailedStatusSig[0] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                    DevReadBackData.StatusWordsDetailedStatusSig[1] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));

                                    DevReadBackData.StatusWordsDetailedStatusAC[0] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                    DevReadBackData.StatusWordsDetailedStatusAC[1] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));

                                    DevReadBackData.StatusWordsDetailedStatusDC[0] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                    DevReadBackData.StatusWordsDetailedStatusDC[1] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[11].sVal = uint16_value.ToString();
                                    }

                                    
                                    break;

                                // Eighteen payload bytes make nine low-byte-first words, three per
                                // block in the order Sig, AC, DC.
                                case 20:
                                    bData = RxedData.baRxMessageData;
                                    DevReadBackData.StatusWordsErrorSig[0] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                    DevReadBackData.StatusWordsErrorSig[1] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                    DevReadBackData.StatusWordsErrorSig[2] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                               
                                               
                                    DevReadBackData.StatusWordsErrorAC[0] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                    DevReadBackData.StatusWordsErrorAC[1] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                    DevReadBackData.StatusWordsErrorAC[2] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                              
                                              
                                    DevReadBackData.StatusWordsErrorDC[0] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                    DevReadBackData.StatusWordsErrorDC[1] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                    DevReadBackData.StatusWordsErrorDC[2] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));

                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[11].sVal = uint16_value.ToString();
                                    }
                                    break;

                                // Twelve payload bytes make six low-byte-first words, two per
                                // block in the order Sig, AC, DC.
                                case 21:
                                    bData = RxedData.baRxMessageData;
                                    DevReadBackData.StatusWordsWarningSig[0] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                    DevReadBackData.StatusWordsWarningSig[1] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                               
                                               
                                    DevReadBackData.StatusWordsWarningAC[0] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                    DevReadBackData.StatusWordsWarningAC[1] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                               
                                               
                                    DevReadBackData.StatusWordsWarningDC[0] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                    DevReadBackData.StatusWordsWarningDC[1] = (UInt16)(bData[data_offset++] + (bData[data_offset++] << 8));
                                    if (bEnableLogToFile)
                                    {
                                        LogToFile.saFileLogValues[11].sVal = uint16_value.ToString();
                                    }
                                    break;

                                case 22:
                                    // Clears the GPIO status; no payload bytes are read for this
                                    // channel.
                                    DevReadBackData.StatusWordsGPIOStatus = null;
                                    break;

                                // Fills entry 41, labelled Addr, from two payload bytes with
                                // resolution 1.
                                case 25:
                                    DevReadBackData.ReadBackValues[41].Value = GardeRex_Devices.StaticMethods.RxDataConvert.ReadAsInt16(RxedData.baRxMessageData[data_offset++], RxedData.baRxMessageData[data_offset++], 1, 1);
                                    break;

                                // Builds entry 56 from the 13 bytes at offsets 8 to 20, one char
                                // per byte with the same code, starting from an empty string. The
                                // frame must reach byte 20 or indexing throws.
                                case 27:
                                    bData = RxedData.baRxMessageData;
                                    DevReadBackData.ReadBackValues[56].Value = "";

                                    for (int i = 0; i < 13; i++)
                                    {
                                        DevReadBackData.ReadBackValues[56].Value = (string)DevReadBackData.ReadBackValues[56].Value + Convert.ToChar(bData[data_offset++]);
                                    }

                                    break;

                                // The five bytes at offsets 8 to 12 carry an offset of 50 and go
                                // to entries 42 to 46, so a raw 75 becomes 25 and a raw 0 becomes
                                // -50. The RxMsg_SendChannelValue call does not move data_offset,
                                // and its result is not stored.
                                case 28:
                                    uint16_value = RxMsg_SendChannelValue(RxedData.baRxMessageData, out ctrlStatus);
                                    Int16 bs1 = RxedData.baRxMessageData[data_offset++];
                                    Int16 bs2 = RxedData.baRxMessageData[data_offset++];
                                    Int16 bs3 = RxedData.baRxMessageData[data_offset++];
                                    Int16 bs4 = RxedData.baRxMessageData[data_offset++];
                                    Int16 bs5 = RxedData.baRxMessageData[data_offset++];

                                    DevReadBackData.ReadBackValues[42].Value = (Int16)(bs1 - 50);
                                    DevReadBackData.ReadBackValues[43].Value = (Int16)(bs2 - 50);
                                    DevReadBackData.ReadBackValues[44].Value = (Int16)(bs3 - 50);
                                    DevReadBackData.ReadBackValues[45].Value = (Int16)(bs4 - 50);
                                    DevReadBackData.ReadBackValues[46].Value = (Int16)(bs5 - 50);

                                    break;

                                // Decoded EEPROM bytes are appended at the address taken from the
                                // reply. In WPF mode the append is queued with BeginInvoke, so it
                                // runs after this method has already returned.
                                case 34:
                                    Byte[] baStatus = RxMsg_ReadEepromData(RxedData.baRxMessageData, out ctrlStatus, out i16EepromAddress);

                                    if (this.IsWPFApp)
                                    {
                                        System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => 
                                        {
                                            AddEepromData(baStatus, i16EepromAddress);
                                        }), new object[] { });
                                    }
                                    else
                                    {
                                        AddEepromData(baStatus, i16EepromAddress);
                                    }

                                    break;

                                // Rebuilds an uploader message: Cmd is byte 8 and Data is
                                // everything after it. A 20-byte frame gives Data of 20 - 8 - 1 =
                                // 11 bytes, copied from bytes 9 to 19. WaitForReplay is cleared
                                // because this message is itself a reply.
                                case 35:
                                    {
                                        byte[] baData = RxedData.baRxMessageData;
                                        ZennoTec.Message message2 = new ZennoTec.Message();
                                        message2.Cmd = baData[data_offset];
                                        message2.Data = new byte[(byte)(baData.Length - data_offset - 1)];
                                        Array.Copy(baData, data_offset + 1, message2.Data, 0, message2.Data.Length);
                                        message2.WaitForReplay = false;
                                        if (BldRxDelegate != null)
                                        {
                                            BldRxDelegate(message2);
                                        }
                                        break;
                                    }
                            }
                            // Any exception from the property-change notification is discarded, so
                            // a failing handler does not stop the processing of later frames.
                            try
                            {
                                DevReadBackData.UpdateAllPropertyChanged();
                            }
                            catch
                            {
                                
                            }
                        }
                        else if ((RxedData.baRxMessageData[7] & 0x80) == 0x80)//Specific tx replay received
                        {
                            if (CommandId == (Byte)35)
                            {
                                byte[] baData = RxedData.baRxMessageData;
                                ZennoTec.Message message2 = new ZennoTec.Message();
                                message2.Cmd = baData[data_offset];
                                message2.Data = new byte[(byte)(baData.Length - data_offset - 1)];
                                Array.Copy(baData, data_offset + 1, message2.Data, 0, message2.Data.Length);
                                message2.WaitForReplay = false;
                                if (BldRxDelegate != null)
                                {
                                    BldRxDelegate(message2);
                                }
                            }
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads 18 bytes from offset 8 as three groups of six, in the order Sig, AC, DC. Each
        /// group gives an application revision x.y.z, a boot revision x.y and a hardware revision
        /// x, with each byte padded to two digits, so bytes 1, 2, 3 give "01.02.03". The frame must
        /// hold at least 26 bytes.
        /// </summary>
        private void Assign_Rx_FWData(Byte[] baRxMessageData, Byte ctrlStatus)
        {

            Byte data_offset = 8;
            DevReadBackData.ReadBackValues[31].Value = baRxMessageData[data_offset++].ToString("00") + "." + baRxMessageData[data_offset++].ToString("00") + "." + baRxMessageData[data_offset++].ToString("00");
            DevReadBackData.ReadBackValues[32].Value = baRxMessageData[data_offset++].ToString("00") + "." + baRxMessageData[data_offset++].ToString("00");
            DevReadBackData.ReadBackValues[33].Value = baRxMessageData[data_offset++].ToString("00");

            DevReadBackData.ReadBackValues[34].Value = baRxMessageData[data_offset++].ToString("00") + "." + baRxMessageData[data_offset++].ToString("00") + "." + baRxMessageData[data_offset++].ToString("00");
            DevReadBackData.ReadBackValues[35].Value = baRxMessageData[data_offset++].ToString("00") + "." + baRxMessageData[data_offset++].ToString("00");
            DevReadBackData.ReadBackValues[36].Value = baRxMessageData[data_offset++].ToString("00");

            DevReadBackData.ReadBackValues[37].Value = baRxMessageData[data_offset++].ToString("00") + "." + baRxMessageData[data_offset++].ToString("00") + "." + baRxMessageData[data_offset++].ToString("00");
            DevReadBackData.ReadBackValues[38].Value = baRxMessageData[data_offset++].ToString("00") + "." + baRxMessageData[data_offset++].ToString("00");
            DevReadBackData.ReadBackValues[39].Value = baRxMessageData[data_offset++].ToString("00");
        }

        /// <summary>
        /// Only prepares the transfer: it clears EepromContent so the replies rebuild it from
        /// address 0, then the next timer tick sends the first request. The flag is set before the
        /// list is cleared, so a tick that fires in between can send packet 0 before the clear.
        /// </summary>
        public void ReadEeprom()
        {
            bReadEeprom = true;
            bReadEepromTotalPackets = 8;
            bReadEepromPacketIdx = 0;
            DevReadBackData.EepromContent.Clear();
            tmrSend.Interval = 100;
            bReadEeprom = true;
        }

        /// <summary>
        /// Called once per tick; it asks for 32 bytes at offset index * 32 on channel 34, so the
        /// eight packets cover offsets 0, 32 and so on up to 224, 256 bytes in all. The ninth tick
        /// sends nothing and clears the flag. No tick waits for the previous packet's reply.
        /// </summary>
        private void ReadEepromPacket()
        {
            if (bReadEepromPacketIdx < bReadEepromTotalPackets)
            {
                TxMsg_ReadEepromData(bDevAddr, (UInt16)(bReadEepromPacketIdx * 32), (UInt16)32, false);
                bReadEepromPacketIdx++;
            }
            else
            {
                tmrSend.Interval = 100;
                bReadEeprom = false;
            }
        }

        /// <summary>
        /// Only prepares the transfer; the data comes from EepromContent, which must already hold
        /// 256 rows, for example after a completed ReadEeprom.
        /// </summary>
        public void WriteEeprom(Boolean bCustomerOnly)
        {
            bWriteEepromCustomerOnly = bCustomerOnly;
            bWriteEepromTotalPackets = 8;
            bWriteEepromPacketIdx = 0;
            tmrSend.Interval = 100;
            bWriteEeprom = true;
        }

        /// <summary>
        /// Each tick converts 32 rows of EepromContent from their decimal strings back to bytes and
        /// sends them at offset index * 32. Fewer than 256 rows throws on indexing, and a
        /// non-numeric or over-255 string throws in Convert.ToByte. The ninth tick clears the flag.
        /// </summary>
        private void WriteEepromPacket()
        {
            Byte[] baContent = new byte[32];
            if (bWriteEepromPacketIdx < bWriteEepromTotalPackets)
            {
                for (int i = 0; i < baContent.Length; i++)
                {
                    baContent[i] = Convert.ToByte(this.DevReadBackData.EepromContent[i+(32*bWriteEepromPacketIdx)].sValDec);
                }
                TxMsg_WriteEepromData(bDevAddr, (UInt16)(bWriteEepromPacketIdx * 32), (UInt16)32, baContent, bWriteEepromCustomerOnly);
                bWriteEepromPacketIdx++;
            }
            else
            {
                tmrSend.Interval = 100;
                bWriteEeprom = false;
            }
        }
        
        /// <summary>
        /// Returns true while packets are still being sent and false when no write transfer is
        /// running.
        /// </summary>
        public Boolean IsWriteEepromInProgress()
        {
            return (bWriteEeprom);
        }

        /// <summary>
        /// A read and a write can both be active; in that case one packet of each is sent on the
        /// same tick, read first.
        /// </summary>
        private void tmrSend_Tick(object sender, EventArgs e)
        {
            if (bReadEeprom)
            {
                ReadEepromPacket();
            }

            if(bWriteEeprom)
            {
                WriteEepromPacket();
            }
        }

        /// <summary>
        /// Sets every readback entry to its own index (true) or to zero (false), replacing string
        /// entries with numbers as well, then raises property-change notifications.
        /// </summary>
        public void TestValues(bool enable)
        {
            if (enable == true)
            {
                for (int i = 0; i < DevReadBackData.ReadBackValues.Length; i++)
                {
                    DevReadBackData.ReadBackValues[i].Value = i;
                }
            }
            else
            {
                for (int i = 0; i < DevReadBackData.ReadBackValues.Length; i++)
                {
                    DevReadBackData.ReadBackValues[i].Value = 0;
                }
            }

            DevReadBackData.UpdateAllPropertyChanged();
        }

        #region Structure_Definition
        /// <summary>
        /// Holds a command id, code, length in words, read/write bit and channel. The constructor
        /// assigns every field, which a C# struct constructor must do before it returns.
        /// </summary>
        public struct sCommand
        {
            public Byte bCmd_id;
            public Byte bCmd_code;
            public Byte bLengthInWords;
            public Byte bBitRW;
            public UInt16 bChannel;
            public sCommand(
                Byte _bCmd_id, 
                Byte _bCmd_code,
                Byte _bLengthInWords,
                Byte _bBitRW,
                UInt16 _bChannel)
            {
                bCmd_code = _bCmd_code;
                bLengthInWords = _bLengthInWords;
                bBitRW = _bBitRW;
                bChannel = _bChannel;
                bCmd_id = _bCmd_id;
            }
        };
        #endregion
    }
}
