/*
 * Holds the values a data-bound view shows: readings and labels as strings, status, error,
 * warning, control and shutdown words as 16-bit numbers, and two ushort arrays for debug words and
 * calibration constants. Each property setter stores the new value and then calls
 * OnPropertyChanged with that property's own name. Listeners are therefore told on every
 * assignment, even one that repeats the current value. ClearBindingData resets a fixed set of
 * these through the same setters, so it raises one notification for each property it touches.
 */
using System;

namespace JalraRen.BPEU2510
{
    /// <summary>
    /// Implements INotifyPropertyChanged, the interface data binding subscribes to so it can
    /// re-read a property after its setter runs.
    /// </summary>
    public class BindingData : System.ComponentModel.INotifyPropertyChanged
    {
        #region Event handling

        /// <summary>
        /// Handlers receive this object as sender and the name of the changed property.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with none, the call does
        /// nothing. The name passed must equal the property name exactly, or a binding to that
        /// property never refreshes.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));                
            }
        }
        #endregion

        #region Property definition and binding

        /// <summary>
        /// These backing fields start as null until a setter or ClearBindingData assigns them.
        /// </summary>
        private string _uiVin;
        private string _uiVout;
        private string _uiIout;
        private string _uiVmtr;
        private string _uiTamb;
        private string _uiTmtr;
        private string _uiThs;
        private string _uiTint;
        private string _uiVjstc1;
        private string _uiVjstc2;
        private string _bComActivity;
        private string _sFWrev;
        private string _sDebug;
        private string _uiFanSpeedRpm1;
        private string _uiFanSpeedRpm2;

        private string _uixtst;
        private string _uiatst;
        
        /// <summary>
        /// Starts as four zero words; ClearBindingData replaces it with a fresh four-element array.
        /// </summary>
        private ushort[] _uiaDebugStatusWords = new ushort[4];
        private ushort _uiStatusWord;
        private ushort _uiErrorIndicator1;
        private ushort _uiErrorIndicator2;
        private ushort _uiWarningIndicator;
        private ushort _uiControlWord;
        private ushort _uiShutdownWord;
        /// <summary>
        /// One slot per calibration ID. CALIBID_COUNT is 17, so indexes 0 to 16 run from
        /// CALIBID_GAIN_L1 through CALIBID_CRC, and CALIBID_WRITE_TO_EEPROM (0xFF) has no slot.
        /// </summary>
        private ushort[] _uiaCalibrationConstantsValues = new ushort[(byte)Protocol_BPEU2510.eCalibConstID.CALIBID_COUNT];

        /// <summary>
        /// The property is named tst and notifies "tst" while its field is _uixtst, so a binding
        /// path must use tst.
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
        public string uiVin
        {
            get { return _uiVin; }
            set 
            { 
                // Convert.ToString on a string returns it unchanged, null included, so the setter
                // stores exactly what it is given.
                _uiVin = Convert.ToString(value);
                OnPropertyChanged("uiVin");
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
        public string uiVmtr
        {
            get { return _uiVmtr; }
            set
            {
                _uiVmtr = Convert.ToString(value);
                OnPropertyChanged("uiVmtr");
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
        public string uiTmtr
        {
            get { return _uiTmtr; }
            set
            {
                _uiTmtr = Convert.ToString(value);
                OnPropertyChanged("uiTmtr");
            }
        }
        public string uiThs
        {
            get { return _uiThs; }
            set
            {
                _uiThs = Convert.ToString(value);
                OnPropertyChanged("uiThs");
            }
        }
        public string uiTint
        {
            get { return _uiTint; }
            set
            {
                _uiTint = Convert.ToString(value);
                OnPropertyChanged("uiTint");
            }
        }
        public string uiVjstc1
        {
            get { return _uiVjstc1; }
            set
            {
                _uiVjstc1 = Convert.ToString(value);
                OnPropertyChanged("uiVjstc1");
            }
        }
        public string uiVjstc2
        {
            get { return _uiVjstc2; }
            set
            {
                _uiVjstc2 = Convert.ToString(value);
                OnPropertyChanged("uiVjstc2");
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

        public string uiFanSpeedRpm1
        {
            get { return _uiFanSpeedRpm1; }
            set 
            { 
                // Stored as given, with no conversion step.
                _uiFanSpeedRpm1 = value;
                OnPropertyChanged("uiFanSpeedRpm1");
            }
        }
        public string uiFanSpeedRpm2
        {
            get { return _uiFanSpeedRpm2; }
            set 
            { 
                _uiFanSpeedRpm2 = value;
                OnPropertyChanged("uiFanSpeedRpm2");
            }
        }
        /// <summary>
        /// Only replacing the whole array raises a notification. Writing one element, as in
        /// uiaDebugStatusWords[2] = 5, changes the shared array with no event, so listeners are not
        /// told.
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
        public ushort uiShutdownWord
        {
            get { return _uiShutdownWord; }
            set 
            { 
                _uiShutdownWord = value;
                OnPropertyChanged("uiShutdownWord");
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
        #endregion


        /// <summary>
        /// Sets thirteen string readings to "" and five words to zero, and gives
        /// uiaDebugStatusWords a new zeroed array, each through its setter so every one raises
        /// PropertyChanged. Only the properties assigned here change; all others keep their current
        /// values.
        /// </summary>
        public void ClearBindingData()
        {
            uiVout = "";
            uiIout = "";
            uiVin = "";
            uiVmtr = "";
            uiTamb = "";
            uiThs = "";
            uiTmtr = "";
            uiTint = "";
            bComActivity = "";
            uiFanSpeedRpm1 = "";
            uiFanSpeedRpm2 = "";
            uiVjstc1 = "";
            uiVjstc2 = "";

            // Replacing the array, rather than zeroing its elements, is what makes the setter run
            // and notify.
            uiaDebugStatusWords = new ushort[4];            
            uiStatusWord = 0;
            uiErrorIndicator1 = 0;
            uiWarningIndicator = 0;
            uiControlWord = 0;
            uiShutdownWord = 0;            

        }


     }
}
