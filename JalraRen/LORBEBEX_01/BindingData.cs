/*
 * Holds the values a data-bound view shows for numbered modules 1 to 3 and a DSP, and raises
 * PropertyChanged whenever a notifying property is assigned. Readings and text values are kept as
 * display strings, states and status words as ushort, and register blocks as ushort arrays whose
 * starting lengths are fixed here. Other code fills the object through the setters, and each
 * notifying setter passes its own property name to OnPropertyChanged, which a binding matches by
 * exact text. ClearBindingData empties the readings, counters and five status arrays, but leaves
 * states, revision, serial-number and calibration members as they are.
 */
using System;
using System.ComponentModel;

using WelviNix;

namespace JalraRen.LORBEBEX_01
{
    /// <summary>
    /// Implements INotifyPropertyChanged so that a view bound to an instance re-reads a property
    /// when that property's name arrives in PropertyChanged; the class itself does no parsing or
    /// formatting of the values it holds.
    /// </summary>
    public class BindingData : INotifyPropertyChanged
    {
        #region Data
        /// <summary>
        /// Backing text fields start as null and keep that value until their setter or
        /// ClearBindingData assigns them, so readers must allow for null as well as the empty
        /// string.
        /// </summary>
        private string _uiVin12_1;
        private string _uiVin23_1;
        private string _uiVin31_1;
        private string _uiVin12_2;
        private string _uiVin23_2;
        private string _uiVin31_2;
        private string _uiVin12_3;
        private string _uiVin23_3;
        private string _uiVin31_3;
        private string _uiVout_1;
        private string _uiIout_1;
        private string _uiTsec_1;

        private string _uiVout_2;
        private string _uiIout_2;
        private string _uiTsec_2;

        private string _uiVout_3;
        private string _uiIout_3;
        private string _uiTsec_3;

        private string _uiTrtd_1;
        private string _uiTcontroller_1;
        private string _uiTrtd_2;
        private string _uiTcontroller_2;

        /// <summary>
        /// State and shutdown-state fields start at 0, and ClearBindingData does not touch them, so
        /// they keep the last assigned value across a clear.
        /// </summary>
        private ushort _uiState1;
        private ushort _uiShutDownState1;
        private ushort _uiState2;
        private ushort _uiShutDownState2;
        private ushort _uiState3;
        private ushort _uiShutDownState3;
        /// <summary>
        /// Held as a string, and its setter stores the value as given, without the Convert.ToString
        /// call the other text setters use; for a string argument the stored result is the same.
        /// </summary>
        private string _bComActivity;

        private string _sFWrevDsp;
        private string _sFWrevModule1;
        private string _sFWrevModule2;
        private string _sFWrevModule3;
        private string _uiRchim1;
        private string _uiRchim2;
        private string _uiRchim3;
        private string _uiCalWeek;
        private string _uiCalYear;
        private string _hwRevision;
        private string _uiVchim1;
        private string _uiVchim2;
        private string _uiVchim3;
        private string _uiVCal1;
        private string _uiVCal2;
        private string _uiVCal3;

        /// <summary>
        /// Kept apart from uiVCal1 to uiVCal3: nothing in this class copies or compares the two
        /// sets, and ClearBindingData empties only the uiVCal set.
        /// </summary>
        private string _uiVCal1FromCaliData;
        private string _uiVCal2FromCaliData;
        private string _uiVCal3FromCaliData;

        private string _uiRelCounInput1;
        private string _uiRelCounInput2;
        private string _uiRelCounInput3;

        private string _uiRelCounOutput1;
        private string _uiRelCounOutput2;
        private string _uiRelCounOutput3;

        /// <summary>
        /// _sSN and the three FromCalibData text fields are independent values; none is derived
        /// from another here, and ClearBindingData leaves all four unchanged.
        /// </summary>
        private string _sSN;
        private string _sSNFromCalibData;
        private string _sProdYearFromCalibData;
        private string _sProdWeekFromCalibData;

        private ushort _uiStatusWord;
        private ushort _uiMainStatus;

        private ushort _uiErrorIndicator1;
        private ushort _uiErrorIndicator2;
        private ushort _uiWarningIndicator;

        private ushort _uiControlWord;
        private ushort _uiShutdownWord;

        /// <summary>
        /// Arrays are allocated at construction so a bound view reads zeros rather than null before
        /// the first update; ClearBindingData later reallocates the first five at these same sizes
        /// of 4, 4, 4, 4 and 2.
        /// </summary>
        private ushort[] _uiaDebugStatusWords = new ushort[4];
        private ushort[] _uiaStatusWords1 = new ushort[4];
        private ushort[] _uiaStatusWords2 = new ushort[4];
        private ushort[] _uiaStatusWords3 = new ushort[4];
        private ushort[] _uiaStatusWords4 = new ushort[2];
        private ushort[] _uiaStatusFaultDspWord = new ushort[2];
        private ushort[] _uiaStatusGlobalDspWord = new ushort[2];

        /// <summary>
        /// Live calibration blocks are 35 words for each of modules 1 to 3 and 32 for the DSP; the
        /// Eeprom arrays below have matching lengths, so the same index fits both blocks of a pair.
        /// </summary>
        private ushort[] _uiaCalibrationConstantsValuesModule1 = new ushort[35];
        private ushort[] _uiaCalibrationConstantsValuesModule2 = new ushort[35];
        private ushort[] _uiaCalibrationConstantsValuesModule3 = new ushort[35];
        private ushort[] _uiaCalibrationConstantsValuesDsp = new ushort[32];

        private ushort[] _uiaCalibrationConstantsValuesEepromModule1 = new ushort[35];
        private ushort[] _uiaCalibrationConstantsValuesEepromModule2 = new ushort[35];
        private ushort[] _uiaCalibrationConstantsValuesEepromModule3 = new ushort[35];
        private ushort[] _uiaCalibrationConstantsValuesEepromDsp = new ushort[32];  
        
        #endregion

        #region public
        /// <summary>
        /// Stays null while no listener is attached, which OnPropertyChanged checks before raising
        /// it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public string bComActivity
        {
            get { return _bComActivity; }
            set { _bComActivity = value; OnPropertyChanged("bComActivity"); }
        }

        /// <summary>
        /// Convert.ToString on a string returns that same string, null included, so these text
        /// setters store the value unchanged and then notify; no number formatting happens here.
        /// </summary>
        public string uiVin12_1
        {
            get { return _uiVin12_1; }
            set { _uiVin12_1 = Convert.ToString(value); OnPropertyChanged("uiVin12_1"); }
        }

        public string uiVin23_1
        {
            get { return _uiVin23_1; }
            set { _uiVin23_1 = Convert.ToString(value); OnPropertyChanged("uiVin23_1"); }
        }

        public string uiVin31_1
        {
            get { return _uiVin31_1; }
            set { _uiVin31_1 = Convert.ToString(value); OnPropertyChanged("uiVin31_1"); }
        }

        public string uiVin12_2
        {
            get { return _uiVin12_2; }
            set { _uiVin12_2 = Convert.ToString(value); OnPropertyChanged("uiVin12_2"); }
        }

        public string uiVin23_2
        {
            get { return _uiVin23_2; }
            set { _uiVin23_2 = Convert.ToString(value); OnPropertyChanged("uiVin23_2"); }
        }

        public string uiVin31_2
        {
            get { return _uiVin31_2; }
            set { _uiVin31_2 = Convert.ToString(value); OnPropertyChanged("uiVin31_2"); }
        }

        public string uiVin12_3
        {
            get { return _uiVin12_3; }
            set { _uiVin12_3 = Convert.ToString(value); OnPropertyChanged("uiVin12_3"); }
        }

        public string uiVin23_3
        {
            get { return _uiVin23_3; }
            set { _uiVin23_3 = Convert.ToString(value); OnPropertyChanged("uiVin23_3"); }
        }

        public string uiVin31_3
        {
            get { return _uiVin31_3; }
            set { _uiVin31_3 = Convert.ToString(value); OnPropertyChanged("uiVin31_3"); }
        }

        /// <summary>
        /// Like every text property here, assigning the same text again still raises
        /// PropertyChanged, since no setter compares the old and new values.
        /// </summary>
        public string uiVout_1
        {
            get { return _uiVout_1; }
            set { _uiVout_1 = Convert.ToString(value); OnPropertyChanged("uiVout_1"); }
        }

        public string uiIout_1
        {
            get { return _uiIout_1; }
            set { _uiIout_1 = Convert.ToString(value); OnPropertyChanged("uiIout_1"); }
        }

        public string uiTsec_1
        {
            get { return _uiTsec_1; }
            set { _uiTsec_1 = Convert.ToString(value); OnPropertyChanged("uiTsec_1"); }
        }

        public string uiVout_2
        {
            get { return _uiVout_2; }
            set { _uiVout_2 = Convert.ToString(value); OnPropertyChanged("uiVout_2"); }
        }

        public string uiIout_2
        {
            get { return _uiIout_2; }
            set { _uiIout_2 = Convert.ToString(value); OnPropertyChanged("uiIout_2"); }
        }

        public string uiTsec_2
        {
            get { return _uiTsec_2; }
            set { _uiTsec_2 = Convert.ToString(value); OnPropertyChanged("uiTsec_2"); }
        }

        public string uiVout_3
        {
            get { return _uiVout_3; }
            set { _uiVout_3 = Convert.ToString(value); OnPropertyChanged("uiVout_3"); }
        }

        public string uiIout_3
        {
            get { return _uiIout_3; }
            set { _uiIout_3 = Convert.ToString(value); OnPropertyChanged("uiIout_3"); }
        }

        public string uiTsec_3
        {
            get { return _uiTsec_3; }
            set { _uiTsec_3 = Convert.ToString(value); OnPropertyChanged("uiTsec_3"); }
        }

        /// <summary>
        /// uiTrtd and uiTcontroller exist for indexes 1 and 2 only, unlike the three-per-module
        /// readings above; ClearBindingData resets all four.
        /// </summary>
        public string uiTrtd_1
        {
            get { return _uiTrtd_1; }
            set { _uiTrtd_1 = Convert.ToString(value); OnPropertyChanged("uiTrtd_1"); }
        }

        public string uiTcontroller_1
        {
            get { return _uiTcontroller_1; }
            set { _uiTcontroller_1 = Convert.ToString(value); OnPropertyChanged("uiTcontroller_1"); }
        }

        public string uiTrtd_2
        {
            get { return _uiTrtd_2; }
            set { _uiTrtd_2 = Convert.ToString(value); OnPropertyChanged("uiTrtd_2"); }
        }

        public string uiTcontroller_2
        {
            get { return _uiTcontroller_2; }
            set { _uiTcontroller_2 = Convert.ToString(value); OnPropertyChanged("uiTcontroller_2"); }
        }
        /// <summary>
        /// The sFWrev, uiRchim, uiVchim and hwRevision values are not reset by ClearBindingData, so
        /// they keep the last values assigned.
        /// </summary>
        public string sFWrevDsp
        {
            get { return _sFWrevDsp; }
            set { _sFWrevDsp = Convert.ToString(value); OnPropertyChanged("sFWrevDsp"); }
        }

        public string sFWrevModule1
        {
            get { return _sFWrevModule1; }
            set { _sFWrevModule1 = Convert.ToString(value); OnPropertyChanged("sFWrevModule1"); }
        }

        public string sFWrevModule2
        {
            get { return _sFWrevModule2; }
            set { _sFWrevModule2 = Convert.ToString(value); OnPropertyChanged("sFWrevModule2"); }
        }

        public string sFWrevModule3
        {
            get { return _sFWrevModule3; }
            set { _sFWrevModule3 = Convert.ToString(value); OnPropertyChanged("sFWrevModule3"); }
        }

        public string uiRchim1
        {
            get { return _uiRchim1; }
            set { _uiRchim1 = Convert.ToString(value); OnPropertyChanged("uiRchim1"); }
        }

        public string uiRchim2
        {
            get { return _uiRchim2; }
            set { _uiRchim2 = Convert.ToString(value); OnPropertyChanged("uiRchim2"); }
        }

        public string uiRchim3
        {
            get { return _uiRchim3; }
            set { _uiRchim3 = Convert.ToString(value); OnPropertyChanged("uiRchim3"); }
        }

        public string uiVchim1
        {
            get { return _uiVchim1; }
            set { _uiVchim1 = Convert.ToString(value); OnPropertyChanged("uiVchim1"); }
        }

        public string uiVchim2
        {
            get { return _uiVchim2; }
            set { _uiVchim2 = Convert.ToString(value); OnPropertyChanged("uiVchim2"); }
        }

        public string uiVchim3
        {
            get { return _uiVchim3; }
            set { _uiVchim3 = Convert.ToString(value); OnPropertyChanged("uiVchim3"); }
        }

        public string uiVCal1
        {
            get { return _uiVCal1; }
            set { _uiVCal1 = Convert.ToString(value); OnPropertyChanged("uiVCal1"); }
        }

        public string uiVCal2
        {
            get { return _uiVCal2; }
            set { _uiVCal2 = Convert.ToString(value); OnPropertyChanged("uiVCal2"); }
        }

        public string uiVCal3
        {
            get { return _uiVCal3; }
            set { _uiVCal3 = Convert.ToString(value); OnPropertyChanged("uiVCal3"); }
        }

        /// <summary>
        /// The six uiRelCoun values are stored as text like the readings, and nothing here counts
        /// or accumulates them; ClearBindingData resets all six.
        /// </summary>
        public string uiRelCounInput1
        {
            get { return _uiRelCounInput1; }
            set { _uiRelCounInput1 = Convert.ToString(value); OnPropertyChanged("uiRelCounInput1"); }
        }

        public string uiRelCounInput2
        {
            get { return _uiRelCounInput2; }
            set { _uiRelCounInput2 = Convert.ToString(value); OnPropertyChanged("uiRelCounInput2"); }
        }

        public string uiRelCounInput3
        {
            get { return _uiRelCounInput3; }
            set { _uiRelCounInput3 = Convert.ToString(value); OnPropertyChanged("uiRelCounInput3"); }
        }

        public string uiRelCounOutput1
        {
            get { return _uiRelCounOutput1; }
            set { _uiRelCounOutput1 = Convert.ToString(value); OnPropertyChanged("uiRelCounOutput1"); }
        }

        public string uiRelCounOutput2
        {
            get { return _uiRelCounOutput2; }
            set { _uiRelCounOutput2 = Convert.ToString(value); OnPropertyChanged("uiRelCounOutput2"); }
        }

        public string uiRelCounOutput3
        {
            get { return _uiRelCounOutput3; }
            set { _uiRelCounOutput3 = Convert.ToString(value); OnPropertyChanged("uiRelCounOutput3"); }
        }

        /// <summary>
        /// uiCalWeek and uiCalYear are free text with no range or format check, so any string
        /// assigned is kept and shown as is.
        /// </summary>
        public string uiCalWeek
        {
            get { return _uiCalWeek; }
            set { _uiCalWeek = Convert.ToString(value); OnPropertyChanged("uiCalWeek"); }
        }

        public string uiCalYear
        {
            get { return _uiCalYear; }
            set { _uiCalYear = Convert.ToString(value); OnPropertyChanged("uiCalYear"); }
        }

        public string hwRevision
        {
            get { return _hwRevision; }
            set { _hwRevision = Convert.ToString(value); OnPropertyChanged("hwRevision"); }
        }

        /// <summary>
        /// sSN and sSNFromCalibData are separate properties; setting one neither updates nor
        /// notifies the other.
        /// </summary>
        public string sSN
        {
            get { return _sSN; }
            set { _sSN = Convert.ToString(value); OnPropertyChanged("sSN"); }
        }

        public string sSNFromCalibData
        {
            get { return _sSNFromCalibData; }
            set { _sSNFromCalibData = Convert.ToString(value); OnPropertyChanged("sSNFromCalibData"); }
        }

        public string sProdWeekFromCalibData
        {
            get { return _sProdWeekFromCalibData; }
            set { _sProdWeekFromCalibData = Convert.ToString(value); OnPropertyChanged("sProdWeekFromCalibData"); }
        }

        public string sProdYearFromCalibData
        {
            get { return _sProdYearFromCalibData; }
            set { _sProdYearFromCalibData = Convert.ToString(value); OnPropertyChanged("sProdYearFromCalibData"); }
        }

        public string uiVCal1FromCaliData
        {
            get { return _uiVCal1FromCaliData; }
            set { _uiVCal1FromCaliData = Convert.ToString(value); OnPropertyChanged("uiVCal1FromCaliData"); }
        }

        public string uiVCal2FromCaliData
        {
            get { return _uiVCal2FromCaliData; }
            set { _uiVCal2FromCaliData = Convert.ToString(value); OnPropertyChanged("uiVCal2FromCaliData"); }
        }

        public string uiVCal3FromCaliData
        {
            get { return _uiVCal3FromCaliData; }
            set { _uiVCal3FromCaliData = Convert.ToString(value); OnPropertyChanged("uiVCal3FromCaliData"); }
        }

        public ushort uiMainStatus
        {
            get { return _uiMainStatus; }
            set { _uiMainStatus = value; }
        }

        /// <summary>
        /// Array properties notify only when an array is assigned; writing into an element of the
        /// returned array changes the data without any PropertyChanged, so code updating in place
        /// must assign the array again to refresh bindings.
        /// </summary>
        public ushort[] uiaDebugStatusWords
        {
            get { return _uiaDebugStatusWords; }
            set { _uiaDebugStatusWords = value; OnPropertyChanged("uiaDebugStatusWords"); }
        }

        /// <summary>
        /// A single ushort rather than an array; its setter raises PropertyChanged for each
        /// assignment, including a repeat of the current value.
        /// </summary>
        public ushort uiStatusWord
        {
            get { return _uiStatusWord; }
            set { _uiStatusWord = value; OnPropertyChanged("uiStatusWord"); }
        }
        /// <summary>
        /// No length or null check is made, so a caller can replace this four-word array with one
        /// of any length or with null, and readers get whatever was assigned.
        /// </summary>
        public ushort[] uiaStatusWords1
        {
            get { return _uiaStatusWords1; }
            set { _uiaStatusWords1 = value; OnPropertyChanged("uiaStatusWords1"); }
        }
        public ushort[] uiaStatusWords2
        {
            get { return _uiaStatusWords2; }
            set { _uiaStatusWords2 = value; OnPropertyChanged("uiaStatusWords2"); }
        }
        public ushort[] uiaStatusWords3
        {
            get { return _uiaStatusWords3; }
            set { _uiaStatusWords3 = value; OnPropertyChanged("uiaStatusWords3"); }
        }
        public ushort[] uiaStatusWords4
        {
            get { return _uiaStatusWords4; }
            set { _uiaStatusWords4 = value; OnPropertyChanged("uiaStatusWords4"); }
        }
        public ushort[] uiaStatusFaultDspWord
        {
            get { return _uiaStatusFaultDspWord; }
            set { _uiaStatusFaultDspWord = value; OnPropertyChanged("uiaStatusFaultDspWord"); }
        }
        public ushort[] uiaStatusGlobalDspWord
        {
            get { return _uiaStatusGlobalDspWord; }
            set { _uiaStatusGlobalDspWord = value; OnPropertyChanged("uiaStatusGlobalDspWord"); }
        }
        /// <summary>
        /// The getter hands out the stored reference, so code that kept an earlier result still
        /// holds the old array after a setter replaces it.
        /// </summary>
        public ushort[] uiaCalibrationConstantsValuesModule1
        {
            get { return _uiaCalibrationConstantsValuesModule1; }
            set { _uiaCalibrationConstantsValuesModule1 = value; OnPropertyChanged("uiaCalibrationConstantsValuesModule1"); }
        }
        public ushort[] uiaCalibrationConstantsValuesModule2
        {
            get { return _uiaCalibrationConstantsValuesModule2; }
            set { _uiaCalibrationConstantsValuesModule2 = value; OnPropertyChanged("uiaCalibrationConstantsValuesModule2"); }
        }
        public ushort[] uiaCalibrationConstantsValuesModule3
        {
            get { return _uiaCalibrationConstantsValuesModule3; }
            set { _uiaCalibrationConstantsValuesModule3 = value; OnPropertyChanged("uiaCalibrationConstantsValuesModule3"); }
        }
        public ushort[] uiaCalibrationConstantsValuesDsp
        {
            get { return _uiaCalibrationConstantsValuesDsp; }
            set { _uiaCalibrationConstantsValuesDsp = value; OnPropertyChanged("uiaCalibrationConstantsValuesDsp"); }
        }

        #region eeprom data
        /// <summary>
        /// Eeprom blocks are stored separately from the live blocks above; nothing in this class
        /// copies one into the other or notifies for both at once.
        /// </summary>
        public ushort[] uiaCalibrationConstantsValuesEepromModule1
        {
            get { return _uiaCalibrationConstantsValuesEepromModule1; }
            set { _uiaCalibrationConstantsValuesEepromModule1 = value; OnPropertyChanged("uiaCalibrationConstantsValuesEepromModule1"); }
        }
        public ushort[] uiaCalibrationConstantsValuesEepromModule2
        {
            get { return _uiaCalibrationConstantsValuesEepromModule2; }
            set { _uiaCalibrationConstantsValuesEepromModule2 = value; OnPropertyChanged("uiaCalibrationConstantsValuesEepromModule2"); }
        }
        public ushort[] uiaCalibrationConstantsValuesEepromModule3
        {
            get { return _uiaCalibrationConstantsValuesEepromModule3; }
            set { _uiaCalibrationConstantsValuesEepromModule3 = value; OnPropertyChanged("uiaCalibrationConstantsValuesEepromModule3"); }
        }
        public ushort[] uiaCalibrationConstantsValuesEepromDsp
        {
            get { return _uiaCalibrationConstantsValuesEepromDsp; }
            set { _uiaCalibrationConstantsValuesEepromDsp = value; OnPropertyChanged("uiaCalibrationConstantsValuesEepromDsp"); }
        }
        #endregion

        /// <summary>
        /// State setters store and then notify on each assignment; ClearBindingData leaves these
        /// and the shutdown states as they are, so a view keeps the last state until new values
        /// arrive.
        /// </summary>
        public ushort uiState1
        {
            get { return _uiState1; }
            set
            {
                _uiState1 = value;
                OnPropertyChanged("uiState1");
            }
        }

        public ushort uiState2
        {
            get { return _uiState2; }
            set
            {
                _uiState2 = value;
                OnPropertyChanged("uiState2");
            }
        }

        public ushort uiState3
        {
            get { 
                return _uiState3; 
            }
            set
            { 
                _uiState3 = value;
                OnPropertyChanged("uiState3");
            }
        }

        /// <summary>
        /// Shutdown-state setters follow the same store-then-notify pattern, with no check on the
        /// range of the ushort.
        /// </summary>
        public ushort uiShutDownState1
        {
            get { return _uiShutDownState1; }
            set
            {
                _uiShutDownState1 = value;
                OnPropertyChanged("uiShutDownState1");

            }
        }

        public ushort uiShutDownState2
        {
            get { return _uiShutDownState2; }
            set
            {
                _uiShutDownState2 = value;
                OnPropertyChanged("uiShutDownState2");
            }
        }

        public ushort uiShutDownState3
        {
            get { return _uiShutDownState3; }
            set
            {
                _uiShutDownState3 = value;
                OnPropertyChanged("uiShutDownState3");
            }
        }

        // OnPropertyChanged creation   
        protected void OnPropertyChanged(string name)
        {
            // With no listener attached the event is null and the call does nothing, so setters
            // work before any view binds.
            if (PropertyChanged != null)
            {
                // The sender is this object and the name is the string given by the setter;
                // bindings match it against their property name, so the text has to equal the
                // property name exactly.
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        /// <summary>
        /// Every reset goes through a property setter, so listeners get one PropertyChanged per
        /// assignment, 39 in all, in the order written below.
        /// </summary>
        public void ClearBindingData()
        {
            uiVin12_1 = "";
            uiVin23_1 = "";
            uiVin31_1 = "";
            uiVout_1 = "";
            uiIout_1 = "";
            uiTsec_1 = "";

            uiVin12_2 = "";
            uiVin23_2 = "";
            uiVin31_2 = "";
            uiVout_2 = "";
            uiIout_2 = "";
            uiTsec_2 = "";


            uiVin12_3 = "";
            uiVin23_3 = "";
            uiVin31_3 = "";
            uiVout_3 = "";
            uiIout_3 = "";
            uiTsec_3 = "";


            uiTrtd_1 = "";
            uiTcontroller_1 = "";
            uiTrtd_2 = "";
            uiTcontroller_2 = "";

            // uiVCal1 to uiVCal3 are cleared here, while uiVCal1FromCaliData to
            // uiVCal3FromCaliData keep their values.
            bComActivity = "";
            uiCalWeek = "";
            uiCalYear = "";
            uiVCal1 = "";
            uiVCal2 = "";
            uiVCal3 = "";

            uiRelCounInput1 = "";
            uiRelCounInput2 = "";
            uiRelCounInput3 = " ";
            uiRelCounOutput1 = "";
            uiRelCounOutput2 = "";
            uiRelCounOutput3 = "";

            // Assigning new zeroed arrays passes through the setters and so raises
            // PropertyChanged, which zeroing the existing elements would not; the two DSP word
            // arrays and the calibration blocks are left as they are.
            uiaDebugStatusWords = new ushort[4];
            uiaStatusWords1 = new ushort[4];
            uiaStatusWords2 = new ushort[4];
            uiaStatusWords3 = new ushort[4];
            uiaStatusWords4 = new ushort[2];
        }
    }
}
