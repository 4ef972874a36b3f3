/*
 * Builds outgoing frames, decodes incoming bytes into frames and makes up a reply for a request
 * that got no answer in time, for one device protocol derived from Protocol.
 * CreateCompleteTxMessage wraps a payload in a 0xFF start byte, a total-length byte, receiver and
 * sender addresses, a status/reply-request byte, the 0x01 token and a one-byte sum checksum.
 * RxedMessageFrame is fed each received byte and steps a state machine held in static fields, so
 * all instances share one parser and one message in progress. createTimeOutedEmptyMessage looks up
 * the last sent channel in saChannels to size a 0xFF-filled reply and queues it. The enums name
 * frame offsets, channel ids and the entries of status, error, calibration and readback data.
 */
using System;
using System.Collections.Concurrent;
using GARDEREX_Library;

namespace GardeRex_Devices.TLP7000_H048
{
    /// <summary>
    /// Parser state (eEvtMng, eEvtChanelMng, sRxedMessage), the channel table and the key arrays
    /// are static and shared by every instance; sFinalRxMsg is the only field declared per
    /// instance.
    /// </summary>
    public class Protocol_TLP7000_H048 : Protocol
    {
        #region ===== USB Protocol ONLY CONSTANTS ======

        //Define constant for whole message:
        public const byte TOKEN = 0x01;
        /// <summary>
        /// Marks a frame's first byte. The parser drops every byte until it sees this value, so
        /// after a bad frame it resynchronises on the next 0xFF, which may be a payload byte rather
        /// than a real start.
        /// </summary>
        public const byte START_BYTE = 0xFF;
        /// <summary>
        /// Six header bytes come before the payload: start, length, receiver, sender, status and
        /// token, at eFrameData offsets 0 to 5.
        /// </summary>
        public const byte HEADER_LENGTH = 6;
        /// <summary>
        /// The checksum is one byte: the low 8 bits of the plain sum of all frame bytes before it,
        /// start byte included, not a polynomial CRC.
        /// </summary>
        public const byte CRC_LENGTH = 0x01;
        public const byte WORD_LENGTH = 2;
        public const byte CHANNEL_CTRL_LENGTH = 2;
        public const byte CHANNEL_SU_CONTROL_LENGHT = CHANNEL_CTRL_LENGTH + 4;
        public const byte BOOTLOADER_CRC8_LENGTH = 0x01;

        //Define control constants:
        public const byte WRITE = 0x80;
        /// <summary>
        /// WRITE is the 0x80 bit, the same value as eCtrlStatMask.RW; READ leaves that bit clear.
        /// </summary>
        public const byte READ = 0x00;

        //Define command constants:

        public const byte NO_RESPONSE_REQUEST = 0x00; //Command with no RESPONSE
        /// <summary>
        /// CreateCompleteTxMessage puts its reply-request argument into header byte 4, the slot the
        /// parser reads back as bStatus.
        /// </summary>
        public const byte RESPONSE_REQUEST = 0x01; //Command with RESPONSE

        //Define length of channels:
        public const byte NO_COEFF = 0x01;//Command with no Data
        public const ushort DEV_ADDRESS_RESET_KEY = 0x3355; //0x33,0x55

        //Default/BootLoder devices addresses:        

        /// <summary>
        /// 0x00 = Minimum Address
        /// </summary>
        public const byte MIN_ADDRESS = 0x00;

        /// <summary>
        /// 0x7F = Max Address
        /// </summary>
        public const byte MAX_ADDRESS = 0x7F;

        /// <summary>
        /// 0xFF = Broadcast Address
        /// </summary>
        public const byte GLOBAL_ADDRESS = 0xFF;

        /// <summary>
        /// 6 + 1
        /// </summary>
        public const int PACKET_LENGTH_NODATA = HEADER_LENGTH + CRC_LENGTH;

        #region Power Definetions:
        //PSU Definetions?:
        public const double VOUTSET_MIN = 38.4;
        public const double VOUTSET_MAX = 52.8;

        public const double IOUTSET_MIN = 73.0F;
        public const double IOUTSET_MAX = 146.0F;
        #endregion

        /// <summary>
        /// Its two bytes equal the write-argument length saChannels lists for
        /// CHNID_W_PSU_ADDRESS_RESET.
        /// </summary>
        public static readonly byte[] ADDR_RESET_KEY = new byte[] { 0x33, 0x55 }; //Little endian so 33 is first

        //Channels:
        public static RxMessage sRxedMessage = new RxMessage_TLP7000_H048();
        public RxMessage sFinalRxMsg = new RxMessage_TLP7000_H048();
        /// <summary>
        /// Is Configuration in litlle endian.
        /// </summary>
        public static bool bLittleEndian = true;

        //Define units:
        public const ushort VOUT_SET_UNIT_MV = 10;
        public const ushort CONVERT_TO_MILIVOLT = 1000;
        public const ushort DEV_EEPROM_LENGTH_IN_BYTES = 256;
        /// <summary>
        /// 256 bytes of EEPROM in 32-byte pages gives 8 pages.
        /// </summary>
        public const ushort DEV_EERPOM_PAGE_LENGTH_IN_BYTES = 32;

        /// <summary>
        /// Four bytes, the write-argument length listed for CHNID_W_CLEAR_ERRORS in saChannels.
        /// </summary>
        public static readonly byte[] CLEAR_ERRORS_KEY = new byte[] { 0x41, 0xD0, 0xCF, 0x28 };
        /// <summary>
        /// Six bytes, the write-argument length listed for CHNID_W_ENABLE_PROPRIETARY in
        /// saChannels.
        /// </summary>
        public static readonly byte[] PROPRIETARY_EN = new byte[] { 0xAD, 0x15, 0x09, 0x74, 0x7A, 0xCC };

        public static string[] SCSpeeds = new string[] { "57600", "115200", "460800", "921600", "1000000" };
        public static string[] CanSpeeds = new string[] { "125000", "25000", "500000" };

        public const byte PROPRIETARY_CMD_EXT_CAN_SILENT = 13;
        public const byte PROPRIETARY_CMD_INT_CAN_SILENT = 14;
        public const byte PROPRIETARY_CMD_INT_CAN_ENABLE = 22;
        public const byte PROPRIETARY_CMD_RESTART_UNIT = 32;

        //Define resolutions:
        public const double RES_VOLTAGE = 0.02;
        public const double RES_CURRENT = 0.02;
        public const double RES_REAL_POWER = 1;
        public const double RES_TEMP = 1;
        public const double RES_FREQ = 0.05;
        public const double RES_PERCENTAGE = 0.5;
        #endregion

        #region ===== USB Protocol READBACK ONLY FLAGS & INDEXES ======

        /// <summary>
        /// State Of message manager
        /// </summary>
        public static byte eEvtMng = (byte)RxMessageEvt.eEvtStartByte;

        #endregion

        /// <summary>
        /// Byte offsets within a frame. CreateCompleteTxMessage writes bTxdata[0] at
        /// PACKET_DATA_CHANNEL (6), and the parser reads that byte as the channel code; the
        /// control/status byte (7) and the first data byte (8) follow.
        /// </summary>
        public enum eFrameData
        {
            PACKET_STARTBYTE = 0,
            PACKET_LENGTH,
            PACKET_RECPIENT_ADDR,
            PACKET_SENDER_ADDR,
            PACKET_STATUS,
            PACKET_TOKEN,
            PACKET_DATA_CHANNEL,
            PACKET_CONTROL_STAT,
            PACKET_DATABYTE1,

        }
        /// <summary>
        /// Device-specific outgoing message returned by ReturnNewTxMessage.
        /// </summary>
        public class TxMessage_TLP7000_H048 : TxMessage
        {

            /// <summary>
            /// Wait for reply flag since last Transmition.
            /// </summary>
            public bool bWaitReply = false;

            /// <summary>
            /// Parity Flag for Unpacket on Recieve as some Data On Channels are 4-byte with 32bit Flag.
            /// </summary>
            public bool bParity = false;

            public byte[] baTxMessage;
        }

        /// <summary>
        /// Device-specific incoming message returned by ReturnNewRxMessage and used for the static
        /// parser objects.
        /// </summary>
        public class RxMessage_TLP7000_H048 : RxMessage
        {
            public byte bChannel_id;
            public byte bChannel_code;
            public byte bLength;
            public byte bReceiverAddress;
            public byte bSenderAddress;
            public byte[] baRxMessageData;
            public byte bRxMessageDataByteCount;
            public byte bStatus;
            public ushort uiCRC;
            public DateTime RecievedAt;
            public bool NoDataRecieved_InTimeout;
        }

        /// <summary>
        /// One row of saChannels: the eChannelID position, the code compared with the channel byte
        /// at PACKET_DATA_CHANNEL, byte counts for write arguments, read arguments and the reply
        /// payload, an access byte and a resolution.
        /// </summary>
        public struct sChannel
        {
            public byte bChannel_id;
            public byte bChannel_code;
            public byte bWriteArgsLengthInBytes;
            public byte bReadArgsLengthInBytes;
            /// <summary>
            /// createTimeOutedEmptyMessage sizes its made-up payload from this; 0 gives a reply
            /// with no payload bytes.
            /// </summary>
            public byte bResponseLengthInBytes;
            public byte bRW;

            /// <summary>
            /// 0.02 on the voltage and current rows (RES_VOLTAGE, RES_CURRENT), 0.05 on
            /// CHNID_R_FREQ_IN (RES_FREQ), 1 on the power rows, and 0 on rows such as
            /// CHNID_R_TLP_OVERALL_STATUS and the EEPROM channels.
            /// </summary>
            public double dRes;

            /// <summary>
            /// Arguments map to the fields in declaration order, the same left-to-right order the
            /// saChannels rows use.
            /// </summary>
            public sChannel(byte _bChannel_id, byte _bChannel_code, byte _bWriteArgsLengthInBytes, byte _bReadArgsLengthInBytes, byte _bResponseLengthInBytes, byte _bRW, double _dRes)
            {
                bChannel_id = _bChannel_id;
                bChannel_code = _bChannel_code;
                bWriteArgsLengthInBytes = _bWriteArgsLengthInBytes;
                bReadArgsLengthInBytes = _bReadArgsLengthInBytes;
                bResponseLengthInBytes = _bResponseLengthInBytes;
                bRW = _bRW;

                dRes = _dRes;
            }
        };

        /// <summary>
        /// Rows follow eChannelID order, so saChannels[(int)id] is the row for id, and the 36 rows
        /// match CHNID_COUNT. A new channel needs its enum member and its row at the same position.
        /// The codes are unique, so Array.Find by code matches one row at most. Every row uses 0xFF
        /// as the access byte.
        /// </summary>
        public static sChannel[] saChannels = new sChannel[]{
        new sChannel( (byte)eChannelID.CHNID_RW_VOUT_SET                ,100, 2, 0, 1, 0xFF, 0.02 )             ,
        new sChannel( (byte)eChannelID.CHNID_RW_IOUT_SET                ,101, 2, 0, 1, 0xFF, 0.02 )             ,
        new sChannel( (byte)eChannelID.CHNID_RW_OUTPUT_SETPOINT_COMBINED,102, 4, 0, 1, 0xFF, 0.02 )             ,
        new sChannel( (byte)eChannelID.CHNID_RW_VOUT_SET_DEFAULT        ,103, 2, 0, 1, 0xFF, 0.02 )             ,
        new sChannel( (byte)eChannelID.CHNID_RW_IOUT_SET_DEFAULT        ,104, 2, 0, 1, 0xFF, 0.02 )             ,
        new sChannel( (byte)eChannelID.CHNID_RW_START_UP_OUTPUT_SETPOINT_COMBINED,105, 4, 0, 1, 0xFF, 0.02 )   ,
        new sChannel( (byte)eChannelID.CHNID_R_VOUT                     ,129, 0, 0, 2, 0xFF, 0.02 )             ,
        new sChannel( (byte)eChannelID.CHNID_R_IOUT                     ,130, 0, 0, 2, 0xFF, 0.02 )             ,
        new sChannel( (byte)eChannelID.CHNID_R_POUT                     ,131, 0, 0, 2, 0xFF, 1 ) ,
        new sChannel( (byte)eChannelID.CHNID_R_PIN                      ,132, 0, 0, 2, 0xFF, 1 )                ,
        new sChannel( (byte)eChannelID.CHNID_R_VIN                      ,133, 0, 0, 6, 0xFF, 0.02 )             ,
        new sChannel( (byte)eChannelID.CHNID_R_FREQ_IN                  ,134, 0, 0, 6, 0xFF, 0.05 )             ,
        new sChannel( (byte)eChannelID.CHNID_R_IINTERLEAVED             ,135, 0, 0, 6, 0xFF, 0.02 )             ,
        new sChannel( (byte)eChannelID.CHNID_R_AC_STAGE_OTHERINFO       ,136, 0, 0, 14, 0xFF, 0)                ,
        new sChannel( (byte)eChannelID.CHNID_R_DC_STAGE_OTHERINFO       ,137, 0, 0, 14, 0xFF, 0)                ,
        new sChannel( (byte)eChannelID.CHNID_R_VSTDBY                   ,139, 0, 0, 4, 0xFF, 0.02)              ,
        new sChannel( (byte)eChannelID.CHNID_R_VBUS_IPFC                ,140, 0, 0, 4, 0xFF, 0.02 )             ,
        new sChannel( (byte)eChannelID.CHNID_R_VMARGIN                  ,141, 0, 0, 3, 0xFF, 0.02 )             ,
        new sChannel( (byte)eChannelID.CHNID_R_TLP_OVERALL_STATUS       ,144, 0, 0, 18, 0xFF, 0 )               ,
        new sChannel( (byte)eChannelID.CHNID_R_TLP_DETAILED_STATUS      ,145, 0, 0, 12, 0xFF, 0)                ,
        new sChannel( (byte)eChannelID.CHNID_R_TLP_ERRORS               ,146, 0, 0, 18, 0xFF, 10 )              ,
        new sChannel( (byte)eChannelID.CHNID_R_TLP_WARNINGS             ,147, 0, 0, 12, 0xFF, 1)                ,
        new sChannel( (byte)eChannelID.CHNID_R_TLP_GPIO_STATUS          ,148, 0, 0, 2, 0xFF, 0 )                ,
        new sChannel( (byte)eChannelID.CHNID_R_FW_REVISION              ,149, 0, 0, 2, 0xFF, 0 )                ,
        new sChannel( (byte)eChannelID.CHNID_RW_PSU_CONTROL             ,150, 4, 0, 0, 0xFF, 0)                 ,
        new sChannel( (byte)eChannelID.CHNID_RW_PSU_ADDRESS             ,152, 2, 0, 0, 0xFF, 1)                 ,
        new sChannel( (byte)eChannelID.CHNID_W_PSU_ADDRESS_RESET        ,153, 2, 0, 0, 0xFF, 1)                 ,
        new sChannel( (byte)eChannelID.CHNID_R_SERIAL_NUMBER            ,154, 0, 0, 13, 0xFF, 0) ,
        new sChannel( (byte)eChannelID.CHNID_R_TEMPERATURES             ,160, 0, 0, 5, 0xFF, 0 )                ,
        new sChannel( (byte)eChannelID.CHNID_W_SET_COM_SPEED            ,169, 2, 1, 2, 0xFF, 0)                 ,
        new sChannel( (byte)eChannelID.CHNID_W_PROPRIETARY              ,170, 2, 2, 2, 0xFF, 0)                 ,
        new sChannel( (byte)eChannelID.CHNID_W_CLEAR_ERRORS             ,171, 4, 0, 0, 0xFF, 0)                 ,
        new sChannel( (byte)eChannelID.CHNID_W_ENABLE_PROPRIETARY       ,174, 6, 0, 0, 0xFF, 0)                 ,
        new sChannel( (byte)eChannelID.CHNID_RW_EEPROM_CUSTOM           ,230, 5, 3, 6, 0xFF, 0)                 ,
        new sChannel( (byte)eChannelID.CHNID_RW_EEPROM_STATIC           ,231, 5, 3, 6, 0xFF, 0)                 ,
        new sChannel( (byte)eChannelID.CHNID_BOOTLOAD_MODE              ,234, 2, 5, 2, 0xFF, 0)
        };

        #region ====== USB Protocol Frame ENUMs =======

        /// <summary>
        /// Single-bit masks for the control/status byte. RW (0x80) equals WRITE, and bits 0x10 and
        /// 0x20 have no name here.
        /// </summary>
        public enum eCtrlStatMask
        {
            REQ_NA = 0x01,
            W_OVR = 0x02,
            RS_RQ = 0x04,
            REQ_ERR = 0x08,
            MRQ = 0x40,
            RW = 0x80,
        }
        #endregion

        public static byte eEvtDataMng = (byte)RxMessageEvt.eEvtStartByte;
        /// <summary>
        /// RxedMessageFrame sets this to the channel code of the frame being parsed once its first
        /// payload byte arrives. It is static, so it holds the last channel seen by any instance.
        /// </summary>
        public static byte eEvtChanelMng = (byte)RxMessageEvt.eEvtStartByte;

        /// <summary>
        /// Parser states in frame byte order. The start state moves on with ++, so eEvtStartByte
        /// and eEvtLength must stay 0 and 1; later states are assigned by name. Receiver comes
        /// before sender in both value and frame order.
        /// </summary>
        private enum RxMessageEvt
        {
            eEvtStartByte = 0,
            eEvtLength,
            eEvtReceiverAddress,
            eEvtSenderAddress,
            eEvtStatus,
            eEvtToken,
            eEvtData,
            eEvtCRCByte
        };

        public enum eDetailedStatusSig
        {
            eExtCanSilent = 0,
            eIntCanSilent,
            eIntCanOut,
            eStbyOutMode12V,
            eStbyOutMode24V,
            eActiveBankA,
            eTLP_ClearErrorsCmd,
            eTLP_TurnAcOn,
            eTLP_TurnDcOn,
            eSigInBtlMode,
            eAcInBtlMode,
            eDcInBtlMode,
        }

        public enum eDetailedStatusAc
        {
            eCalcRms = 0,
            eDcCtrlOn,
            ePhase1On,
            ePhase2On,
            ePhase3On,
            eCanSilentAux,
            eUinDetect,
            eCalibParCheckOff,
            e1phMode,
            e2phMode,
            e3phMode,
            eDcMode,
            eDcRefMode,
            eJmp2Btl,
            eRideThroughLeave,
            ePhaseSheddingEn // last bit
        }

        /// <summary>
        /// Numbered 0 to 46. eUnused23 keeps the numbering of the members after it.
        /// </summary>
        public enum eDetailedStatusDc
        {
            eOV_V_OUT = 0,
            eOV_V_OUT_SDFM,
            eUV_V_OUT_SDFM,
            eOC_I_BUS,
            eOC_I_OUT,
            eOV_V_OUT_1,
            eOV_V_OUT_2,
            eUV_V_OUT_1,
            eUV_V_OUT_2,
            eV_AUX_UV,
            eV_AUX_OV,
            eHw_Latch,
            eTripZone,
            eHwRev,
            eNtcShort,
            eNtcDisconnected,
            eMCUThermistorFault,
            eOTP,
            eMCU_OTP,
            eVoutSetpoint_OV,
            eVoutSetpoint_UV,
            eInvalidCalibration,
            eFLASH_CRCfail,
            eUnused23,
            eExtADCFault,
            eCpuHalted,
            eClaHalt,
            eDspFailure,
            eDspFailureReset,
            eWatchDogStatus,
            eClockFail,
            eCanFault,
            eCan_SetPointCmd_Wdg,
            eCan_OnOffCmd_Wdg,
            eCan_GeneralMsg_Wdg,
            eVSetpointPwmDutyOutOfRange,
            eVSetpointPwmFreqOutOfRange,
            eVSetpointPwminstable,
            eVSetpointPwmNoPulse,
            eConfigWord,
            eStackOverflow,
            eOverloadSlow,
            eOverloadFast,
            eOverloadCurrentLimit,
            eOC_I_LLC,
            eMaxHiccups,
            eSoftStart_Timeout
        }

        public enum eErrorStatusSig
        {
            eSIG_OTemp = 0,
            eSIG_UTemp,
            eSIG_StbyOV,
            eSIG_StbyUV,
            eSIG_StbyOC,
            eSIG_ACnoComm,
            eSIG_DCnoComm,
            eSIG_EeepromCRCfail,
            eSIG_CalibCRCfail,
            eSIG_CfgCRCfail,
            eSIG_GridFail,
            eSIG_InvalidSetpoint,
            eSIG_HwRevFail,
            eSIG_ThermistorFail,
            eSIG_VMarginOV,
            eSIG_VMarginUV,
            eSIG_I2CFail,
            eSIG_Overload,
            eSIG_StartUpTimeout,
            eSIG_Timer
        }

        /// <summary>
        /// The eUnusedNN members carry their own value in their names (35 to 37). This holds only
        /// while no member is inserted before them.
        /// </summary>
        public enum eErrorStatusDc
        {
            eStartUpInitDone = 0,
            eStartUpClockFail,
            eStartUpFailSafeClock,
            eStackDiagnosticOFF,
            eStackOverflow,
            eTaskOverflow,
            eClockFail,
            eNormalReset,
            eDebugerConnected,
            eFlashUnlocked,
            eStartupFailure,
            eV_setpoint_OK,
            eI_setpoint_OK,
            eP_setpoint_OK,
            eInhibit,
            eNormalOperation,
            eBurstMode,
            eSoftStart,
            eCLA_PID_Disabled,
            eI2Cerr,
            eOC_I_LLC_RECT_ON,
            eOC_I_LLC_RECT_OFF,
            eSdfmModulation,
            eVSetpointPwmDutyOutOfRange,
            eVSetpointPwmFreqOutOfRange,
            eVSetpointPwminstable,
            eVSetpointPwmNoPulse,
            eHwRevUnsupported,
            eHwRevShortOrDisconnect,
            eCpuAccessViolation,
            eClaAccessViolation,
            eDmaAccessViolation,
            eStartUpHwLatch,
            eCorrectedMemErrors,
            eCorrectedFlsErrors,
            eUnused35,
            eUnused36,
            eUnused37,
            eLatch_HW_LATCH,
            eLatch_In_INHIBIT
        }

        /// <summary>
        /// eHwRev is pinned to 15, so 14 has no member and the members after it run from
        /// eInputVoltOvp = 16 to eSAG_UVP = 26.
        /// </summary>
        public enum eErrorStatusAc
        {
            eNtcDisconnected = 0,
            eNtcShort,
            eHw_Latch,
            eOtp, // AcTemp ok ?| AC fan error 
            eAuxOk,
            eI2Cerr,
            eEEPROM_CRCfail,
            eClockFail,
            eFlash_CRCfail,
            eWatchDogStatus,
            eOverload,
            eCan_GeneralMsg_Wdg,
            eOperModeChanged,
            eMCU_OTP,
            eHwRev = 15,
            eInputVoltOvp,
            eInputVoltUvp,
            eImbalancedGrid,
            eInputVoltFail,
            eFreqOoRange,
            eCan_SetPointCmd_Wdg,
            eCan_OnOffCmd_Wdg,
            eVSetpointPwmDutyOutOfRange,
            eVSetpointPwmFreqOutOfRange,
            eVSetpointPwmNoPulse,
            eSAG_UVP
        }

        /// <summary>
        /// eNa10 holds value 10 so that eInvalidSetpoint and the members after it keep 11 upward.
        /// </summary>
        public enum eStatusWordsErrorSig
        {
            eOTemp = 0,
            eUTemp,
            eStbyOV,
            eStbyUV,
            eStbyOC,
            eACnoComm,
            eDCnoComm,
            eEeepromCRCfail,
            eCalibCRCfail,
            eCfgCRCfail,
            eNa10,
            eInvalidSetpoint,
            eHwRevFail,
            eThermistorFail,
            eVMarginOV,
            eVMarginUV,
            eI2CFail,
            eOverload,
            eStartUpTimeout,
            eTimer,
        }

        /// <summary>
        /// Values are explicit, 0 to 23, laid out in groups of four.
        /// </summary>
        public enum eStatusWordsOverallStatusDC
        {
            eDC_Running = 0,
            eDC_Error = 1,
            eDC_Enabled = 2,
            eDC_Ready = 3,

            eDC_Initialization = 4,
            eDC_ClearErrorCmd = 5,
            eDC_TurnOnCmd = 6,
            eDC_DriversEn = 7,

            eMcuFail = 8,
            eCalibrationModeEN = 9,
            eDebugMode = 10,
            eExtAdcDisabled = 11,

            eSyncRectifierDIS = 12,
            eActiveCurrentShareDIS = 13,
            eOut_Inhibit = 14,
            eVoutSetpointPWM = 15,

            eFault = 16,
            eOV = 17,
            eOC = 18,
            eOTp = 19,
            eCommFault = 20,
            eComparatorFault = 21,
            eOverload = 22,
            eUnused23 = 23
        }


        public enum eStatusWordsOverallStatusAC
        {
            ePFC_Running = 0,
            ePFC_Error = 1,
            ePFC_Enabled = 2,
            ePFC_Ready = 3,

            ePFC_Initialization = 4,
            ePFC_ClearErrorCmd = 5,
            ePFC_TurnOnCmd = 6,
            ePFC_DriversEn = 7,

            eMcuFail = 8,
            eCalibrationModeEN = 9,
            eDebugMode = 10,
            eHighLine_Mode = 11,

            eLowLine_Mode = 12,
            eError_Latched = 13,
            eError_Recoverable = 14,
            eRelayK1On = 15
        }

        public enum eStatusWordsWarningSig
        {
            eOTemp = 0,
            eUTemp,
            eStbyOV,
            eStbyUV,

            eStbyOC,
            eGridFail,
            eMarginOV,
            eMarginUV,

            eInvalidSetpoint
        }

        /// <summary>
        /// Sixteen members, 0 to 15.
        /// </summary>
        public enum eOverallStatusSig
        {
            eTLP_Running = 0,
            eTLP_Error,
            eTLP_Warning,
            eTLP_Enabled_HW,

            eTLP_Enabled_SW,
            eTLP_Inhibited_HW,
            eTLP_Inhibited_SW,
            eTLP_2Phase_Op,
            eTLP_Margin_Active,

            eAC_Error,
            eDC_Error,
            eTLP_Input_OK,
            eTLP_Output_OK,
            eTLP_OtpFailure,
            eTLP_ResetAddress,
            eTLP_SetAddress
        }

        /// <summary>
        /// Fifty-seven members, eVout = 0 through eSerialNumber = 56.
        /// </summary>
        public enum eReadbackValue
        {
            eVout = 0,
            eIout,
            ePout,
            eVoutset,
            eIoutset,
            eVin12,
            eVin23,
            eVin31,
            eFreq1,
            eFreq2,
            eFreq3,
            eIin1,
            eIin2,
            eIin3,
            ePin,
            eVbus,
            eIpfc,
            eVbusRef,
            eCanStatus,
            eSecondaryBiasVoltage,
            eCurrentShareLocal,
            eCurrentShareOthers,
            eInputLlcCurrent,
            eInputBusCurrent,
            eFree,
            eFreet,
            eStbyVout,
            eStbyIout,
            eFanspeed,
            eVmargin,
            eVmarginDuty,
            eSigAppRev,
            eSigBootRev,
            eSigHardwareRev,
            eAcAppRev,
            eAcBootRev,
            eAcHardwareRev,
            eDcAppRev,
            eDcBootRev,
            eDcHardwareRev,
            ePsu,
            eAddr,
            eSigTamb,
            eAcTamb,
            eDcTamb,
            eAcMcu,
            eDcMcu,
            eSigMachineState,
            eSigShutDownRsn,
            eSigStartupFailRsn,
            eDcMachineState,
            eDcShutDownRsn,
            eDcStartupFailRsn,
            eAcMachineState,
            eAcShutDownRsn,
            eAcStartupFailRsn,
            eSerialNumber,
        }

        /// <summary>
        /// The first eight offsets equal eFrameData's. Offsets 8 and 9 are two status bytes and 10
        /// and 11 the last two bytes.
        /// </summary>
        public enum eBldFrameData
        {
            BLD_PACKET_STARTBYTE = 0,
            BLD_PACKET_LENGTH,
            BLD_PACKET_RECEIVER_ADDR,
            BLD_PACKET_SENDER_ADDR,
            BLD_PACKET_STATUS,
            BLD_PACKET_TOKEN,
            BLD_PACKET_DATA_CHANNEL,
            BLD_PACKET_CONTROL_STAT,
            BLD_PACKET_STATUS1,
            BLD_PACKET_STATUS2,
            BLD_LAST_PACKET_BYTE1,
            BLD_LAST_PACKET_BYTE2,
        }

        /// <summary>
        /// CALIBID_COUNT is 17, one past CALIBID_CRC = 16. CALIBID_WRITE_TO_EEPROM = 0xFF lies
        /// outside that counted range.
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
            CALIBID_WRITE_TO_EEPROM = 0xFF,
        }

        public enum eChannelID
        {
            CHNID_RW_VOUT_SET,
            CHNID_RW_IOUT_SET,
            CHNID_RW_OUTPUT_SETPOINT_COMBINED,													//RW
            CHNID_RW_VOUT_SET_DEFAULT,
            CHNID_RW_IOUT_SET_DEFAULT,
            CHNID_RW_START_UP_OUTPUT_SETPOINT_COMBINED,										//RW
            CHNID_R_VOUT,
            CHNID_R_IOUT,
            CHNID_R_POUT,
            CHNID_R_PIN,
            CHNID_R_VIN,
            CHNID_R_FREQ_IN,
            CHNID_R_IINTERLEAVED,
            CHNID_R_AC_STAGE_OTHERINFO,																	//R
            CHNID_R_DC_STAGE_OTHERINFO,
            CHNID_R_VSTDBY,
            CHNID_R_VBUS_IPFC,
            CHNID_R_VMARGIN,
            CHNID_R_TLP_OVERALL_STATUS,
            CHNID_R_TLP_DETAILED_STATUS,
            CHNID_R_TLP_ERRORS,
            CHNID_R_TLP_WARNINGS,
            CHNID_R_TLP_GPIO_STATUS,
            CHNID_R_FW_REVISION,
            CHNID_RW_PSU_CONTROL,																//RW
            CHNID_RW_PSU_ADDRESS,																//RW
            CHNID_W_PSU_ADDRESS_RESET,															//W
            CHNID_R_SERIAL_NUMBER,																//R
            CHNID_R_TEMPERATURES,
            CHNID_W_SET_COM_SPEED,																//W
            CHNID_W_PROPRIETARY,																//W
            CHNID_W_CLEAR_ERRORS,																//W
            CHNID_W_ENABLE_PROPRIETARY,															//W
            CHNID_RW_EEPROM_CUSTOM,
            CHNID_RW_EEPROM_STATIC,
            CHNID_BOOTLOAD_MODE,
            CHNID_COUNT
        }

        /// <summary>
        /// Sixteen members, 0 to 15. The PSCTRL_NAn names match their values, and PSCTRL_SAVE is
        /// last at 15.
        /// </summary>
        public enum eControlWord
        {
            PSCTRL_ENABLE = 0,
            PSCTRL_INHIBIT,
            PSCTRL_2PHASE_OP,
            PSCTRL_MARGINPIN_EN,
            PSCTRL_HICCUP_EN,
            PSCTRL_ACTIVE_CURR_SHARE_EN,
            PSCTRL_STANDBY_OUT_MODE_24V,
            PSCTRL_NA7,
            PSCTRL_NA8,
            PSCTRL_NA9,
            PSCTRL_NA10,
            PSCTRL_NA11,
            PSCTRL_NA12,
            PSCTRL_NA13,
            PSCTRL_NA14,
            PSCTRL_SAVE
        }

        /// <summary>
        /// Factory overrides that hand the base Protocol code this device's message types.
        /// </summary>
        public override TxMessage ReturnNewTxMessage()
        {
            return new TxMessage_TLP7000_H048();
        }
        public override RxMessage ReturnNewRxMessage()
        {
            return new RxMessage_TLP7000_H048();
        }
        /// <summary>
        /// Wraps a payload in a full frame. Example: receiver 0x05, payload {0x81, 0x00} and reply
        /// request 1 give FF 09 05 00 01 01 81 00 90. The length is 6 + 2 + 1 = 9, and the bytes
        /// before the checksum sum to 400 = 0x190, whose low byte is 0x90.
        /// </summary>
        public static byte[] CreateCompleteTxMessage(byte bReceiverAddr, byte[] bTxdata, byte bReplyRequest)
        {
            byte[] baTxData = new byte[bTxdata.Length + HEADER_LENGTH + CRC_LENGTH];
            ushort uiCrc = 0;

            baTxData[0] = START_BYTE;
            // The length counts the whole frame, header and checksum included. It fits in a byte
            // for payloads of up to 248 bytes (6 + 248 + 1 = 255).
            baTxData[1] = (byte)(HEADER_LENGTH + (byte)bTxdata.Length + CRC_LENGTH);
            baTxData[2] = bReceiverAddr;
            // Outgoing frames carry sender address 0. createTimeOutedEmptyMessage likewise uses 0
            // as the receiver of its made-up reply.
            baTxData[3] = 0;
            baTxData[4] = bReplyRequest;
            baTxData[5] = TOKEN;

            for (int i = 0; i < bTxdata.Length; i++) baTxData[6 + i] = bTxdata[i];

            // Sums every byte except the last slot. Only the low byte is sent, so a wrap of the
            // ushort would not change the result.
            for (int i = 0; i < baTxData.Length - CRC_LENGTH; i++) uiCrc += baTxData[i];

            baTxData[baTxData.Length - 1] = (byte)(uiCrc & 0xFF);

            return baTxData;
        }

        /// <summary>
        /// Takes one received byte per call and returns true only on the byte that completes a
        /// frame whose checksum matches. State sits in static fields, so bytes must arrive in
        /// stream order from one source at a time. The out parameter hides the sFinalRxMsg field
        /// and is set to the shared sRxedMessage on every return, complete or not. That object's
        /// fields are overwritten as the next frame's bytes arrive, so callers should take what
        /// they need before feeding more.
        /// </summary>
        public override bool RxedMessageFrame(byte rxbyte, out RxMessage sFinalRxMsg)
        {
            bool bFinishedReceiving = false;

            //until final byte received and checksum ok
            //State manager where sRxMsg it is a RxedMessage datatype object
            //Exp 1: byte read == 0xFF then eEvtMng ++ and sRxMsg.uiCrc += rxbyte

            try
            {
                switch (eEvtMng)
                {
                    //Evt Start Byte
                    case (byte)RxMessageEvt.eEvtStartByte:
                        // Bytes before a 0xFF are dropped without changing state. The start byte
                        // itself goes into the running sum.
                        if (rxbyte == START_BYTE)
                        {
                            eEvtMng++;
                            sRxedMessage.uiCRC += rxbyte;
                        }
                        break;
                    //Evt length
                    case (byte)RxMessageEvt.eEvtLength:
                        // The length byte is the total frame size, start and checksum bytes
                        // included. A 9-byte frame therefore gets a 9-byte buffer that ends up
                        // holding every byte, checksum last.
                        sRxedMessage.baRxMessageData = new byte[rxbyte];

                        sRxedMessage.bLength = rxbyte;
                        // The third frame byte is stored as the receiver and the fourth as the
                        // sender, as in eFrameData.
                        eEvtMng = (byte)RxMessageEvt.eEvtReceiverAddress;
                        sRxedMessage.uiCRC += (byte)rxbyte;

                        // The buffer is refilled from index 0: the start byte taken in the
                        // previous state is written back at 0 and the length at 1, so indexes line
                        // up with eFrameData.
                        sRxedMessage.bRxMessageDataByteCount = 0;
                        sRxedMessage.baRxMessageData = new byte[sRxedMessage.bLength];
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = START_BYTE;
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = (byte)rxbyte;


                        break;
                    case (byte)RxMessageEvt.eEvtSenderAddress:
                        sRxedMessage.bSenderAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtStatus;
                        sRxedMessage.uiCRC += rxbyte;

                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = (byte)rxbyte;

                        break;
                    case (byte)RxMessageEvt.eEvtReceiverAddress:
                        // Addresses and status are stored without checks, so frames for any
                        // receiver address are passed on.
                        sRxedMessage.bReceiverAddress = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtSenderAddress;
                        sRxedMessage.uiCRC += rxbyte;

                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = (byte)rxbyte;

                        break;
                    case (byte)RxMessageEvt.eEvtStatus:
                        sRxedMessage.bStatus = rxbyte;
                        eEvtMng = (byte)RxMessageEvt.eEvtToken;
                        sRxedMessage.uiCRC += rxbyte;

                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = (byte)rxbyte;

                        break;
                    case (byte)RxMessageEvt.eEvtToken:
                        // Only the token is checked in the header. A wrong token drops the frame
                        // and clears the sum, and the following bytes are scanned for a new 0xFF.
                        if (rxbyte == TOKEN)
                        {
                            eEvtMng = (sRxedMessage.bLength == PACKET_LENGTH_NODATA) ? (byte)RxMessageEvt.eEvtCRCByte : (byte)RxMessageEvt.eEvtData;
                            sRxedMessage.uiCRC += rxbyte;
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = (byte)rxbyte;
                        }
                        else
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;
                        }

                        break;
                    // A frame of Length 7 (no data bytes) skips this state and goes to the
                    // checksum; a shorter one runs past the buffer and the catch restarts the
                    // parser.
                    case (byte)RxMessageEvt.eEvtData:
                        sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = (byte)rxbyte;

                        sRxedMessage.uiCRC += rxbyte;
                        // Only the first data byte, the channel byte at the start of the payload,
                        // sets these three fields.
                        if (sRxedMessage.bRxMessageDataByteCount == (byte)eFrameData.PACKET_DATA_CHANNEL + 1)
                        {
                            eEvtChanelMng = (byte)rxbyte; //This register holds channel ID required for writing corresponding data.
                            sRxedMessage.bChannel_id = (byte)rxbyte;
                            sRxedMessage.bChannel_code = (byte)rxbyte;
                        }
                        // Payload bytes fill index 6 onward, and once L-1 bytes are stored the
                        // next byte is treated as the checksum in slot L-1. Example: with L = 9,
                        // data goes to 6 and 7, the count reaches 8 and the ninth byte is checked.
                        if (sRxedMessage.bRxMessageDataByteCount == sRxedMessage.bLength - 1)
                        {
                            eEvtMng = (byte)RxMessageEvt.eEvtCRCByte;
                        }
                        break;
                    case (byte)RxMessageEvt.eEvtCRCByte:
                        // Example: received bytes FF 09 05 00 01 01 81 00 sum to 400, so only a
                        // final 0x90 completes the frame.
                        int firstFFByte = (sRxedMessage.uiCRC) & 0xFF;

                        if (rxbyte == firstFFByte)
                        {
                            sFinalRxMsg = sRxedMessage;

                            // The checksum byte is stored after the match, so baRxMessageData
                            // holds the frame exactly as received and the byte count equals
                            // bLength.
                            sRxedMessage.baRxMessageData[sRxedMessage.bRxMessageDataByteCount++] = (byte)rxbyte;

                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;

                            bFinishedReceiving = true;
                        }
                        else
                        {
                            // On a mismatch the partial message stays in sRxedMessage until the
                            // next length byte rebuilds its buffer.
                            eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                            sRxedMessage.uiCRC = 0;
                        }
                        break;
                }

                sFinalRxMsg = sRxedMessage;
            }
            catch
            {
                // Any exception, such as an index past the buffer sized by the length byte,
                // restarts at the start-byte state, clears the running sum and reports no frame.
                eEvtMng = (byte)RxMessageEvt.eEvtStartByte;
                sRxedMessage.uiCRC = 0;
                sFinalRxMsg = sRxedMessage;
                bFinishedReceiving = false;
            }

            return bFinishedReceiving;
        }

        /// <summary>
        /// Returns false and queues nothing when lastSentMessage is null. Otherwise it enqueues one
        /// message built from the sent frame, with NoDataRecieved_InTimeout set, and returns true.
        /// </summary>
        public override bool createTimeOutedEmptyMessage(TxMessage lastSentMessage, ConcurrentQueue<RxMessage> RxMessageBuf)
        {
            if (lastSentMessage != null)
            {
                int index = 0;
                int TxDataLength = 0;
                RxMessage NoDataRxMsg;
                // The lookup below matches the sent channel byte against the channel codes.
                // Array.Find returns default(sChannel) when no row matches, so an unknown code
                // gives a response length of 0 rather than an error. Example: code 129 finds the
                // CHNID_R_VOUT row, length 2.
                TxMessage LastTx = lastSentMessage;

                //Bytes a reply for the sent channel holds
                TxDataLength = Array.Find(saChannels, c => c.bChannel_code == LastTx.baTxMessage[(int)eFrameData.PACKET_DATA_CHANNEL]).bResponseLengthInBytes;
                //Create Empty USB Message

                //Retype app saved tx msg as Rx msg
                NoDataRxMsg = new RxMessage_TLP7000_H048();

                //Responce Message
                NoDataRxMsg.baRxMessageData = new byte[TxDataLength + 10];

                // The buffer holds nine header bytes (indexes 0 to 8), TxDataLength payload bytes
                // and one last byte. For channel 129 that is 12 bytes, with 0xFF at 9 and 10 and
                // the last byte at 11. The length byte written next is the constant 12 whatever
                // the size.
                NoDataRxMsg.baRxMessageData[index++] = START_BYTE; //Starting Byte
                NoDataRxMsg.baRxMessageData[index++] = 12;       //Length
                NoDataRxMsg.baRxMessageData[index++] = 0x00;       //Reciever Address An - we are workstation
                // The sent frame's receiver address (index 2) becomes this reply's sender, so the
                // reply appears to come from the addressed device.
                NoDataRxMsg.baRxMessageData[index++] = lastSentMessage.baTxMessage[2];       //Sender Address is TX Reciver
                NoDataRxMsg.baRxMessageData[index++] = 0x00;
                NoDataRxMsg.baRxMessageData[index++] = 1;     //Token
                // Indexes 5 to 7 of the sent frame are copied to 6 to 8. In a frame built by
                // CreateCompleteTxMessage, index 5 is the token and index 6 the channel byte.
                NoDataRxMsg.baRxMessageData[index++] = lastSentMessage.baTxMessage[5];       //Payload CH_ID
                NoDataRxMsg.baRxMessageData[index++] = lastSentMessage.baTxMessage[6];       //Payload Min_CH_ID
                NoDataRxMsg.baRxMessageData[index++] = lastSentMessage.baTxMessage[7];       //Payload Max_CH_ID

                // Writes 0xFF into every payload byte.
                for (int i = 0; i < TxDataLength; i++)
                {
                    NoDataRxMsg.baRxMessageData[index++] = START_BYTE;       //Payload
                }

                int uiCrc2 = 0;

                for (int i = 0; i < NoDataRxMsg.baRxMessageData.Length - 2; i++) uiCrc2 += NoDataRxMsg.baRxMessageData[i];

                NoDataRxMsg.baRxMessageData[index++] = (byte)(uiCrc2 >> 8);//Higher Byte of CRC

                // Both fields take the sent channel byte, as the parser sets both from a received
                // frame's channel byte.
                NoDataRxMsg.bChannel_code = lastSentMessage.baTxMessage[(int)eFrameData.PACKET_DATA_CHANNEL];
                NoDataRxMsg.bChannel_id = lastSentMessage.baTxMessage[(int)eFrameData.PACKET_DATA_CHANNEL];
                // These take the payload size from the channel table, whereas the parser stores
                // the full frame length in bLength.
                NoDataRxMsg.bLength = (byte)TxDataLength;
                NoDataRxMsg.bRxMessageDataByteCount = (byte)TxDataLength;
                NoDataRxMsg.bSenderAddress = lastSentMessage.baTxMessage[2];
                // Stamped with the local time the timeout was handled, not a receive time.
                NoDataRxMsg.RecievedAt = DateTime.Now;
                NoDataRxMsg.NoDataRecieved_InTimeout = true;

                //Insert empty message into RxBuf
                RxMessageBuf.Enqueue(NoDataRxMsg);

                return true;
            }

            return false;
        }
    }
}
