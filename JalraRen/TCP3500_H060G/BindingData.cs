/*
 * Holds the values a bound view shows for the unit. Measurements and text are strings; status,
 * error, warning and control words are 16-bit numbers; there are also debug status and calibration
 * arrays and a list of connected devices. Each setter stores its value and then raises
 * PropertyChanged with its own property name through OnPropertyChanged, so bindings on that name
 * refresh. ClearBindingData resets most displayed values through those same setters, so each reset
 * is announced too. Only replacing an array or the device list is announced; changing elements in
 * place is not.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace JalraRen.TCP3500_H060G
{
    public class BindingData : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by OnPropertyChanged after every setter, with this object as sender and the
        /// property's name as argument.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // Attributes for Databinding
        private string _uixtst;
        private string _uiatst;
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
        /// <summary>
        /// Four debug status words, all zero at start. ClearBindingData swaps in a fresh zeroed
        /// array of the same length, so readers indexing 0 to 3 stay in range.
        /// </summary>
        private ushort[] _uiaDebugStatusWords = new ushort[4];
        private ushort _uiStatusWord;
        private ushort _uiErrorIndicator1;
        private ushort _uiErrorIndicator2;
        private ushort _uiWarningIndicator;
        private ushort _uiControlWord;

        /// <summary>
        /// Seventeen calibration values, zero at start. Nothing in this class resizes or clears
        /// them, so a replacement array may have any length.
        /// </summary>
        private ushort[] _uiaCalibrationConstantsValues = new ushort[17];

        /// <summary>
        /// Starts empty rather than null, so bindings can attach at once. Items added or removed
        /// are reported by the collection's own CollectionChanged, not by PropertyChanged.
        /// </summary>
        ObservableCollection<ConnectedDevice> devicesConnectedList = new ObservableCollection<ConnectedDevice>();

        // Constructor
        public BindingData() { }

        // Set/Get accessors
        public String tst
        {
            // Backed by _uixtst. The notified name is "tst", the property name, because bindings
            // match on property names, not field names.
            get { return _uixtst; }
            set { _uixtst = value; OnPropertyChanged("tst"); }
        }

        public String uiatst
        {
            get { return _uiatst; }
            set { _uiatst = value; OnPropertyChanged("uiatst"); }
        }

        public String bComActivity
        {
            get { return _bComActivity; }
            set { _bComActivity = value; OnPropertyChanged("bComActivity"); }
        }

        public String uiVinL1
        {
            get { return _uiVinL1; }
            // Convert.ToString on a string returns that string, so this setter stores the same
            // text as the plain setters above.
            set { _uiVinL1 = Convert.ToString(value); OnPropertyChanged("uiVinL1"); }
        }

        public String uiVinL2
        {
            get { return _uiVinL2; }
            set { _uiVinL2 = Convert.ToString(value); OnPropertyChanged("uiVinL2"); }

        }

        public String uiVinL3
        {
            get { return _uiVinL3; }
            set { _uiVinL3 = Convert.ToString(value); OnPropertyChanged("uiVinL3"); }

        }

        public String uiFreqL1
        {
            get { return _uiFreqL1; }
            set { _uiFreqL1 = Convert.ToString(value); OnPropertyChanged("uiFreqL1"); }

        }

        public String uiFreqL2
        {
            get { return _uiFreqL2; }
            set { _uiFreqL2 = Convert.ToString(value); OnPropertyChanged("uiFreqL2"); }

        }

        public String uiFreqL3
        {
            get { return _uiFreqL3; }
            set { _uiFreqL3 = Convert.ToString(value); OnPropertyChanged("uiFreqL3"); }

        }

        public String uiVout
        {
            get { return _uiVout; }
            set { _uiVout = Convert.ToString(value); OnPropertyChanged("uiVout"); }

        }
        public String uiIout
        {
            get { return _uiIout; }
            set { _uiIout = Convert.ToString(value); OnPropertyChanged("uiIout"); }

        }

        public String uiVref
        {
            get { return _uiVref; }
            set { _uiVref = Convert.ToString(value); OnPropertyChanged("uiVref"); }

        }

        public String uiVint
        {
            get { return _uiVint; }
            set { _uiVint = Convert.ToString(value); OnPropertyChanged("uiVint"); }

        }

        public String uiPout
        {
            get { return _uiPout; }
            set { _uiPout = Convert.ToString(value); OnPropertyChanged("uiPout"); }

        }

        public String uiTamb
        {
            get { return _uiTamb; }
            set { _uiTamb = Convert.ToString(value); OnPropertyChanged("uiTamb"); }

        }

        public String uiTsec
        {
            get { return _uiTsec; }
            set { _uiTsec = Convert.ToString(value); OnPropertyChanged("uiTsec"); }

        }

        public String sFWrev
        {
            get { return _sFWrev; }
            set { _sFWrev = Convert.ToString(value); OnPropertyChanged("sFWrev"); }

        }

        public String sDebug
        {
            get { return _sDebug; }
            set { _sDebug = Convert.ToString(value); OnPropertyChanged("sDebug"); }
        }

        public ushort[] uiaDebugStatusWords
        {
            get { return _uiaDebugStatusWords; }
            // Only assigning a new array raises the change. Writing uiaDebugStatusWords[i] goes
            // through the getter and notifies nobody, so a view bound to the array keeps its old
            // display.
            set { _uiaDebugStatusWords = value; OnPropertyChanged("uiaDebugStatusWords"); }
        }

        public ushort uiStatusWord
        {
            get { return _uiStatusWord; }
            // Setters raise the event even when the new value equals the old one, so assigning the
            // same status word again still refreshes bindings.
            set { _uiStatusWord = value; OnPropertyChanged("uiStatusWord"); }
        }

        public ushort uiErrorIndicator1
        {
            get { return _uiErrorIndicator1; }
            set { _uiErrorIndicator1 = value; OnPropertyChanged("uiErrorIndicator1"); }
        }

        public ushort uiErrorIndicator2
        {
            get { return _uiErrorIndicator2; }
            set { _uiErrorIndicator2 = value; OnPropertyChanged("uiErrorIndicator2"); }
        }

        public ushort uiWarningIndicator
        {
            get { return _uiWarningIndicator; }
            set { _uiWarningIndicator = value; OnPropertyChanged("uiWarningIndicator"); }
        }

        public ushort uiControlWord
        {
            get { return _uiControlWord; }
            set { _uiControlWord = value; OnPropertyChanged("uiControlWord"); }
        }

        public ushort[] uiaCalibrationConstantsValues
        {
            get { return _uiaCalibrationConstantsValues; }
            set { _uiaCalibrationConstantsValues = value; OnPropertyChanged("uiaCalibrationConstantsValues"); }
        }

        protected void OnPropertyChanged(string name)
        {
            // The delegate is copied to a local first. A handler removed on another thread between
            // the null check and the call then cannot cause a null dereference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public void ClearBindingData()
        {
            // Text values become empty strings rather than null, so bound text fields show blank.
            // Each assignment goes through its setter and raises its own event, one per property.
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
            // A new zeroed four-word array replaces the old one, which raises the change that
            // zeroing in place would not.
            uiaDebugStatusWords = new ushort[4];
            uiStatusWord = 0;
            uiErrorIndicator1 = 0;
            uiWarningIndicator = 0;
            uiControlWord = 0;
        }

        public ObservableCollection<ConnectedDevice> DevicesConnectedList
        {
            get { return devicesConnectedList; }
            // Replacing the whole list raises PropertyChanged, so bindings move to the new
            // collection and stop seeing changes to the old one.
            set { devicesConnectedList = value; OnPropertyChanged("DevicesConnectedList"); }
        }
    }
}
