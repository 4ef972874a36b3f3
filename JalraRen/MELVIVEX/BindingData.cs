/*
 * Holds the values a view binds to: readings and other text as strings, status and indicator words
 * as UInt16, and two UInt16 arrays. Every setter stores its value first and then raises
 * PropertyChanged with the property's own name, so a handler that reads the property back gets the
 * new value. No setter compares the old and new values, so assigning the same value again still
 * raises the event. ClearBindingData resets most values through these same setters, so each reset
 * is reported as well.
 */
using System;
using System.ComponentModel;

namespace JalraRen.MELVIVEX
{
    public class BindingData : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the string properties. Each starts as null until its setter runs, and
        /// ClearBindingData sets most of them to empty text.
        /// </summary>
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
        /// Has four entries by default. ClearBindingData replaces it with a new four-element array
        /// of zeros.
        /// </summary>
        private ushort[] _uiaDebugStatusWords = new ushort[4];
        /// <summary>
        /// The numeric words start at 0, which is the same value ClearBindingData writes back.
        /// </summary>
        private UInt16 _uiStatusWord;
        private UInt16 _uiErrorIndicator1;
        private UInt16 _uiErrorIndicator2;
        private UInt16 _uiWarningIndicator;
        private UInt16 _uiControlWord;
        private UInt16 _uiShutdownWord;
        /// <summary>
        /// Has seventeen entries, the same as eCalibConstID.CALIBID_COUNT in Protocol_BPEU2509, so
        /// any index from that enum below the count fits this array.
        /// </summary>
        private UInt16[] _uiaCalibrationConstantsValues = new UInt16[17];

        // Declare Events
        public event PropertyChangedEventHandler PropertyChanged;

        public string tst
        {
            set
            {
                _uixtst = value;
                // The literal passed here must match the property name exactly. A binding listens
                // for that name, so renaming the property without changing the string leaves bound
                // controls stale.
                OnPropertyChanged("tst");
            }
            get
            {
                return _uixtst;
            }
        }
        public string uiatst
        {
            set
            {
                _uiatst = value;
                OnPropertyChanged("uiatst");
            }
            get
            {
                return _uiatst;
            }
        }
        public string bComActivity
        {
            set
            {
                _bComActivity = value;
                OnPropertyChanged("bComActivity");
            }
            get
            {
                return _bComActivity;
            }
        }
        /// <summary>
        /// Readings are held as text, so no numeric range or format is checked here; whatever
        /// string the caller builds is what the binding sees.
        /// </summary>
        public string uiVin
        {
            set
            {
                // Convert.ToString on a string returns the same string, so the value is stored
                // exactly as passed.
                _uiVin = System.Convert.ToString(value);
                OnPropertyChanged("uiVin");
            }
            get
            {
                return _uiVin;
            }
        }
        public string uiVout
        {
            set
            {
                _uiVout = System.Convert.ToString(value);
                OnPropertyChanged("uiVout");
            }
            get
            {
                return _uiVout;
            }
        }
        public string uiIout
        {
            set
            {
                _uiIout = System.Convert.ToString(value);
                OnPropertyChanged("uiIout");
            }
            get
            {
                return _uiIout;
            }
        }
        public string uiVmtr
        {
            set
            {
                _uiVmtr = System.Convert.ToString(value);
                OnPropertyChanged("uiVmtr");
            }
            get
            {
                return _uiVmtr;
            }
        }
        public string uiTamb
        {
            set
            {
                _uiTamb = System.Convert.ToString(value);
                OnPropertyChanged("uiTamb");
            }
            get
            {
                return _uiTamb;
            }
        }
        public string uiTmtr
        {
            set
            {
                _uiTmtr = System.Convert.ToString(value);
                OnPropertyChanged("uiTmtr");
            }
            get
            {
                return _uiTmtr;
            }
        }
        public string uiThs
        {
            set
            {
                _uiThs = System.Convert.ToString(value);
                OnPropertyChanged("uiThs");
            }
            get
            {
                return _uiThs;
            }
        }
        public string uiTint
        {
            set
            {
                _uiTint = System.Convert.ToString(value);
                OnPropertyChanged("uiTint");
            }
            get
            {
                return _uiTint;
            }
        }
        public string uiVjstc1
        {
            set
            {
                _uiVjstc1 = System.Convert.ToString(value);
                OnPropertyChanged("uiVjstc1");
            }
            get
            {
                return _uiVjstc1;
            }
        }
        public string uiVjstc2
        {
            set
            {
                _uiVjstc2 = System.Convert.ToString(value);
                OnPropertyChanged("uiVjstc2");
            }
            get
            {
                return _uiVjstc2;
            }
        }
        public string sFWrev
        {
            set
            {
                _sFWrev = System.Convert.ToString(value);
                OnPropertyChanged("sFWrev");
            }
            get
            {
                return _sFWrev;
            }
        }
        public string sDebug
        {
            set
            {
                _sDebug = System.Convert.ToString(value);
                OnPropertyChanged("sDebug");
            }
            get
            {
                return _sDebug;
            }
        }
        public string uiFanSpeedRpm1
        {
            set
            {
                _uiFanSpeedRpm1 = value;
                OnPropertyChanged("uiFanSpeedRpm1");
            }
            get
            {
                return _uiFanSpeedRpm1;
            }
        }
        public string uiFanSpeedRpm2
        {
            set
            {
                _uiFanSpeedRpm2 = value;
                OnPropertyChanged("uiFanSpeedRpm2");
            }
            get
            {
                return _uiFanSpeedRpm2;
            }
        }
        /// <summary>
        /// Setting this property replaces the whole array and raises the event. Writing into an
        /// element of the returned array changes the stored array but raises nothing, so bound
        /// views do not refresh.
        /// </summary>
        public ushort[] uiaDebugStatusWords
        {
            set
            {
                _uiaDebugStatusWords = value;
                OnPropertyChanged("uiaDebugStatusWords");
            }
            get
            {
                return _uiaDebugStatusWords;
            }
        }
        /// <summary>
        /// Kept as a raw 16-bit word; no bit in it is split out or interpreted here.
        /// </summary>
        public UInt16 uiStatusWord
        {
            set
            {
                _uiStatusWord = value;
                OnPropertyChanged("uiStatusWord");
            }
            get
            {
                return _uiStatusWord;
            }
        }
        public UInt16 uiErrorIndicator1
        {
            set
            {
                _uiErrorIndicator1 = value;
                OnPropertyChanged("uiErrorIndicator1");
            }
            get
            {
                return _uiErrorIndicator1;
            }
        }
        public UInt16 uiErrorIndicator2
        {
            set
            {
                _uiErrorIndicator2 = value;
                OnPropertyChanged("uiErrorIndicator2");
            }
            get
            {
                return _uiErrorIndicator2;
            }
        }
        public UInt16 uiWarningIndicator
        {
            set
            {
                _uiWarningIndicator = value;
                OnPropertyChanged("uiWarningIndicator");
            }
            get
            {
                return _uiWarningIndicator;
            }
        }
        public UInt16 uiControlWord
        {
            set
            {
                _uiControlWord = value;
                OnPropertyChanged("uiControlWord");
            }
            get
            {
                return _uiControlWord;
            }
        }
        public UInt16 uiShutdownWord
        {
            set
            {
                _uiShutdownWord = value;
                OnPropertyChanged("uiShutdownWord");
            }
            get
            {
                return _uiShutdownWord;
            }
        }
        /// <summary>
        /// As with uiaDebugStatusWords, only assigning a new array is reported.
        /// </summary>
        public UInt16[] uiaCalibrationConstantsValues
        {
            set
            {
                _uiaCalibrationConstantsValues = value;
                OnPropertyChanged("uiaCalibrationConstantsValues");
            }
            get
            {
                return _uiaCalibrationConstantsValues;
            }
        }

        /// <summary>
        /// With no subscriber, PropertyChanged is null and nothing happens. Otherwise the handlers
        /// run synchronously on the calling thread, with this object as the sender.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        /// <summary>
        /// Resets the thirteen reading strings to empty text and the five status words listed here
        /// to zero, and gives the debug words a fresh zeroed array. Each change goes through its
        /// property so that it is announced.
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
            // Assigns a new array rather than zeroing the old one in place, because only
            // assignment through the setter raises PropertyChanged.
            uiaDebugStatusWords = new ushort[4];
            uiStatusWord = 0;
            uiErrorIndicator1 = 0;
            uiWarningIndicator = 0;
            uiControlWord = 0;
            uiShutdownWord = 0;
        } // ClearBindingData
    } // class BindingData
} // namespace
