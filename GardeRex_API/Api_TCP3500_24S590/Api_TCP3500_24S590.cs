/*
 * Wraps one TCP3500_24S590 unit reached over a serial link. _Init builds a
 * SerialComMessages_TCP3500_24S590 for the given address and takes its readback objects. It also
 * hooks the SerialCom receive event and sets SerialCom's timeouts and protocol.
 * _ConnectToSerialPort then opens COM and enables SerialCom. Each _TxMsg_ method only sends a
 * request. Received messages are passed to SerialComRef.ExecuteRxedMessages, and the _GetFlag_ and
 * _GetValue methods read the stored readback data without sending anything. Calls need the order
 * _Init, _ConnectToSerialPort, requests, then _Dispose or _EnableSerialCom(false).
 */
using GARDEREX_Library;
using static GARDEREX_Library.Protocol;
using GardeRex_Devices;
using GardeRex_Devices.TCP3500_24S590;
using System.IO.Ports;

namespace GardeRex_API.Api_TCP3500_24S590
{
    public class Api_TCP3500_24S590
    {
        /// <summary>
        /// Destination of every read and control request sent by this class. It is set by _Init and
        /// by SetDevAddr, and the address reset message does not use it.
        /// </summary>
        byte devAddr;
        /// <summary>
        /// Taken from SerialComRef in _Init and null until then. The _GetFlag_ and _GetValue
        /// methods read from it.
        /// </summary>
        public BindingData_TCP3500_24S590 DevReadBackData;
        public BindingData_Calibration CalReadBackData;
        public SerialComMessages_TCP3500_24S590 SerialComRef;

        /// <summary>
        /// Refreshed from SerialCom.bSerialComEnabled only inside the connect, dispose and enable
        /// methods below.
        /// </summary>
        private bool isCommunicationEnabled;

        public bool IsCommunicationEnabled
        {
            get { return isCommunicationEnabled; }
        }

        /// <summary>
        /// Must run before any other method, because SerialComRef and the readback fields stay null
        /// until here. SerialCom is not an instance member, so every setting applies to all code
        /// using it. Each call adds both handlers again, so calling twice would hand every received
        /// message to SerialComRef twice. Returns false if any step throws, possibly after some
        /// fields were already set.
        /// </summary>
        public bool _Init(byte bDevAddr)
        {
            try
            {
                devAddr = bDevAddr;

                // Make a reference to the required modules
                this.SerialComRef = new SerialComMessages_TCP3500_24S590(bDevAddr);

                this.DevReadBackData = this.SerialComRef.DevReadBackData;
                this.CalReadBackData = this.SerialComRef.CalReadBackData;

                // Initialize Serial Communication
                SerialCom.CanBeParsedByAddres += this.SerialCom_CanBeParsedByAddres;
                SerialCom.LastMessageSentEvt += this.SerialCom_LastMessageSentEvt;
                SerialCom.TMR_TIMEOUT_VALUE = 10;
                SerialCom.TMR_TIMEOUT_VALUE_NO_REPLY = 0;
                SerialCom.TMR_TIMEOUT_VALUE_MARGIN_TO_TIMEOUT_VALUE_WITH_REPLY = 40;
                // SerialCom holds a single protocol object, so this replaces any protocol set by
                // an earlier _Init.
                SerialCom.protocol = new Protocol_TCP3500_24S590();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only redirects later requests; SerialComRef keeps the address it was constructed with in
        /// _Init.
        /// </summary>
        public void SetDevAddr(byte devAddr)
        {
            this.devAddr = devAddr;
        }

        /// <summary>
        /// SerialCom is enabled only when connect succeeds. The return value is the connect result,
        /// not the enable result. After a failed connect, IsCommunicationEnabled keeps whatever
        /// state SerialCom already had.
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
        /// If COM.disconnect throws, the disable step is skipped and false is returned, but
        /// IsCommunicationEnabled is still refreshed. The handlers added in _Init stay subscribed.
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

        public bool _EnableSerialCom(bool state)
        {
            // The port is disconnected only for false, before the enable flag is changed.
            if (!state)
            {
                COM.disconnect();
            }
            // Passing true does not call COM.connect here, so a port closed by a false call is
            // reopened through _ConnectToSerialPort.
            bool bRes = SerialCom.EnableSerialCom(state);
            isCommunicationEnabled = SerialCom.bSerialComEnabled;
            return bRes;
        }

        /// <summary>
        /// Hands each message raised on this event to SerialComRef, the same object whose readback
        /// data the getters read.
        /// </summary>
        private void SerialCom_CanBeParsedByAddres(object sender, RxMessage e)
        {
            SerialComRef.ExecuteRxedMessages(e);
        }

        public void _TxMsg_Read_PSUStatus()
        {
            // Returns without waiting for a reply, so a _GetFlag_ call made right after reads
            // whatever is stored at that moment.
            SerialComRef.TxMsg_ReadChnannelVal(this.devAddr, (byte)Protocol_TCP3500_24S590.eChannelID.CHNID_PSU_STATUS);
        }

        public bool _GetFlag_PSUStatus(Protocol_TCP3500_24S590.eStatusWords_PSUStatus value)
        {
            // The enum value cast to byte is passed with the stored word to
            // Misc.ConvertStatusWord; nothing is sent to the device.
            return Misc.ConvertStatusWord(DevReadBackData.StatusWordsPSUStatus, (byte)value);
        }

        public void _TxMsg_Read_ErrorIndicator1()
        {
            SerialComRef.TxMsg_ReadChnannelVal(this.devAddr, (byte)Protocol_TCP3500_24S590.eChannelID.CHNID_ERROR_INDICATOR1);
        }

        public bool _GetFlag_ErrorIndicator1(Protocol_TCP3500_24S590.eStatusWords_ErrorIndicator1 value)
        {
            return Misc.ConvertStatusWord(DevReadBackData.StatusWordsError1, (byte)value);
        }

        public void _TxMsg_Read_ErrorIndicator2()
        {
            SerialComRef.TxMsg_ReadChnannelVal(this.devAddr, (byte)Protocol_TCP3500_24S590.eChannelID.CHNID_ERROR_INDICATOR2);
        }

        public bool _GetFlag_ErrorIndicator2(Protocol_TCP3500_24S590.eStatusWords_ErrorIndicator2 value)
        {
            return Misc.ConvertStatusWord(DevReadBackData.StatusWordsError2, (byte)value);
        }

        public void _TxMsg_Read_WarningIndicator()
        {
            SerialComRef.TxMsg_ReadChnannelVal(this.devAddr, (byte)Protocol_TCP3500_24S590.eChannelID.CHNID_WARNING_INDICATOR);
        }

        public bool _GetFlag_WarningIndicator(Protocol_TCP3500_24S590.eStatusWords_WarningIndicator value)
        {
            return Misc.ConvertStatusWord(DevReadBackData.StatusWordsWarning, (byte)value);
        }

        public void _TxMsg_Read_PSUControl()
        {
            SerialComRef.TxMsg_ReadChnannelVal(this.devAddr, (byte)Protocol_TCP3500_24S590.eChannelID.CHNID_PSU_CONTROL);
        }

        public bool _GetFlag_PSUControl(Protocol_TCP3500_24S590.eStatusWords_PSUControl value)
        {
            return Misc.ConvertStatusWord(DevReadBackData.StatusWordsPSUControl, (byte)value);
        }

        public void _TxMsg_Read_VIN_L1()
        {
            SerialComRef.TxMsg_ReadChnannelVal(this.devAddr, (byte)Protocol_TCP3500_24S590.eChannelID.CHNID_VIN_L1);
        }

        public void _TxMsg_Read_FREQ_L1()
        {
            SerialComRef.TxMsg_ReadChnannelVal(this.devAddr, (byte)Protocol_TCP3500_24S590.eChannelID.CHNID_FREQ_L1);
        }

        public void _TxMsg_Read_VOUT()
        {
            SerialComRef.TxMsg_ReadChnannelVal(this.devAddr, (byte)Protocol_TCP3500_24S590.eChannelID.CHNID_VOUT);
        }

        public void _TxMsg_Read_IOUT()
        {
            SerialComRef.TxMsg_ReadChnannelVal(this.devAddr, (byte)Protocol_TCP3500_24S590.eChannelID.CHNID_IOUT);
        }

        public void _TxMsg_Read_VINT()
        {
            SerialComRef.TxMsg_ReadChnannelVal(this.devAddr, (byte)Protocol_TCP3500_24S590.eChannelID.CHNID_VINT);
        }

        public void _TxMsg_Read_VREF()
        {
            SerialComRef.TxMsg_ReadChnannelVal(this.devAddr, (byte)Protocol_TCP3500_24S590.eChannelID.CHNID_VOUTSET);
        }

        public void _TxMsg_Read_TempAmbient()
        {
            SerialComRef.TxMsg_ReadChnannelVal(this.devAddr, (byte)Protocol_TCP3500_24S590.eChannelID.CHNID_TEMPSENSOR0_AMBIENT);
        }

        public void _TxMsg_Read_TempSec()
        {
            SerialComRef.TxMsg_ReadChnannelVal(this.devAddr, (byte)Protocol_TCP3500_24S590.eChannelID.CHNID_TEMPSENSOR2_SEC);
        }

        public void _TxMsg_Read_POUT()
        {
            SerialComRef.TxMsg_ReadChnannelVal(this.devAddr, (byte)Protocol_TCP3500_24S590.eChannelID.CHNID_POUT);
        }

        public void _TxMsg_Read_FW_Revision()
        {
            SerialComRef.TxMsg_ReadChnannelVal(this.devAddr, (byte)Protocol_TCP3500_24S590.eChannelID.CHNID_FW_REV);
        }

        /// <summary>
        /// The enum value cast to byte is the array index, so the enum order must match the layout
        /// of ReadBackValues.
        /// </summary>
        public string _GetValue(Protocol_TCP3500_24S590.eReadbackValue value)
        {
            return DevReadBackData.ReadBackValues[(byte)value].Value.ToString();
        }

        public void _TxMsg_Write_PSUControl(bool enStandByMode, bool enSwInhibit, bool isTwoPhaseOperation, bool isThreePhaseOperation, bool enSWOVP, bool saveToEeprom)
        {
            // All flags go in one control message to devAddr.
            SerialComRef.TxMsg_Control(devAddr, enStandByMode, enSwInhibit, isTwoPhaseOperation, isThreePhaseOperation, enSWOVP, saveToEeprom);
        }

        public void _TxMsg_Write_AddressReset()
        {
            // Sent to 0xFF with channel 15 and ADDR_RESET_KEY instead of devAddr, so SetDevAddr
            // has no effect on it.
            SerialComRef.TxMsg_WriteChnannelVal(0xFF, 15, Protocol_TCP3500_24S590.ADDR_RESET_KEY, 0);
        }

        public void _EepromRead()
        {
            SerialComRef.ReadEeprom();
        }

        public bool _EepromWrite(bool customOnly)
        {
            return SerialComRef.WriteEeprom(customOnly);
        }
    }
}
