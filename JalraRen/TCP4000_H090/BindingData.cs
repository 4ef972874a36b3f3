/*
 * Holds the values a view binds to: measurement readings and text as strings, status, error,
 * warning and control words as 16-bit values, debug and calibration arrays, and the list of
 * connected devices. Each property setter stores its value and then calls OnPropertyChanged with
 * that property's own name, so a bound view re-reads just that one property. ClearBindingData goes
 * back through the same setters, so a reset notifies the view in the same way a new reading does.
 * Nothing here checks values or compares them with the old ones.
 */
using System;
using System.ComponentModel;

using System.Collections.ObjectModel; 

namespace JalraRen.TCP4000_H090
{
    /// <summary>
    /// Every setter raises PropertyChanged even when the new value equals the old one, so writing
    /// the same reading twice still refreshes bound controls.
    /// </summary>
    public class BindingData : INotifyPropertyChanged
    {
        //Bindable Variables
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
        private string _uixtst;
        private string _uiatst;
        /// <summary>
        /// Starts as four zeros; ClearBindingData later swaps in a fresh four-element array rather
        /// than zeroing this one.
        /// </summary>
        private ushort[] _uiaDebugStatusWords = new ushort[4];
        private ushort _uiStatusWord;
        private ushort _uiErrorIndicator1;
        private ushort _uiErrorIndicator2;
        private ushort _uiWarningIndicator;
        private ushort _uiControlWord;
        /// <summary>
        /// Holds 17 values, all zero at start; ClearBindingData does not touch it, so calibration
        /// values survive a reset.
        /// </summary>
        private ushort[] _uiaCalibrationConstantsValues = new ushort[17];
        /// <summary>
        /// Created here, so DevicesConnectedList returns a usable empty collection until something
        /// assigns a different one.
        /// </summary>
        private ObservableCollection<ConnectedDevice> devicesConnectedList = new ObservableCollection<ConnectedDevice>();  
        
        //Bindable Property - INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        //Constructor
        public BindingData()
        {     
        }

        /// <summary>
        /// The public name tst differs from its backing field _uixtst; the event is raised with
        /// "tst", which is the name a binding has to use.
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

        #region "Connected Devices"
        /// <summary>
        /// Replacing the collection raises PropertyChanged; adding or removing items bypasses this
        /// setter and is reported only by the collection's own CollectionChanged event.
        /// </summary>
        public ObservableCollection<ConnectedDevice> DevicesConnectedList
        {
            get { return devicesConnectedList; }
            set
            {
                devicesConnectedList = value;
                OnPropertyChanged("DevicesConnectedList");
            }
        }
        #endregion

        #region "Measurements"

        public string uiVinL1
        {
            get { return _uiVinL1; }
            set
            {
                // Convert.ToString on a string returns that same string, so null stays null and
                // the stored text is exactly what the caller passed; the other text setters below
                // follow the same pattern.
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
        /// Only assigning a new array raises the event; writing an element such as
        /// uiaDebugStatusWords[2] = 5 changes the array the getter hands out but notifies nobody,
        /// so an in-place update needs a reassignment to refresh the view.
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

        /**
        * Status Words 
        */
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

        /**
         * Calibration Constants
         */
        public ushort[] uiaCalibrationConstantsValues
        {
            // Returns the stored array itself, so any caller can change the 17 values in place; as
            // with the debug words, only a reassignment through the setter raises the event.
            get { return _uiaCalibrationConstantsValues; }
            set
            {
                _uiaCalibrationConstantsValues = value;
                OnPropertyChanged("uiaCalibrationConstantsValues");
            }
        }
        #endregion

        /// <summary>
        /// With no subscribers PropertyChanged is null, so the check keeps the call from throwing;
        /// the sender is always this object and the argument names the one property that changed.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #region "Functions"
        /// <summary>
        /// Sets the measurement strings and bComActivity to empty text, the debug words to a new
        /// four-element zero array and uiStatusWord, uiErrorIndicator1, uiWarningIndicator and
        /// uiControlWord to 0, raising one event per assignment. sFWrev, sDebug, tst, uiatst, the
        /// calibration array and the device list keep their values.
        /// </summary>
        public void ClearBindingData()
        {
            this.uiVinL1            = "";
            this.uiVinL2            = "";
            this.uiVinL3            = "";
            this.uiFreqL1           = "";
            this.uiFreqL2           = "";
            this.uiFreqL3           = "";
            this.uiVout             = "";
            this.uiIout             = "";
            this.uiVref             = "";
            this.uiVint             = "";
            this.uiPout             = "";
            this.uiTamb             = "";
            this.uiTsec             = "";
            this.bComActivity       = "";
            // A new array is assigned instead of clearing the old one, so anyone still holding the
            // previous array keeps its old contents.
            this.uiaDebugStatusWords = new ushort[4];
            this.uiStatusWord       = 0;
            this.uiErrorIndicator1  = 0;
            this.uiWarningIndicator = 0;
            this.uiControlWord      = 0;
        }
        #endregion
    }
}
