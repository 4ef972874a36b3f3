/*
 * Builds a WPF panel that shows live readback values and status bits of a TCP4000-H090 unit from
 * the TLS_4_90 family. The constructor stores the device and the readback data object, then makes
 * the data object the DataContext. Next it ties each named text block to one index of the
 * "ReadBackValuesTCP" collection with a number format. Finally it ties each named rectangle to one
 * bit of a named status word, with a tooltip text. After construction the code here writes no
 * values; the panel shows whatever the bindings read from the data object.
 */
using System.Windows;
using System.Windows.Controls;
using GardeRex_Devices.TLS_4_90;

namespace JalraRen.TLS_4_90
{
    /// <summary>
    /// Interaction logic for ucData_TCP4000_H090.xaml
    /// </summary>
    public partial class ucData_TCP4000_H090 : UserControl
    {
        //----------------
        //--- Device 
        //----------------    
        #region "Device"
        public Device_TCP4000_H090 device;
        /// <summary>
        /// Readback store that becomes this control's DataContext; every binding set up below reads
        /// from it, so the panel shows only what is written into this instance.
        /// </summary>
        public BindingData_TCP4000_H090 DevReadBackData;
        /// <summary>
        /// Both arguments are stored as given, with no null checks.
        /// </summary>
        public ucData_TCP4000_H090(Device_TCP4000_H090 deviceTCP, BindingData_TCP4000_H090 dataTCP)
        {
            // Must run first: it creates the named tb and rec elements from the XAML, and every
            // SetMyBinding call below would hit a null field without it.
            InitializeComponent();
            device = deviceTCP;
            DevReadBackData = dataTCP;
            //----------------
            //--- Values 
            //----------------
            // for binding - be shure that this DataContext is not redefined in lower levels 
            this.DataContext = this.DevReadBackData;
            // Each numeric field passes an enum index cast to int, the name of the collection it
            // is read from, a flag and a .NET format string. The L1, L2 and L3 boxes show the
            // pairs L12, L23 and L31, so renaming a box does not change which value it shows.
            tbTabMonitorVinL1.SetMyBinding((int)Protocol_TLS_4_90.eReadbackValueIdxTCP.eVinL12, "ReadBackValuesTCP", true, "N0");
            tbTabMonitorVinL2.SetMyBinding((int)Protocol_TLS_4_90.eReadbackValueIdxTCP.eVinL23, "ReadBackValuesTCP", true, "N0");
            tbTabMonitorVinL3.SetMyBinding((int)Protocol_TLS_4_90.eReadbackValueIdxTCP.eVinL31, "ReadBackValuesTCP", true, "N0");
            // Frequencies follow the same L1 to L12, L2 to L23, L3 to L31 pairing as the voltages
            // above; "N0" rounds to a whole number, so 50.4 shows as 50.
            tbTabMonitorFreqL1.SetMyBinding((int)Protocol_TLS_4_90.eReadbackValueIdxTCP.eFreqL12, "ReadBackValuesTCP", true, "N0");
            tbTabMonitorFreqL2.SetMyBinding((int)Protocol_TLS_4_90.eReadbackValueIdxTCP.eFreqL23, "ReadBackValuesTCP", true, "N0");
            tbTabMonitorFreqL3.SetMyBinding((int)Protocol_TLS_4_90.eReadbackValueIdxTCP.eFreqL31, "ReadBackValuesTCP", true, "N0");
            // Only Vout, Iout and Vint use "N2", two decimals: a reading of 48.126 shows as 48.13,
            // while under "N0" it would show as 48.
            tbTabMonitorVout.SetMyBinding((int)Protocol_TLS_4_90.eReadbackValueIdxTCP.eVout, "ReadBackValuesTCP", true, "N2");
            tbTabMonitorIout.SetMyBinding((int)Protocol_TLS_4_90.eReadbackValueIdxTCP.eIout, "ReadBackValuesTCP", true, "N2");
            tbTabMonitorVint.SetMyBinding((int)Protocol_TLS_4_90.eReadbackValueIdxTCP.eVint, "ReadBackValuesTCP", true, "N2");
            // Vref through Pout return to "N0"; any fractional part is rounded away on screen
            // only, not in the data.
            tbTabMonitorVref.SetMyBinding((int)Protocol_TLS_4_90.eReadbackValueIdxTCP.eVref, "ReadBackValuesTCP", true, "N0");
            tbTabMonitorTamb.SetMyBinding((int)Protocol_TLS_4_90.eReadbackValueIdxTCP.eTamb, "ReadBackValuesTCP", true, "N0");
            tbTabMonitorTsec.SetMyBinding((int)Protocol_TLS_4_90.eReadbackValueIdxTCP.eTsec, "ReadBackValuesTCP", true, "N0");
            tbTabMonitorPout.SetMyBinding((int)Protocol_TLS_4_90.eReadbackValueIdxTCP.ePout, "ReadBackValuesTCP", true, "N0");
            // The enum type eStatusWordsTCP_PSUStatus pairs with "StatusWordsPSUStatus"; the third
            // argument is tooltip text only and has no effect on which bit is shown.
            recTabMonitorPSUStatusBitError.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_PSUStatus.eError, "StatusWordsPSUStatus", "Error present");
            recTabMonitorPSUStatusBitWarning.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_PSUStatus.eWarning, "StatusWordsPSUStatus", "Warning present");
            recTabMonitorPSUStatusBitEnable.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_PSUStatus.eEnable, "StatusWordsPSUStatus", "DC PSU Disabled with using Enable pin");
            recTabMonitorPSUStatusBitInhibitHW.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_PSUStatus.eInhibitHW, "StatusWordsPSUStatus", "DC PSU Inhibited with using Inhibit pin – Inhibit Mode – Output disabled");
            recTabMonitorPSUStatusBitPresent.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_PSUStatus.ePresent, "StatusWordsPSUStatus", "DC PSU is connected (presented)");
            recTabMonitorPSUStatusBitInhibitSW.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_PSUStatus.eInhibitSW, "StatusWordsPSUStatus", "DC PSU Inhibited with using communication – Inhibit Mode – Output disabled (DC-DC Stage off)");
            recTabMonitorPSUStatusBitStandBy.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_PSUStatus.eStandBy, "StatusWordsPSUStatus", "DC PSU in Stand By Mode – DC PSU disabled");
            recTabMonitorPSUStatusBit2Phase.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_PSUStatus.e2Phase, "StatusWordsPSUStatus", "2 Phase Operation enabled");
            // First error word: eleven bits from eStatusWordsTCP_ErrorIndicator1, from AC input
            // undervoltage down to input asymmetry, all read from "StatusWordsError1".
            recTabMonitorErrorBitAC_Vin_UV.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_ErrorIndicator1.eAC_Vin_UV, "StatusWordsError1", "AC line voltage too low (Input AC line undervoltage) – set if UV occur on any phase");
            recTabMonitorErrorBitAC_Vin_OV.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_ErrorIndicator1.eAC_Vin_OV, "StatusWordsError1", "AC line voltage too high (Input AC line overvoltage) – set if OV occur on any phase");
            recTabMonitorErrorBitVout_UV.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_ErrorIndicator1.eVout_UV, "StatusWordsError1", "Output DC line undervoltage");
            recTabMonitorErrorBitVout_OV.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_ErrorIndicator1.eVout_OV, "StatusWordsError1", "Output DC line overvoltage");
            recTabMonitorErrorBitOver_Current.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_ErrorIndicator1.eOver_Current, "StatusWordsError1", "Output overcurrent error");
            recTabMonitorErrorBitOver_Temp.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_ErrorIndicator1.eOver_Temp, "StatusWordsError1", "Overtemperature error");
            recTabMonitorErrorBitOver_Power.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_ErrorIndicator1.eOver_Power, "StatusWordsError1", "Output overload error");
            recTabMonitorErrorBitOver_Current2.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_ErrorIndicator1.eOver_Current2, "StatusWordsError1", "Overcurrent error on primary stage");
            recTabMonitorErrorBitPFC_Error.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_ErrorIndicator1.ePFC_Error, "StatusWordsError1", "Pfc error on primary stage");
            recTabMonitorErrorBitInrush_Fail.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_ErrorIndicator1.eInrush_Fail, "StatusWordsError1", "Inrush circuit failure");
            recTabMonitorErrorBitVin_Asym_Fail.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_ErrorIndicator1.eVin_Asym_Fail, "StatusWordsError1", "Input unsymetrical lines fail");
            // The remaining error bits live in a second word. The enum type and the word name must
            // change as a pair, because an eStatusWordsTCP_ErrorIndicator2 index read against
            // "StatusWordsError1" would show a different bit.
            recTabMonitorErrorBitCalib_Const_Fail.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_ErrorIndicator2.eCalib_Const_Fail, "StatusWordsError2", "Invalid Calibration constants in Eeprom");
            recTabMonitorErrorBitConfig_Word_Fail.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_ErrorIndicator2.eConfig_Word_Fail, "StatusWordsError2", "Invalid PSU Control Word in Eeprom");
            // Tooltip texts throughout are plain string literals with no lookup, so wording
            // changes are made in place here.
            recTabMonitorErrorBitVout_Setpoint_Fail.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_ErrorIndicator2.eVout_Setpoint_Fail, "StatusWordsError2", "Invalid value of Vout Set reference in Eeprom");

            // eOver_Temp and eOver_Power share their names with eStatusWordsTCP_ErrorIndicator1, but
            // here they must come from eStatusWordsTCP_WarningIndicator to match "StatusWordsWarning".
            recTabMonitorWarningBitOver_Temp.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_WarningIndicator.eOver_Temp, "StatusWordsWarning", "Overtemperature warning");
            // The warning word holds four bits in this panel: temperature, overload, the EWW flag
            // and input asymmetry.
            recTabMonitorWarningBitOver_Power.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_WarningIndicator.eOver_Power, "StatusWordsWarning", "Output overload warning");
            // The EWW tooltip says that writing the Vout set reference to Eeprom is allowed once
            // after startup; the rectangle only shows the bit, and nothing here blocks or performs
            // that write.
            recTabMonitorWarningBitEWW.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_WarningIndicator.eEWW, "StatusWordsWarning", "Write of Vout Set reference to Eeprom is not available. (write is available only one time after psu startup)");    
            recTabMonitorWarningBitVin_Asym_Warning.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_WarningIndicator.eVin_Asym_Warning, "StatusWordsWarning", "Input unsymetrical lines warning");
            // The _S rectangle maps to eStandbyMode and _I to eInhibitModeSW, so the short
            // suffixes stand for those two control-word bits.
            recTabMonitorPSUControlBit_S.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_PSUControl.eStandbyMode, "StatusWordsPSUControl", "Set PSU to Stand By Mode – Output Disabled and Primary stage of DC PSU is disabled");
            // Last binding; a new indicator needs a named element in the XAML plus a matching call
            // here, using the enum type that fits its word name.
            recTabMonitorPSUControlBit_I.SetMyBindingAndToolTip((int)Protocol_TLS_4_90.eStatusWordsTCP_PSUControl.eInhibitModeSW, "StatusWordsPSUControl", "Set DC PSU to Inhibit Mode – Output Disabled");
            // ... all will be set by bindings, allways up-to-date
        }
        #endregion
    }
}
