/*
 * Holds the latest readings, status words, debug data and list of connected devices for display,
 * and announces each change through PropertyChanged so bound views refresh. Every setter stores
 * the value and then raises the event with the property's own name, even when the value is
 * unchanged. Measurements are kept as display strings, status and control data as 16-bit words,
 * and the two arrays and the device collection as references. ClearBindingData does its resets
 * through the setters, so each property it clears also notifies.
 */
using System.ComponentModel;
using System;
using System.Collections.ObjectModel;

namespace JalraRen.TCP3500_1048G
{
    public class BindingData : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by OnPropertyChanged with the name passed as a string literal; a literal that
        /// does not match the property name leaves a binding to that property stale.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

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
        /// Four debug words. The setter notifies only when a whole new array is assigned, so
        /// writing single elements in place raises no event.
        /// </summary>
        private ushort[] _uiaDebugStatusWords = new ushort[4];
        private ushort _uiStatusWord;
        private ushort _uiErrorIndicator1;
        private ushort _uiErrorIndicator2;
        private ushort _uiWarningIndicator;
        private ushort _uiControlWord;
        /// <summary>
        /// Sized 17 so that addresses 1 to 16 index it directly. As with the debug words, only
        /// replacing the whole array raises PropertyChanged; writing elements in place does not.
        /// </summary>
        private ushort[] _uiaCalibrationConstantsValues = new ushort[17]; //There are 16 values on the EEPROM table. 0 address is empty. From 1 to 16 = address of value

        /// <summary>
        /// Exposed as tst but backed by _uixtst; bindings must use the name "tst", which is the
        /// name the event carries.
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
        /// Kept as a string rather than a flag; ClearBindingData sets it to an empty string.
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
            // Convert.ToString on a string returns it unchanged, so null stays null here and in
            // the setters below; the call does no formatting.
            set { _uiVinL1 = Convert.ToString(value);
                OnPropertyChanged("uiVinL1"); }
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
        /// The status, error, warning and control words are stored as raw 16-bit values, and this
        /// class interprets none of their bits.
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
        /// Copies the delegate to a local before the null check, so a handler removed on another
        /// thread between the check and the call cannot cause a null invocation. With no
        /// subscribers, nothing happens.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Resets readings to empty strings and status and control words to 0 through the property
        /// setters, so bound controls see each change. The debug words get a fresh zeroed array
        /// instead of being zeroed in place, because only assignment notifies. sFWrev, sDebug, tst,
        /// uiatst, the calibration array and the device list keep their values.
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

            //Status Signals
            uiStatusWord = 0;
            uiErrorIndicator1 = 0;
            uiErrorIndicator2 = 0;
            uiWarningIndicator = 0;

            //Control Word
            uiControlWord = 0;
        }

        /// <summary>
        /// Starts as an empty collection. Adding or removing devices raises the collection's own
        /// change events, while PropertyChanged fires only when the whole collection is replaced.
        /// </summary>
        private ObservableCollection<ConnectedDevice> devicesConnectedList = new ObservableCollection<ConnectedDevice>();
        public ObservableCollection<ConnectedDevice> DevicesConnectedList
        {
            get
            {
                return devicesConnectedList;
            }
            set
            {
                devicesConnectedList = value;
                OnPropertyChanged("DevicesConnectedList");
            }
        }
    }
}
