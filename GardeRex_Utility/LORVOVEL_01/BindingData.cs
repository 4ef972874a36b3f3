/*
 * Holds the values a bound view shows for one device: input voltages and frequencies, output
 * readings, temperatures, firmware revision and debug text as strings, raw status, error, warning
 * and control words as ushort, debug and calibration arrays, and the list of connected devices.
 * Each property setter stores the value and then calls OnPropertyChanged with that property's own
 * name, so a bound view refreshes on every assignment. ClearBindingData blanks the live readings
 * through those same setters, so the view is told about the reset too.
 */
using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.ComponentModel;

namespace JalraRen.LORVOVEL_01
{
    /// <summary>
    /// Change notification only happens through the property setters, so a direct write to a
    /// backing field from inside this class updates nothing on screen.
    /// </summary>
    public class BindingData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _uiVinL1;
        private string _uiVinL2;
        private string _uiVinL3;
        private string _uiFreqL1;
        private string _uiFreqL2;
        private string _uiFreqL3;
        private string _uiVout;
        private string _uiIoutB1;
        private string _uiIoutB2;
        private string _uiVref;
        private string _uiVint;
        private string _uiPout;
        private string _uiTamb;
        private string _uiTsec;
        private string _bComActivity;
        private string _sFWrev;
        private string _sDebug;
        private string _uixtst;
        private string _uiatst;
        /// <summary>
        /// Default lengths are four debug status words, four GPIO status words and 17 calibration
        /// constants; the setters accept an array of any length, so these sizes hold only until an
        /// array is replaced.
        /// </summary>
        private ushort[] _uiaDebugStatusWords = new ushort[4];
        private ushort[] _uiaDebugGpioStatus = new ushort[4];
        private ushort[] _uiaCalibrationConstantsValues = new ushort[17];
        private ushort _uiStatusWord;
        private ushort _uiErrorIndicator1;
        private ushort _uiErrorIndicator2;
        private ushort _uiWarningIndicator;
        private ushort _uiControlWord;
        /// <summary>
        /// Created here so DevicesConnectedList starts non-null; adding or removing items is
        /// announced by ObservableCollection's own CollectionChanged event, not by PropertyChanged.
        /// </summary>
        private ObservableCollection<ConnectedDevice> devicesConnectedList = new ObservableCollection<ConnectedDevice>();

        // Debug tab: whether debug mode is on, and whether its button caption has been set once.
        public bool setDebugFlag { get; set; }
        public bool btnAlowDebugFirstStart { get; set; }

        /// <summary>
        /// The property is named tst while its field is _uixtst; the name passed to
        /// OnPropertyChanged must be the property name, tst, for bindings to react.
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

        /// <summary>
        /// Holds text, not a bool; ClearBindingData blanks it to an empty string.
        /// </summary>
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
                // Convert.ToString on a string returns that same string, so the value is stored as
                // given and null stays null.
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

        public string uiIoutB1
        {
            get { return _uiIoutB1; }
            set
            {
                _uiIoutB1 = System.Convert.ToString(value);
                OnPropertyChanged("uiIoutB1");
            }
        }

        public string uiIoutB2
        {
            get { return _uiIoutB2; }
            set
            {
                _uiIoutB2 = System.Convert.ToString(value);
                OnPropertyChanged("uiIoutB2");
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

        /// <summary>
        /// Changing an element of the returned array in place raises no event; only assigning a new
        /// array through this setter notifies listeners.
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

        public ushort[] uiaDebugGpioStatus
        {
            get { return _uiaDebugGpioStatus; }
            set
            {
                _uiaDebugGpioStatus = value;
                OnPropertyChanged("uiaDebugGpioStatus");
            }
        }

        /// <summary>
        /// Kept as the raw 16-bit word with no formatting; ClearBindingData sets it back to 0.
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
        /// Starts as 17 zeros; ClearBindingData does not assign this array, so calibration values
        /// survive a clear.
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
        /// Raises PropertyChanged with the given name; when nothing has subscribed the event is
        /// null and the call does nothing.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Blanks the readings by assigning through the properties, so one PropertyChanged event is
        /// raised per assignment and bound views show empty text and zero words. Members it does
        /// not assign, such as sFWrev, sDebug and DevicesConnectedList, keep their current
        /// contents.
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
            uiIoutB1 = "";
            uiIoutB2 = "";
            uiVref = "";
            uiVint = "";
            uiPout = "";
            uiTamb = "";
            uiTsec = "";
            bComActivity = "";
            // Fresh zero-filled arrays of length four replace the current ones, which also drops
            // any array of another length that a caller had assigned.
            uiaDebugStatusWords = new ushort[4];
            uiaDebugGpioStatus = new ushort[4];
            uiStatusWord = 0;
            uiErrorIndicator1 = 0;
            uiWarningIndicator = 0;
            uiControlWord = 0;
        }
        /// <summary>
        /// Replacing the whole collection raises PropertyChanged; item changes inside the
        /// collection are reported by the collection itself.
        /// </summary>
        public ObservableCollection<ConnectedDevice> DevicesConnectedList
        {
            get { return this.devicesConnectedList; }
            set
            {
                this.devicesConnectedList = value;
                OnPropertyChanged("DevicesConnectedList");
            }
        }
    } 
}
