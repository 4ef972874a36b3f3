/*
 * Holds the values a user interface binds to: display strings, status, error, warning and control
 * words, debug and calibration arrays, and the list of connected devices. Every property setter
 * stores the value and then raises PropertyChanged with the property's own name, which is how
 * bound controls learn to refresh. Eeprom wraps a collection of EEPROM table rows in the same way.
 * EepromData and ConnectedDevice are plain rows that raise no notifications of their own.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace JalraRen.TCP3500_1048S368G
{
    /// <summary>
    /// Measurement values are held as strings, so any number formatting happens before assignment,
    /// and ClearBindingData can blank them with empty strings.
    /// </summary>
    public class BindingData : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised on every setter call, even when the new value equals the old one.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Bindable properties

        /// <summary>
        /// Backing fields. Within this class they are written only by their setters and
        /// initializers, so each change comes with a notification.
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
        /// <summary>
        /// Four words by default; ClearBindingData replaces it with a new four-element array.
        /// </summary>
        private ushort[] _uiaDebugStatusWords = new ushort[4];
        private string _sFWrev;
        private string _sDebug;
        private string _uixtst;
        private string _uiatst;
        #endregion
        /// <summary>
        /// The name passed to OnPropertyChanged must match the property name exactly, here tst
        /// rather than the backing field's name.
        /// </summary>
        public string tst
        {
            get { return _uixtst; }
            set
            {
                _uixtst = value;
                this.OnPropertyChanged("tst");
            }
        }
        public string uiatst
        {
            get { return _uiatst; }
            set
            {
                _uiatst = value;
                this.OnPropertyChanged("uiatst");
            }
        }

        /// <summary>
        /// A string like the other display values; ClearBindingData resets it to an empty string.
        /// </summary>
        public string bComActivity
        {
            get { return _bComActivity; }
            set
            {
                _bComActivity = value;
                this.OnPropertyChanged("bComActivity");
            }
        }

        public string uiVinL1
        {
            get
            {
                return this._uiVinL1;
            }
            set
            {
                // Convert.ToString of a string returns that same string, null included, so the
                // call leaves the value unchanged; the other string setters below behave the same
                // way.
                this._uiVinL1 = System.Convert.ToString(value);
                this.OnPropertyChanged("uiVinL1");
            }
        }

        public string uiVinL2
        {
            get
            {
                return this._uiVinL2;
            }
            set
            {
                this._uiVinL2 = System.Convert.ToString(value);
                this.OnPropertyChanged("uiVinL2");
            }
        }

        public string uiVinL3
        {
            get
            {
                return this._uiVinL3;
            }
            set
            {
                this._uiVinL3 = System.Convert.ToString(value);
                this.OnPropertyChanged("uiVinL3");
            }
        }

        public string uiFreqL1
        {
            get
            {
                return this._uiFreqL1;
            }
            set
            {
                this._uiFreqL1 = System.Convert.ToString(value);
                this.OnPropertyChanged("uiFreqL1");
            }
        }

        public string uiFreqL2
        {
            get
            {
                return this._uiFreqL2;
            }
            set
            {
                this._uiFreqL2 = System.Convert.ToString(value);
                this.OnPropertyChanged("uiFreqL2");
            }
        }

        public string uiFreqL3
        {
            get
            {
                return this._uiFreqL3;
            }
            set
            {
                this._uiFreqL3 = System.Convert.ToString(value);
                this.OnPropertyChanged("uiFreqL3");
            }
        }

        public string uiVout
        {
            get
            {
                return this._uiVout;
            }
            set
            {
                this._uiVout = System.Convert.ToString(value);
                this.OnPropertyChanged("uiVout");
            }
        }

        public string uiIout
        {
            get
            {
                return this._uiIout;
            }
            set
            {
                this._uiIout = System.Convert.ToString(value);
                this.OnPropertyChanged("uiIout");
            }
        }

        public string uiVref
        {
            get
            {
                return this._uiVref;
            }
            set
            {
                this._uiVref = System.Convert.ToString(value);
                this.OnPropertyChanged("uiVref");
            }
        }

        public string uiVint
        {
            get
            {
                return this._uiVint;
            }
            set
            {
                this._uiVint = System.Convert.ToString(value);
                this.OnPropertyChanged("uiVint");
            }
        }

        public string uiPout
        {
            get
            {
                return this._uiPout;
            }
            set
            {
                this._uiPout = System.Convert.ToString(value);
                this.OnPropertyChanged("uiPout");
            }
        }

        public string uiTamb
        {
            get
            {
                return this._uiTamb;
            }
            set
            {
                this._uiTamb = System.Convert.ToString(value);
                this.OnPropertyChanged("uiTamb");
            }
        }

        public string uiTsec
        {
            get
            {
                return this._uiTsec;
            }
            set
            {
                this._uiTsec = System.Convert.ToString(value);
                this.OnPropertyChanged("uiTsec");
            }
        }

        public string sFWrev
        {
            get
            {
                return this._sFWrev;
            }
            set
            {
                this._sFWrev = System.Convert.ToString(value);
                this.OnPropertyChanged("sFWrev");
            }
        }

        public string sDebug
        {
            get
            {
                return this._sDebug;
            }
            set
            {
                this._sDebug = System.Convert.ToString(value);
                this.OnPropertyChanged("sDebug");
            }
        }

        /// <summary>
        /// Assigning a new array raises a notification; writing single elements of the existing
        /// array does not, so bound views refresh only when a new array is assigned.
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

        #region StatusIndicationBinding

        private ushort _uiStatusWord;

        /// <summary>
        /// The status, error, warning and control words are kept as raw ushort values with no
        /// decoding in this class.
        /// </summary>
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

        private ushort _uiErrorIndicator1;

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

        private ushort _uiErrorIndicator2;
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

        private ushort _uiWarningIndicator;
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

        private ushort _uiControlWord;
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

        #endregion

        /// <summary>
        /// Seventeen entries by default. As with the debug array, only replacing the array
        /// notifies, and ClearBindingData leaves this one unchanged.
        /// </summary>
        private ushort[] _uiaCalibrationConstantsValues = new ushort[17];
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
        /// Does nothing when no handler is subscribed; otherwise it passes this instance and the
        /// given name.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Blanks the measurement strings and bComActivity, assigns a fresh debug array, and zeroes
        /// the status, error 1, warning and control words. Each change goes through its setter, so
        /// every change is announced. It leaves tst, uiatst, sFWrev, sDebug, uiErrorIndicator2, the
        /// calibration array and the device list as they are.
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
            uiaDebugStatusWords = new ushort[4];
            uiStatusWord = 0;
            uiErrorIndicator1 = 0;
            uiWarningIndicator = 0;
            uiControlWord = 0;
        }

        /// <summary>
        /// Assigning a new collection raises PropertyChanged; adding or removing items raises the
        /// collection's own CollectionChanged instead.
        /// </summary>
        private ObservableCollection<ConnectedDevice> devicesConnectedList = new ObservableCollection<ConnectedDevice>();
        public ObservableCollection<ConnectedDevice> DevicesConnectedList
        {
            get { return this.devicesConnectedList; }
            set { this.devicesConnectedList = value; this.OnPropertyChanged("DevicesConnectedList"); }
        }
    }

    /// <summary>
    /// Uses the same notification pattern as BindingData, for the list of EEPROM rows.
    /// </summary>
    public class Eeprom :INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
         
        private ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();
        public  ObservableCollection<EepromData> EepromContent
        {
            get { return this._EepromContent; }
            set { this._EepromContent = value; this.OnPropertyChanged("EepromContent"); }
        }

        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// One displayed EEPROM row whose fields are all strings; changes made after the row is added
    /// to a collection are not announced.
    /// </summary>
    public class EepromData
    {
        public string sAddress { get; set; }
        public string sValDec { get; set; }
        public string sValHex { get; set; }
        public string sValAscii { get; set; }
    }

    /// <summary>
    /// One entry of the connected-device list; changing bSelected or any other field after adding
    /// it does not notify bound views.
    /// </summary>
    public class ConnectedDevice
    {
        public string sAddress { get; set; }
        public ushort uiFwRevision { get; set; }
        public bool bSelected { get; set; }
    }
}
