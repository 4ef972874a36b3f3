/*
 * Translates integer state and reason codes read back from a device into their text names.
 * StateConverter takes a code and a member of Protocol_TLP7000_H048.eReadbackValue. It picks one
 * of nine lookup tables and returns the matching name. The tables cover machine state, shutdown
 * reason and startup-fail reason for each of the Sig, Ac and Dc groups. A code missing from the
 * chosen table, or a selector with no case, comes back as the text "Incorrect State" rather than
 * an exception. The tables are public static mutable fields built once when the class is first
 * used, so any change made to them elsewhere alters what later calls return.
 */
using System.Collections.Generic;

namespace GardeRex_Devices.TLP7000_H048
{
    /// <summary>
    /// The static initializers of the tables run before the first use of the class. Each table is
    /// filled by collection-initializer Add calls, so a repeated key throws during type
    /// initialization and leaves the whole class unusable.
    /// </summary>
    public static class DeviceStates_TLP7000_H048
    {
        /// <summary>
        /// uiVal is the raw code and converterParameter selects the table. The lookup is a single
        /// dictionary probe with no range checks, so negative or very large codes simply miss and
        /// take the fallback.
        /// </summary>
        public static string StateConverter(int uiVal, Protocol_TLP7000_H048.eReadbackValue converterParameter)
        {
            // This initial value reaches the caller only through the default case. In every table
            // case TryGetValue overwrites it, so those cases have to restore it themselves.
            string toReturnState = "Incorrect State";
            // Each case reads from exactly one table and never searches the others, so a code that
            // exists in a sibling table still misses here.
            switch (converterParameter)
            {
                case Protocol_TLP7000_H048.eReadbackValue.eSigMachineState:
                    // On a miss, TryGetValue sets the out variable to null. That is why the
                    // fallback is assigned again instead of relying on the initial value. Example:
                    // uiVal 5 gives "RUNNING", while uiVal 10 lies outside keys 0–9 and gives
                    // "Incorrect State".
                    if (!SigState.TryGetValue(uiVal, out toReturnState))
                        toReturnState = "Incorrect State";
                    break;

                // Codes 0–20 and 100–105 are defined, so 21–99 and anything above 105 fall back.
                // For example, 100 gives "RSN_AC_ERROR" and 50 gives "Incorrect State".
                case Protocol_TLP7000_H048.eReadbackValue.eSigShutDownRsn:
                    if (!SigShutDownRsn.TryGetValue(uiVal, out toReturnState))
                        toReturnState = "Incorrect State";
                    break;

                // The startup-fail table has the same keys and names as the Sig shutdown table. As
                // a result, both Sig reason selectors return identical text for the same code.
                case Protocol_TLP7000_H048.eReadbackValue.eSigStartupFailRsn:
                    if (!SigStartupFailRsn.TryGetValue(uiVal, out toReturnState))
                        toReturnState = "Incorrect State";
                    break;

                // AcState covers 0–11, so a negative code or any code of 12 and above returns the
                // fallback.
                case Protocol_TLP7000_H048.eReadbackValue.eAcMachineState:
                    if (!AcState.TryGetValue(uiVal, out toReturnState))
                        toReturnState = "Incorrect State";
                    break;

                // Ac shutdown reasons cover every code from 0 to 33 with no gaps.
                case Protocol_TLP7000_H048.eReadbackValue.eAcShutDownRsn:
                    if (!AcShutDownRsn.TryGetValue(uiVal, out toReturnState))
                        toReturnState = "Incorrect State";
                    break;

                // The Ac startup-fail table lacks keys 28 and 29. Code 28 here returns "Incorrect
                // State", while the same code under eAcShutDownRsn returns
                // "RSN_OPERATION_MODE_UNRECOGNIZED".
                case Protocol_TLP7000_H048.eReadbackValue.eAcStartupFailRsn:
                    if (!AcStartupFailRsn.TryGetValue(uiVal, out toReturnState))
                        toReturnState = "Incorrect State";
                    break;

                // DcState starts with NONE at 0, so its names are shifted by one against AcState.
                // Code 1 is "FIRST_START" here but "INPUT_VOLTAGE_MODE" for Ac, so the selector
                // matters even for small codes.
                case Protocol_TLP7000_H048.eReadbackValue.eDcMachineState:
                    if (!DcState.TryGetValue(uiVal, out toReturnState))
                        toReturnState = "Incorrect State";
                    break;

                // Dc shutdown reasons skip 44 and 45 and run up to 68. Code 66 gives
                // "RSN_OVERLOAD_CURRENT_LIMIT", while code 44 gives the fallback.
                case Protocol_TLP7000_H048.eReadbackValue.eDcShutDownRsn:
                    if (!DcShutDownRsn.TryGetValue(uiVal, out toReturnState))
                        toReturnState = "Incorrect State";
                    break;

                // The Dc startup-fail table stops at 64 and gives that key a different name. Code
                // 64 here is "RSN_CALIBRATION_FAIL" but "RSN_OVERLOAD_FAST" under eDcShutDownRsn,
                // and codes 65–68 fall back.
                case Protocol_TLP7000_H048.eReadbackValue.eDcStartupFailRsn:
                    if (!DcStartupFailRsn.TryGetValue(uiVal, out toReturnState))
                        toReturnState = "Incorrect State";
                    break;

                // Any eReadbackValue member without a case above leaves the initial fallback text
                // in place, whatever uiVal is.
                default:
                    break;
            }

            // A miss is signalled only by the fallback text, not by an exception or flag. Callers
            // that need to detect unknown codes must compare the result with "Incorrect State" or
            // query the tables directly.
            return toReturnState;
        }


        /// <summary>
        /// The signaling board has the following possible states
        /// </summary>
        public static Dictionary<int, string> SigState = new Dictionary<int, string>()
        {
            { 0,    "INIT" },
            { 1,    "STARTUP_DELAY" },
            { 2,    "IDLE" },
            { 3,    "AC_STARTUP" },
            { 4,    "DC_STARTUP " },
            { 5,    "RUNNING" },
            { 6,    "DC_SHUTDOWN" },
            { 7,    "AC_SHUTDOWN" },
            { 8,    "ERROR" },
            { 9,    "INHIBITED" }
        };


        /// <summary>
        /// Shutdown reason enquiry response for sig devices
        /// </summary>
        public static Dictionary<int, string> SigShutDownRsn = new Dictionary<int, string>()
        {
            { 0,     "RSN_NONE" },
            { 1,     "RSN_OVER_TEMP" },
            { 2,     "RSN_UNDER_TEMP" },
            { 3,     "RSN_STBY_OV" },
            { 4,     "RSN_STBY_UV" },
            { 5,     "RSN_STBY_OC" },
            { 6,     "RSN_AC_NO_COMM" },
            { 7,     "RSN_DC_NO_COMM" },
            { 8,     "RSN_EEPROM_CRC_FAIL" },
            { 9,     "RSN_CALIB_CRC_FAIL" },
            { 10,    "RSN_CFG_CRC_FAIL" },
            { 11,    "RSN_GRID_FAIL" },
            { 12,    "RSN_INVALID_SETPOINT" },
            { 13,    "RSN_HW_REV_FAIL" },
            { 14,    "RSN_THERMISTOR_FAIL" },
            { 15,    "RSN_V_MARGIN_OV" },
            { 16,    "RSN_V_MARGIN_UV" },
            { 17,    "RSN_I2C_FAIL" },
            { 18,    "RSN_OVERLOAD" },
            { 19,    "RSN_STARTUP_TIMEOUT" },
            { 20,    "RSN_TIMER" },
            { 100,    "RSN_AC_ERROR" },
            { 101,    "RSN_DC_ERROR" },
            { 102,    "RSN_DISABLED_HW" },
            { 103,    "RSN_DISABLED_SW" },
            { 104,    "RSN_INHIBIT_HW" },
            { 105,    "RSN_INHIBIT_SW" }
        };


        /// <summary>
        /// sig Startup fail reasons
        /// </summary>
        public static Dictionary<int, string> SigStartupFailRsn = new Dictionary<int, string>()
        {
            { 0,    "RSN_NONE" },
            { 1,    "RSN_OVER_TEMP" },
            { 2,    "RSN_UNDER_TEMP" },
            { 3,    "RSN_STBY_OV" },
            { 4,    "RSN_STBY_UV" },
            { 5,    "RSN_STBY_OC" },
            { 6,    "RSN_AC_NO_COMM" },
            { 7,    "RSN_DC_NO_COMM" },
            { 8,    "RSN_EEPROM_CRC_FAIL" },
            { 9,    "RSN_CALIB_CRC_FAIL" },
            { 10,    "RSN_CFG_CRC_FAIL" },
            { 11,    "RSN_GRID_FAIL" },
            { 12,    "RSN_INVALID_SETPOINT" },
            { 13,    "RSN_HW_REV_FAIL" },
            { 14,    "RSN_THERMISTOR_FAIL" },
            { 15,    "RSN_V_MARGIN_OV" },
            { 16,    "RSN_V_MARGIN_UV" },
            { 17,    "RSN_I2C_FAIL" },
            { 18,    "RSN_OVERLOAD" },
            { 19,    "RSN_STARTUP_TIMEOUT" },
            { 20,    "RSN_TIMER" },
            { 100,    "RSN_AC_ERROR" },
            { 101,    "RSN_DC_ERROR" },
            { 102,    "RSN_DISABLED_HW" },
            { 103,    "RSN_DISABLED_SW" },
            { 104,    "RSN_INHIBIT_HW" },
            { 105,    "RSN_INHIBIT_SW" }
        };

        /// <summary>
        /// Keys run contiguously from 0 to 11. They must stay unique, because a repeated key throws
        /// while the class is initialized.
        /// </summary>
        public static Dictionary<int, string> AcState = new Dictionary<int, string>()
        {
            { 0,    "FIRST_START" },
            { 1,    "INPUT_VOLTAGE_MODE" },
            { 2,    "INIT_ERR_CHECK" },
            { 3,    "READY" },
            { 4,    "STARTUP_SEQ" },
            { 5,    "SOFT_START" },
            { 6,    "RUNNING" },
            { 7,    "FAIL_LATCHED" },
            { 8,    "FAIL_RECOVERY" },
            { 9,    "CLEAR_ERRORS" },
            { 10,   "SHUTDOWN" },
            { 11,   "JUMP_TO_BTL" }
        };

        /// <summary>
        /// This table shares its codes and names with AcStartupFailRsn, except that only this one
        /// also defines 28 and 29.
        /// </summary>
        public static Dictionary<int, string> AcShutDownRsn = new Dictionary<int, string>()
        {
            { 0,    "RSN_NONE" },
            { 1,    "RSN_OVERLOAD" },
            { 2,    "RSN_HW_PROT_LATCH" },
            { 3,    "RSN_DCBUS_OVP" },
            { 4,    "RSN_DCBUS_UVP" },
            { 5,    "RSN_INPUT_OVP" },
            { 6,    "RSN_INPUT_UVP" },
            { 7,    "RSN_AUX" },
            { 8,    "RSN_IMBALANCED_GRID" },
            { 9,    "RSN_FREQ_OOR" },
            { 10,    "RSN_OTP" },
            { 11,    "RSN_NTC_DISCNT" },
            { 12,    "RSN_NTC_SHORT" },
            { 13,    "RSN_CLOCK_FAIL" },
            { 14,    "RSN_MCU" },
            { 15,    "RSN_I2CFAIL" },
            { 16,    "RSN_EEPROM_CRC_FAIL" },
            { 17,    "RSN_FLASH_CRC_FAIL" },
            { 18,    "RSN_WATCHDOG" },
            { 19,    "RSN_HW_REV" },
            { 20,    "RSN_CAN_CMD" },
            { 21,    "RSN_CAN_WATCHDOG" },
            { 22,    "RSN_CAN_WATCHDOG_ONOFF" },
            { 23,    "RSN_CAN_WATCHDOG_SETPOINT" },
            { 24,    "RSN_GENERAL_UIN" },
            { 25,    "RSN_PWM_SETPOINT_DUTY" },
            { 26,    "RSN_PWM_SETPOINT_FREQ" },
            { 27,    "RSN_PWM_SETPOINT_NO_PULSE" },
            { 28,    "RSN_OPERATION_MODE_UNRECOGNIZED" },
            { 29,    "RSN_OPERATION_MODE_CHANGED" },
            { 30,    "RSN_OTP_MCU" },
            { 31,    "RSN_JMP2BTL" },
            { 32,    "RSN_SAG_UVP" },
            { 33,    "RSN_UIN_UNRECOGNIZED" }
        };

        /// <summary>
        /// Codes 28 and 29 are absent here, so they convert to the fallback under the startup-fail
        /// selector even though the shutdown table names them.
        /// </summary>
        public static Dictionary<int, string> AcStartupFailRsn = new Dictionary<int, string>()
        {
            { 0,    "RSN_NONE" },
            { 1,    "RSN_OVERLOAD" },
            { 2,    "RSN_HW_PROT_LATCH" },
            { 3,    "RSN_DCBUS_OVP" },
            { 4,    "RSN_DCBUS_UVP" },
            { 5,    "RSN_INPUT_OVP" },
            { 6,    "RSN_INPUT_UVP" },
            { 7,    "RSN_AUX" },
            { 8,    "RSN_IMBALANCED_GRID" },
            { 9,    "RSN_FREQ_OOR" },
            { 10,    "RSN_OTP" },
            { 11,    "RSN_NTC_DISCNT" },
            { 12,    "RSN_NTC_SHORT" },
            { 13,    "RSN_CLOCK_FAIL" },
            { 14,    "RSN_MCU" },
            { 15,    "RSN_I2CFAIL" },
            { 16,    "RSN_EEPROM_CRC_FAIL" },
            { 17,    "RSN_FLASH_CRC_FAIL" },
            { 18,    "RSN_WATCHDOG" },
            { 19,    "RSN_HW_REV" },
            { 20,    "RSN_CAN_CMD" },
            { 21,    "RSN_CAN_WATCHDOG" },
            { 22,    "RSN_CAN_WATCHDOG_ONOFF" },
            { 23,    "RSN_CAN_WATCHDOG_SETPOINT" },
            { 24,    "RSN_GENERAL_UIN" },
            { 25,    "RSN_PWM_SETPOINT_DUTY" },
            { 26,    "RSN_PWM_SETPOINT_FREQ" },
            { 27,    "RSN_PWM_SETPOINT_NO_PULSE" },

            { 30,    "RSN_OTP_MCU" },
            { 31,    "RSN_JMP2BTL" },
            { 32,    "RSN_SAG_UVP" },
            { 33,    "RSN_UIN_UNRECOGNIZED" }
        };

        /// <summary>
        /// Code 0 is a real entry here, so a zero readback yields "NONE" rather than the fallback.
        /// </summary>
        public static Dictionary<int, string> DcState = new Dictionary<int, string>()
        {
            {  0,    "NONE" },
            {  1,    "FIRST_START" },
            {  2,    "INIT_ERR_CHECK" },
            {  3,    "READY" },
            {  4,    "STARTUP_SEQ" },
            {  5,    "SOFT_START" },
            {  6,    "RUNNING" },
            {  7,    "HICCUP" },
            {  8,    "FAIL" },
            {  9,    "RESTART" },
            { 10,    "INHIBIT" },
            { 11,    "SHUTDOWN" },
            { 12,    "CALIBRATION" },
            { 13,    "JUMP2BOOTLOADER" }
        };

        /// <summary>
        /// Keys 44 and 45 are not present. The entries from 64 to 68 exist only in this table, not
        /// in the Dc startup-fail one, so adding shared codes means checking both tables.
        /// </summary>
        public static Dictionary<int, string> DcShutDownRsn = new Dictionary<int, string>()
        {
            {  0,    "RSN_NONE" },
            {  1,    "RSN_V_OUT_OV" },
            {  2,    "RSN_V_OUT_SETPOINT_OV" },
            {  3,    "RSN_V_OUT_SETPOINT_UV" },
            {  4,    "RSN_V_OUT_SDFM_OV" },
            {  5,    "RSN_V_OUT_SDFM_UV" },
            {  6,    "RSN_V_OUT_1_OV" },
            {  7,    "RSN_V_OUT_2_OV" },
            {  8,    "RSN_V_OUT_1_UV" },
            {  9,    "RSN_V_OUT_2_UV" },
            { 10,    "RSN_V_AUX_OV" },
            { 11,    "RSN_V_AUX_UV" },
            { 12,    "RSN_I_BUS_OC" },
            { 13,    "RSN_UNUSED" },
            { 14,    "RSN_I_OUT_OC" },
            { 15,    "RSN_INHIBIT" },
            { 16,    "RSN_HW_LATCHED_FAULT" },
            { 17,    "RSN_PID_REG_TIMEOUT" },
            { 18,    "RSN_EXT_ADC_MOD_ERR" },
            { 19,    "RSN_EXT_ADC_FAULT" },
            { 20,    "RSN_CLA" },
            { 21,    "RSN_FPU" },
            { 22,    "RSN_FLASH_ECC" },
            { 23,    "RSN_RAM_ECC" },
            { 24,    "RSN_OTP_MCU" },
            { 25,    "RSN_OTP" },
            { 26,    "RSN_NTC_DISCNT" },
            { 27,    "RSN_NTC_SHORT" },
            { 28,    "RSN_CLOCK_FAIL" },
            { 29,    "RSN_MCU" },
            { 30,    "RSN_I2CFAIL" },
            { 31,    "RSN_EEPROM_CRC_FAIL" },
            { 32,    "RSN_FLASH_CRC_FAIL" },
            { 33,    "RSN_WATCHDOG" },
            { 34,    "RSN_HW_REV" },
            { 35,    "RSN_HW_REV_UNSUPPORTED" },
            { 36,    "RSN_CAN_CMD" },
            { 37,    "RSN_CAN_WATCHDOG" },
            { 38,    "RSN_CAN_WATCHDOG_ONOFF" },
            { 39,    "RSN_CAN_WATCHDOG_SETPOINT" },
            { 40,    "RSN_PWM_SETPOINT_DUTY" },
            { 41,    "RSN_PWM_SETPOINT_FREQ" },
            { 42,    "RSN_PWM_SETPOINT_UNSTABLE" },
            { 43,    "RSN_PWM_SETPOINT_NO_PULSE" },
            { 46,    "RSN_TRIPZONE_ACTIVE" },
            { 47,    "RSN_JUMP2BOOTLOADER" },
            { 48,    "RSN_TURN_OFF" },
            { 49,    "RSN_P_OUT_SETPOINT_INVALID" },
            { 50,    "RSN_V_OUT_SETPOINT_INVALID" },
            { 51,    "RSN_I_OUT_SETPOINT_INVALID" },
            { 52,    "RSN_RESET_AFTER_FAIL" },
            { 53,    "RSN_CPU_HALT" },
            { 54,    "RSN_STACKOVERFLOW" },
            { 55,    "RSN_MAX_HICCUPS_PER_MINUTE" },
            { 56,    "RSN_RESERVED_1" },
            { 57,    "RSN_RESERVED_2" },
            { 58,    "RSN_RESERVED_3" },
            { 59,    "RSN_RESERVED_4" },
            { 60,    "RSN_RESERVED_5" },
            { 61,    "RSN_RESERVED_6" },
            { 62,    "RSN_RESERVED_7" },
            { 63,    "RSN_RESERVED_8" },
            { 64,    "RSN_OVERLOAD_FAST" },
            { 65,    "RSN_OVERLOAD_SLOW" },
            { 66,    "RSN_OVERLOAD_CURRENT_LIMIT" },
            { 67,    "RSN_HICCUP" },
            { 68,    "RSN_SOFTSTART_TIMEOUT" },
        };

        /// <summary>
        /// This table matches DcShutDownRsn through key 63, including the gap at 44–45. It then
        /// ends with a single entry at 64 whose name differs from the shutdown table's entry for
        /// the same key.
        /// </summary>
        public static Dictionary<int, string> DcStartupFailRsn = new Dictionary<int, string>()
        {
            {  0,    "RSN_NONE" },
            {  1,    "RSN_V_OUT_OV" },
            {  2,    "RSN_V_OUT_SETPOINT_OV" },
            {  3,    "RSN_V_OUT_SETPOINT_UV" },
            {  4,    "RSN_V_OUT_SDFM_OV" },
            {  5,    "RSN_V_OUT_SDFM_UV" },
            {  6,    "RSN_V_OUT_1_OV" },
            {  7,    "RSN_V_OUT_2_OV" },
            {  8,    "RSN_V_OUT_1_UV" },
            {  9,    "RSN_V_OUT_2_UV" },
            { 10,    "RSN_V_AUX_OV" },
            { 11,    "RSN_V_AUX_UV" },
            { 12,    "RSN_I_BUS_OC" },
            { 13,    "RSN_UNUSED" },
            { 14,    "RSN_I_OUT_OC" },
            { 15,    "RSN_INHIBIT" },
            { 16,    "RSN_HW_LATCHED_FAULT" },
            { 17,    "RSN_PID_REG_TIMEOUT" },
            { 18,    "RSN_EXT_ADC_MOD_ERR" },
            { 19,    "RSN_EXT_ADC_FAULT" },
            { 20,    "RSN_CLA" },
            { 21,    "RSN_FPU" },
            { 22,    "RSN_FLASH_ECC" },
            { 23,    "RSN_RAM_ECC" },
            { 24,    "RSN_OTP_MCU" },
            { 25,    "RSN_OTP" },
            { 26,    "RSN_NTC_DISCNT" },
            { 27,    "RSN_NTC_SHORT" },
            { 28,    "RSN_CLOCK_FAIL" },
            { 29,    "RSN_MCU" },
            { 30,    "RSN_I2CFAIL" },
            { 31,    "RSN_EEPROM_CRC_FAIL" },
            { 32,    "RSN_FLASH_CRC_FAIL" },
            { 33,    "RSN_WATCHDOG" },
            { 34,    "RSN_HW_REV" },
            { 35,    "RSN_HW_REV_UNSUPPORTED" },
            { 36,    "RSN_CAN_CMD" },
            { 37,    "RSN_CAN_WATCHDOG" },
            { 38,    "RSN_CAN_WATCHDOG_ONOFF" },
            { 39,    "RSN_CAN_WATCHDOG_SETPOINT" },
            { 40,    "RSN_PWM_SETPOINT_DUTY" },
            { 41,    "RSN_PWM_SETPOINT_FREQ" },
            { 42,    "RSN_PWM_SETPOINT_UNSTABLE" },
            { 43,    "RSN_PWM_SETPOINT_NO_PULSE" },
            { 46,    "RSN_TRIPZONE_ACTIVE" },
            { 47,    "RSN_JUMP2BOOTLOADER" },
            { 48,    "RSN_TURN_OFF" },
            { 49,    "RSN_P_OUT_SETPOINT_INVALID" },
            { 50,    "RSN_V_OUT_SETPOINT_INVALID" },
            { 51,    "RSN_I_OUT_SETPOINT_INVALID" },
            { 52,    "RSN_RESET_AFTER_FAIL" },
            { 53,    "RSN_CPU_HALT" },
            { 54,    "RSN_STACKOVERFLOW" },
            { 55,    "RSN_MAX_HICCUPS_PER_MINUTE" },
            { 56,    "RSN_RESERVED_1" },
            { 57,    "RSN_RESERVED_2" },
            { 58,    "RSN_RESERVED_3" },
            { 59,    "RSN_RESERVED_4" },
            { 60,    "RSN_RESERVED_5" },
            { 61,    "RSN_RESERVED_6" },
            { 62,    "RSN_RESERVED_7" },
            { 63,    "RSN_RESERVED_8" },
            { 64,    "RSN_CALIBRATION_FAIL" },
        };
    }
}
