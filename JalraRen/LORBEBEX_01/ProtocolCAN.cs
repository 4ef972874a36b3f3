/*
 * Builds and checks the 8-byte payloads of a CAN transport protocol and of request and acknowledge
 * messages, and packs and unpacks 29-bit extended CAN identifiers. Sending a long message follows
 * the order: an RTS from Create_Msg_TP_CM_RTS, then a CTS checked by Check_Msg_TP_CM_CTS, then
 * data packets from Create_Msg_TP_DT, then an EOM_ACK checked by Check_Msg_TP_CM_EOM_ACK. CheckAck
 * checks positive acknowledgements. The command codes come from the static TPCmds and AckMsgs
 * tables, which are indexed by enum value. The addresses and ignore flags are static, so every
 * caller in the process shares them.
 */
using System;

namespace JalraRen.LORBEBEX_01
{
    public static class ProtocolCAN
    {
        /// <summary>
        /// Each value is an index into TPCmds, so the order here must match the order of that
        /// table.
        /// </summary>
        public enum TPCmdId
        {
            TP_CM_RTS = 0,
            TP_CM_CTS,
            TP_CM_EOM_ACK,
            TP_CONN_ABORT,
            TP_CM_BAM,
            TP_DT
        }

        /// <summary>
        /// Each value is an index into AckMsgs. That table has only two entries, so indexing it
        /// with ACK_ACCESS_DENIED or ACK_CANNOT_RESPOND throws.
        /// </summary>
        public enum AckMsgId
        {
            ACK_POSITIVE = 0,
            ACK_NEGATIVE,
            ACK_ACCESS_DENIED,
            ACK_CANNOT_RESPOND
        }
        /// <summary>
        /// These are process-wide static values with no checks on assignment. The addresses start
        /// at 0x00 and the flags start at false.
        /// </summary>
        private static byte _receiverAddress = 0x00;
        private static byte _senderAddress = 0x00;
        private static bool _ignoreAck = false;
        private static bool _ignoreWrongReplay = false;

        public static bool IgnoreAck
        {
            get { return _ignoreAck; }
            set { _ignoreAck = value; }
        }

        public static bool IgnoreWrongReplay
        {
            get { return _ignoreWrongReplay; }
            set { _ignoreWrongReplay = value; }
        }

        public static byte ReceiverAddress
        {
            get { return _receiverAddress; }
            set { _receiverAddress = value; }
        }

        public static byte SenderAddress
        {
            get { return _senderAddress; }
            set { _senderAddress = value; }
        }

        /// <summary>
        /// Each PF value is the middle byte of the matching PGN, for example PGN_TP_CM 0x00EC00
        /// gives 0xEC.
        /// </summary>
        public const int PF_PROPIETARY_A   = 0xEF;
        public const int PF_TP_CM          = 0xEC;
        public const int PF_TP_DT          = 0xEB;
        
        public const UInt32 PGN_PROPIETARY_A       = 0x00EF00;
        public const UInt32 PGN_PROPIETARY_A2      = 0x01EF00;
        public const UInt32 PGN_TP_CM              = 0x00EC00;
        public const UInt32 PGN_TP_DT              = 0x00EB00;
        public const UInt32 PGN_ACK                = 0x00E800;
        public const UInt32 PGN_GLOBAL_GREATER100MS= 0x01FFFF;
        public const UInt32 PGN_GLOBAL_BROADCAST   = 0x00FF00;
        public const UInt32 PGN_REQUEST            = 0x00EA00;
        public const UInt32 PGN_ACK2               = 0x00E8FF;
        public const UInt32 PGN_COMP_ID            = 0x00FEEB;
        public const UInt32 PGN_SW_ID              = 0x00FEDA;

        public const byte TP_PRIORITY              = 0x07;
        public const byte ACK_PRIORITY             = 0x06;
        public const byte PROPIETARY_A2_PRIORITY   = 0x06;
        public const byte REQUEST_PRIORITY         = 0x06;

        public const byte GLOBAL_ADDRESS           = 0xFF;
        public const UInt16 RESPONSE_TIMEOUT_MS    = 1250;

        /// <summary>
        /// These codes are stored as cmd_code in TPCmds and appear as byte 0 of the TP_CM payloads
        /// built and checked below.
        /// </summary>
        public const byte TP_CM_CONTROL_BYTE_RTS        = 0x10;
        public const byte TP_CM_CONTROL_BYTE_CTS        = 0x11;
        public const byte TP_CM_CONTROL_BYTE_EOM_ACK    = 0x13;
        public const byte TP_CM_CONTROL_BYTE_ABORT      = 0xFF;
        public const byte TP_CM_CONTROL_BYTE_BAM        = 0x20;

        /// <summary>
        /// Entry i must belong to TPCmdId value i, because the methods below read cmd_code through
        /// TPCmds[(int)TPCmdId.X]. The CANID constructor used here leaves PF, DA and SA at 0.
        /// </summary>
        public static CANCmd[] TPCmds =
        {
            new CANCmd((byte)TPCmdId.TP_CM_RTS, TP_CM_CONTROL_BYTE_RTS, new CANMessage(new CANID(TP_PRIORITY, PGN_TP_CM), new byte[CAN_MSG_DLC], ProtocolCAN.CAN_MSG_DLC) , 0),
            new CANCmd((byte)TPCmdId.TP_CM_CTS, TP_CM_CONTROL_BYTE_CTS, new CANMessage(new CANID(TP_PRIORITY, PGN_TP_CM), new byte[CAN_MSG_DLC], ProtocolCAN.CAN_MSG_DLC), 0),
            new CANCmd((byte)TPCmdId.TP_CM_EOM_ACK, TP_CM_CONTROL_BYTE_EOM_ACK, new CANMessage(new CANID(TP_PRIORITY, PGN_TP_CM), new byte[CAN_MSG_DLC], ProtocolCAN.CAN_MSG_DLC), 0),
            new CANCmd((byte)TPCmdId.TP_CONN_ABORT, TP_CM_CONTROL_BYTE_ABORT, new CANMessage(new CANID(TP_PRIORITY, PGN_TP_CM), new byte[CAN_MSG_DLC], ProtocolCAN.CAN_MSG_DLC), 0),
            new CANCmd((byte)TPCmdId.TP_CM_BAM,TP_CM_CONTROL_BYTE_BAM, new CANMessage(new CANID(TP_PRIORITY, PGN_TP_CM), new byte[CAN_MSG_DLC], ProtocolCAN.CAN_MSG_DLC), 0),
            new CANCmd((byte)TPCmdId.TP_DT, 0x00, new CANMessage(new CANID(TP_PRIORITY, PGN_TP_DT), new byte[CAN_MSG_DLC], CAN_MSG_DLC), 0)
        };

        //---------------------------------------------------------------------------------------------
        // Build Messages functions
        public static byte[] Create_Msg_TP_CM_RTS(int packeted_msg_len ,byte packet_cnt, byte CT_packet_cnt, UInt32 PGN)
        {
            // The bytes are: control 0x10, length low byte, length high byte, total packets,
            // packets allowed per CTS, then the PGN low byte first. For example, a 20-byte message
            // in 3 packets, with 3 per CTS, for PGN 0x00EF00 gives 10 14 00 03 03 00 EF 00.
            return new byte[ProtocolCAN.CAN_MSG_DLC] { TPCmds[(int)TPCmdId.TP_CM_RTS].cmd_code , (byte)(packeted_msg_len & 0xFF) , (byte)((packeted_msg_len >> 8) & 0xFF), packet_cnt, CT_packet_cnt, (byte)PGN, (byte)(PGN>>8), (byte)(PGN>>16)}; 
        }
        public static bool Check_Msg_TP_CM_CTS(byte[] msg_data, byte packet_cnt_max, UInt32 PGN)
        {          
            byte[] msg_data_in  = new byte[ProtocolCAN.CAN_MSG_DLC];
            
            // Accepts a CTS only if it allows no more than packet_cnt_max packets, restarts at
            // packet 1 and names the same PGN. Bytes 3 and 4 are not checked. msg_data must hold
            // at least 8 bytes, or the indexing throws.
            if (msg_data[0] == TPCmds[(int)TPCmdId.TP_CM_CTS].cmd_code && msg_data[1] <= packet_cnt_max && msg_data[2] == 0x01 && msg_data[5] == (byte)((PGN & 0xFF)) && msg_data[6] == (byte)((PGN >> 8) & 0xFF) && msg_data[7] == (byte)((PGN >> 16) & 0xFF))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Byte 0 is the packet's sequence number and bytes 1 to 7 are msg_data[0..6]. The caller
        /// therefore passes each 7-byte slice, including any padding for the last packet, and
        /// msg_data shorter than 7 bytes throws.
        /// </summary>
        public static byte[] Create_Msg_TP_DT(byte[] msg_data, byte packet_idx) 
        {


            byte[] result_data = new byte[ProtocolCAN.CAN_MSG_DLC];
            result_data[0]= packet_idx;
            for (var i = 0; i < ProtocolCAN.CAN_MSG_DLC - 1; i++)
            {
                result_data[i + 1] = msg_data[i];
            }
            return result_data; 
        }
        public static bool Check_Msg_TP_CM_EOM_ACK(int msg_len, byte packet_cnt, byte[] msg_data, UInt32 PGN)
        {
            byte[] msg_data_in = new byte[ProtocolCAN.CAN_MSG_DLC];
            
            // Matches the control code, the 16-bit length written low byte first, the packet count
            // and the PGN. Byte 4 is ignored, so the 0xFF that Create_Msg_TP_CM_EOM_ACK puts there
            // need not be present.
            if (msg_data[0] == TPCmds[(int)TPCmdId.TP_CM_EOM_ACK].cmd_code && msg_data[1] == (msg_len & 0xFF) && msg_data[2] == ((msg_len >> 8) & 0xFF) && msg_data[3] == packet_cnt && msg_data[5] == (byte)((PGN & 0xFF)) && msg_data[6] == (byte)((PGN >> 8) & 0xFF) && msg_data[7] == (byte)((PGN >> 16) & 0xFF))
            {
                return true;
            }
            return false;
        }
        public static byte[] Create_Msg_TP_CM_EOM_ACK(int msg_len, byte packet_cnt, UInt32 PGN)
        {
            byte Dummy_0xFF = 0xFF;
            // Has the same layout as the RTS, except that byte 4 is fixed at 0xFF instead of a
            // packets-per-CTS value.
            return new byte[ProtocolCAN.CAN_MSG_DLC] { TPCmds[(int)TPCmdId.TP_CM_EOM_ACK].cmd_code, (byte)(msg_len & 0xFF), (byte)((msg_len >> 8) & 0xFF), packet_cnt, Dummy_0xFF, (byte)PGN, (byte)(PGN >> 8), (byte)(PGN >> 16) };
        }
        public static bool CheckAck(ref byte[] msg_data, UInt32 PGN, byte bAddr)
        {

            // Accepts only a positive acknowledgement, meaning AckMsgs[0].cmd_code, which is 0x00.
            // Byte 4 must equal bAddr and bytes 5 to 7 must equal the PGN, while bytes 1 to 3 are
            // not checked.
            if (msg_data[0] == AckMsgs[(int)AckMsgId.ACK_POSITIVE].cmd_code && msg_data[4] == bAddr && msg_data[5] == (byte)((PGN & 0xFF)) && msg_data[6] == (byte)((PGN >> 8) & 0xFF) && msg_data[7] == (byte)((PGN >> 16) & 0xFF))
            {
                return true;
            }
            return false;
        }
        public static CANMessage Create_Msg_Request(UInt32 PGN) //Request message
        {
            CANMessage req_msg = new CANMessage();
            req_msg.DLC = CAN_MSG_DLC;
            // CAN_ID is a field, not a property, so these writes change the message's own copy.
            // The PGN setter also sets PF to 0xEA, while DA and SA stay 0 for the caller to fill
            // in.
            req_msg.CAN_ID.PGN = PGN_REQUEST;
            req_msg.CAN_ID.priority = REQUEST_PRIORITY;
            // A CANMessage created with its parameterless constructor has null data, so the array
            // has to be created here before filling it.
            req_msg.data = new byte[CAN_MSG_DLC];
            // The requested PGN goes into bytes 0 to 2, low byte first, and bytes 3 to 7 are
            // filled with 0xFF.
            req_msg.data[0] = (byte)((PGN & 0xFF));
            req_msg.data[1] = (byte)((PGN >> 8) & 0xFF);
            req_msg.data[2] = (byte)((PGN >> 16) & 0xFF);
            req_msg.data[3] = 0xFF;
            req_msg.data[4] = 0xFF;
            req_msg.data[5] = 0xFF;
            req_msg.data[6] = 0xFF;
            req_msg.data[7] = 0xFF;


            return req_msg;
        }
        //-------------------------------------------------------------

        //Basic protocol commands
        public static CANCmd[] AckMsgs =
        {
            new CANCmd(0x00, 0x00, new CANMessage(new CANID(ACK_PRIORITY, PGN_ACK), new byte[CAN_MSG_DLC], ProtocolCAN.CAN_MSG_DLC), 0), //Positive ACK id=0
            new CANCmd(0x01, 0x01, new CANMessage(new CANID(ACK_PRIORITY, PGN_ACK), new byte[CAN_MSG_DLC], ProtocolCAN.CAN_MSG_DLC), 0)  //Negative ACK id=1
        };
        /// <summary>
        /// Holds the parts of a 29-bit extended ID. The bit layout is: priority in bits 26 to 28,
        /// EDP in bit 25, DP in bit 24, PF in bits 16 to 23, DA in bits 8 to 15 and SA in bits 0 to
        /// 7.
        /// </summary>
        public struct CANID
        {
            public CANID(byte msg_priority, UInt32 msg_PGN)
            {
                _PGN        = msg_PGN;
                _priority   = msg_priority;
                _EDP = 0;
                _DP = 0;
                _PF = 0;
                _SA = 0;
                _DA = 0;
                _can_id = 0;               
            }
            
            
            public UInt32 can_id
            {
                // Rebuilds the ID from priority, PGN, DA and SA. For example, priority 6, PGN
                // 0xEF00, DA 0x10 and SA 0x20 give 0x18000000 + 0xEF0000 + 0x1000 + 0x20 =
                // 0x18EF1020. When PF is 0xF0 or more, DA is not added, because the PGN's low byte
                // already fills bits 8 to 15. PGN bits 16 and 17 land on DP and EDP, so PGN
                // 0x01EF00 sets DP.
                get { if (_PF < 0xF0)
                        _can_id = ((((UInt32)_priority) << 2) << 24) + (_PGN << 8) + (((UInt32)_DA) << 8) + (((UInt32)SA)); 
                    else
                        _can_id = ((((UInt32)_priority) << 2) << 24) + (_PGN << 8) + (((UInt32)SA));
                    return _can_id; }
                // Splits a raw ID into its fields. When PF is below 0xF0, the DA byte is masked
                // out of the PGN, so 0x18EF1020 gives PGN 0xEF00. Otherwise the low byte is kept,
                // so 0x18FEEB20 gives PGN 0xFEEB.
                set { _can_id = value; 
                    _priority   = (byte)((_can_id & 0x1C000000) >> 26);
                    _EDP        = (byte)((_can_id & 0x02000000) >> 25);
                    _DP         = (byte)((_can_id & 0x01000000) >> 24);
                    _PF         = (byte)((_can_id & 0x00FF0000) >> 16);
                    _DA         = (byte)((_can_id & 0x0000FF00) >> 8);
                    _SA         = (byte)((_can_id & 0x000000FF));

                    if (_PF < 0xF0)
                    {
                        _PGN        = (_can_id >> 8) & 0x0003FF00;
                        
                    }
                    else
                    {
                        _PGN        = (_can_id >> 8) & 0x0003FFFF;
                    }
                }
            }
            public UInt32 PGN
            {
                get { return _PGN; }
                set
                {
                    // Takes PF from the PGN's middle byte, using the broadcast constant 0x00FF00
                    // as a mask. For example, PGN 0x00EC00 gives PF 0xEC.
                    _PGN = value; _PF = (byte)((_PGN & PGN_GLOBAL_BROADCAST) >> 8);
                }
            }

            public byte priority
            {
                get { return _priority; }
                set { _priority = value;
                    // Each of these setters writes its field and also patches the matching bits of
                    // the cached ID, leaving the other bits unchanged.
                    _can_id = ((_can_id & ~0x1C000000u) | ((UInt32)value << 26));
                }
            }

            public byte EDP
            {
                get { return _EDP; }
                set { _EDP = value;
                    _can_id = ((_can_id & ~0x02000000u) | ((UInt32)value << 25));
                }
            }

            public byte DP
            {
                get { return _DP; }
                set
                {
                    _DP = value;
                    _can_id = ((_can_id & ~0x01000000u) | ((UInt32)value << 24));
                }
            }
            public byte PF
            {
                get { return _PF; }
                set { _PF = value; 
                    _can_id = ((_can_id & ~0x00FF0000u) | ((UInt32)value << 16));
                }
            }
            public byte DA
            {
                get { return _DA; }
                set { _DA = value;
                    _can_id = ((_can_id & ~0x0000FF00u) | ((UInt32)value << 8));
                }
            }
            public byte SA
            {
                get { return _SA; }
                set { _SA = value;
                    _can_id = ((_can_id & ~0x000000FFu) | ((UInt32)value));
                }
            }
            //Parameters
            private UInt32 _PGN;

            private byte _priority;
            private byte _EDP;
            private byte _DP;
            private byte _PF;
            private byte _SA;
            private byte _DA;
            private UInt32 _can_id;

        }
        /// <summary>
        /// A single CAN frame, holding an identifier, a payload and a length.
        /// </summary>
        public struct CANMessage
        {
            public CANID CAN_ID;
            public byte[] data;
            public byte DLC;

            public CANMessage(CANID msg_CAN_ID, byte[] msg_data, byte len)
            {
                // The payload array is always 8 bytes, so a shorter msg_data leaves the remaining
                // bytes at 0, and more than 8 bytes throws. DLC is taken from len and is not
                // checked against the copied length.
                data = new byte[CAN_MSG_DLC];
                CAN_ID      = msg_CAN_ID;
                for (int i = 0; i < msg_data.Length; i++)
                    data[i] = msg_data[i];
                DLC      = len;
            }
        }
        /// <summary>
        /// Groups a command's index, its byte-0 control code, a template message and an expected
        /// response length. Every entry built in this class uses a response length of 0.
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
        public const int CAN_MSG_DLC = 8;
    }
}
