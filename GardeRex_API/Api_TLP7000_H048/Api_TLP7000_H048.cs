using System;

using GardeRex_API;
using GardeRex_Devices.TLP7000_H048;
using static GARDEREX_Library.Protocol;

namespace GardeRex_API.Api_TLP7000_H048
{
    /// <summary>
    /// a class representing TLP7000-H048 device
    /// </summary>
    public class Api_TLP7000_H048
    {
        #region TX/RX methods

        /// <summary>
        /// enables or disables serial communication
        /// </summary>
        /// <param name="state">enables or disables</param>
        /// <returns>operation result</returns>
        public bool _EnableSerialCom(bool state)
        {
            // COM.disconnect runs only for false, before the enable flag is changed.
            if (!state)
            {
                GARDEREX_Library.COM.disconnect();
            }
            bool bRes = GARDEREX_Library.SerialCom.EnableSerialCom(state);
            isCommunicationEnabled = GARDEREX_Library.SerialCom.bSerialComEnabled;
            return bRes;
        }
        #endregion

        #region Properties
        /// <summary>
        /// flags whether the serial communication is enabled/disabled
        /// </summary>
        private bool isCommunicationEnabled;
        /// <summary>
        /// flags whether the serial communication is enabled/disabled
        /// </summary>
        public bool IsCommunicationEnabled { get { return isCommunicationEnabled; } }

        /// <summary>
        /// reference to the Serial Communication Messages object associates to a device
        /// </summary>
        public SerialComMessages_TLP7000_H048 SerialComRef;

        /// <summary>
        /// Facilitates read-back value binding in C# applications (Windows Form, WPF, etc)
        /// </summary>
        public BindingData_TLP7000_H048 DevReadBackData = new BindingData_TLP7000_H048();
        /// <summary>
        /// test read-back data
        /// </summary>
        public SerialComMessages_TLP7000_H048_Test TestReadBack = new SerialComMessages_TLP7000_H048_Test();
        #endregion

        #region Router
        /// <summary>
        /// Rx event handler
        /// </summary>
        /// <param name="sender">sender reference</param>
        /// <param name="e">Rx buffer</param>
        private void SerialCom_CanBeParsedByAddres(object sender, RxMessage e)
        {
            // Every message the library raises goes to this device's SerialComRef. Only _Init
            // subscribes this handler, and it does so after SerialComRef is set.
            SerialComRef.ExecuteRxedMessages(e);
        }

        /// <summary>
        /// Tx event handler
        /// </summary>
        /// <param name="sender">sender reference</param>
        /// <param name="e">Tx buffer</param>
        private void SerialCom_LastMessageSentEvt(object sender, TxMessage e)
        {

        }
        #endregion

        #region READ

        /// <summary>
        /// Sends a command to read device Overall Status 
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_OverallStatus()
        {
            // Read methods return nothing and do not wait. Any reply comes in through
            // SerialCom_CanBeParsedByAddres. All of them need _Init first, because SerialComRef is
            // null until then.
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.OVERALL_STATUS);
        }

        /// <summary>
        /// Sends a command to read device Error Status - 0x14
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_ErrorStatus()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.ERROR_STATUS);
        }

        /// <summary>
        /// Sends a command to read device Detailed Status
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_DetailedStatus()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.DETAILED_STATUS);
        }

        /// <summary>
        /// Sends a command to read device Warning Status
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_WarningStatus()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.WARNING_STATUS);
        }

        /// <summary>
        /// Sends a command to read device Firmware Version and Revision
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_FW_Revision()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.FW_VERSION);
        }

        /// <summary>
        /// Sends a command to read device Output voltage
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_OutpVoltage()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.OUTP_VTG);
        }

        /// <summary>
        /// Sends a command to read device Output current
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_OutpCurrent()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.OUTP_CURR);
        }

        /// <summary>
        /// Sends a command to read device Output power
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_OutpPower()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.OUTP_PWR);
        }

        /// <summary>
        /// Sends a command to read device Input voltage
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_InputVolages()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.INP_VTG);
        }

        /// <summary>
        /// Sends a command to read device Mains frequency
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_InputFrequences()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.MAINS_FREQ);
        }

        /// <summary>
        /// Sends a command to read device Input current
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_InputCurrents()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.INP_CURR);
        }

        /// <summary>
        /// Sends a command to read device Input power
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_InputPower()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.INP_PWR);
        }

        /// <summary>
        /// Sends a command to read the Vbus_IPFC value
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_VbusIpfc()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.VBUS_IPFC);
        }

        /// <summary>
        /// Sends a command to read device Control
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_PSU_Control()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.PSU_CONTROL);
        }

        /// <summary>
        /// Sends a command to read device 24VSB output
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_StandbyOutput()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.STBY_OUTP);
        }

        /// <summary>
        /// Sends a command to read device Inlet, outlet,hot spot and secondary temp.
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_Temperatures()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.TEMPERATURES);
        }

        /// <summary>
        /// Sends a command to read the V_MARGIN value
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_Vmargin()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.V_MARGIN);
        }

        /// <summary>
        /// Sends a command to read device supporter CAN prtocol and the CANaddress
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_Address()
        {
            // The address is read from CAN_INFO, the same channel that _TxMsg_Write_AddressSet
            // writes.
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.CAN_INFO);
        }

        /// <summary>
        /// Sends a command to read  device serial number
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_SerialNumber()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.SERIAL_NO);
        }

        #endregion

        #region WRITE

        /// <summary>
        /// Sends a command to write device Control
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Write_PSU_Control(bool enSwEnable, bool enSwInhibit, bool isTwoPhaseOperation, bool enMarginPin, bool enHiccup, bool activeCurrShare, bool enStandBy24V, bool saveToEeprom, bool enSwEnableMask, bool enSwInhibitMask, bool isTwoPhaseOperationMask, bool enMarginPinMask, bool enHiccupMask, bool activeCurrShareMask, bool enStbyOutMode24VMask,bool saveToEepromMask)
        {
            // Each setting has a matching Mask flag. The sixteen arguments are passed on in the
            // order TxMsg_Control declares them, so reordering them here would silently swap
            // settings.
            SerialComRef.TxMsg_Control(enSwEnable, enSwInhibit, isTwoPhaseOperation, enMarginPin, enHiccup, activeCurrShare,enStandBy24V, saveToEeprom, enSwEnableMask, enSwInhibitMask, isTwoPhaseOperationMask, enMarginPinMask, enHiccupMask, activeCurrShareMask, enStbyOutMode24VMask, saveToEepromMask);
        }

        /// <summary>
        /// Sends a command to write forced plan command
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Write_Command(byte[] data)
        {
            // The data is sent unchanged; its length and contents are not checked here.
            SerialComRef.TxMsg_WriteChnannelVal((byte)DevChannelPars.PSU_COMMAND, data, 1);
        }

        /// <summary>
        /// Sends a command to write device Vnom value
        /// </summary>
        /// <param name="data">Vnom value</param>
        /// <returns>operation result</returns>
        public void _TxMsg_Write_SetVout(double data)
        {
            SerialComRef.TxMsg_WriteChnannelVal((byte)DevChannelPars.V_OUT_SET, data, 1);
        }

        /// <summary>
        /// Sends a command to read device Vnom value
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_SetVout()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.V_OUT_SET);
        }

        /// <summary>
        /// Sends a command to write device Vnom Default value
        /// </summary>
        /// <param name="data">Vnom Default value</param>
        /// <returns>operation result</returns>
        public void _TxMsg_Write_SetVoutDefault(double data)
        {
            SerialComRef.TxMsg_WriteChnannelVal((byte)DevChannelPars.V_OUT_DEFAULT, data, 1);
        }

        /// <summary>
        /// Sends a command to read device Vnom Default value
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_SetVoutDefault()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.V_OUT_DEFAULT);
        }

        /// <summary>
        /// Sends a command to write new device Inom value
        /// </summary>
        /// <param name="data">Inom value</param>
        /// <returns>operation result</returns>
        public void _TxMsg_Write_SetIout(double data)
        {
            SerialComRef.TxMsg_WriteChnannelVal((byte)DevChannelPars.I_OUT_SET, data, 1);
        }

        /// <summary>
        /// Sends a command to read device Inom value
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_SetIout()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.I_OUT_SET);
        }

        /// <summary>
        /// Sends a command to write  device Inom Default value
        /// </summary>
        /// <param name="data">Inom Default value</param>
        /// <returns>operation result</returns>
        public void _TxMsg_Write_SetIoutDefault(double data)
        {
            SerialComRef.TxMsg_WriteChnannelVal((byte)DevChannelPars.I_OUT_DEFAULT, data, 1);
        }

        /// <summary>
        /// Sends a command to read device Inom Default value
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Read_SetIoutDefault()
        {
            SerialComRef.TxMsg_ReadChnannelVal((byte)DevChannelPars.I_OUT_DEFAULT);
        }

        /// <summary>
        /// Sends a command to write the CLEAR_ERRORS field
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_ClearErrors()
        {
            // The fixed key from Protocol_TLP7000_H048 is the whole payload, and no caller value
            // is sent.
            SerialComRef.TxMsg_WriteChnannelVal((byte)DevChannelPars.CLEAR_ERRORS, Protocol_TLP7000_H048.CLEAR_ERRORS_KEY, 0);
        }
        #endregion

        #region GLOBALS

        /// <summary>
        /// Sends a command to write new device address
        /// </summary>
        /// <param name="bNewAddr">new device address</param>
        /// <returns>operation result</returns>
        public bool _TxMsg_Write_AddressSet(byte bNewAddr)
        {
            // If CheckAddressRange rejects the address, this returns false and sends nothing. True
            // means the request was sent, not that the device took the new address.
            if (SerialComRef.CheckAddressRange(bNewAddr))
            {
                // The payload is a zero byte followed by the new address, sent on CAN_INFO through
                // the global variant.
                SerialComRef.TxMsg_WriteChnannelValGlobal((byte)DevChannelPars.CAN_INFO, new byte[2] { 0x00, bNewAddr }, 0);
                return true;
            }

            return false;

        }

        /// <summary>
        /// Sends a command to write the Can Address Reset
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Write_AddressReset()
        {
            // As with the address set, this goes through the global variant and carries only the
            // fixed reset key.
            SerialComRef.TxMsg_WriteChnannelValGlobal((byte)DevChannelPars.RESET_CAN_ADDR, Protocol_TLP7000_H048.ADDR_RESET_KEY, 0);
        }
        #endregion

        #region PRIVATE methods

        /// <summary>
        /// Sends a command to write device CAN_EXT_SILENT Enable/Disable
        /// </summary>
        /// <param name="en">enable</param>
        /// <returns>operation result</returns>
        public void _TxMsg_Write_CanExtSilent(bool en)
        {
            // false maps to OnOffctl.OFF and true maps to ON; the two methods below use the same
            // mapping.
            if (en == false)
            {
                SerialComRef.TxMsg_PrivateCommand((byte)DevChannelPars.CAN_EXT_SILENT, (byte)OnOffctl.OFF);
            }
            else
            {
                SerialComRef.TxMsg_PrivateCommand((byte)DevChannelPars.CAN_EXT_SILENT, (byte)OnOffctl.ON);
            }
        }

        /// <summary>
        /// Sends a command to write device CAN_INT_SILENT  Enable/Disable
        /// </summary>
        /// <param name="en">enable</param>
        /// <returns>operation result</returns>
        public void _TxMsg_Write_CanIntSilent(bool en)
        {
            if (en == false)
            {
                SerialComRef.TxMsg_PrivateCommand((byte)DevChannelPars.CAN_INT_SILENT, (byte)OnOffctl.OFF);
            }
            else
            {
                SerialComRef.TxMsg_PrivateCommand((byte)DevChannelPars.CAN_INT_SILENT, (byte)OnOffctl.ON);
            }
        }

        /// <summary>
        /// Sends a command to write device CAN_INT ena/disa Enable/Disable
        /// </summary>
        /// <param name="en">enable</param>
        /// <returns>operation result</returns>
        public void _TxMsg_Write_CanIntEnable(bool en)
        {
            if (en == false)
            {
                SerialComRef.TxMsg_PrivateCommand((byte)DevChannelPars.CAN_INT_ENABLE, (byte)OnOffctl.OFF);
            }
            else
            {
                SerialComRef.TxMsg_PrivateCommand((byte)DevChannelPars.CAN_INT_ENABLE, (byte)OnOffctl.ON);
            }
        }

        /// <summary>
        /// Sends a command to write device restart command
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Write_RestartUnit()
        {
            // Restart always sends ON; there is no off form.
            SerialComRef.TxMsg_PrivateCommand((byte)DevChannelPars.RESTART_UNIT, (byte)OnOffctl.ON);
        }

        /// <summary>
        /// Sends a command to write serial communication speed
        /// </summary>
        /// <param name="speedIdx">baudrate index</param>
        /// <returns>operation result</returns>
        public void _TxMsg_Write_SetSCSpeed(byte speedIdx)
        {
            // Serial and CAN speed share the PROTOCOL_SPEED channel. The first byte selects the
            // interface, and the second is an index, not a rate in bits per second. The index is
            // passed without a range check.
            SerialComRef.TxMsg_WriteChnannelVal((byte)DevChannelPars.PROTOCOL_SPEED, new byte[2] { (byte)HostSetProtocol.RS485_INTERF, speedIdx }, 0);
        }

        /// <summary>
        /// Sends a command to write CAN communication speed
        /// </summary>
        /// <param name="speedIdx">baudrate index</param>
        /// <returns>operation result</returns>
        public void _TxMsg_Write_SetCanSpeed(byte speedIdx)
        {
            SerialComRef.TxMsg_WriteChnannelVal((byte)DevChannelPars.PROTOCOL_SPEED, new byte[2] { (byte)HostSetProtocol.CAN_INTER, speedIdx }, 0);
        }

        /// <summary>
        /// Sends a command to write proprietary mode access
        /// </summary>
        /// <returns>operation result</returns>
        public void _TxMsg_Write_ProprietaryEnable()
        {
            // Sends only the fixed PROPRIETARY_EN value.
            SerialComRef.TxMsg_WriteChnannelVal((byte)DevChannelPars.PROPRIETARY_MODE, Protocol_TLP7000_H048.PROPRIETARY_EN, 0);
        }
        #endregion

        #region API Methods

        /// <summary>
        /// Initialises the API
        /// </summary>
        /// <param name="bDevAddr">device address</param>
        /// <returns>operation result</returns>
        public bool _Init(byte bDevAddr)
        {
            // This must run before any TxMsg or EEPROM method, since they all dereference
            // SerialComRef. The timeouts and protocol set below are static in SerialCom, so they
            // apply to the whole process and the last _Init call wins.
            try
            {
                //create a device instance
                SerialComRef = new SerialComMessages_TLP7000_H048(bDevAddr);
                //start read back data binding
                DevReadBackData = SerialComRef.DevReadBackData;
                DevReadBackData.ReadBackValues = SerialComRef.DevReadBackData.ReadBackValues;

                //ADD rx/tx handlers
                GARDEREX_Library.SerialCom.CanBeParsedByAddres += SerialCom_CanBeParsedByAddres;
                // The events are static, and each _Init call adds these handlers again. Calling it
                // twice therefore parses every message twice, and the events keep this object
                // reachable. The timeouts that follow are 0x000A = 10, 0x0000 = 0 and 0x0028 = 40
                // in SerialCom's own timer units.
                GARDEREX_Library.SerialCom.LastMessageSentEvt += SerialCom_LastMessageSentEvt;

                //Initialise serial port timing for this device

                //Timeout to  receive reply for macro commands(with heavy replies)
                GARDEREX_Library.SerialCom.TMR_TIMEOUT_VALUE = 0x000A;
                //Timeout to send requests without waiting any reply
                GARDEREX_Library.SerialCom.TMR_TIMEOUT_VALUE_NO_REPLY = 0x0000;
                //Timeout to receive a reply of a request
                GARDEREX_Library.SerialCom.TMR_TIMEOUT_VALUE_MARGIN_TO_TIMEOUT_VALUE_WITH_REPLY = 0x0028;
                //Initialise protocol extension
                GARDEREX_Library.SerialCom.protocol = new Protocol_TLP7000_H048();
                // On success isCommunicationEnabled is left as it was. Only the catch below,
                // _ConnectToSerialPort and _Dispose refresh it.
                return true;
            }
            catch (Exception)
            {
                // Handlers subscribed before the failure stay subscribed. The flag is refreshed
                // from the library.
                isCommunicationEnabled = GARDEREX_Library.SerialCom.bSerialComEnabled;
                return false;
            }
        }

        public bool _ConnectToSerialPort(int baudRate, string portName)
        {
            // Serial communication is enabled only if the port opened.
            GARDEREX_Library.COM.PortName = portName;
            GARDEREX_Library.COM.BaudRate = baudRate;
            bool bRes = GARDEREX_Library.COM.connect();
            if (bRes)
            {
                GARDEREX_Library.SerialCom.EnableSerialCom(true);
            }
            isCommunicationEnabled = GARDEREX_Library.SerialCom.bSerialComEnabled;
            return bRes;
        }

        /// <summary>
        /// Returns the flag of an Overall Status value
        /// </summary>
        /// <param name="value">Overall Status type to get</param>
        /// <returns>flag value</returns>
        public bool _GetFlagOverallStatusSig(Protocol_TLP7000_H048.eOverallStatusSig value)
        {
            // The enum value is the bit index. Before _Init this reads the instance created along
            // with the object, not the one SerialComRef fills.
            return Misc.ConvertStatusWord(DevReadBackData.StatusWordsOverallStatusSig, (byte)value);

        }

        /// <summary>
        /// Returns the flag of an Error Status value
        /// </summary>
        /// <param name="value">Error Status type to get</param>
        /// <returns>flag value</returns>
        public bool _GetFlagErrorStatusSig(Protocol_TLP7000_H048.eErrorStatusSig value)
        {
            // This uses the same ConvertStatusWord rule. With ushort[] data an index of 17 reads
            // word 1, bit 1.
            return Misc.ConvertStatusWord(DevReadBackData.StatusWordsErrorSig, (byte)value);
        }

        /// <summary>
        /// Returns the flag of an Detailed Status value
        /// </summary>
        /// <param name="value">Detailed Status type to get</param>
        /// <returns>flag value</returns>
        public bool _GetFlagDetailedStatusSig(Protocol_TLP7000_H048.eDetailedStatusSig value)
        {
            return Misc.ConvertStatusWord(DevReadBackData.StatusWordsDetailedStatusSig, (byte)value);

        }

        /// <summary>
        /// Returns the flag of an Overall Status value
        /// </summary>
        /// <param name="value">Overall Status type to get</param>
        /// <returns>flag value</returns>
        public bool _GetFlagOverallStatusAc(Protocol_TLP7000_H048.eStatusWordsOverallStatusAC value)
        {
            // The AC and DC sets each read their own status words but follow the same bit rule.
            return Misc.ConvertStatusWord(DevReadBackData.StatusWordsOverallStatusAC, (byte)value);

        }

        /// <summary>
        /// Returns the flag of an Error Status value
        /// </summary>
        /// <param name="value">Error Status type to get</param>
        /// <returns>flag value</returns>
        public bool _GetFlagErrorStatusAc(Protocol_TLP7000_H048.eErrorStatusAc value)
        {
            return Misc.ConvertStatusWord(DevReadBackData.StatusWordsErrorAC, (byte)value);
        }

        /// <summary>
        /// Returns the flag of an Detailed Status value
        /// </summary>
        /// <param name="value">Detailed Status type to get</param>
        /// <returns>flag value</returns>
        public bool _GetFlagDetailedStatusAc(Protocol_TLP7000_H048.eDetailedStatusAc value)
        {
            return Misc.ConvertStatusWord(DevReadBackData.StatusWordsDetailedStatusAC, (byte)value);

        }

        /// <summary>
        /// Returns the flag of an Overall Status value
        /// </summary>
        /// <param name="value">Overall Status type to get</param>
        /// <returns>flag value</returns>
        public bool _GetFlagOverallStatusDc(Protocol_TLP7000_H048.eStatusWordsOverallStatusDC value)
        {
            return Misc.ConvertStatusWord(DevReadBackData.StatusWordsOverallStatusDC, (byte)value);

        }

        /// <summary>
        /// Returns the flag of an Error Status value
        /// </summary>
        /// <param name="value">Error Status type to get</param>
        /// <returns>flag value</returns>
        public bool _GetFlagErrorStatusDc(Protocol_TLP7000_H048.eErrorStatusDc value)
        {
            return Misc.ConvertStatusWord(DevReadBackData.StatusWordsErrorDC, (byte)value);
        }

        /// <summary>
        /// Returns the flag of an Detailed Status value
        /// </summary>
        /// <param name="value">Detailed Status type to get</param>
        /// <returns>flag value</returns>
        public bool _GetFlagDetailedStatusDc(Protocol_TLP7000_H048.eDetailedStatusDc value)
        {
            return Misc.ConvertStatusWord(DevReadBackData.StatusWordsDetailedStatusDC, (byte)value);

        }

        /// <summary>
        /// Disposes the API
        /// </summary>
        /// <returns>operation result</returns>
        public bool _Dispose()
        {
            // The port is closed before serial communication is disabled. The flag is refreshed on
            // both success and failure so that it matches the library state.
            try
            {
                //disable port
                GARDEREX_Library.COM.disconnect();
                GARDEREX_Library.SerialCom.EnableSerialCom(false);
                isCommunicationEnabled = GARDEREX_Library.SerialCom.bSerialComEnabled;
                return true;
            }
            catch
            {
                isCommunicationEnabled = GARDEREX_Library.SerialCom.bSerialComEnabled;
                return false;
            }
        }

        /// <summary>
        /// Returns a string value for a readback variable.
        /// </summary>
        /// <param name="value">readback variable type</param>
        /// <returns>value string</returns>
        public string _GetValue(GardeRex_Devices.TLP7000_H048.Protocol_TLP7000_H048.eReadbackValue value)
        {
            // The enum value indexes ReadBackValues directly, so a value past the end of the list
            // throws instead of returning a default.
            return DevReadBackData.ReadBackValues[(int)value].Value.ToString();
        }


        #region EEPROM

        /// <summary>
        /// Sends a command to read Eeprom plan
        /// </summary>
        public void _EepromRead()
        {
            // This only sends the request. _EepromGetData returns whatever EepromContent holds at
            // the moment it is called.
            SerialComRef.ReadEeprom();
        }

        /// <summary>
        /// Reads the eeprom plan
        /// </summary>
        /// <param name="data"></param>
        /// <returns>number of bytes read</returns>
        public int _EepromGetData(ref byte[] data)
        {
            // The array is sized to the current entry count and replaces whatever data referred
            // to.
            data = new byte[SerialComRef.DevReadBackData.EepromContent.Count];
            for (int i = 0; i < SerialComRef.DevReadBackData.EepromContent.Count; i++)
            {
                // If an entry's sValDec is not a whole number from 0 to 255, its slot stays 0,
                // because TryParse writes 0 on failure.
                byte.TryParse(SerialComRef.DevReadBackData.EepromContent[i].sValDec, out data[i]);
            }
            // The count always equals data.Length. Empty content gives an empty array and 0.
            return SerialComRef.DevReadBackData.EepromContent.Count;
        }

        /// <summary>
        /// Fills in data bidning object
        /// </summary>
        /// <param name="data"></param>
        public void _EepromFillData(byte[] data)
        {
            // Existing entries are cleared first, so the content holds only what comes from data.
            // An empty or null array leaves it empty.
            SerialComRef.DevReadBackData.EepromContent.Clear();
            SerialComRef.AddEepromData(data, 0);
        }

        /// <summary>
        /// Sends a command to write Eeprom plan
        /// </summary>
        /// <param name="customOnly">only custom fields</param>
        public void _EepromWrite(bool customOnly)
        {
            SerialComRef.WriteEeprom(customOnly);
        }

        /// <summary>
        /// returns true if an eprrom write session is ongoing. Does not return until all page are written.
        /// </summary>
        /// <returns></returns>
        public bool _EepromWriteIsInProgress()
        {
            // Reports SerialComRef's state at the moment of the call.
            return SerialComRef.IsWriteEepromInProgress();
        }


        #endregion

        #endregion
    }

}
