/*
 * Builds and checks the 8-byte payloads of a connection-based CAN transport exchange (RTS, CTS,
 * DT, EOM_ACK), plus ACK checks and PGN requests. CANID packs and unpacks a 29-bit identifier into
 * priority, data-page bits, PF, DA and SA. The builders return raw payloads, and the checkers
 * compare a received payload against the expected control byte, counts and a 3-byte little-endian
 * PGN. Control codes are read from the TPCmds and AckMsgs tables by enum value, so each table's
 * order must match its enum. The addresses and flags are static, so every caller in the process
 * shares them.
 */
using System.Linq;

namespace JalraRen.LORBEBEX_01
{
    public static class ProtocolCAN
    {
        #region CAN Standard Definitions
        // CAN Message/Cmd Definition
        public struct CANID
        {
            /// <summary>
            /// Decoded parts of the identifier. _can_id is a cached composite that the can_id
            /// getter overwrites on every read.
            /// </summary>
            uint _PGN;
            byte _priority;
            byte _EDP;
            byte _DP;
            byte _PF;
            byte _SA;
            byte _DA;
            uint _can_id;
            /// <summary>
            /// Only priority and PGN are set here. _PF stays 0 even for a PDU2 PGN, so can_id takes
            /// the PDU1 branch until PGN or can_id is assigned through its setter.
            /// </summary>
            public CANID(byte msg_priority, uint msg_PGN)
            {
                _PGN = msg_PGN;
                _priority = msg_priority;
                _EDP = 0;
                _DP = 0;
                _PF = 0;
                _SA = 0;
                _DA = 0;
                _can_id = 0;
            }
            /// <summary>
            /// The getter rebuilds the identifier from priority, PGN, DA and SA, ignoring the
            /// cached value. EDP and DP reach the result only through bits already inside _PGN.
            /// </summary>
            public uint can_id
            {
                get
                {
                    if (_PF < 0xF0)  //PDU1 format --> DA appears in the CAN ID
                    {
                        // Example: priority 6, PGN 0xEC00, DA 0x20, SA 0x10 gives 0x18000000 +
                        // 0xEC0000 + 0x2000 + 0x10 = 0x18EC2010. DA lands in bits 8-15, which a
                        // PDU1 PGN leaves zero.
                        _can_id = ((uint)_priority << 26) + (_PGN << 8) + ((uint)_DA << 8) + this.SA;
                    }
                    else             //PDU2 format --> PS appears in the CAN ID
                    {
                        _can_id = ((uint)_priority << 26) + (_PGN << 8) + this.SA;
                    }
                    return _can_id;
                }
                set
                {
                    // Splits a raw identifier into its fields. Example: 0x18EAFF00 gives priority
                    // 6, EDP 0, DP 0, PF 0xEA, DA 0xFF and SA 0x00.
                    _can_id = value;
                    _priority = (byte)((_can_id & 0x1C000000) >> 26);
                    _EDP      = (byte)((_can_id & 0x02000000) >> 25);
                    _DP       = (byte)((_can_id & 0x01000000) >> 24);
                    _PF       = (byte)((_can_id & 0x00FF0000) >> 16);
                    _DA       = (byte)((_can_id & 0x0000FF00) >> 8);
                    _SA       = (byte)(_can_id & 0x000000FF);
                    if (_PF < 0xF0)  //PDU1 Format --> the PGN is obtained with PF
                    {
                        // Dropping the low byte keeps the DA out of the PGN. For 0x18EAFF00:
                        // (0x18EAFF00 >> 8) & 0x3FF00 = 0xEA00.
                        _PGN  = ((_can_id >> 8) & 0x0003FF00);
                    }
                    else             //PDU2 Format --> the PGN is obtained with PF + PS
                    {
                        // For PF 0xF0 and above, the PS byte is part of the PGN. Example:
                        // 0x18FEEB05 gives (0x18FEEB) & 0x3FFFF = 0xFEEB.
                        _PGN = ((_can_id >> 8) & 0x0003FFFF);
                    }
                }
            }
            public uint PGN
            {
                get
                {
                    return _PGN;
                }
                set
                {
                    _PGN = value;
                    // PF is derived from bits 8-15 of the PGN so that the can_id getter can choose
                    // PDU1 or PDU2. Example: 0xEA00 gives PF 0xEA. The cached _can_id is left
                    // unchanged here.
                    _PF = (byte)((_PGN & 0x0000FF00)>>8);
                }
            }
            public byte priority
            {
                get
                {
                    return _priority;
                }
                set
                {
                    _priority = value;
                    // Patches bits 26-28 of the cached identifier. A value above 7 spills into
                    // higher bits.
                    _can_id = (_can_id & 0xE3FFFFFF) | ((uint)value << 26);
                }
            }
            public byte EDP
            {
                get
                {
                    return _EDP;
                }
                set
                {
                    _EDP = value;
                    // Each of these setters updates its backing field and patches its bit range in
                    // the cached _can_id. Reading can_id then recomputes the value anyway.
                    _can_id = (_can_id & 0xFDFFFFFF) | ((uint)value << 25);
                }
            }
            public byte DP
            {
                get
                {
                    return _DP;
                }
                set
                {
                    _DP = value;
                    _can_id = (_can_id & 0xFEFFFFFF) | ((uint)value << 24);
                }
            }
            public byte PF
            {
                get
                {
                    return _PF;
                }
                set
                {
                    _PF = value;
                    _can_id = (_can_id & 0xFF00FFFF) | ((uint)value << 16);
                }
            }
            public byte DA
            {
                get
                {
                    return _DA;
                }
                set
                {
                    _DA = value;
                    _can_id = (_can_id & 0xFFFF00FF) | ((uint)value << 8);
                }
            }
            public byte SA
            {
                get
                {
                    return _SA;
                }
                set
                {
                    _SA = value;
                    // The cast to byte confines SA to bits 0-7 of the cached identifier.
                    _can_id = (_can_id & 0xFFFFFF00) | (byte)value;
                }
            }
        }
        /// <summary>
        /// A frame: identifier, payload and DLC. CAN_ID is a field rather than a property, so
        /// callers can change its parts in place.
        /// </summary>
        public struct CANMessage
        {
            public CANID CAN_ID;
            public byte[] data;
            public byte DLC;     // 8 default value.  
            public CANMessage(CANID msg_CAN_ID, byte[] msg_data, byte len)
            {
                // The payload buffer is always 8 bytes, whatever length is passed in. Shorter
                // input is zero-padded.
                data = new byte[8];
                CAN_ID = msg_CAN_ID;
                // More than 8 input bytes throws IndexOutOfRangeException, and a null array throws
                // NullReferenceException.
                for (int i = 0; i < msg_data.Length; i++)
                {
                    data[i] = msg_data[i];
                }
                // DLC is taken as given and is not checked against msg_data.Length.
                DLC = len;            
            }
        }
        /// <summary>
        /// Pairs a table index and control code with a prebuilt message template and an expected
        /// response length.
        /// </summary>
        public struct CANCmd
        {
            public byte cmd_id;
            public byte cmd_code;
            public CANMessage msg;
            public byte response_len;
            public CANCmd(byte CAN_cmd_id, byte CAN_cmd_code, CANMessage CAN_msg, byte CAN_response_len)
            {
                cmd_id = CAN_cmd_id;
                cmd_code = CAN_cmd_code;
                msg = CAN_msg;
                response_len = CAN_response_len;
            }
        }
        #endregion

        #region CAN Constant Definition
        /// <summary>
        /// These values index TPCmds, so their order must match the table entries.
        /// </summary>
        public enum TPCmdId
        { 
            TP_CM_RTS = 0, 
            TP_CM_CTS, 
            TP_CM_EOM_ACK, 
            TP_CONN_ABORT, 
            TP_CM_BAM,
            TP_DT
        };
        /// <summary>
        /// These values index AckMsgs. The table holds entries only for the first two.
        /// </summary>
        public enum AckMsgId
        { 
            ACK_POSITIVE = 0, 
            ACK_NEGATIVE, 
            ACK_ACCESS_DENIED, 
            ACK_CANNOT_RESPOND 
        };
        
        /// <summary>
        /// Each PF value equals the high byte of the matching PGN below, for example 0xEC for
        /// 0xEC00.
        /// </summary>
        public const int PF_PROPIETARY_A = (0xEF);
        public const int PF_TP_CM        = (0xEC);
        public const int PF_TP_DT        = (0xEB);
        
        public const uint PGN_PROPIETARY_A  = 0xEF00; /* 61184      */
        /// <summary>
        /// Unlike PGN_PROPIETARY_A, bit 16 (the data page) is set here.
        /// </summary>
        public const uint PGN_PROPIETARY_A2 = 0x01EF00; // PDU2 Message
        public const uint PGN_TP_CM         = 0xEC00; /* 60416, 0XEC00      */
        public const uint PGN_TP_DT         = 0xEB00; /* 60160, 0XEB00      */
        public const uint PGN_ACK           = 0xE800; /* 59392, 0XE800      */
        public const uint PGN_GLOBAL_GREATER100MS = 0x01FFFF;  /* global, > 100 */
        public const uint PGN_GLOBAL_BROADCAST    = 0xFF00;    /* global        */
        public const uint PGN_REQUEST       = 0xEA00; /* 59904, 0XEA00      */
        public const uint PGN_ACK2          = 0xE8FF;  /* 59647      */  /* ACK  (PDU2) */ /* Used by Component ID for Bus Scanning */

        public const uint PGN_COMP_ID       = 0xFEEB;    /* component ID */
        public const uint PGN_SW_ID         = 0xFEDA;    /* software ID  */


        public const byte TP_PRIORITY            = 7;
        public const byte ACK_PRIORITY           = 6;
        public const byte PROPIETARY_A2_PRIORITY = 6;
        public const byte REQUEST_PRIORITY       = 6;
        public const byte GLOBAL_ADDRESS         = 0xFF;

        public const ushort RESPONSE_TIMEOUT_MS = 1250;
        public const byte TP_CM_CONTROL_BYTE_RTS      = 0x10;  /* starts and describes the TP CM message */
        public const byte TP_CM_CONTROL_BYTE_CTS      = 0x11;  /* receiver's go-ahead before you send more */
        public const byte TP_CM_CONTROL_BYTE_EOM_ACK  = 0x13;  /* sent as an EOM message with |_max_packets| == _num_packets. may be delayed until ready to accept an actual request data packet after all the TP_DTs are sent. */
        public const byte TP_CM_CONTROL_BYTE_ABORT    = 0xFF;
        public const byte TP_CM_CONTROL_BYTE_BAM      = 0x20;  // All Destination

        public const int CAN_MSG_DLC = 8;
        #endregion

        #region CAN Commad Variable Definition
        /// <summary>
        /// Process-wide settings, exposed through the plain properties below with no validation.
        /// </summary>
        private static byte  _receiverAddress = 0x00;
        private static byte  _senderAddress   = 0x00;

        private static bool _ignoreAck  = false;
        private static bool _ignoreWrongReplay = false;

        /// <summary>
        /// The code at each position is what the builders and checkers compare against, such as
        /// 0x10 for RTS. TP_DT has code 0x00 because Create_Msg_TP_DT puts the packet index in byte
        /// 0 instead.
        /// </summary>
        public static CANCmd[] TPCmds =
            new CANCmd[6] {
             /* TP_CM_RTS       */
             new CANCmd(
                (byte)TPCmdId.TP_CM_RTS, 
                TP_CM_CONTROL_BYTE_RTS, 
                new CANMessage(
                    new CANID(TP_PRIORITY, PGN_TP_CM ),
                    new byte[CAN_MSG_DLC], 
                    CAN_MSG_DLC), 
                0),
             /* TP_CM_CTS       */
             new CANCmd(
                (byte)TPCmdId.TP_CM_CTS, 
                TP_CM_CONTROL_BYTE_CTS, 
                new CANMessage(
                    new CANID(TP_PRIORITY, PGN_TP_CM ),
                    new byte[CAN_MSG_DLC],
                    CAN_MSG_DLC),
                0),
            /* TP_CM_EOM_ACK   */
            new CANCmd(
                (byte)TPCmdId.TP_CM_EOM_ACK,
                TP_CM_CONTROL_BYTE_EOM_ACK,
                new CANMessage(
                    new CANID(TP_PRIORITY, PGN_TP_CM),
                    new byte[CAN_MSG_DLC],
                    CAN_MSG_DLC),
                0),
            /* TP_CONN_ABORT   */
             new CANCmd(
                (byte)TPCmdId.TP_CONN_ABORT,
                TP_CM_CONTROL_BYTE_ABORT,
                new CANMessage(
                    new CANID(TP_PRIORITY, PGN_TP_CM),
                    new byte[CAN_MSG_DLC],
                    CAN_MSG_DLC),
                0),
            /* TP_CM_BAM       */
             new CANCmd(
                (byte)TPCmdId.TP_CM_BAM,
                TP_CM_CONTROL_BYTE_BAM,
                new CANMessage(
                    new CANID(TP_PRIORITY,PGN_TP_CM ), 
                    new byte[CAN_MSG_DLC],
                    CAN_MSG_DLC),
                0),
            /* TP_DT           */
            new CANCmd(
                (byte)TPCmdId.TP_DT,
                0x00,
                new CANMessage(
                    new CANID(TP_PRIORITY, PGN_TP_DT),
                    new byte[CAN_MSG_DLC],
                    CAN_MSG_DLC),
                0)
        };
        /// <summary>
        /// The checkers look for code 0 (positive). The negative entry uses code 1.
        /// </summary>
        public static CANCmd[] AckMsgs =
            new CANCmd[2]{ 
		         /* Positive ACK */ 
                 new CANCmd(
                    (byte)AckMsgId.ACK_POSITIVE,
                    0,
                    new CANMessage(
                        new CANID((byte)ACK_PRIORITY, PGN_ACK),
                        new byte[CAN_MSG_DLC],
                        CAN_MSG_DLC),
                    0),
                /* Negative ACK */ 
                new CANCmd(
                    (byte)AckMsgId.ACK_NEGATIVE,
                    1,
                    new CANMessage(
                        new CANID((byte)ACK_PRIORITY, PGN_ACK),
                        new byte[CAN_MSG_DLC],
                        CAN_MSG_DLC),
                    0)
        };
        public static bool IgnoreAck
        {
            get { return _ignoreAck; }
            set
            {
                _ignoreAck = value;
            }
        }
        public static bool IgnoreWrongReplay
        {
            get { return _ignoreWrongReplay; }
            set
            {
                _ignoreWrongReplay = value;
            }
        }
        public static byte ReceiverAddress
        {
            get { return _receiverAddress; }
            set
            {
                _receiverAddress = value;
            }
        }
        public static byte SenderAddress
        {
            get { return _senderAddress; }
            set
            {
                _senderAddress = value;
            }
        }
        #endregion

        // Create a message to handshake the flashing of a PGN with PacketCAN protocol. 
        public static byte[] Create_Msg_TP_CM_RTS(int packeted_msg_len, byte packet_cnt, byte CT_packet_cnt, uint PGN)
        {
            // Example: 20 bytes in 3 packets for PGN 0xEF00 gives 0x10, 0x14, 0x00, 0x03,
            // CT_packet_cnt, 0x00, 0xEF, 0x00.
            byte[] data = new byte[8];
            // Establish the normal TP connection that supports the transfer of messages from 9 to 1,785 bytes:
            //      a) send the Request to Send (or RTS) message.
            //      b) receive the Clear to Send (or CTS) message.
            //      c) send the data transfers (in successive packets, if more than one packet of data is to be sent).
            //      d) receive the End of Message Acknowledge (or EOM_ACK) message.	
            data[0] = TPCmds[(byte)TPCmdId.TP_CM_RTS].cmd_code;          // 16
            // The length is little-endian over two bytes, so only the low 16 bits of
            // packeted_msg_len are sent.
            data[1] = (byte)(packeted_msg_len & 0xFF);
            data[2] = (byte)(packeted_msg_len >> 8);
            data[3] = packet_cnt;        // msg total packet size
            data[4] = CT_packet_cnt;     // packet size
            data[5] = (byte)(PGN);       // PGN
            data[6] = (byte)(PGN >> 8);  // PGN 
            data[7] = (byte)(PGN >> 16); // PGN 
            return data;
        }
        // Check if a CTS message is the response to a previously sent RTS message.
        // return true if it is CTS MSG, otherwise return false  
        public static bool Check_Msg_TP_CM_CTS(byte[] msg_data, byte packet_cnt_max, uint PGN)
        {
            byte[] data = new byte[CAN_MSG_DLC];
            // Needs at least 8 bytes in msg_data. Bytes 3 and 4 are not compared. Byte 1 may be
            // any count up to packet_cnt_max, including 0.
            if ((msg_data[0] == ProtocolCAN.TPCmds[(byte)ProtocolCAN.TPCmdId.TP_CM_CTS].cmd_code) &&    // CTS code
                (msg_data[1] <= packet_cnt_max) &&
                (msg_data[2] == 1) &&                           // Next packet number must be 1
				(msg_data[5]   == ((byte)(PGN & 0xFF)))	&&      
				(msg_data[6] == ((byte)(PGN >> 8) & 0xFF))	&&      
				(msg_data[7] == ((byte)(PGN >> 16) & 0xFF)) )
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        // Create a Data Transfer messages with packeted data to send
        public static byte[] Create_Msg_TP_DT(byte[] msg_data, byte packet_idx)
        {
            byte[] data = new byte[CAN_MSG_DLC];
            data[0] = packet_idx;
            // Copies the first 7 bytes of msg_data, so the caller passes the slice for this packet
            // and it must hold at least 7 bytes. Example: packet 2 of a 20-byte message uses
            // source bytes 7-13.
            for (int i = 0; i < CAN_MSG_DLC-1; ++i) data[i + 1] = msg_data[i];
            return data;
        }
        // Check EOM ACK, 
        // return true, if it is for previous Request,
        // otherwise, false
        public static bool Check_Msg_TP_CM_EOM_ACK(int msg_len, byte packet_cnt, byte[] msg_data, uint PGN)
        {
            byte[] data = new byte[CAN_MSG_DLC];
            // Compares bytes 0-3 and 5-7. Byte 4 is not compared, so any value there is accepted.
            if (msg_data[0] == ProtocolCAN.TPCmds[(byte)ProtocolCAN.TPCmdId.TP_CM_EOM_ACK].cmd_code && // EOM ACK code
                msg_data[1] == (byte)(msg_len & 0xFF) &&      // total message length
                msg_data[2] == (byte)(msg_len >> 8) &&
                msg_data[3] == packet_cnt  &&                  // total number of packets
				(msg_data[5]   == ((byte)(PGN & 0xFF)))	&&      
				(msg_data[6] == ((byte)(PGN >> 8) & 0xFF))	&&      
				(msg_data[7] == ((byte)(PGN >> 16) & 0xFF)) )
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        // Create EOM ACK for response
        public static byte[] Create_Msg_TP_CM_EOM_ACK(int msg_len, byte packet_cnt, uint PGN)
        {
            byte[] data = new byte[CAN_MSG_DLC];
            data[0] = ProtocolCAN.TPCmds[(byte)ProtocolCAN.TPCmdId.TP_CM_EOM_ACK].cmd_code;
            data[1] = (byte)(msg_len);
            data[2] = (byte)(msg_len >> 8);
            data[3] = packet_cnt;
            // Byte 4 is filled with 0xFF. Example: length 20, 3 packets, PGN 0xEF00 gives 0x13,
            // 0x14, 0x00, 0x03, 0xFF, 0x00, 0xEF, 0x00.
            data[4] = 0xFF;
            data[5] = ((byte)(PGN & 0xFF));
            data[6] = (byte)(PGN >> 8);
            data[7] = (byte)(PGN >> 16);
            return data;
        }
        // Check ACK/NACK for the previously sent message. 
        // return true, if it is ACK/NACK message.
        // otherwise, false
        public static bool CheckAck(ref byte[] msg_data, uint PGN, byte bAddr)
        {
            // Byte 0 must equal the positive code 0, so a negative ACK (code 1) returns false.
            // Byte 4 must match bAddr. Bytes 1-3 are not compared, and msg_data is not modified
            // despite ref.
            if ((msg_data[0] == ProtocolCAN.AckMsgs[(byte)ProtocolCAN.AckMsgId.ACK_POSITIVE].cmd_code) &&
                (msg_data[4] == bAddr) && 
				(msg_data[5] == ((byte)(PGN & 0xFF)))	&&      
				(msg_data[6] == ((byte)(PGN >> 8) & 0xFF))	&&      
				(msg_data[7] == ((byte)(PGN >> 16) & 0xFF)) )
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        // Create a Request CAN Message with PGN
        public static ProtocolCAN.CANMessage Create_Msg_Request(uint PGN)
        {
            // The default struct starts with an all-zero identifier, and data is null until it is
            // assigned below. DA and SA stay 0 unless the caller sets them.
            ProtocolCAN.CANMessage Request = new ProtocolCAN.CANMessage();
            Request.DLC = CAN_MSG_DLC;
            // Going through the PGN setter sets PF to 0xEA, so the can_id getter uses the PDU1
            // branch and includes DA.
            Request.CAN_ID.PGN = PGN_REQUEST;
            Request.CAN_ID.priority = REQUEST_PRIORITY;
            Request.data = new byte[CAN_MSG_DLC];
            // The requested PGN goes in little-endian. Example: PGN_COMP_ID 0xFEEB gives 0xEB,
            // 0xFE, 0x00, followed by five 0xFF bytes.
            Request.data[0] = (byte)(PGN);
            Request.data[1] = (byte)(PGN >> 8);
            Request.data[2] = (byte)(PGN >> 16);
            Request.data[3] = 0xFF; // Reserved, set 0xFF
            Request.data[4] = 0xFF; // Reserved, set 0xFF
            Request.data[5] = 0xFF; // Reserved, set 0xFF
            Request.data[6] = 0xFF; // Reserved, set 0xFF
            Request.data[7] = 0xFF; // Reserved, set 0xFF
            return Request;
        }
    }
}
