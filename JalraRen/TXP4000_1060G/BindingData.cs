/*
 * Keeps the values a view displays as bindable properties: most readings and text are strings, the
 * status, error, warning and control words are ushort values, and the debug status words and
 * calibration constants are ushort arrays. Each setter stores its value in a private field and
 * then calls OnPropertyChanged with the property's own name, which raises PropertyChanged so any
 * bound listener reads the new value. ClearBindingData goes through the same setters rather than
 * the fields, so listeners see a reset just as they see a normal update.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace JalraRen.TXP4000_1060G
{
    public class BindingData : INotifyPropertyChanged
    {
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
        /// <summary>
        /// Starts as four zero words; the setter does not check length, so an array of any size, or
        /// null, can replace it.
        /// </summary>
        private ushort[] _uiaDebugStatusWords = new ushort[4];
        private string _uixtst;
        private string _uiatst;
        private ushort _uiStatusWord;
        private ushort _uiErrorIndicator1;
        private ushort _uiErrorIndicator2;
        private ushort _uiWarningIndicator;
        private ushort _uiControlWord;
        /// <summary>
        /// Starts as 19 zero words and, like the debug array, can be replaced by an array of any
        /// length through its setter.
        /// </summary>
        private ushort[] _uiaCalibrationConstantsValues = new ushort[19];

        #region getter/setter

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reads and writes _uixtst even though the property is named tst; the string passed to
        /// OnPropertyChanged must stay "tst" because listeners match on the property name, not on
        /// the field.
        /// </summary>
        public string tst
        {
            get { return _uixtst; }
            set
            {
                _uixtst = value;
                OnPropertyChanged("tst");
            }
        }

        public string uiatst
        {
            get { return _uiatst; }
            set
            {
                _uiatst = value;
                OnPropertyChanged("uiatst");
            }
        }

        //Variable to hold the Communication activity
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
                // Convert.ToString on a string returns that same string, so this setter behaves
                // like the plain ones below, and a null value stays null.
                _uiVinL1 = Convert.ToString(value);
                OnPropertyChanged("uiVinL1");
            }
        }
  
        public string uiVinL2
        {
            get { return _uiVinL2; }
            set
            {
                _uiVinL2 = Convert.ToString(value);
                OnPropertyChanged("uiVinL2");
            }
        }

        public string uiVinL3
        {
            get { return _uiVinL3; }
            set
            {
                _uiVinL3 = Convert.ToString(value);
                OnPropertyChanged("uiVinL3");
            }
        }

        public string uiFreqL1
        {
            get { return _uiFreqL1; }
            set
            {
                _uiFreqL1 = Convert.ToString(value);
                OnPropertyChanged("uiFreqL1");
            }
        }

        public string uiFreqL2
        {
            get { return _uiFreqL2; }
            set
            {
                _uiFreqL2 = Convert.ToString(value);
                OnPropertyChanged("uiFreqL2");
            }
        }

        public string uiFreqL3
        {
            get { return _uiFreqL3; }
            set
            {
                _uiFreqL3 = Convert.ToString(value);
                OnPropertyChanged("uiFreqL3");
            }
        }

        public string uiVout
        {
            get { return _uiVout; }
            set
            {
                _uiVout = Convert.ToString(value);
                OnPropertyChanged("uiVout");
            }
        }

        public string uiIout
        {
            get { return _uiIout; }
            set
            {
                _uiIout = Convert.ToString(value);
                OnPropertyChanged("uiIout");
            }
        }

        public string uiVref
        {
            get { return _uiVref; }
            set
            {
                _uiVref = Convert.ToString(value);
                OnPropertyChanged("uiVref");
            }
        }

        public string uiVint
        {
            get { return _uiVint; }
            set
            {
                _uiVint = Convert.ToString(value);
                OnPropertyChanged("uiVint");
            }
        }

        public string uiPout
        {
            get { return _uiPout; }
            set
            {
                _uiPout = Convert.ToString(value);
                OnPropertyChanged("uiPout");
            }
        }

        public string uiTamb
        {
            get { return _uiTamb; }
            set
            {
                _uiTamb = Convert.ToString(value);
                OnPropertyChanged("uiTamb");
            }
        }

        public string uiTsec
        {
            get { return _uiTsec; }
            set
            {
                _uiTsec = Convert.ToString(value);
                OnPropertyChanged("uiTsec");
            }
        }

        public string sFWrev
        {
            get { return _sFWrev; }
            set
            {
                _sFWrev = Convert.ToString(value);
                OnPropertyChanged("sFWrev");
            }
        }

        //Variable to hold debug output string
        public string sDebug
        {
            get { return _sDebug; }
            set
            {
                _sDebug = Convert.ToString(value);
                OnPropertyChanged("sDebug");
            }
        }

        /// <summary>
        /// Stored exactly as given, with no conversion; ClearBindingData resets it to an empty
        /// string along with the other text values.
        /// </summary>
        public string uiFanSpeedRpm
        {
            get { return _uiFanSpeedRpm; }
            set
            {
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
        /// Only assigning a whole array raises a change; writing one element through the returned
        /// reference updates the data but sends no notification.
        /// </summary>
        public ushort[] uiaDebugStatusWords
        {
            get { return _uiaDebugStatusWords; }
            set
            {
                _uiaDebugStatusWords = value;
                OnPropertyChanged("uiaDebugStatusWords");
            }
        }

        /// <summary>
        /// Every assignment raises a change, even when the new word equals the old one, so
        /// listeners refresh on each update.
        /// </summary>
        public ushort uiStatusWord
        {
            get { return _uiStatusWord; }
            set
            {
                _uiStatusWord = value;
                OnPropertyChanged("uiStatusWord");
            }
        }

        public ushort uiErrorIndicator1
        {
            get { return _uiErrorIndicator1; }
            set
            {
                _uiErrorIndicator1 = value;
                OnPropertyChanged("uiErrorIndicator1");
            }
        }

        public ushort uiErrorIndicator2
        {
            get { return _uiErrorIndicator2; }
            set
            {
                _uiErrorIndicator2 = value;
                OnPropertyChanged("uiErrorIndicator2");
            }
        }

        public ushort uiWarningIndicator
        {
            get { return _uiWarningIndicator; }
            set
            {
                _uiWarningIndicator = value;
                OnPropertyChanged("uiWarningIndicator");
            }
        }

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
        /// As with the debug words, element writes made through the getter's reference go unnoticed
        /// by listeners.
        /// </summary>
        public ushort[] uiaCalibrationConstantsValues
        {
            get { return _uiaCalibrationConstantsValues; }
            set
            {
                _uiaCalibrationConstantsValues = value;
                OnPropertyChanged("uiaCalibrationConstantsValues");
            }
        }

        /// <summary>
        /// The event is null while nothing has subscribed, and invoking it then would throw, so it
        /// is tested first; the name given becomes PropertyName in the event arguments, which
        /// listeners compare against property names.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
           {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        /// <summary>
        /// Sets the text readings, fan values and bComActivity to empty strings, the debug status
        /// words to a fresh four-word array, and the status, first error, warning and control words
        /// to zero, raising one change per property. uiErrorIndicator2, uiVmargin, sFWrev, sDebug,
        /// tst, uiatst and the calibration constants keep their values.
        /// </summary>
        public void ClearBindingData()
        {
            this.uiVinL1 = "";
            this.uiVinL2 = "";
            this.uiVinL3 = "";
            this.uiFreqL1 = "";
            this.uiFreqL2 = "";
            this.uiFreqL3 = "";
            this.uiVout = "";
            this.uiIout = "";
            this.uiVref = "";
            this.uiVint = "";
            this.uiPout = "";
            this.uiTamb = "";
            this.uiTsec = "";
            this.bComActivity = "";
            this.uiFanSpeedRpm = "";
            this.uiFanSpeedDuty = "";
            // A new array is assigned instead of zeroing the old one in place, so the setter runs
            // and listeners get a change notification.
            this.uiaDebugStatusWords = new ushort[4];
            this.uiStatusWord = 0;
            this.uiErrorIndicator1 = 0;
            this.uiWarningIndicator = 0;
            this.uiControlWord = 0;           
        }
    }
}
