/*
 * Holds the state a data-bound view reads: a set of text values, five 16-bit words, two word
 * arrays and a collection of connected devices. Each setter stores the value and then raises
 * PropertyChanged with the property's own name, so bindings refresh whenever a value is assigned
 * through the property. ClearBindingData resets most of these through the same setters, so every
 * field it resets also notifies the view. Nothing here converts or validates input, so callers
 * format values before assigning them.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TCP3500_1048S101G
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
        /// <summary>
        /// Four words; the view is told of a change only when the array itself is replaced through
        /// uiaDebugStatusWords, not when one element is written in place.
        /// </summary>
        private ushort[] _uiaDebugStatusWords = new ushort[4];
        private string _sDebug;

        private string _uixtst;
        private string _uiatst;
                
        private ushort _uiStatusWord;
        private ushort _uiErrorIndicator1;
        private ushort _uiErrorIndicator2;
        private ushort _uiWarningIndicator;
        private ushort _uiControlWord;
        /// <summary>
        /// Seventeen words, under the same rule: writing one element raises no notification, while
        /// assigning a new array does.
        /// </summary>
        private ushort[] _uiaCalibrationConstantsValues = new ushort[17];

        /// <summary>
        /// Raised by OnPropertyChanged after every property assignment, including one that assigns
        /// an equal value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        public string tst
        {
            get { return _uixtst; }
            set { _uixtst = value; OnPropertyChanged("tst"); }
        }

        public string uiatst
        {
            get { return _uiatst; }
            set { _uiatst = value; OnPropertyChanged("uiatst"); } 
        }

        public string bComActivity
        {
            get { return _bComActivity; }
            set { _bComActivity = value; OnPropertyChanged("bComActivity"); } 
        }

        public string uiVinL1
        {
            get { return _uiVinL1; }
            // Convert.ToString on a string returns that same string, so this and the setters below
            // store the value as given, null included.
            set { _uiVinL1 = Convert.ToString(value); OnPropertyChanged("uiVinL1"); } 
        }
        public string uiVinL2
        {
            get { return _uiVinL2; }
            set { _uiVinL2 = Convert.ToString(value); OnPropertyChanged("uiVinL2"); } 
        }
        public string uiVinL3
        {
            get { return _uiVinL3; }
            set { _uiVinL3 = Convert.ToString(value); OnPropertyChanged("uiVinL3"); } 
        }
        public string uiFreqL1
        {
            get { return _uiFreqL1; }
            set { _uiFreqL1 = Convert.ToString(value); OnPropertyChanged("uiFreqL1"); } 
        }
        public string uiFreqL2
        {
            get { return _uiFreqL2; }
            set { _uiFreqL2 = Convert.ToString(value); OnPropertyChanged("uiFreqL2"); } 
        }
        public string uiFreqL3
        {
            get { return _uiFreqL3; }
            set { _uiFreqL3 = Convert.ToString(value); OnPropertyChanged("uiFreqL3"); } 
        }
        
        public string uiVout
        {
            get { return _uiVout; }
            set { _uiVout = Convert.ToString(value); OnPropertyChanged("uiVout"); } 
        }
        public string uiIout
        {
            get { return _uiIout; }
            set { _uiIout = Convert.ToString(value); OnPropertyChanged("uiIout"); }
        }
        public string uiVref
        {
            get { return _uiVref; }
            set { _uiVref = Convert.ToString(value); OnPropertyChanged("uiVref"); } 
        }
        public string uiVint
        {
            get { return _uiVint; }
            set { _uiVint = Convert.ToString(value); OnPropertyChanged("uiVint"); } 
        }
        public string uiPout
        {
            get { return _uiPout; }
            set { _uiPout = Convert.ToString(value); OnPropertyChanged("uiPout"); } 
        }
        public string uiTamb
        {
            get { return _uiTamb; }
            set { _uiTamb = Convert.ToString(value); OnPropertyChanged("uiTamb"); } 
        }
        public string uiTsec
        {
            get { return _uiTsec; }
            set { _uiTsec = Convert.ToString(value); OnPropertyChanged("uiTsec"); } 
        }
        public string sFWrev
        {
            get { return _sFWrev; }
            set { _sFWrev = Convert.ToString(value); OnPropertyChanged("sFWrev"); } 
        }
        public string sDebug
        {
            get { return _sDebug; }
            set { _sDebug = Convert.ToString(value); OnPropertyChanged("sDebug"); } 
        }

        public ushort[] uiaDebugStatusWords
        {
            get { return _uiaDebugStatusWords; }
            set { _uiaDebugStatusWords = value; OnPropertyChanged("uiaDebugStatusWords"); }
        }

        /// <summary>
        /// The five words are kept as raw 16-bit values; no bit of them is decoded in this class.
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
            set { _uiaCalibrationConstantsValues = value; OnPropertyChanged("uiaCalibrationConstantsValues"); }
        }
        
        
        /// <summary>
        /// The name must match the property name exactly, or a binding on that property will not
        /// refresh; the null check skips raising when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
                
        /// <summary>
        /// Resets the text values to empty and the status, first error, warning and control words
        /// to zero, each through its setter, so the view updates field by field. sFWrev, sDebug,
        /// tst, uiatst, uiErrorIndicator2, the calibration constants and the device list keep their
        /// values.
        /// </summary>
        public void ClearBindingData()
        {
            uiVinL1= "";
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
            // A new array is assigned instead of zeroing elements, because only replacing the
            // array raises a notification.
            uiaDebugStatusWords = new ushort[4];
            
            uiStatusWord = 0;
            uiErrorIndicator1 = 0;
            uiWarningIndicator = 0;
            uiControlWord = 0;
        }


        /// <summary>
        /// The collection itself reports added and removed items to the view; the property setter
        /// notifies only when a different collection object is assigned.
        /// </summary>
        private ObservableCollection<ConnectedDevice> devicesConnectedList = new ObservableCollection<ConnectedDevice>();
        public ObservableCollection<ConnectedDevice> DevicesConnectedList
        {
            get { return devicesConnectedList; }
            set
            {
                devicesConnectedList = value;
                OnPropertyChanged("DevicesConnectedList");
            }
        }

    }

}
