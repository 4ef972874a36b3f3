/*
 * Holds the calibration constants and debug status words as two fixed-size UInt16 arrays for
 * binding, with OnPropertyChanged raised whenever either array is replaced.
 */
using ZennoTec;
using System;
using System.Diagnostics.Eventing.Reader;
using System.Runtime.CompilerServices;

namespace GardeRex_Devices.TCP3500_24S590
{
    public class BindingData_Calibration : BindingBase
    {
        /// <summary>
        /// Holds 17 calibration constants and 4 debug status words. Only replacing an array raises
        /// PropertyChanged; writing an element does not.
        /// </summary>
        private UInt16[] _uiaCalibrationConstantsValues = new UInt16[17];
        private UInt16[] _uiaCalDebugStatusWords = new UInt16[4];

        public BindingData_Calibration()
        {
            
        }

        public UInt16[] uiaCalibrationConstantsValues
        {
            // Returns the stored array itself, so a caller that writes an element changes this
            // object's data in place.
            get => _uiaCalibrationConstantsValues;
            set
            {
                // The setter takes any array, including null or one of another length, so the
                // 17-element size holds only until a replacement.
                _uiaCalibrationConstantsValues = value;
                this.OnPropertyChanged("uiaCalibrationConstantsValues");
            }
        }

        public UInt16[] uiaCalDebugStatusWords
        {
            get => _uiaCalDebugStatusWords;
            set
            {
                _uiaCalDebugStatusWords = value;
                this.OnPropertyChanged("uiaCalDebugStatusWords");
            }
        }


    }
}
