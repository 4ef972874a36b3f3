/*
 * Holds the state of a WPF user control partial class: three chart X-axis ranges, named boolean
 * constants for bit polarity, and arrays of status bits, read-back values and calibration values
 * grouped by module and DSP, plus a public device field.
 */
using System.IO.Ports;
using System.Security.RightsManagement;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization;
using System.Windows.Controls.DataVisualization.Charting;




namespace JalraRen.LORBEBEX_01
{
    /// <summary>
    /// Interaction logic for ucDevice_LORBEBEX-01.xaml
    /// </summary>
    public partial class ucDevice_LORBEBEX_01 : UserControl
    {
        /// <summary>
        /// Each chart has its own public ushort range, so values span 0 to 65535, and all three
        /// start at 120.
        /// </summary>
        public ushort uiChart1AxisXRange = 120;
        public ushort uiChart2AxisXRange = 120;
        public ushort uiChart3AxisXRange = 120;

        //****************************************
        // change the following according to the register contents

        const bool STATUS_INVERTED = true;
        /// <summary>
        /// STATUS_FAULT equals STATUS_INVERTED, and STATUS_ONOFF equals STATUS_NOT_INVERTED, so
        /// either name of a pair yields the same value wherever it is passed.
        /// </summary>
        const bool STATUS_FAULT = true;

        const bool STATUS_NOT_INVERTED = false;

        const bool STATUS_ONOFF = false;

        //****************************************

        StatusBit[] saDebugStatusBits;

        StatusBit[] saStatusBits;
        StatusBit[] saErrorBits;
        StatusBit[] saWarningBits;

        StatusBit[] saStatusBitsModule1;
        StatusBit[] saStatusBitsModule2;
        StatusBit[] saStatusBitsModule3;
        StatusBit[] saStatusBitsDsp1;

        StatusBit[] saStatusFaultBitsDsp1;
        StatusBit[] saStatusGlobalBitsDsp1;

        StatusBit[] saTestStatusBitsModule1;

        public Device_LORBEBEX_01 device;

        UnitStateValue[] saStateReadBackValues;
        ReadBackValue[] saReadBackValues;
        ReadBackValue[] saTestReadBackValues;

        /// <summary>
        /// Unlike the status and read-back arrays, which default to private, the calibration arrays
        /// are public and reachable from other classes.
        /// </summary>
        public CalibrationVal[] saCalibrationValsModule1;
        public CalibrationVal[] saCalibrationValsModule2;
        public CalibrationVal[] saCalibrationValsModule3;
        public CalibrationVal[] saCalibrationValsDsp;

        StatusBit[] saCalibrationStatusBitsModule1;
        StatusBit[] saCalibrationStatusBitsModule2;
        StatusBit[] saCalibrationStatusBitsModule3;
    }
}
