/*
 * Holds the read-back values, status words, control word and EEPROM contents of a TLP7000_H048
 * device for data binding. Only the EepromContent setter raises PropertyChanged on its own. The
 * array properties can be replaced or changed element by element without any notification, so
 * bound views see those changes only after UpdateAllPropertyChanged is called.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ZennoTec;
namespace GardeRex_Devices.TLP7000_H048
{
    public class BindingData_TLP7000_H048 : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private ReadBackValue[] _ReadBackValues;

        public ReadBackValue[] ReadBackValues
        {
            get { return _ReadBackValues; }
            set { _ReadBackValues = value; }
        }

        /// <summary>
        /// With no argument, CallerMemberName fills in the name of the calling property or method.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// An empty property name signals to INotifyPropertyChanged listeners that every property
        /// may have changed, so bound views re-read all of them.
        /// </summary>
        public void UpdateAllPropertyChanged()
        {
            string s = "";
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(s));
            }
        }

        /// <summary>
        /// Each array is created at its listed length: two or three words per status group, one
        /// GPIO byte and one control word. The setters accept arrays of any length in their place.
        /// </summary>
        private UInt16[] _StatusWordsOverallStatusSig = new UInt16[2];
        private UInt16[] _StatusWordsOverallStatusAC = new UInt16[2];
        private UInt16[] _StatusWordsOverallStatusDC = new UInt16[2];
        private UInt16[] _StatusWordsDetailedStatusSig = new UInt16[2];
        private UInt16[] _StatusWordsDetailedStatusAC = new UInt16[2];
        private UInt16[] _StatusWordsDetailedStatusDC = new UInt16[2];
        private UInt16[] _StatusWordsErrorSig = new UInt16[3];
        private UInt16[] _StatusWordsErrorAC = new UInt16[3];
        private UInt16[] _StatusWordsErrorDC = new UInt16[3];
        private UInt16[] _StatusWordsWarningSig = new UInt16[2];
        private UInt16[] _StatusWordsWarningAC = new UInt16[2];
        private UInt16[] _StatusWordsWarningDC = new UInt16[2];
        private byte[] _StatusWordsGPIOStatus = new byte[1];
        private UInt16[] _uiControlWord = new UInt16[1];

        private ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();

        public UInt16[] StatusWordsOverallStatusSig { get => _StatusWordsOverallStatusSig; set => _StatusWordsOverallStatusSig = value; }
        public UInt16[] StatusWordsOverallStatusAC { get => _StatusWordsOverallStatusAC; set => _StatusWordsOverallStatusAC = value; }
        public UInt16[] StatusWordsOverallStatusDC { get => _StatusWordsOverallStatusDC; set => _StatusWordsOverallStatusDC = value; }
        public UInt16[] StatusWordsDetailedStatusSig { get => _StatusWordsDetailedStatusSig; set => _StatusWordsDetailedStatusSig = value; }
        public UInt16[] StatusWordsDetailedStatusAC { get => _StatusWordsDetailedStatusAC; set => _StatusWordsDetailedStatusAC = value; }
        public UInt16[] StatusWordsDetailedStatusDC { get => _StatusWordsDetailedStatusDC; set => _StatusWordsDetailedStatusDC = value; }
        public UInt16[] StatusWordsErrorSig { get => _StatusWordsErrorSig; set => _StatusWordsErrorSig = value; }
        public UInt16[] StatusWordsErrorAC { get => _StatusWordsErrorAC; set => _StatusWordsErrorAC = value; }
        public UInt16[] StatusWordsErrorDC { get => _StatusWordsErrorDC; set => _StatusWordsErrorDC = value; }
        public UInt16[] StatusWordsWarningSig { get => _StatusWordsWarningSig; set => _StatusWordsWarningSig = value; }
        public UInt16[] StatusWordsWarningAC { get => _StatusWordsWarningAC; set => _StatusWordsWarningAC = value; }
        public UInt16[] StatusWordsWarningDC { get => _StatusWordsWarningDC; set => _StatusWordsWarningDC = value; }
        public byte[] StatusWordsGPIOStatus { get => _StatusWordsGPIOStatus; set => _StatusWordsGPIOStatus = value; }
        public ushort[] uiControlWord { get => _uiControlWord; set => _uiControlWord = value; }
        /// <summary>
        /// Replacing the whole collection raises a notification. Adding or removing items raises
        /// only the ObservableCollection's own change events.
        /// </summary>
        public ObservableCollection<EepromData> EepromContent
        {
            get
            {
                return _EepromContent;
            }
            set
            {
                this._EepromContent = value;
                OnPropertyChanged("EepromContent");
            }
        }
    }
}
