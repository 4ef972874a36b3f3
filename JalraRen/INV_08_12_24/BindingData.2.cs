/*
 * Holds the live values that the WPF view binds to and raises INotifyPropertyChanged for each of
 * them. Every setter stores the new value and then calls OnPropertyChanged with the property's own
 * name. The exceptions are CunderVoltage and CLPMLevel, which drop out-of-range values silently.
 * Measurements are kept as display strings, while status, error, control and shutdown words are
 * kept as ushorts. ClearBindingData blanks most of these through the same setters, so bound
 * controls refresh as it runs.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace JalraRen.INV_08_12_24
{
    public class BindingData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The default of 10.458 lies inside the 9.0–22.0 window that the setter enforces.
        /// </summary>
        private double _CunderVoltage = 10.458;
        private ushort _CLPMLevel = 40;
        private string _uiVin;
        private string _uiVout;
        private string _uiIout;
        private string _uiVmtr;
        private string _uiTamb;
        private string _uiTmtr;
        private string _uiThs;
        private string _uiTint;
        private string _uiVjstc1;
        private string _uiVjstc2;
        private string _bComActivity;
        private string _sFWrev;
        private string _sDebug;
        private string _uiFanSpeedRpm1;
        private string _uiFanSpeedRpm2;
        private string _uixtst;
        private string _uiatst;
        /// <summary>
        /// Four words, the same size that ClearBindingData recreates.
        /// </summary>
        private ushort[] _uiaDebugStatusWords = new ushort[4];
        private ushort _uiStatusWord;
        private ushort _uiErrorIndicator1;
        private ushort _uiErrorIndicator2;
        private ushort _uiWarningIndicator;
        private ushort _uiControlWord;
        private ushort _uiShutdownWord;
        /// <summary>
        /// One slot per calibration ID. CALIBID_COUNT is 17, so indices 0 to 16 are valid.
        /// </summary>
        private ushort[] _uiaCalibrationConstantsValues = new ushort[(int)Protocol_INV_08_12_24.eCalibConstID.CALIBID_COUNT];

        public double CunderVoltage
        {
            get
            { return _CunderVoltage; }
            set
            {
                // Both bounds are inclusive. A value such as 8.5 or 22.5 is dropped with no event,
                // so the previous value stays and the bound control is not told.
                if ((value <= 22.0) && (value >= 9.0))
                {
                    _CunderVoltage = value;
                    OnPropertyChanged("CunderVoltage");
                }
            }
        }

        public ushort CLPMLevel
        {
            get
            { 
                return _CLPMLevel; 
            }
            set
            {
                // Inclusive range of 20 to 60. A value of 61 or 19 leaves the stored level
                // unchanged and raises no event.
                if ((value <= 60) && (value >= 20))
                {
                    _CLPMLevel = value;
                    OnPropertyChanged("CLPMLevel");
                }
            }
        }

        /// <summary>
        /// The event carries "tst", the property name rather than the field name, because bindings
        /// match on the property name.
        /// </summary>
        public string tst
        {
            get
            { return this._uixtst; }
            set
            {
                this._uixtst = value;
                this.OnPropertyChanged("tst");
            }
        }

        public string uiatst
        {
            get
            { return this._uiatst; }
            set
            {
                this._uiatst = value;
                this.OnPropertyChanged("uiatst");
            }
        }


        public string bComActivity
        {
            get
            { return this._bComActivity; }
            set
            {
                this._bComActivity = value;
                this.OnPropertyChanged("bComActivity");
            }
        }
        public string uiVin
        {
            get
            { return this._uiVin; }
            set
            {
                // Convert.ToString on a string returns that same string, so the value is stored as
                // given, including null.
                this._uiVin = Convert.ToString(value);
                this.OnPropertyChanged("uiVin");
            }
        }
        public string uiVout
        {
            get
            { return this._uiVout; }
            set
            {
                this._uiVout = Convert.ToString(value);
                this.OnPropertyChanged("uiVout");
            }
        }

        public string uiIout
        {
            get
            { return this._uiIout; }
            set
            {
                this._uiIout = Convert.ToString(value);
                this.OnPropertyChanged("uiIout");
            }
        }
        public string uiVmtr
        {
            get
            { return this._uiVmtr; }
            set
            {
                this._uiVmtr = Convert.ToString(value);
                this.OnPropertyChanged("uiVmtr");
            }
        }
        public string uiTamb
        {
            get
            { return this._uiTamb; }
            set
            {
                this._uiTamb = Convert.ToString(value);
                this.OnPropertyChanged("uiTamb");
            }
        }
        public string uiTmtr
        {
            get
            { return this._uiTmtr; }
            set
            {
                this._uiTmtr = Convert.ToString(value);
                this.OnPropertyChanged("uiTmtr");
            }
        }

        public string uiThs
        {
            get
            { return this._uiThs; }
            set
            {
                this._uiThs = Convert.ToString(value);
                this.OnPropertyChanged("uiThs");
            }
        }
        public string uiTint
        {
            get
            { return this._uiTint; }
            set
            {
                this._uiTint = Convert.ToString(value);
                this.OnPropertyChanged("uiTint");
            }
        }
        public string uiVjstc1
        {
            get
            { return this._uiVjstc1; }
            set
            {
                this._uiVjstc1 = Convert.ToString(value);
                this.OnPropertyChanged("uiVjstc1");
            }
        }
        public string uiVjstc2
        {
            get
            { return this._uiVjstc2; }
            set
            {
                this._uiVjstc2 = Convert.ToString(value);
                this.OnPropertyChanged("uiVjstc2");
            }
        }
        public string sFWrev
        {
            get
            { return this._sFWrev; }
            set
            {
                this._sFWrev = Convert.ToString(value);
                this.OnPropertyChanged("sFWrev");
            }
        }

        public string sDebug
        {
            get
            { return this._sDebug; }
            set
            {
                this._sDebug = Convert.ToString(value);
                this.OnPropertyChanged("sDebug");
            }
        }
        public string uiFanSpeedRpm1
        {
            get
            { return this._uiFanSpeedRpm1; }
            set
            {
                // Stored directly, unlike the measurement setters, but with the same result for a
                // string.
                this._uiFanSpeedRpm1 = value;
                this.OnPropertyChanged("uiFanSpeedRpm1");
            }
        }

        public string uiFanSpeedRpm2
        {
            get
            { return this._uiFanSpeedRpm2; }
            set
            {
                this._uiFanSpeedRpm2 = value;
                this.OnPropertyChanged("uiFanSpeedRpm2");
            }
        }

        /// <summary>
        /// The event fires only when a new array is assigned. Writing an element through the getter
        /// changes the stored array without any notification, so a refresh needs a fresh array.
        /// </summary>
        public ushort[] uiaDebugStatusWords
        {
            get
            {
                return this._uiaDebugStatusWords;
            }
            set
            {
                this._uiaDebugStatusWords = value;
                this.OnPropertyChanged("uiaDebugStatusWords");
            }
        }

        public ushort uiStatusWord
        {
            get
            {
                return this._uiStatusWord;
            }
            set
            {
                this._uiStatusWord = value;
                this.OnPropertyChanged("uiStatusWord");
            }
        }

        public ushort uiErrorIndicator1
        {
            get
            {
                return this._uiErrorIndicator1;
            }
            set
            {
                this._uiErrorIndicator1 = value;
                this.OnPropertyChanged("uiErrorIndicator1");
            }
        }

        public ushort uiErrorIndicator2
        {
            get
            {
                return this._uiErrorIndicator2;
            }
            set
            {
                this._uiErrorIndicator2 = value;
                this.OnPropertyChanged("uiErrorIndicator2");
            }
        }

        public ushort uiWarningIndicator
        {
            get
            {
                return this._uiWarningIndicator;
            }
            set
            {
                this._uiWarningIndicator = value;
                this.OnPropertyChanged("uiWarningIndicator");
            }
        }



        public ushort uiControlWord
        {
            get
            {
                return this._uiControlWord;
            }
            set
            {
                this._uiControlWord = value;
                this.OnPropertyChanged("uiControlWord");
            }
        }

        public ushort uiShutdownWord
        {
            get
            {
                return this._uiShutdownWord;
            }
            set
            {
                this._uiShutdownWord = value;
                this.OnPropertyChanged("uiShutdownWord");
            }
        }

        /// <summary>
        /// Same rule as uiaDebugStatusWords: replacing the array notifies, but element writes do
        /// not.
        /// </summary>
        public ushort[] uiaCalibrationConstantsValues
        {
            get
            {
                return this._uiaCalibrationConstantsValues;
            }
            set
            {
                this._uiaCalibrationConstantsValues = value;
                this.OnPropertyChanged("uiaCalibrationConstantsValues");
            }
        }




        /// <summary>
        /// The event is raised on the caller's thread. With no subscribers, nothing happens.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }

        }


        /// <summary>
        /// Resets measurements and fan speeds to "", and the status, warning, control and shutdown
        /// words to 0, each through its setter so every change is announced. tst, uiatst, sFWrev,
        /// sDebug, uiErrorIndicator2, the calibration array, CunderVoltage and CLPMLevel keep their
        /// values.
        /// </summary>
        public void ClearBindingData()

        {
            uiVout = "";
            uiIout = "";
            uiVin = "";
            uiVmtr = "";
            uiTamb = "";
            uiThs = "";
            uiTmtr = "";
            uiTint = "";
            bComActivity = "";
            uiFanSpeedRpm1 = "";
            uiFanSpeedRpm2 = "";
            uiVjstc1 = "";
            uiVjstc2 = "";

            // A new array is assigned instead of zeroing the old one, because only assignment
            // raises the notification.
            uiaDebugStatusWords = new ushort[4];
            uiStatusWord = 0;
            uiErrorIndicator1 = 0;
            uiWarningIndicator = 0;
            uiControlWord = 0;
            uiShutdownWord = 0;
        }
    }
}
