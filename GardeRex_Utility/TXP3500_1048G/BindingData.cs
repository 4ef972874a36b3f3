/*
 * Holds the latest readings and status of the unit for data binding, as display strings plus raw
 * 16-bit words, and raises PropertyChanged with the property's name on every set. Callers assign
 * values through the setters. Each setter stores the value and then calls OnPropertyChanged, so a
 * bound view refreshes once per assignment. ClearBindingData pushes empty or zero values through
 * those same setters, so bound controls blank out. The two ushort arrays notify only when the
 * array itself is replaced, never when one of its elements changes.
 */
using System;
using System.ComponentModel;

namespace JalraRen.TXP3500_1048G
{
    public class BindingData : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields start as null until first set. ClearBindingData later sets many of them
        /// to empty strings rather than null, so a view may see either value.
        /// </summary>
        private string _uiVinL1;
        private string _uiVinL2;
        private string _uiVinL3;
        private string _uiFreqL1;
        private string _uiFreqL2;
        private string _uiFreqL3;
        private string _uiVout;
        private string _uiIout;
        private string _uiVref;
        private string _uiVint;
        private string _uiPout;
        private string _uiTamb;
        private string _uiTsec;
        private string _bComActivity;
        private string _sFWrev;
        private string _sDebug;
        private string _uiFanSpeedRpm;
        private string _uiFanSpeedDuty;
        private string _uiVmargin;

        private string _uixtst;
        public string tst
        {
            get { return _uixtst; }
            set
            {
                _uixtst = value;
                // The string passed to OnPropertyChanged must equal the property name exactly, or
                // bindings to that property will not refresh.
                OnPropertyChanged("tst");
            }
        }

        private string _uiatst;

        public string uiatst
        {
            get { return _uiatst; }
            set
            {
                _uiatst = value;
                OnPropertyChanged("uiatst");
            }
        }


        public string bComActivity
        {
            get { return _bComActivity; }
            set
            {
                _bComActivity = value;
                OnPropertyChanged("bComActivity");
            }
        }
        public string uiVinL1
        {
            get { return _uiVinL1; }
            set
            {
                // Convert.ToString on a string returns it unchanged, so null stays null and no
                // formatting is applied here.
                _uiVinL1 = System.Convert.ToString(value);
                OnPropertyChanged("uiVinL1");
            }
        }
        public string uiVinL2
        {
            get { return _uiVinL2; }
            set
            {
                _uiVinL2 = System.Convert.ToString(value);
                OnPropertyChanged("uiVinL2");
            }
        }
        public string uiVinL3
        {
            get { return _uiVinL3; }
            set
            {
                _uiVinL3 = System.Convert.ToString(value);
                OnPropertyChanged("uiVinL3");
            }
        }
        public string uiFreqL1
        {
            get { return _uiFreqL1; }
            set
            {
                _uiFreqL1 = System.Convert.ToString(value);
                OnPropertyChanged("uiFreqL1");
            }
        }
        public string uiFreqL2
        {
            get { return _uiFreqL2; }
            set
            {
                _uiFreqL2 = System.Convert.ToString(value);
                OnPropertyChanged("uiFreqL2");
            }
        }
        public string uiFreqL3
        {
            get { return _uiFreqL3; }
            set
            {
                _uiFreqL3 = System.Convert.ToString(value);
                OnPropertyChanged("uiFreqL3");
            }
        }
        public string uiVout
        {
            get { return _uiVout; }
            set
            {
                _uiVout = System.Convert.ToString(value);
                OnPropertyChanged("uiVout");
            }
        }
        public string uiIout
        {
            get { return _uiIout; }
            set
            {
                _uiIout = System.Convert.ToString(value);
                OnPropertyChanged("uiIout");
            }
        }
        public string uiVref
        {
            get { return _uiVref; }
            set
            {
                _uiVref = System.Convert.ToString(value);
                OnPropertyChanged("uiVref");
            }
        }
        public string uiVint
        {
            get { return _uiVint; }
            set
            {
                _uiVint = System.Convert.ToString(value);
                OnPropertyChanged("uiVint");
            }
        }
        public string uiPout
        {
            get { return _uiPout; }
            set
            {
                _uiPout = System.Convert.ToString(value);
                OnPropertyChanged("uiPout");
            }
        }
        public string uiTamb
        {
            get { return _uiTamb; }
            set
            {
                _uiTamb = System.Convert.ToString(value);
                OnPropertyChanged("uiTamb");
            }
        }
        public string uiTsec
        {
            get { return _uiTsec; }
            set
            {
                _uiTsec = System.Convert.ToString(value);
                OnPropertyChanged("uiTsec");
            }
        }
        public string sFWrev
        {
            get { return _sFWrev; }
            set
            {
                _sFWrev = System.Convert.ToString(value);
                OnPropertyChanged("sFWrev");
            }
        }
        public string sDebug
        {
            get { return _sDebug; }
            set
            {
                _sDebug = System.Convert.ToString(value);
                OnPropertyChanged("sDebug");
            }
        }
        public string uiFanSpeedRpm
        {
            get { return _uiFanSpeedRpm; }
            set
            {
                // Stored as given, without the Convert.ToString pass used by the measurement
                // setters. Because both are strings, the stored value is the same either way.
                _uiFanSpeedRpm = value;
                OnPropertyChanged("uiFanSpeedRpm");
            }
        }
        public string uiFanSpeedDuty
        {
            get { return _uiFanSpeedDuty; }
            set
            {
                _uiFanSpeedDuty = value;
                OnPropertyChanged("uiFanSpeedDuty");
            }
        }

        public string uiVmargin
        {
            get { return _uiVmargin; }
            set
            {
                _uiVmargin = value;
                OnPropertyChanged("uiVmargin");
            }
        }

        /// <summary>
        /// Starts as four zeroed words. The setter stores whatever array reference it receives, of
        /// any length or null, so the size of four holds only until the array is replaced.
        /// </summary>
        private ushort[] _uiaDebugStatusWords = new ushort[4];
        public ushort[] uiaDebugStatusWords
        {
            get { return _uiaDebugStatusWords; }
            set
            {
                // The event fires only when the array reference is replaced. Writing
                // uiaDebugStatusWords[n] changes the contents without notification, so callers
                // must assign a new array to refresh views.
                _uiaDebugStatusWords = value;
                OnPropertyChanged("uiaDebugStatusWords");
            }
        }

        private ushort _uiStatusWord;
        public ushort uiStatusWord
        {
            get { return _uiStatusWord; }
            set
            {
                _uiStatusWord = value;
                OnPropertyChanged("uiStatusWord");
            }
        }

        private ushort _uiErrorIndicator1;
        public ushort uiErrorIndicator1
        {
            get { return _uiErrorIndicator1; }
            set
            {
                _uiErrorIndicator1 = value;
                OnPropertyChanged("uiErrorIndicator1");
            }
        }

        private ushort _uiErrorIndicator2;
        public ushort uiErrorIndicator2
        {
            get { return _uiErrorIndicator2; }
            set
            {
                _uiErrorIndicator2 = value;
                OnPropertyChanged("uiErrorIndicator2");
            }
        }

        private ushort _uiWarningIndicator;
        public ushort uiWarningIndicator
        {
            get { return _uiWarningIndicator; }
            set
            {
                _uiWarningIndicator = value;
                OnPropertyChanged("uiWarningIndicator");
            }
        }

        private ushort _uiControlWord;
        public ushort uiControlWord
        {
            get { return _uiControlWord; }
            set
            {
                _uiControlWord = value;
                OnPropertyChanged("uiControlWord");
            }
        }

        /// <summary>
        /// Starts as nineteen zeroed words and follows the same rule as the debug words: only
        /// replacing the whole array notifies. ClearBindingData does not touch this array.
        /// </summary>
        private ushort[] _uiaCalibrationConstantsValues = new ushort[19];
        public ushort[] uiaCalibrationConstantsValues
        {
            get { return _uiaCalibrationConstantsValues; }
            set
            {
                _uiaCalibrationConstantsValues = value;
                OnPropertyChanged("uiaCalibrationConstantsValues");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name only when at least one handler is attached;
        /// with none it does nothing. Handlers run synchronously on the thread that called the
        /// setter.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Resets the live readings. The measurement strings, bComActivity and both fan values
        /// become empty strings. The debug words become a fresh four-zero array. The status, first
        /// error, warning and control words become 0. Each change raises its own notification.
        /// sFWrev, sDebug, uiVmargin, uiErrorIndicator2, tst and uiatst keep their current values.
        /// </summary>
        public void ClearBindingData()
        {
            uiVinL1 = "";
            uiVinL2 = "";
            uiVinL3 = "";
            uiFreqL1 = "";
            uiFreqL2 = "";
            uiFreqL3 = "";
            uiVout = "";
            uiIout = "";
            uiVref = "";
            uiVint = "";
            uiPout = "";
            uiTamb = "";
            uiTsec = "";
            bComActivity = "";
            uiFanSpeedRpm = "";
            uiFanSpeedDuty = "";
            // A new array is assigned instead of zeroing the old one, because only replacing the
            // array raises PropertyChanged for it.
            uiaDebugStatusWords = new ushort[4];
            uiStatusWord = 0;
            uiErrorIndicator1 = 0;
            uiWarningIndicator = 0;
            uiControlWord = 0;
        }
    }
}
