/*
 * Gives names to the protocol's read-back slots, status and control word bit numbers, the debug
 * calibration bit and the calibration constant numbers, so device views can index data without raw
 * numbers. Every member except those of Controls and ChartsSeriesList takes its value by casting a
 * Protocol_TCP3500_24S590 enum member to int. Renumbering the protocol enums therefore renumbers
 * these members too, and no bit or slot number is fixed in this file. Controls counts from 0 in
 * declaration order, and ChartsSeriesList carries its own numbers starting at 1.
 */
using GardeRex_Devices.TCP3500_24S590;

namespace JalraRen.TCP3500_24S590
{
    /// <summary>
    /// Tabs of ucDevice_TCP3500_24S590, in the order of its TabItems.
    /// </summary>
    public enum Controls
    {
        /// <summary>
        /// info is 0 and each later member counts up by one, so moving a member here changes which
        /// tab index that name stands for.
        /// </summary>
        info,
        monitor,
        upload,
        eeprom,
        calibration,
        debug
    }

    /// <summary>
    /// Slots of BindingData_TCP3500_24S590.ReadBackValues the monitor fields show.
    /// </summary>
    public enum BinString_TCP3500_24S590_ReadBack
    {
        /// <summary>
        /// Each slot number is whatever the protocol member on the right holds. The name on the
        /// left is only the label this code uses, so trace a field by the right-hand member.
        /// </summary>
        Index_Value_Vin_L1 = (int)Protocol_TCP3500_24S590.eReadbackValue.eVinL12,
        Index_Value_FreqIn = (int)Protocol_TCP3500_24S590.eReadbackValue.eFreqL12,
        Index_Value_Vout = (int)Protocol_TCP3500_24S590.eReadbackValue.eVout,
        Index_Value_Iout = (int)Protocol_TCP3500_24S590.eReadbackValue.eIout,
        Index_Value_Vint = (int)Protocol_TCP3500_24S590.eReadbackValue.eVint,
        Index_Value_Vref = (int)Protocol_TCP3500_24S590.eReadbackValue.eVref,
        Index_Wert_Over_Temp = (int)Protocol_TCP3500_24S590.eReadbackValue.eTamb,
        Index_Wert_Over_Power = (int)Protocol_TCP3500_24S590.eReadbackValue.eTsec,
        Index_Wert_EWW = (int)Protocol_TCP3500_24S590.eReadbackValue.ePout,
        incomingSerialNumber = (int)Protocol_TCP3500_24S590.eReadbackValue.eFwVersion_s
    }

    /// <summary>
    /// Bit numbers of the PSU status word.
    /// </summary>
    public enum eStatusWord0PSUStatus
    {
        /// <summary>
        /// Members are bit positions, not masks. A mask is formed as 1 &lt;&lt; value before
        /// testing the status word.
        /// </summary>
        Error = (int)Protocol_TCP3500_24S590.eStatusWords_PSUStatus.eError,
        Warning = (int)Protocol_TCP3500_24S590.eStatusWords_PSUStatus.eWarning,
        Disabled_OFF = (int)Protocol_TCP3500_24S590.eStatusWords_PSUStatus.eEnable,
        Inhibit_Hard = (int)Protocol_TCP3500_24S590.eStatusWords_PSUStatus.eInhibitHW,
        PWM = (int)Protocol_TCP3500_24S590.eStatusWords_PSUStatus.ePresent,
        Inhibit_Soft = (int)Protocol_TCP3500_24S590.eStatusWords_PSUStatus.eInhibitSW,
        StandBy = (int)Protocol_TCP3500_24S590.eStatusWords_PSUStatus.eStandBy,
        Phase_2 = (int)Protocol_TCP3500_24S590.eStatusWords_PSUStatus.e2Phase
    }

    /// <summary>
    /// Bit numbers of error indicator word 1.
    /// </summary>
    public enum eStatusWord1Error
    {
        /// <summary>
        /// Only the bits listed here have names. Casting any other bit number of word 1 to this
        /// enum still compiles, but it gives a value with no name, and ToString prints the bare
        /// number.
        /// </summary>
        AC_Vin_UV = (int)Protocol_TCP3500_24S590.eStatusWords_ErrorIndicator1.eAC_Vin_UV,
        AC_Vin_OV = (int)Protocol_TCP3500_24S590.eStatusWords_ErrorIndicator1.eAC_Vin_OV,
        Vout_UV = (int)Protocol_TCP3500_24S590.eStatusWords_ErrorIndicator1.eVout_UV,
        Vout_OV = (int)Protocol_TCP3500_24S590.eStatusWords_ErrorIndicator1.eVout_OV,
        Over_Current = (int)Protocol_TCP3500_24S590.eStatusWords_ErrorIndicator1.eOver_Current,
        Over_Temp = (int)Protocol_TCP3500_24S590.eStatusWords_ErrorIndicator1.eOver_Temp,
        Over_Power = (int)Protocol_TCP3500_24S590.eStatusWords_ErrorIndicator1.eOver_Power,
        Over_Current2 = (int)Protocol_TCP3500_24S590.eStatusWords_ErrorIndicator1.eOver_Current2,
        PFC_Error = (int)Protocol_TCP3500_24S590.eStatusWords_ErrorIndicator1.ePFC_Error,
        Inrush_Fail = (int)Protocol_TCP3500_24S590.eStatusWords_ErrorIndicator1.eInrush_Fail,
        Vin_Asym_Fail = (int)Protocol_TCP3500_24S590.eStatusWords_ErrorIndicator1.eVin_Asym_Fail
    }

    /// <summary>
    /// Bit numbers of error indicator word 2.
    /// </summary>
    public enum eStatusWord2Error
    {
        /// <summary>
        /// Word 2 has three named failure bits, and each takes its position from the protocol's
        /// ErrorIndicator2 enum.
        /// </summary>
        Calib_Const_Fail = (int)Protocol_TCP3500_24S590.eStatusWords_ErrorIndicator2.eCalib_Const_Fail,
        Config_Word_Fail = (int)Protocol_TCP3500_24S590.eStatusWords_ErrorIndicator2.eConfig_Word_Fail,
        Vout_Setpoint_Fail = (int)Protocol_TCP3500_24S590.eStatusWords_ErrorIndicator2.eVout_Setpoint_Fail
    }

    /// <summary>
    /// Bit numbers of the warning indicator word.
    /// </summary>
    public enum eStatusWord2Warning
    {
        /// <summary>
        /// Same rule as the error words: each member is a bit position within the warning word,
        /// taken from the protocol.
        /// </summary>
        Over_Temp = (int)Protocol_TCP3500_24S590.eStatusWords_WarningIndicator.eOver_Temp,
        Over_Power = (int)Protocol_TCP3500_24S590.eStatusWords_WarningIndicator.eOver_Power,
        EWW = (int)Protocol_TCP3500_24S590.eStatusWords_WarningIndicator.eEWW,
        Vin_Asym_Warning = (int)Protocol_TCP3500_24S590.eStatusWords_WarningIndicator.eVin_Asym_Warning
    }

    /// <summary>
    /// Bit numbers of the PSU control word.
    /// </summary>
    public enum eStatusWord2Control
    {
        /// <summary>
        /// These positions are bits of the control word sent to the unit, not of a status word read
        /// back from it.
        /// </summary>
        Stand_by_command = (int)Protocol_TCP3500_24S590.eStatusWords_PSUControl.eStandbyMode,
        Inhibit_command = (int)Protocol_TCP3500_24S590.eStatusWords_PSUControl.eInhibitModeSW,
        SW_OVP_enable = (int)Protocol_TCP3500_24S590.eStatusWords_PSUControl.eSWOVP
    }

    /// <summary>
    /// Bit numbers over the four calibration debug status words (bit 62 is word 3, bit 14).
    /// </summary>
    public enum eCalibrationStatusWords
    {
        /// <summary>
        /// The value counts across the four words as one bit run, so word = value / 16 and bit =
        /// value % 16.
        /// </summary>
        CalibModeEnabled = (int)Protocol_TCP3500_24S590.eDebugStatusWord.CalibrationModeEnabled
    }

    /// <summary>
    /// Chart numbers for Device_TCP3500_24S590.SetChartSeriesSource/SetSeriesLength (1-based).
    /// </summary>
    public enum ChartsSeriesList
    {
        /// <summary>
        /// There is no member 0. Casting one of these to int gives the chart number passed straight
        /// to the device calls.
        /// </summary>
        ChartSeriesList_Chart1VoltageOut = 1,
        ChartSeriesList_Chart2CurrentOut = 2,
        ChartSeriesList_Chart3InVoltage = 3
    }

    /// <summary>
    /// Calibration constant numbers the calibration view writes (eCalibConstID of the protocol).
    /// </summary>
    public class YUREX01012_DeviceParam
    {
        /// <summary>
        /// The enum is nested in a class, so code reaches it as
        /// YUREX01012_DeviceParam.eYUREX01012_DeviceParam.
        /// </summary>
        public enum eYUREX01012_DeviceParam
        {
            /// <summary>
            /// Gain and offset for Vout set 1 use the protocol's calibration constant IDs. No other
            /// constant has a name here.
            /// </summary>
            eSetVoutCalibrationGain = (int)Protocol_TCP3500_24S590.eCalibConstID.CALIBID_GAIN_VOUT_SET_1,
            eSetVoutCalibrationOffset = (int)Protocol_TCP3500_24S590.eCalibConstID.CALIBID_OFFSET_VOUT_SET_1
        }
    }
}
