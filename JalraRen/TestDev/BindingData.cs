/*
 * Holds the live readings and status words shown on screen as bindable properties of one object.
 * Every setter stores its value and then calls OnPropertyChanged with the property's own name,
 * which raises PropertyChanged so bound views re-read that property. Readings and texts are kept
 * as strings, status and control words as ushort, and debug status words and calibration constants
 * as ushort arrays. ClearBindingData resets most of them through the same setters, so a clear also
 * notifies every listener.
 */
using System;
using System.ComponentModel;

namespace JalraRen.TestDev
{
    /// <summary>
    /// No setter compares the old and new value, so assigning the same value again still raises
    /// PropertyChanged.
    /// </summary>
    public class BindingData : INotifyPropertyChanged
    {
        #region ***Binding Data*****

        #region >Variables***
        /// <summary>
        /// Backing fields start as null, so each string property reads null until it is first set;
        /// ClearBindingData sets them to an empty string, not back to null.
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
        #endregion

        #region ***Private Data Variables***
        /// <summary>
        /// The name passed to OnPropertyChanged is "tst", the property's name, not the name of the
        /// field _uixtst.
        /// </summary>
        private string _uixtst;
        public string tst
        {
            get { return _uixtst; }
            set
            {
                _uixtst = value;
                this.OnPropertyChanged("tst");
            }
        }

        private string _uiatst;
        public string uiatst
        {
            get { return _uiatst; }
            set
            {
                _uiatst = value;
                this.OnPropertyChanged("uiatst");
            }
        }

        #endregion

        #region ***Public Data Variables***
        public string bComActivity
        {
            get { return _bComActivity; }
            set
            {
                _bComActivity = value;
                this.OnPropertyChanged("bComActivity");
            }
        }

        /// <summary>
        /// Convert.ToString on a string returns that same string, null included, so the stored
        /// value is exactly what was assigned.
        /// </summary>
        public string uiVinL1
        {
            get { return _uiVinL1; }
            set
            {
                _uiVinL1 = Convert.ToString(value);
                this.OnPropertyChanged("uiVinL1");
            }
        }

        public string uiVinL2
        {
            get { return _uiVinL2; }
            set
            {
                _uiVinL2 = Convert.ToString(value);
                this.OnPropertyChanged("uiVinL2");
            }
        }

        public string uiVinL3
        {
            get { return _uiVinL3; }
            set
            {
                _uiVinL3 = Convert.ToString(value);
                this.OnPropertyChanged("uiVinL3");
            }
        }

        public string uiFreqL1
        {
            get { return _uiFreqL1; }
            set
            {
                _uiFreqL1 = Convert.ToString(value);
                this.OnPropertyChanged("uiFreqL1");
            }
        }

        public string uiFreqL2
        {
            get { return _uiFreqL2; }
            set
            {
                _uiFreqL2 = Convert.ToString(value);
                this.OnPropertyChanged("uiFreqL2");
            }
        }

        public string uiFreqL3
        {
            get { return _uiFreqL3; }
            set
            {
                _uiFreqL3 = Convert.ToString(value);
                this.OnPropertyChanged("uiFreqL3");
            }
        }

        public string uiVout
        {
            get { return _uiVout; }
            set
            {
                _uiVout = Convert.ToString(value);
                this.OnPropertyChanged("uiVout");
            }
        }

        public string uiIout
        {
            get { return _uiIout; }
            set
            {
                _uiIout = Convert.ToString(value);
                this.OnPropertyChanged("uiIout");
            }
        }

        public string uiVref
        {
            get { return _uiVref; }
            set
            {
                _uiVref = Convert.ToString(value);
                this.OnPropertyChanged("uiVref");
            }
        }

        public string uiVint
        {
            get { return _uiVint; }
            set
            {
                _uiVint = Convert.ToString(value);
                this.OnPropertyChanged("uiVint");
            }
        }

        public string uiPout
        {
            get { return _uiPout; }
            set
            {
                _uiPout = Convert.ToString(value);
                this.OnPropertyChanged("uiPout");
            }
        }

        public string uiTamb
        {
            get { return _uiTamb; }
            set
            {
                _uiTamb = Convert.ToString(value);
                this.OnPropertyChanged("uiTamb");
            }
        }

        public string uiTsec
        {
            get { return _uiTsec; }
            set
            {
                _uiTsec = Convert.ToString(value);
                this.OnPropertyChanged("uiTsec");
            }
        }

        public string sFWrev
        {
            get { return _sFWrev; }
            set
            {
                _sFWrev = Convert.ToString(value);
                this.OnPropertyChanged("sFWrev");
            }
        }

        public string sDebug
        {
            get { return _sDebug; }
            set
            {
                _sDebug = Convert.ToString(value);
                this.OnPropertyChanged("sDebug");
            }
        }

        /// <summary>
        /// Stored without Convert.ToString; for a string argument the stored value is the same as
        /// in the setters above.
        /// </summary>
        public string uiFanSpeedRpm
        {
            get { return _uiFanSpeedRpm; }
            set
            {
                _uiFanSpeedRpm = value;
                this.OnPropertyChanged("uiFanSpeedRpm");
            }
        }

        public string uiFanSpeedDuty
        {
            get { return _uiFanSpeedDuty; }
            set
            {
                _uiFanSpeedDuty = value;
                this.OnPropertyChanged("uiFanSpeedDuty");
            }
        }

        public string uiVmargin
        {
            get { return _uiVmargin; }
            set
            {
                _uiVmargin = value;
                this.OnPropertyChanged("uiVmargin");
            }
        }

        /// <summary>
        /// Only replacing the whole array raises PropertyChanged; writing one element, as in
        /// uiaDebugStatusWords[2] = x, goes through the getter and notifies no one. The initial
        /// value is a 4-element zero array.
        /// </summary>
        public ushort[] uiaDebugStatusWords
        {
            get { return _uiaDebugStatusWords; }
            set
            {
                _uiaDebugStatusWords = value;
                this.OnPropertyChanged("uiaDebugStatusWords");
            }
        }

        // Status Registers
        private ushort[] _uiaDebugStatusWords = new ushort[4];

        /// <summary>
        /// Status, error, warning and control words are ushort, so each holds 0 to 65535 and starts
        /// at 0.
        /// </summary>
        private ushort _uiStatusWord;
        public ushort uiStatusWord
        {
            get { return _uiStatusWord; }
            set
            {
                _uiStatusWord = value;
                this.OnPropertyChanged("uiStatusWord");
            }
        }

        private ushort _uiErrorIndicator1;
        public ushort uiErrorIndicator1
        {
            get { return _uiErrorIndicator1; }
            set
            {
                _uiErrorIndicator1 = value;
                this.OnPropertyChanged("uiErrorIndicator1");
            }
        }

        private ushort _uiErrorIndicator2;
        public ushort uiErrorIndicator2
        {
            get { return _uiErrorIndicator2; }
            set
            {
                _uiErrorIndicator2 = value;
                this.OnPropertyChanged("uiErrorIndicator2");
            }
        }

        private ushort _uiWarningIndicator;
        public ushort uiWarningIndicator
        {
            get { return _uiWarningIndicator; }
            set
            {
                _uiWarningIndicator = value;
                this.OnPropertyChanged("uiWarningIndicator");
            }
        }

        private ushort _uiControlWord;
        public ushort uiControlWord
        {
            get { return _uiControlWord; }
            set
            {
                _uiControlWord = value;
                this.OnPropertyChanged("uiControlWord");
            }
        }

        // Calibration Constants
        private ushort[] _uiaCalibrationConstantsValues = new ushort[19];

        /// <summary>
        /// Starts as a 19-element zero array; as with the debug words, element writes raise no
        /// event, and ClearBindingData leaves this array as it is.
        /// </summary>
        public ushort[] uiaCalibrationConstantsValues
        {
            get { return _uiaCalibrationConstantsValues; }
            set
            {
                _uiaCalibrationConstantsValues = value;
                this.OnPropertyChanged("uiaCalibrationConstantsValues");
            }
        }
        #endregion

        #region ***Property Changed Event Handling***

        /// <summary>
        /// Null until a view or other listener subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so a listener removed on another thread between
        /// the null check and the call cannot lead to a call on null. The name must equal the
        /// property's name exactly, or bound views will not refresh that property.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        /// <summary>
        /// Resets the readings to empty strings and the status words to 0 through their setters, so
        /// each reset raises its own PropertyChanged. sFWrev, sDebug, uiVmargin, tst, uiatst and
        /// the calibration array keep their values.
        /// </summary>
        public void ClearBindingData()
        {
            //Clear Binding Data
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

            //Clear Debug Data
            uiaDebugStatusWords = new ushort[4];
            // The debug array assigned just above is a new instance, so code still holding the
            // previous array keeps seeing its old values; the ushort words below go back to 0.
            uiStatusWord = 0;
            uiErrorIndicator1 = 0;
            uiErrorIndicator2 = 0;
            uiWarningIndicator = 0;
            uiControlWord = 0;
        }
        #endregion
    }
}
