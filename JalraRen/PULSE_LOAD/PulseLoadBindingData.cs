/*
 * Holds view-model state for the pulse load window, using INotifyPropertyChanged so that bindings
 * refresh. Output is one on/off switch. Sequence groups duty, frequency, a set of outputs and a
 * lifetime in milliseconds. BindingData carries the sequence list, button-enable flags, clamped
 * frequency and duty setpoints, string readings, status words and the connected-device list. Most
 * setters store the value and raise a change for the property's own name. Some setters clamp or
 * scale the value, and a few change more than one property.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace JalraRen.PULSE_LOAD
{
    /// <summary>
    /// Wraps a single bool so that each output can be bound and raise its own change notification.
    /// </summary>
    public class Output : INotifyPropertyChanged //<- this class created for creating per-output control objects
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        bool output;
        /// <summary>
        /// Goes through the property, so the event is raised here, but at construction no handler
        /// can be attached yet.
        /// </summary>
        public Output(bool value)
        {
            OutputVal = value;
        }
        public bool OutputVal
        {
            get { return output; }
            set {
                output = value;
                OnPropertyChanged("OutputVal");
            }
        }
    }
    /// <summary>
    /// One step of a sequence. Every property setter raises a change event under its own name.
    /// </summary>
    public class Sequence : INotifyPropertyChanged
    {     
        byte duty;
        uint freq;
        List<Output> outputSet;
        /// <summary>
        /// This public field backs LifeTimeInMils. Writing it directly skips the change event that
        /// the property raises.
        /// </summary>
        public uint lifeTimeInMils;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        public byte Duty
        {
            get { return duty; }
            set { duty =value;
                OnPropertyChanged("Duty");
            }
        }

        public uint Freq
        {
            get { return freq; }
            set { freq = value;
                OnPropertyChanged("Freq");
            }
        }

        public List<Output> OutputSet
        {
            get { return outputSet; }
            set { outputSet = value;
                OnPropertyChanged("OutputSet");
            }
        }

        public uint LifeTimeInMils
        {
            get { return lifeTimeInMils; }
            set { lifeTimeInMils = value;
                OnPropertyChanged("LifeTimeInMils");
            }
        }
        public Sequence(byte Duty, List<Output> Outputs, uint Freq, uint lifeTimeInMiliseconds)
        {
            this.Duty = Duty;
            // Assigns the field, not OutputSet, so no OutputSet change is raised here, and the
            // caller's list is stored as the same instance. Duty, Freq and LifeTimeInMils do go
            // through their setters.
            this.outputSet = Outputs;
            this.Freq = Freq;
            this.LifeTimeInMils = lifeTimeInMiliseconds;
        }
        

    }
    /// <summary>
    /// Exchanges data between the UI and the code behind it. Each public property notifies by its
    /// own name; IsNotEmpty and SentFreq raise more than one event.
    /// </summary>
    public class BindingData : System.ComponentModel.INotifyPropertyChanged //<- this class created to act as data exchanger between UI and code behind file
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public List<Sequence> Sequences { get => sequences; set { sequences = value; OnPropertyChanged("Sequences"); } }
        
        public bool IsNotEmpty
        {
            get { return isNotEmpty; }
            // btnStartSeqnenceEnabled is also raised because its getter reads IsNotEmpty, so the
            // button tracks the list emptiness.
            set { isNotEmpty = value; OnPropertyChanged("IsNotEmpty"); OnPropertyChanged("btnStartSeqnenceEnabled"); }
        }
        public bool btnStartSeqnenceEnabled
        {
            // The stored flag is ANDed with IsNotEmpty on every read, and isNotEmpty starts false,
            // so this reads false until IsNotEmpty is set true.
            get { return _btnStartSeqnenceEnabled && IsNotEmpty; }
            set
            {
                
                    // The flag is stored true only when the list is already non-empty. Setting
                    // true while empty stores false, so a later IsNotEmpty = true will not enable
                    // the button by itself.
                    if (value && isNotEmpty)
                    {
                        _btnStartSeqnenceEnabled = true;

                    }
                    else{ _btnStartSeqnenceEnabled = false;}
                
                OnPropertyChanged("btnStartSeqnenceEnabled");
            }
        }
        public bool btnStopSequenceEnabled { get => _btnStopSequenceEnabled; set { _btnStopSequenceEnabled = value; OnPropertyChanged("btnStopSequenceEnabled"); } }
        public bool GlobalSetPulseLoadOn { get => globalSetPulsLoadOn; set { globalSetPulsLoadOn = value;OnPropertyChanged("GlobalSetPulseLoadOn");} }
        public ushort OutputsSet { get => outpSet; set { outpSet = value; OnPropertyChanged("OutputsSet"); } }
        /// <summary>
        /// Caps the frequency setpoint at 120000.
        /// </summary>
        public uint SentFreq
        {
            get
            {
                return sentFreq;
                   
            }
            set
            {
                // Values up to 120000 are stored as given. A larger one, e.g. 150000, reassigns
                // SentFreq = 120000 through this setter, which stores it and notifies; the else
                // branch then notifies again, so two events are raised.
                if (value < 120001)
                {
                    sentFreq = value; OnPropertyChanged("SentFreq");
                }
                else { SentFreq = 120000; OnPropertyChanged("SentFreq"); }
                      
                
                
            }
        }
        public byte SentDuty
        {
            get { return sentDuty; }
            // Caps duty at 100, e.g. 130 becomes 100; a notification is raised in both cases.
            set { if (value < 101) { sentDuty = value; } else { sentDuty = 100; } OnPropertyChanged("SentDuty"); }
        }
        public uint SentDelay { get => sentDelay; set { sentDelay = value; OnPropertyChanged("SentDelay"); } }


        public ushort SUStatus { get => _suStatus; set { _suStatus = value; OnPropertyChanged("SUStatus"); } }

        public string tst
        {
            get
            {
                return _uixtst;
            }
            set
            {
                _uixtst = value;
                this.OnPropertyChanged("tst");
            }
        }        
        public string Freq
        {
            get
            {
                return _freq;
            }
            set
            {
                _freq = value;
                this.OnPropertyChanged("Freq");
            }
        }
        public string uiatst
        {
            get
            {
                return _uiatst;
            }
            set
            {
                _uiatst = value;
                this.OnPropertyChanged("uiatst");
            }
        }
        public string bComActivity
        {
            get
            {
                return _bComActivity;
            }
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
                return _uiVinL1;
            }
            set
            {
                // Convert.ToString on a string gives the same string, null included, so the value
                // is stored unchanged. The other reading setters that use it behave the same way.
                _uiVinL1 = System.Convert.ToString(value);
                this.OnPropertyChanged("uiVinL1");
            }
        }
        public string uiVinL2
        {
            get
            {
                return _uiVinL2;
            }
            set
            {
                _uiVinL2 = System.Convert.ToString(value);
                this.OnPropertyChanged("uiVinL2");
            }
        }
        public string uiVinL3
        {
            get
            {
                return _uiVinL3;
            }
            set
            {
                _uiVinL3 = System.Convert.ToString(value);
                this.OnPropertyChanged("uiVinL3");
            }
        }

        public string uiFreqL1
        {
            get
            {
                return _uiFreqL1;
            }
            set
            {
                _uiFreqL1 = System.Convert.ToString(value);
                this.OnPropertyChanged("uiFreqL1");
            }
        }
        public string uiFreqL2
        {
            get
            {
                return _uiFreqL2;
            }
            set
            {
                _uiFreqL2 = System.Convert.ToString(value);
                this.OnPropertyChanged("uiFreqL2");
            }
        }
        public string uiFreqL3
        {
            get
            {
                return _uiFreqL3;
            }
            set
            {
                _uiFreqL3 = System.Convert.ToString(value);
                this.OnPropertyChanged("uiFreqL3");
            }
        }

        public string uiVout
        {
            get
            {
                return _uiVout;
            }
            set
            {
                _uiVout = System.Convert.ToString(value);
                this.OnPropertyChanged("uiVout");
            }
        }
        public string uiIout
        {
            get
            {
                return _uiIout;
            }
            set
            {
                _uiIout = System.Convert.ToString(value);
                this.OnPropertyChanged("uiIout");
            }
        }
        public string uiVref
        {
            get
            {
                return _uiVref;
            }
            set
            {
                _uiVref = System.Convert.ToString(value);
                this.OnPropertyChanged("uiVref");
            }
        }
        public string uiVint
        {
            get
            {
                return _uiVint;
            }
            set
            {
                _uiVint = System.Convert.ToString(value);
                this.OnPropertyChanged("uiVint");
            }
        }
        public string uiPout
        {
            get
            {
                return _uiPout;
            }
            set
            {
                _uiPout = System.Convert.ToString(value);
                this.OnPropertyChanged("uiPout");
            }
        }
        public string uiTamb
        {
            get
            {
                return _uiTamb;
            }
            set
            {
                // Empty input is ignored: the previous value and no event stay. So
                // ClearBindingData setting "" does not blank this reading.
                if (value != string.Empty)
                {
                    // Parses with the current culture and divides by ten, e.g. "253" becomes 25.3
                    // and is stored as "25.3" (decimal separator per culture). Non-numeric text
                    // throws FormatException; null parses as 0.
                    double _uiTambL = Convert.ToDouble(value) / 10;
                    _uiTamb = System.Convert.ToString(_uiTambL);
                    this.OnPropertyChanged("uiTamb");
                }
            }
        }
        public string uiTsec
        {
            get
            {
                return _uiTsec;
            }
            set
            {
                if (value != string.Empty)
                {
                    // Same tenths scaling and empty-input rule as uiTamb.
                    double _uiTsecL = Convert.ToDouble(value) / 10;
                    _uiTsec = System.Convert.ToString(_uiTsecL);
                    this.OnPropertyChanged("uiTsec");
                }
            }
        }
        public string sFWrev
        {
            get
            {
                return _sFWrev;
            }
            set
            {
                _sFWrev = System.Convert.ToString(value);
                this.OnPropertyChanged("sFWrev");
            }
        }
        public string sDuty
        {
            get
            {
                return _sDuty;
            }
            set
            {
                _sDuty = value;
                this.OnPropertyChanged("sDuty");
            }
        }
        public string sDebug
        {
            get
            {
                return _sDebug;
            }
            set
            {
                _sDebug = System.Convert.ToString(value);
                this.OnPropertyChanged("sDebug");
            }
        }
        public ushort[] uiaDebugStatusWords
        {
            get
            {
                return _uiaDebugStatusWords;
            }
            set
            {
                _uiaDebugStatusWords = value;
                this.OnPropertyChanged("uiaDebugStatusWords");
            }
        }
        public ushort uiStatusWord
        {
            get
            {
                return _uiStatusWord;
            }
            set
            {
                _uiStatusWord = value;
                this.OnPropertyChanged("uiStatusWord");
            }
        }
        public ushort uiErrorIndicator1
        {
            get
            {
                return _uiErrorIndicator1;
            }
            set
            {
                _uiErrorIndicator1 = value;
                this.OnPropertyChanged("uiErrorIndicator1");
            }
        }
        public ushort uiErrorIndicator2
        {
            get
            {
                return _uiErrorIndicator2;
            }
            set
            {
                _uiErrorIndicator2 = value;
                this.OnPropertyChanged("uiErrorIndicator2");
            }
        }
        public ushort uiWarningIndicator
        {
            get
            {
                return _uiWarningIndicator;
            }
            set
            {
                _uiWarningIndicator = value;
                this.OnPropertyChanged("uiWarningIndicator");
            }
        }
        public ushort uiOutputWord
        {
            get
            {
                return _uiOutputWord;
            }
            set
            {
                _uiOutputWord = value;
                this.OnPropertyChanged("uiOutputWord");
            }
        }

        public ushort StateOfLoadWord
        {
            get
            {
                return _uiStateOfLoadWord;
            }
            set
            {
                _uiStateOfLoadWord = value;
                this.OnPropertyChanged("StateOfLoadWord");
            }
        }
        public ushort uiControlWord
        {
            get
            {
                return _uiControlWord;
            }
            set
            {
                _uiControlWord = value;
                this.OnPropertyChanged("uiControlWord");
            }
        }
        public ushort[] uiaCalibrationConstantsValues
        {
            get
            {
                return _uiaCalibrationConstantsValues;
            }
            set
            {
                _uiaCalibrationConstantsValues = value;
                this.OnPropertyChanged("uiaCalibrationConstantsValues");
            }
        }
        /// <summary>
        /// Four debug status words; ClearBindingData replaces the array with a fresh zeroed one of
        /// the same length.
        /// </summary>
        ushort[] _uiaDebugStatusWords = new ushort[4];
        /// <summary>
        /// Seventeen calibration constants, all zero until replaced through the property.
        /// </summary>
        ushort[] _uiaCalibrationConstantsValues = new ushort[17];
        List<Sequence> sequences = new List<Sequence>();
        bool isNotEmpty;
        /// <summary>
        /// Starts true, but the start-button getter still reads false while isNotEmpty is false.
        /// </summary>
        bool _btnStartSeqnenceEnabled = true;
        bool _btnStopSequenceEnabled;
        bool globalSetPulsLoadOn = true;

        ushort outpSet;
        uint sentFreq;
        byte sentDuty;
        uint sentDelay;

        ushort _suStatus;
        /// <summary>
        /// Copies the delegate to a local so that a handler removed between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// Blanks the readings and zeroes the status, first error, warning and control words.
        /// uiErrorIndicator2, uiOutputWord, StateOfLoadWord, the setpoints, sequences and the
        /// device list keep their values.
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
            // A new array instance is assigned, raising a change, instead of zeroing the existing
            // elements.
            uiaDebugStatusWords = new ushort[4];
            uiStatusWord = 0;
            uiErrorIndicator1 = 0;
            uiWarningIndicator = 0;
            uiControlWord = 0;
        }
        ObservableCollection<ConnectedDevice> devicesConnectedList = new ObservableCollection<ConnectedDevice>();
        public ObservableCollection<ConnectedDevice> DevicesConnectedList { get => devicesConnectedList; set { devicesConnectedList = value; this.OnPropertyChanged("DevicesConnectedList"); } }

        ushort _uiStatusWord;
        ushort _uiOutputWord;
        ushort _uiStateOfLoadWord;
        ushort _uiErrorIndicator1;
        ushort _uiErrorIndicator2;
        ushort _uiWarningIndicator;
        ushort _uiControlWord;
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
        private string _freq;
        private string _uixtst;
        private string _uiatst;
        private string _sDuty;
    }

}
