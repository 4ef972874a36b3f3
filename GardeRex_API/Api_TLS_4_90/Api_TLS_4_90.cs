/*
 * Wraps a TLS_4_90 unit that holds several TCP sub-devices, all reached through one serial link.
 * _Init builds a SerialComMessages_TLS_4_90 and takes its TLS readback object and its array of
 * per-sub-device readback data. It also hooks the SerialCom receive event and sets SerialCom's
 * timeouts and protocol. There is no stored address: each read and control method takes an
 * eSubDeviceTCP, uses it as an index into DevReadBackDataTCPArray, and sends to that entry's
 * SubAddrTCP. Received messages go to SerialComRef.ExecuteRxedMessages, and the getters read the
 * same array without sending anything.
 */
using GARDEREX_Library;
using static GARDEREX_Library.Protocol;
using GardeRex_Devices;
using GardeRex_Devices.TLS_4_90;
using System.IO.Ports;

namespace GardeRex_API.Api_TLS_4_90
{
    public class Api_TLS_4_90
    {
        public BindingData_TLS_4_90 DevReadBackDataTLS;
        /// <summary>
        /// Indexed by eSubDeviceTCP cast to byte. Each entry supplies the SubAddrTCP used as a
        /// request destination and holds the status words and values that the getters return.
        /// </summary>
        public BindingData_TCP4000_H090[] DevReadBackDataTCPArray;
        public SerialComMessages_TLS_4_90 SerialComRef;
        private bool isCommunicationEnabled;

        public bool IsCommunicationEnabled
        {
            get { return isCommunicationEnabled; }
        }

        /// <summary>
        /// Must run before any other method, since SerialComRef and both readback fields stay null
        /// until here. bDevAddr only reaches the SerialComMessages_TLS_4_90 constructor, and
        /// requests use sub-device addresses instead. SerialCom is not an instance member, so a
        /// repeated _Init adds the handlers again, and the last _Init to run sets the protocol.
        /// </summary>
        public bool _Init(byte bDevAddr)
        {
            try
            {
                // Make a reference to the required modules
                this.SerialComRef = new SerialComMessages_TLS_4_90(bDevAddr);

                this.DevReadBackDataTLS = SerialComRef.DevReadBackDataTLS;
                this.DevReadBackDataTCPArray = SerialComRef.DevReadBackDataTCPArray;

                // Initialize Serial Communication
                SerialCom.CanBeParsedByAddres += this.SerialCom_CanBeParsedByAddres;
                SerialCom.LastMessageSentEvt += this.SerialCom_LastMessageSentEvt;
                // These are the same three timeout values the TCP3500_24S590 API writes, so
                // switching between the two APIs leaves them unchanged.
                SerialCom.TMR_TIMEOUT_VALUE = 10;
                SerialCom.TMR_TIMEOUT_VALUE_NO_REPLY = 0;
                SerialCom.TMR_TIMEOUT_VALUE_MARGIN_TO_TIMEOUT_VALUE_WITH_REPLY = 40;
                SerialCom.protocol = new Protocol_TLS_4_90();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// SerialCom is enabled only when connect succeeds. The return value is the connect result,
        /// and after a failure IsCommunicationEnabled keeps SerialCom's existing state.
        /// </summary>
        public bool _ConnectToSerialPort(int baudRate, string portName)
        {
            COM.PortName = portName;
            COM.BaudRate = baudRate;
            bool rc = COM.connect();
            if(rc)
            {
                //Enable Serial Communication
                SerialCom.EnableSerialCom(true);
            }

            isCommunicationEnabled = SerialCom.bSerialComEnabled;
            return rc; // Return true if connected to COM port
        }

        private void SerialCom_LastMessageSentEvt(object sender, TxMessage e)
        {
        }

        /// <summary>
        /// If COM.disconnect throws, SerialCom is not disabled and false is returned, but the flag
        /// is still refreshed. The handlers from _Init remain subscribed.
        /// </summary>
        public bool _Dispose()
        {
            try
            {
                // Deinit function have to be explicitly called by application to disable serial communication
                COM.disconnect();
                //Disable Serial Communication
                SerialCom.EnableSerialCom(false);

                isCommunicationEnabled = SerialCom.bSerialComEnabled;
                return true;
            }
            catch
            {
                isCommunicationEnabled = SerialCom.bSerialComEnabled;
                return false;
            }
        }

        /// <summary>
        /// The port is disconnected only for false. The result is whatever EnableSerialCom
        /// reports.
        /// </summary>
        public bool _EnableSerialCom(bool state)
        {
            if (!state)
            {
                COM.disconnect();
            }
            // Passing true does not call COM.connect, so a port closed by a false call must be
            // reopened with _ConnectToSerialPort.
            bool bRes = SerialCom.EnableSerialCom(state);
            isCommunicationEnabled = SerialCom.bSerialComEnabled;
            return bRes;
        }

        /// <summary>
        /// Every message raised on this event goes to SerialComRef, whose array this class shares
        /// through DevReadBackDataTCPArray.
        /// </summary>
        private void SerialCom_CanBeParsedByAddres(object sender, RxMessage e)
        {
            SerialComRef.ExecuteRxedMessages(e);
        }

        public void _TxMsg_Read_PSUStatus(Protocol_TLS_4_90.eSubDeviceTCP devTCPId)
        {
            // The destination comes from the chosen array entry, so that entry must already hold
            // the right SubAddrTCP. An enum value past the array end throws
            // IndexOutOfRangeException before anything is sent.
            SerialComRef.TxMsg_ReadChnannelVal(DevReadBackDataTCPArray[(byte)devTCPId].SubAddrTCP, (byte)Protocol_TLS_4_90.eChannelID.CHNID_PSU_STATUS);
        }

        public bool _GetFlag_PSUStatus(Protocol_TLS_4_90.eSubDeviceTCP devTCPId, Protocol_TLS_4_90.eStatusWordsTCP_PSUStatus value)
        {
            // Reads the selected sub-device's stored word through Misc.ConvertStatusWord with the
            // flag enum cast to byte; nothing is sent.
            return Misc.ConvertStatusWord(DevReadBackDataTCPArray[(byte)devTCPId].StatusWordsPSUStatus, (byte)value);
        }

        public void _TxMsg_Read_ErrorIndicator1(Protocol_TLS_4_90.eSubDeviceTCP devTCPId)
        {
            SerialComRef.TxMsg_ReadChnannelVal(DevReadBackDataTCPArray[(byte)devTCPId].SubAddrTCP, (byte)Protocol_TLS_4_90.eChannelID.CHNID_ERROR_INDICATOR1);
        }

        public bool _GetFlag_ErrorIndicator1(Protocol_TLS_4_90.eSubDeviceTCP devTCPId, Protocol_TLS_4_90.eStatusWordsTCP_ErrorIndicator1 value)
        {
            return Misc.ConvertStatusWord(DevReadBackDataTCPArray[(byte)devTCPId].StatusWordsError1, (byte)value);
        }

        public void _TxMsg_Read_ErrorIndicator2(Protocol_TLS_4_90.eSubDeviceTCP devTCPId)
        {
            SerialComRef.TxMsg_ReadChnannelVal(DevReadBackDataTCPArray[(byte)devTCPId].SubAddrTCP, (byte)Protocol_TLS_4_90.eChannelID.CHNID_ERROR_INDICATOR2);
        }

        public bool _GetFlag_ErrorIndicator2(Protocol_TLS_4_90.eSubDeviceTCP devTCPId, Protocol_TLS_4_90.eStatusWordsTCP_ErrorIndicator2 value)
        {
            return Misc.ConvertStatusWord(DevReadBackDataTCPArray[(byte)devTCPId].StatusWordsError2, (byte)value);
        }

        public void _TxMsg_Read_WarningIndicator(Protocol_TLS_4_90.eSubDeviceTCP devTCPId)
        {
            SerialComRef.TxMsg_ReadChnannelVal(DevReadBackDataTCPArray[(byte)devTCPId].SubAddrTCP, (byte)Protocol_TLS_4_90.eChannelID.CHNID_WARNING_INDICATOR);
        }

        public bool _GetFlag_WarningIndicator(Protocol_TLS_4_90.eSubDeviceTCP devTCPId, Protocol_TLS_4_90.eStatusWordsTCP_WarningIndicator value)
        {
            return Misc.ConvertStatusWord(DevReadBackDataTCPArray[(byte)devTCPId].StatusWordsWarning, (byte)value);
        }

        public void _TxMsg_Read_PSUControl(Protocol_TLS_4_90.eSubDeviceTCP devTCPId)
        {
            SerialComRef.TxMsg_ReadChnannelVal(DevReadBackDataTCPArray[(byte)devTCPId].SubAddrTCP, (byte)Protocol_TLS_4_90.eChannelID.CHNID_PSU_CONTROL);
        }

        public bool _GetFlag_PSUControl(Protocol_TLS_4_90.eSubDeviceTCP devTCPId, Protocol_TLS_4_90.eStatusWordsTCP_PSUControl value)
        {
            return Misc.ConvertStatusWord(DevReadBackDataTCPArray[(byte)devTCPId].StatusWordsPSUControl, (byte)value);
        }

        /// <summary>
        /// The L1, L2 and L3 reads differ only in channel ID; each one goes to the same sub-device
        /// address.
        /// </summary>
        public void _TxMsg_Read_VIN_L1(Protocol_TLS_4_90.eSubDeviceTCP devTCPId)
        {
            SerialComRef.TxMsg_ReadChnannelVal(DevReadBackDataTCPArray[(byte)devTCPId].SubAddrTCP, (byte)Protocol_TLS_4_90.eChannelID.CHNID_VIN_L1);
        }

        public void _TxMsg_Read_VIN_L2(Protocol_TLS_4_90.eSubDeviceTCP devTCPId)
        {
            SerialComRef.TxMsg_ReadChnannelVal(DevReadBackDataTCPArray[(byte)devTCPId].SubAddrTCP, (byte)Protocol_TLS_4_90.eChannelID.CHNID_VIN_L2);
        }

        public void _TxMsg_Read_VIN_L3(Protocol_TLS_4_90.eSubDeviceTCP devTCPId)
        {
            SerialComRef.TxMsg_ReadChnannelVal(DevReadBackDataTCPArray[(byte)devTCPId].SubAddrTCP, (byte)Protocol_TLS_4_90.eChannelID.CHNID_VIN_L3);
        }

        public void _TxMsg_Read_FREQ_L1(Protocol_TLS_4_90.eSubDeviceTCP devTCPId)
        {
            SerialComRef.TxMsg_ReadChnannelVal(DevReadBackDataTCPArray[(byte)devTCPId].SubAddrTCP, (byte)Protocol_TLS_4_90.eChannelID.CHNID_FREQ_L1);
        }

        public void _TxMsg_Read_FREQ_L2(Protocol_TLS_4_90.eSubDeviceTCP devTCPId)
        {
            SerialComRef.TxMsg_ReadChnannelVal(DevReadBackDataTCPArray[(byte)devTCPId].SubAddrTCP, (byte)Protocol_TLS_4_90.eChannelID.CHNID_FREQ_L2);
        }

        public void _TxMsg_Read_FREQ_L3(Protocol_TLS_4_90.eSubDeviceTCP devTCPId)
        {
            SerialComRef.TxMsg_ReadChnannelVal(DevReadBackDataTCPArray[(byte)devTCPId].SubAddrTCP, (byte)Protocol_TLS_4_90.eChannelID.CHNID_FREQ_L3);
        }

        public void _TxMsg_Read_VOUT(Protocol_TLS_4_90.eSubDeviceTCP devTCPId)
        {
            SerialComRef.TxMsg_ReadChnannelVal(DevReadBackDataTCPArray[(byte)devTCPId].SubAddrTCP, (byte)Protocol_TLS_4_90.eChannelID.CHNID_VOUT);
        }

        public void _TxMsg_Read_IOUT(Protocol_TLS_4_90.eSubDeviceTCP devTCPId)
        {
            SerialComRef.TxMsg_ReadChnannelVal(DevReadBackDataTCPArray[(byte)devTCPId].SubAddrTCP, (byte)Protocol_TLS_4_90.eChannelID.CHNID_IOUT);
        }

        public void _TxMsg_Read_VINT(Protocol_TLS_4_90.eSubDeviceTCP devTCPId)
        {
            SerialComRef.TxMsg_ReadChnannelVal(DevReadBackDataTCPArray[(byte)devTCPId].SubAddrTCP, (byte)Protocol_TLS_4_90.eChannelID.CHNID_VINT);
        }

        public void _TxMsg_Read_VREF(Protocol_TLS_4_90.eSubDeviceTCP devTCPId)
        {
            // VREF is requested from the CHNID_VOUTSET channel.
            SerialComRef.TxMsg_ReadChnannelVal(DevReadBackDataTCPArray[(byte)devTCPId].SubAddrTCP, (byte)Protocol_TLS_4_90.eChannelID.CHNID_VOUTSET);
        }

        public void _TxMsg_Read_TempAmbient(Protocol_TLS_4_90.eSubDeviceTCP devTCPId)
        {
            SerialComRef.TxMsg_ReadChnannelVal(DevReadBackDataTCPArray[(byte)devTCPId].SubAddrTCP, (byte)Protocol_TLS_4_90.eChannelID.CHNID_TEMPSENSOR0_AMBIENT);
        }

        public void _TxMsg_Read_TempSec(Protocol_TLS_4_90.eSubDeviceTCP devTCPId)
        {
            SerialComRef.TxMsg_ReadChnannelVal(DevReadBackDataTCPArray[(byte)devTCPId].SubAddrTCP, (byte)Protocol_TLS_4_90.eChannelID.CHNID_TEMPSENSOR2_SEC);
        }

        public void _TxMsg_Read_POUT(Protocol_TLS_4_90.eSubDeviceTCP devTCPId)
        {
            SerialComRef.TxMsg_ReadChnannelVal(DevReadBackDataTCPArray[(byte)devTCPId].SubAddrTCP, (byte)Protocol_TLS_4_90.eChannelID.CHNID_POUT);
        }

        public string _GetValue(Protocol_TLS_4_90.eSubDeviceTCP devTCPId, Protocol_TLS_4_90.eReadbackValueIdxTCP value)
        {
            // There are two indexes here: the sub-device picks the array entry, and the readback
            // enum cast to byte picks the slot in ReadBackValuesTCP. Both enums must match the
            // array layouts.
            return DevReadBackDataTCPArray[(byte)devTCPId].ReadBackValuesTCP[(byte)value].Value.ToString();
        }

        public void _TxMsg_Write_PSUControl(Protocol_TLS_4_90.eSubDeviceTCP devTCPId, bool enStandByMode, bool enSwInhibit, bool isTwoPhaseOperation, bool isThreePhaseOperation, bool enSWOVP, bool saveToEeprom)
        {
            // All flags go in one control message to the selected sub-device's SubAddrTCP.
            SerialComRef.TxMsg_Control(DevReadBackDataTCPArray[(byte)devTCPId].SubAddrTCP, enStandByMode, enSwInhibit, isTwoPhaseOperation, isThreePhaseOperation, enSWOVP, saveToEeprom);
        }

        public void _TxMsg_Write_AddressReset()
        {
            // Sent to 0xFF with channel 15 and ADDR_RESET_KEY, not to any SubAddrTCP, so it takes
            // no sub-device argument.
            SerialComRef.TxMsg_WriteChnannelVal(0xFF, 15, Protocol_TLS_4_90.ADDR_RESET_KEY, 0);
        }
    }
}
