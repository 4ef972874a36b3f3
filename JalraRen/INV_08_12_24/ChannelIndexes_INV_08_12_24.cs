/*
 * Three enums give device-side names to indices defined elsewhere by casting members of other
 * enums, so their values follow eChannelID and eFileLogValueIdx whenever those change. A transmit
 * member and a receive member built from the same eChannelID member have the same number, so a
 * value can be cast between the two channel enums. The log enum maps names onto log columns,
 * starting with the timestamp.
 */
namespace JalraRen.INV_08_12_24
{
    /// <summary>
    /// Channels the device requests: each value is the index into Protocol_INV_08_12_24.saChannels
    /// (its eChannelID), which TxMsg_ReadChnannelVal / TxMsg_WriteChnannelVal look up.
    /// </summary>
    public enum eTxChannelIndexes
    {
        eChI_Vout_ReadBackVal = (int)Protocol_INV_08_12_24.eChannelID.CHNID_VOUT,
        eChI_Iout_ReadBackVal = (int)Protocol_INV_08_12_24.eChannelID.CHNID_IOUT,
        /// <summary>
        /// This member and eRxChannelIndexes.eChI_VinL2_ReadBackVal name the same channel, so code
        /// that matches members by name must treat them as a pair.
        /// </summary>
        eChI_Vin_ReadBackVal = (int)Protocol_INV_08_12_24.eChannelID.CHNID_VIN_SENSE,
        eChI_Fan1RPM = (int)Protocol_INV_08_12_24.eChannelID.CHNID_FAN_SPEED1,
        eChI_Fan2RPM = (int)Protocol_INV_08_12_24.eChannelID.CHNID_FAN_SPEED2,
        eChI_Error_Indicator = (int)Protocol_INV_08_12_24.eChannelID.CHNID_EXTENDED_ERROR_REG,
        eChI_FW_Rev = (int)Protocol_INV_08_12_24.eChannelID.CHNID_FW_REV,
        /// <summary>
        /// The casing differs from eRxChannelIndexes.eCHI_Control_Word, although both hold the same
        /// value.
        /// </summary>
        eChI_Control_Word = (int)Protocol_INV_08_12_24.eChannelID.CHNID_PSU_CONTROL,
        eChI_ShutDown_Word = (int)Protocol_INV_08_12_24.eChannelID.CHNID_PSU_SHUTDOWN_REG,
        /// <summary>
        /// The CHIND_ spelling is that of the eChannelID members and is kept as it stands.
        /// </summary>
        eChI_Product_ID = (int)Protocol_INV_08_12_24.eChannelID.CHIND_PRODUCT_ID,
        eChI_HW_ID = (int)Protocol_INV_08_12_24.eChannelID.CHIND_HW_REVISION,
        eChI_Tamb = (int)Protocol_INV_08_12_24.eChannelID.CHNID_TEMPSENSOR0_AMBIENT,
        eChI_Vmtr = (int)Protocol_INV_08_12_24.eChannelID.CHNID_VMTR_SENSE,
        eChI_Ths = (int)Protocol_INV_08_12_24.eChannelID.CHNID_TEMP_HS,
        eChI_Tmtr = (int)Protocol_INV_08_12_24.eChannelID.CHNID_TEMP_MTR_H,
        eChI_Vjstc1 = (int)Protocol_INV_08_12_24.eChannelID.CHNID_JSTC_1_IN,
        eChI_Vjstc2 = (int)Protocol_INV_08_12_24.eChannelID.CHNID_JSTC_2_IN,
        eChI_Tint = (int)Protocol_INV_08_12_24.eChannelID.CHNID_TEMP_INT,
        /// <summary>
        /// This member starts with eCHI_, unlike most names here; it is spelled the same way in
        /// both channel enums.
        /// </summary>
        eCHI_Debug_Status_Word = (int)Protocol_INV_08_12_24.eChannelID.CHNID_DEBUG_STATUS_WORDS,
    }

    /// <summary>
    /// Channels of received replies: each value is the bChannel_id of the saChannels entry whose
    /// code the reply carries (which is also its index, so saChannels[value].uiUnit scales it).
    /// </summary>
    public enum eRxChannelIndexes
    {
        eChI_Vout_ReadBackVal = (int)Protocol_INV_08_12_24.eChannelID.CHNID_VOUT,
        eChI_Iout_ReadBackVal = (int)Protocol_INV_08_12_24.eChannelID.CHNID_IOUT,
        eChI_VinL2_ReadBackVal = (int)Protocol_INV_08_12_24.eChannelID.CHNID_VIN_SENSE,
        eChI_Fan1RPM = (int)Protocol_INV_08_12_24.eChannelID.CHNID_FAN_SPEED1,
        eChI_Fan2RPM = (int)Protocol_INV_08_12_24.eChannelID.CHNID_FAN_SPEED2,
        eChI_Error_Indicator = (int)Protocol_INV_08_12_24.eChannelID.CHNID_EXTENDED_ERROR_REG,
        eChI_FW_Rev = (int)Protocol_INV_08_12_24.eChannelID.CHNID_FW_REV,
        eCHI_Control_Word = (int)Protocol_INV_08_12_24.eChannelID.CHNID_PSU_CONTROL,
        eChI_ShutDown_Word = (int)Protocol_INV_08_12_24.eChannelID.CHNID_PSU_SHUTDOWN_REG,
        eChI_Product_ID = (int)Protocol_INV_08_12_24.eChannelID.CHIND_PRODUCT_ID,
        eChI_HW_ID = (int)Protocol_INV_08_12_24.eChannelID.CHIND_HW_REVISION,
        eChI_Tamb = (int)Protocol_INV_08_12_24.eChannelID.CHNID_TEMPSENSOR0_AMBIENT,
        /// <summary>
        /// This member is named eChI_Vmtr_ReadBackVal here but eChI_Vmtr in eTxChannelIndexes; both
        /// hold CHNID_VMTR_SENSE.
        /// </summary>
        eChI_Vmtr_ReadBackVal = (int)Protocol_INV_08_12_24.eChannelID.CHNID_VMTR_SENSE,
        eChI_Ths = (int)Protocol_INV_08_12_24.eChannelID.CHNID_TEMP_HS,
        eChI_Tmtr = (int)Protocol_INV_08_12_24.eChannelID.CHNID_TEMP_MTR_H,
        eChI_Vjstc1 = (int)Protocol_INV_08_12_24.eChannelID.CHNID_JSTC_1_IN,
        eChI_Vjstc2 = (int)Protocol_INV_08_12_24.eChannelID.CHNID_JSTC_2_IN,
        eChI_Tint = (int)Protocol_INV_08_12_24.eChannelID.CHNID_TEMP_INT,
        /// <summary>
        /// The EEPROM, calibration and bootloader members exist only in this enum;
        /// eTxChannelIndexes has no member for these channels.
        /// </summary>
        eChI_Customer_Data = (int)Protocol_INV_08_12_24.eChannelID.CHNID_RW_EEPROM_CUSTOM,
        eChI_Engineer_Data = (int)Protocol_INV_08_12_24.eChannelID.CHNID_RW_EEPROM_STATIC,
        eCHI_Debug_Status_Word = (int)Protocol_INV_08_12_24.eChannelID.CHNID_DEBUG_STATUS_WORDS,
        eChI_Calibration_constants_read = (int)Protocol_INV_08_12_24.eChannelID.CHNID_CALIBRATION_DATA,
        eChI_BootloaderReply = (int)Protocol_INV_08_12_24.eChannelID.CHNID_BOOTLOAD_MODE,
    }

    /// <summary>
    /// Columns of the log file: each value is the LogFile_INV_08_12_24 column (eFileLogValueIdx)
    /// that saFileLogValues / saLogFileData hold at that index.
    /// </summary>
    public enum eLogFileDataIndexes
    {
        /// <summary>
        /// Each member equals an eFileLogValueIdx value, so it can directly index arrays laid out
        /// by that enum.
        /// </summary>
        eLFDI_Time = (int)LogFile_INV_08_12_24.eFileLogValueIdx.eTime,
        eLFDI_Vout = (int)LogFile_INV_08_12_24.eFileLogValueIdx.eVout,
        eLFDI_Iout = (int)LogFile_INV_08_12_24.eFileLogValueIdx.eIout,
        eLFDI_Vin = (int)LogFile_INV_08_12_24.eFileLogValueIdx.eVin,
        eLFDI_Vmtr = (int)LogFile_INV_08_12_24.eFileLogValueIdx.eVmtr,
        eLFDI_Tamb = (int)LogFile_INV_08_12_24.eFileLogValueIdx.eTamb,
        eLFDI_Ths = (int)LogFile_INV_08_12_24.eFileLogValueIdx.eThs,
        eLFDI_Tmtr = (int)LogFile_INV_08_12_24.eFileLogValueIdx.eTmtr,
        eLFDI_Tint = (int)LogFile_INV_08_12_24.eFileLogValueIdx.eTint,
        eLFDI_Vjstc1 = (int)LogFile_INV_08_12_24.eFileLogValueIdx.eVjstc1,
        eLFDI_Vjstc2 = (int)LogFile_INV_08_12_24.eFileLogValueIdx.eVjstc2,
        eLFDI_ControlWord = (int)LogFile_INV_08_12_24.eFileLogValueIdx.ePSUControlWord,
        eLFDI_ShutdownWord = (int)LogFile_INV_08_12_24.eFileLogValueIdx.ePSUShutDownWord,
        eLFDI_FanSpeed1 = (int)LogFile_INV_08_12_24.eFileLogValueIdx.eFanRpm1,
        eLFDI_FanSpeed2 = (int)LogFile_INV_08_12_24.eFileLogValueIdx.eFanRpm2,
        /// <summary>
        /// The name ends in 1 but maps to eExtendedErrorReg, and there is no second error member.
        /// </summary>
        eLFDI_ErrorIndicator1 = (int)LogFile_INV_08_12_24.eFileLogValueIdx.eExtendedErrorReg,
    }
}
