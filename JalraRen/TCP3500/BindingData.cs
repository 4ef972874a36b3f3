/*
 * Holds the latest readings and status values of the device as bindable properties, so a
 * data-bound view refreshes whenever a setter runs. Each setter stores the new value and then
 * calls OnPropertyChanged with the property's own name, which raises PropertyChanged to any
 * subscribers. Measurements are kept as display strings. Status, error, warning and control words
 * are raw 16-bit values, and debug and calibration data are ushort arrays. ClearBindingData pushes
 * blank or zero values back through the setters, so each bound field it touches is refreshed.
 */
using System;
using System.ComponentModel;

namespace JalraRen.TCP3500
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

        /// <summary>
        /// Starts with four slots. The property setter may replace the array with one of any
        /// length, and writing elements of the current array in place raises no change event.
        /// </summary>
        private UInt16[] _uiaDebugStatusWords = new UInt16[4];

        private string _sFWrev;
        private string _sDebug;
        private string _uixtst;
        private string _uiatst;

        /// <summary>
        /// Status, error, warning and control words are held as raw 16-bit values, and
        /// ClearBindingData sets all four to zero.
        /// </summary>
        private UInt16 _uiStatusWord;
        private UInt16 _uiErrorIndicator1;
        private UInt16 _uiWarningIndicator;
        private UInt16 _uiControlWord;

        /// <summary>
        /// Starts with seventeen slots. As with the debug words, only assigning a new array through
        /// the property notifies listeners, and ClearBindingData does not reset it.
        /// </summary>
        private UInt16[] _uiaCalibrationConstantsValues = new UInt16[17];

        //Public events for declared properties.
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The public name tst differs from its field _uixtst. The string passed to
        /// OnPropertyChanged must stay "tst" because listeners match on the property name.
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
                // Convert.ToString with a string argument returns that same string, so this acts
                // as plain assignment and a null stays null.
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
        /// Returns the live array, so a caller that edits its elements changes the stored data
        /// without raising PropertyChanged. Assign a new array to notify.
        /// </summary>
        public UInt16[] uiaDebugStatusWords
        {
            get { return _uiaDebugStatusWords; }
            set
            {
                _uiaDebugStatusWords = value;
                OnPropertyChanged("uiaDebugStatusWords");
            }
        }

        public UInt16 uiStatusWord
        {
            get { return _uiStatusWord; }
            set
            {
                _uiStatusWord = value;
                OnPropertyChanged("uiStatusWord");
            }
        }

        public UInt16 uiErrorIndicator1
        {
            get { return _uiErrorIndicator1; }
            set
            {
                _uiErrorIndicator1 = value;
                OnPropertyChanged("uiErrorIndicator1");
            }
        }

        public UInt16 uiWarningIndicator
        {
            get { return _uiWarningIndicator; }
            set
            {
                _uiWarningIndicator = value;
                OnPropertyChanged("uiWarningIndicator");
            }
        }

        public UInt16 uiControlWord
        {
            get { return _uiControlWord; }
            set
            {
                _uiControlWord = value;
                OnPropertyChanged("uiControlWord");
            }
        }
        public UInt16[] uiaCalibrationConstantsValues
        {
            get { return _uiaCalibrationConstantsValues; }
            set
            {
                _uiaCalibrationConstantsValues = value;
                OnPropertyChanged("uiaCalibrationConstantsValues");
            }
        }

        /// <summary>
        /// Raises PropertyChanged with the given name when at least one handler is attached, and
        /// does nothing otherwise. A name that matches no property leaves bound views showing old
        /// values.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Sets the measurement strings and bComActivity to empty text, gives uiaDebugStatusWords a
        /// fresh four-element zero array, and zeroes the status, error, warning and control words.
        /// Each goes through its setter, so one event fires per property. Firmware revision, debug
        /// text, tst, uiatst and the calibration constants keep their values.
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

            // A new array is needed here because only replacing the reference raises the change
            // event; zeroing the old array in place would not notify.
            uiaDebugStatusWords = new UInt16[4];

            uiStatusWord = 0;
            uiErrorIndicator1 = 0;
            uiWarningIndicator = 0;
            uiControlWord = 0;
        }       
    }
}
