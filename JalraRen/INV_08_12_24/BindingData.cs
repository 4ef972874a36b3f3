/*
 * Holds the values a WPF view binds to: live readings as preformatted strings, status and control
 * words as ushorts, identification strings, two raw ushort arrays, and one shared ErrorVisibility
 * flag. Most setters store the value and then raise PropertyChanged with their own property name,
 * so bindings refresh. The two range-checked setters, CunderVoltage and CLPMLevel, also drive
 * ErrorVisibility. ClearBindingData resets the live values through those same setters, so each
 * reset field sends its own notification. No member reads from a device or file; values arrive
 * only through the setters.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace JalraRen.INV_08_12_24
{
    public class BindingData : INotifyPropertyChanged
    {
        // UI Text data blocks //////////////////////////////////////////////////////
        // UI output
        protected ushort _CLPMLevel = 40;
        protected double _CunderVoltage = 10.5;
        protected string _sFWrev = "Not Read";
        /// <summary>
        /// The view sees these sizes (4 debug words, 17 calibration constants) until a caller
        /// assigns a new array. ClearBindingData recreates only the debug array, again with 4
        /// entries.
        /// </summary>
        protected ushort[] _uiaDebugStatusWords = new ushort[4];
        protected ushort[] _uiaCalibrationConstantsValues = new ushort[17];
        protected string _sProductID = "Not Read";
        private Visibility errorVisibility = Visibility.Hidden;

        /// <summary>
        /// CANBusSpeedSelection and ExtendedCANMsgEnabled store without raising PropertyChanged, so
        /// a bound view is not told when code changes them; EuUsNetwork and OutVoltage do notify.
        /// </summary>
        public ushort CANBusSpeedSelection
        {
            set { uiCANBusSpeedSelection = value;}
            get { return uiCANBusSpeedSelection; }
        }

        public ushort ExtendedCANMsgEnabled
        {
            set { uiExtendedCANMsgEnabled = value; }
            get { return uiExtendedCANMsgEnabled; }
        }

        public ushort EuUsNetwork
        {
            set { uiEuUsNetwork = value; OnPropertyChanged("EuUsNetwork"); }
            get { return uiEuUsNetwork; }
        }



        public ushort OutVoltage
        {
            set { uiOutVoltage = value; OnPropertyChanged("OutVoltage"); }
            get { return uiOutVoltage; }
        }



        /// <summary>
        /// Accepts 0 or any value from 10 to 22 inclusive. Zero is stored and turns ErrorVisibility
        /// on; an in-range value is stored and turns it off. A nonzero value outside the range,
        /// e.g. 25 or 9.9, is dropped without storing, notifying or touching ErrorVisibility, so
        /// the previous value (10.5 at start) stays.
        /// </summary>
        public double CunderVoltage
        {
            get { return _CunderVoltage; }
            set
            {
                if (value != 0.0)
                {
                    if (value <= 22 && value >= 10)
                    {
                        _CunderVoltage = value;
                        ErrorVisibility = Visibility.Hidden;
                        OnPropertyChanged("CunderVoltage");
                    }
                }
                else
                {
                    // Zero is treated as the error state rather than rejected, so the field really
                    // becomes 0 and the view is notified of it.
                    _CunderVoltage = 0;
                    ErrorVisibility = Visibility.Visible;
                    OnPropertyChanged("CunderVoltage");
                }
            }
        }
        /// <summary>
        /// Follows the same pattern as CunderVoltage with a 30..60 range. 45 is stored and hides
        /// the error, and 0 is stored and shows it. 70 or 20 leaves the old value (40 at start) and
        /// ErrorVisibility as they were. Both setters share one ErrorVisibility, so it reflects
        /// whichever was set last.
        /// </summary>
        public ushort CLPMLevel
        {
            get { return _CLPMLevel; }
            set
            {
                if (value != 0)
                {
                    if (value <= 60 && value >= 30)
                    {
                        _CLPMLevel = value;
                        ErrorVisibility = Visibility.Hidden;
                        OnPropertyChanged("CLPMLevel");
                    }
                }
                else
                {
                    _CLPMLevel = 0;
                    ErrorVisibility = Visibility.Visible;
                    OnPropertyChanged("CLPMLevel");
                }
            }
        }

        protected string _uixtst;
        public string tst
        {
            set { _uixtst = value; OnPropertyChanged("tst"); }
            get { return _uixtst; }
        }

        protected string _uiatst;
        public string uiatst
        {
            set { _uiatst = value; OnPropertyChanged("uiatst"); }
            get { return _uiatst; }
        }

        protected string _bComActivity;
        public string bComActivity
        {
            set { _bComActivity = value; OnPropertyChanged("bComActivity"); }
            get { return _bComActivity; }
        }

        protected string _uiVin;
        public string uiVin
        {
            // From here on, the measurement setters take strings that are already formatted.
            // Convert.ToString on a string hands it back unchanged, so each setter stores what it
            // is given and notifies under its own name.
            set { _uiVin = Convert.ToString(value); OnPropertyChanged("uiVin"); }
            get { return _uiVin; }
        }

        protected string _uiVout;
        public string uiVout
        {
            set { _uiVout = Convert.ToString(value); OnPropertyChanged("uiVout"); }
            get { return _uiVout; }
        }
        protected string _uiIout;
        public string uiIout
        {
            set { _uiIout = Convert.ToString(value); OnPropertyChanged("uiIout"); }
            get { return _uiIout; }
        }

        protected string _uiVmtr;
        public string uiVmtr
        {
            set { _uiVmtr = Convert.ToString(value); OnPropertyChanged("uiVmtr"); }
            get { return _uiVmtr; }
        }
        protected string _uiTamb;
        public string uiTamb
        {
            set { _uiTamb = Convert.ToString(value); OnPropertyChanged("uiTamb"); }
            get { return _uiTamb; }
        }
        protected string _uiTmtr;
        public string uiTmtr
        {
            set { _uiTmtr = Convert.ToString(value); OnPropertyChanged("uiTmtr"); }
            get { return _uiTmtr; }
        }
        protected string _uiThs;
        public string uiThs
        {
            set { _uiThs = Convert.ToString(value); OnPropertyChanged("uiThs"); }
            get { return _uiThs; }
        }
        protected string _uiTint;
        public string uiTint
        {
            set { _uiTint = Convert.ToString(value); OnPropertyChanged("uiTint"); }
            get { return _uiTint; }
        }
        protected string _uiVjstc1;
        public string uiVjstc1
        {
            set { _uiVjstc1 = Convert.ToString(value);  OnPropertyChanged("uiVjstc1"); }
            get { return _uiVjstc1; }
        }
        protected string _uiVjstc2;
        public string uiVjstc2
        {
            set { _uiVjstc2 = Convert.ToString(value);  OnPropertyChanged("uiVjstc2"); }
            get { return _uiVjstc2; }
        }


        /// <summary>
        /// Null or empty input stores the placeholder "Not read" instead. Both branches notify, so
        /// clearing the revision still updates the view.
        /// </summary>
        public string sFWrev
        {
            get { return _sFWrev; }
            set 
            {
                if ((value != null) && (value != String.Empty))
                {
                    _sFWrev = Convert.ToString(value);
                    OnPropertyChanged("sFWrev");
                } 
                else
                {
                    _sFWrev = "Not read";
                    OnPropertyChanged("sFWrev");
                }
            }
        }
        /// <summary>
        /// FW_First, FW_Second and FW_Bootloader are plain storage with no notification.
        /// </summary>
        public string FW_First
        {
            get { return fw_First; }
            set { fw_First = value; }
        }
        public string FW_Second
        {
            get { return fw_second; }
            set { fw_second = value; } 
        }
        public string FW_Bootloader
        {
            get { return fw_bootloader; }
            set { fw_bootloader = value; }
        }
        protected string _sDebug;
        public string sDebug
        {
            get { return _sDebug; }
            set { _sDebug = Convert.ToString(value);  OnPropertyChanged("sDebug"); }
        }
        protected string _uiFanSpeedRpm1;
        public string uiFanSpeedRpm1
        {
            get { return _uiFanSpeedRpm1; }
            set { _uiFanSpeedRpm1 = value; OnPropertyChanged("uiFanSpeedRpm1"); }
        }
        protected string _uiFanSpeedRpm2;
        public string uiFanSpeedRpm2
        {
            get { return _uiFanSpeedRpm2; }
            set
            {
                _uiFanSpeedRpm2 = value; OnPropertyChanged("uiFanSpeedRpm2");
            }
        }
        /// <summary>
        /// PropertyChanged fires only when a whole new array is assigned. Writing into an element
        /// of the current array changes what the getter returns but sends no notification; the same
        /// holds for uiaCalibrationConstantsValues.
        /// </summary>
        public ushort[] uiaDebugStatusWords
        {
            get { return _uiaDebugStatusWords; }
            set { _uiaDebugStatusWords = value ; OnPropertyChanged("uiaDebugStatusWords"); }
        }
        protected ushort _uiStatusWord;
        public ushort uiStatusWord
        {
            get { return _uiStatusWord; }
            set { _uiStatusWord = value; OnPropertyChanged("uiStatusWord"); }
        }

        protected ushort _uiErrorIndicator1;
        public ushort uiErrorIndicator1
        {
            get { return _uiErrorIndicator1; }
            set { _uiErrorIndicator1 = value; OnPropertyChanged("uiErrorIndicator1"); }
        }

        protected ushort _uiErrorIndicator2;
        public ushort uiErrorIndicator2
        {
            get { return _uiErrorIndicator2; }
            set { _uiErrorIndicator2 = value; OnPropertyChanged("uiErrorIndicator2"); }
        }

        protected ushort _uiWarningIndicator;
        public ushort uiWarningIndicator
        {
            get { return _uiWarningIndicator; }
            set { _uiWarningIndicator = value; OnPropertyChanged("uiWarningIndicator"); }
        }

        protected ushort _uiControlWord;
        public ushort uiControlWord
        {
            get { return _uiControlWord; }
            set { _uiControlWord = value; OnPropertyChanged("uiControlWord"); }
        }
        protected ushort _uiShutdownWord;
        public ushort uiShutdownWord
        {
            get { return _uiShutdownWord; }
            set { _uiShutdownWord = value; OnPropertyChanged("uiShutdownWord"); }
        }
        public string sProductID
        {
            get { return _sProductID; }
            set 
            {
                if ((value != null) && (value != String.Empty))
                {
                    _sProductID = value;
                    OnPropertyChanged("sProductID");
                }
                else
                {
                    _sProductID = "Not read";
                    OnPropertyChanged("sProductID");
                }
            }
        }

        /// <summary>
        /// Shared by CunderVoltage and CLPMLevel, and notified on every set, even when the value is
        /// unchanged.
        /// </summary>
        public Visibility ErrorVisibility
        {
            get { return errorVisibility; }
            set
            {
                errorVisibility = value;
                OnPropertyChanged("ErrorVisibility");
            }
        }

        protected ushort _uiProductID;
        public ushort uiProductID
        {
            get { return _uiProductID; }
            set { _uiProductID = value; OnPropertyChanged("uiProductID"); }
        }
        protected byte _bHW_HWRevision;
        public byte bHW_HWRevision
        {
            get { return _bHW_HWRevision; }
            set { _bHW_HWRevision = value; OnPropertyChanged("bHW_HWRevision"); }
        }

        /// <summary>
        /// Text form of the hardware revision, kept apart from the byte in bHW_HWRevision; setting
        /// one does not update the other.
        /// </summary>
        protected string _bsHW_HWRevision = "Not Read";

        public string sbHW_HWRevision
        {
            get { return _bsHW_HWRevision; }
            set { _bsHW_HWRevision = value; OnPropertyChanged("sbHW_HWRevision"); }
        }

        protected byte _bHW_FWRevision;
        public byte bHW_FWRevision
        {
            get { return _bHW_FWRevision; }
            set { _bHW_FWRevision = value; OnPropertyChanged("bHW_FWRevision"); }
        }
        public ushort[] uiaCalibrationConstantsValues
        {
            get { return _uiaCalibrationConstantsValues; }
            set { _uiaCalibrationConstantsValues = value; OnPropertyChanged("uiaCalibrationConstantsValues"); }
        }
        /// <summary>
        /// WPF bindings match on the name string passed by OnPropertyChanged, so each setter's
        /// literal must equal its property name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        ushort uiExtendedCANMsgEnabled;
        ushort uiCANBusSpeedSelection;
        ushort uiEuUsNetwork;
        ushort uiOutVoltage;

        string fw_First;
        string fw_second;
        string fw_bootloader;
        /// <summary>
        /// The event has no handler until a listener subscribes. With none attached, setters still
        /// store their value and this simply returns.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Resets the live readings to empty strings and the status words to zero through their
        /// setters, so each one notifies. Identification values (sFWrev, sProductID, the
        /// revisions), the configuration properties and the calibration array are left as they are.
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
            // A fresh array is assigned rather than zeroing the old one, because only assignment
            // raises a notification.
            uiaDebugStatusWords = new ushort[4];
            uiStatusWord = 0;
            uiErrorIndicator1 = 0;
            uiWarningIndicator = 0;
            uiControlWord = 0;
            uiShutdownWord = 0;
        }
    }
}
