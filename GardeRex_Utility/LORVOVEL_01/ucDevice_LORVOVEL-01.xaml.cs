/*
 * Holds the state of a WPF user control: X-axis ranges for three charts, plus arrays of debug,
 * status, error, warning, GPIO, readback and calibration entries.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GardeRex_Utility.LORVOVEL_01
{
    public partial class ucDevice_LORVOVEL_01 : UserControl
    {
        private const int GPIOTOTAL = 1;

        /// <summary>
        /// Each chart X-axis range is a UInt16, so it can only hold 0 to 65535.
        /// </summary>
        public UInt16 uiChart1AxisXRange;
        public UInt16 uiChart2AxisXRange;
        public UInt16 uiChart3AxisXRange;
        /// <summary>
        /// These array fields start as null until something assigns them.
        /// </summary>
        private StatusBit[] saDebugStatusBits;
        private StatusBit[] saStatusBits;
        private StatusBit[] saErrorBits;
        private StatusBit[] saWarningBits;
        private StatusBit[] saGpioStatusBits;
        private StatusBit[] saDynGpioStatusBits;
        private ReadBackValue[] saReadBackValues;
        /// <summary>
        /// Calibration values are public, while the other arrays stay private.
        /// </summary>
        public CalibrationVal[] saCalibrationVals;
        private StatusBit[] saCalibrationStatusBits;
    }
}
