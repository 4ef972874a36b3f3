/*
 * Gives the API its own names for device channels and commands. Most members take their value from
 * a protocol channel index, so a DevChannelPars value cast to int can go straight to the protocol
 * layer. OnOffctl and HostSetProtocol supply the small argument values that some of these commands
 * carry. Every value is fixed at compile time, and nothing is computed at run time.
 */
using GardeRex_Devices.TLP7000_H048;

namespace GardeRex_API.Api_TLP7000_H048
{
    /// <summary>
    /// Channel and command codes used by Api_TLP7000_H048. Channels are eChannelID values (indexes
    /// into Protocol_TLP7000_H048.saChannels); the four CAN/restart members are the proprietary
    /// command codes sent through TxMsg_PrivateCommand.
    /// </summary>
    public enum DevChannelPars
    {
        OVERALL_STATUS = (int)Protocol_TLP7000_H048.eChannelID.CHNID_R_TLP_OVERALL_STATUS,
        ERROR_STATUS = (int)Protocol_TLP7000_H048.eChannelID.CHNID_R_TLP_ERRORS,
        DETAILED_STATUS = (int)Protocol_TLP7000_H048.eChannelID.CHNID_R_TLP_DETAILED_STATUS,
        WARNING_STATUS = (int)Protocol_TLP7000_H048.eChannelID.CHNID_R_TLP_WARNINGS,
        FW_VERSION = (int)Protocol_TLP7000_H048.eChannelID.CHNID_R_FW_REVISION,
        OUTP_VTG = (int)Protocol_TLP7000_H048.eChannelID.CHNID_R_VOUT,
        OUTP_CURR = (int)Protocol_TLP7000_H048.eChannelID.CHNID_R_IOUT,
        OUTP_PWR = (int)Protocol_TLP7000_H048.eChannelID.CHNID_R_POUT,
        INP_VTG = (int)Protocol_TLP7000_H048.eChannelID.CHNID_R_VIN,
        INP_CURR = (int)Protocol_TLP7000_H048.eChannelID.CHNID_R_IINTERLEAVED,
        INP_PWR = (int)Protocol_TLP7000_H048.eChannelID.CHNID_R_PIN,
        MAINS_FREQ = (int)Protocol_TLP7000_H048.eChannelID.CHNID_R_FREQ_IN,
        VBUS_IPFC = (int)Protocol_TLP7000_H048.eChannelID.CHNID_R_VBUS_IPFC,
        PSU_CONTROL = (int)Protocol_TLP7000_H048.eChannelID.CHNID_RW_PSU_CONTROL,
        STBY_OUTP = (int)Protocol_TLP7000_H048.eChannelID.CHNID_R_VSTDBY,
        TEMPERATURES = (int)Protocol_TLP7000_H048.eChannelID.CHNID_R_TEMPERATURES,
        V_MARGIN = (int)Protocol_TLP7000_H048.eChannelID.CHNID_R_VMARGIN,
        CAN_INFO = (int)Protocol_TLP7000_H048.eChannelID.CHNID_RW_PSU_ADDRESS,
        SERIAL_NO = (int)Protocol_TLP7000_H048.eChannelID.CHNID_R_SERIAL_NUMBER,
        /// <summary>
        /// PSU_CONTROL and PSU_COMMAND hold the same value. A switch cannot have a case for both,
        /// and converting either one to text may give either name.
        /// </summary>
        PSU_COMMAND = (int)Protocol_TLP7000_H048.eChannelID.CHNID_RW_PSU_CONTROL,
        V_OUT_SET = (int)Protocol_TLP7000_H048.eChannelID.CHNID_RW_VOUT_SET,
        V_OUT_DEFAULT = (int)Protocol_TLP7000_H048.eChannelID.CHNID_RW_VOUT_SET_DEFAULT,
        I_OUT_SET = (int)Protocol_TLP7000_H048.eChannelID.CHNID_RW_IOUT_SET,
        I_OUT_DEFAULT = (int)Protocol_TLP7000_H048.eChannelID.CHNID_RW_IOUT_SET_DEFAULT,
        CLEAR_ERRORS = (int)Protocol_TLP7000_H048.eChannelID.CHNID_W_CLEAR_ERRORS,
        RESET_CAN_ADDR = (int)Protocol_TLP7000_H048.eChannelID.CHNID_W_PSU_ADDRESS_RESET,
        /// <summary>
        /// These four take integer constants directly, without the cast used above. The
        /// PROPRIETARY_CMD_ members must therefore be compile-time constants that convert
        /// implicitly to int; a read-only field would not compile here.
        /// </summary>
        CAN_EXT_SILENT = Protocol_TLP7000_H048.PROPRIETARY_CMD_EXT_CAN_SILENT,
        CAN_INT_SILENT = Protocol_TLP7000_H048.PROPRIETARY_CMD_INT_CAN_SILENT,
        CAN_INT_ENABLE = Protocol_TLP7000_H048.PROPRIETARY_CMD_INT_CAN_ENABLE,
        RESTART_UNIT = Protocol_TLP7000_H048.PROPRIETARY_CMD_RESTART_UNIT,
        PROTOCOL_SPEED = (int)Protocol_TLP7000_H048.eChannelID.CHNID_W_SET_COM_SPEED,
        PROPRIETARY_MODE = (int)Protocol_TLP7000_H048.eChannelID.CHNID_W_ENABLE_PROPRIETARY,
    }

    /// <summary>Argument of a proprietary on/off command.</summary>
    public enum OnOffctl
    {
        /// <summary>
        /// OFF is 0 and ON is 1, so casting to byte gives the argument byte itself.
        /// </summary>
        OFF = 0,
        ON = 1,
    }

    /// <summary>First payload byte of PROTOCOL_SPEED: which interface the speed index is for.</summary>
    public enum HostSetProtocol
    {
        /// <summary>
        /// RS485 is 0 and CAN is 1; only these two interfaces can be selected.
        /// </summary>
        RS485_INTERF = 0,
        CAN_INTER = 1,
    }
}
