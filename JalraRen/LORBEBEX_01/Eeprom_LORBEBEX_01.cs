/*
 * Keeps EEPROM contents for display as an ObservableCollection of EepromData rows holding address
 * and values as text; adding or removing rows notifies through the collection, while replacing the
 * whole collection raises PropertyChanged for EepromContent.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace JalraRen.LORBEBEX_01
{
    public class Eeprom : INotifyPropertyChanged
    {
        private ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();

        // Events to react on property value changes
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<EepromData> EepromContent
        {
            get { return _EepromContent; }
            set
            {
                _EepromContent = value;
                OnPropertyChanged("EepromContent");
            }
        }

        // OnPropertyChanged creation   
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// Plain auto-properties with no change notification, so editing a row that is already shown
    /// raises no PropertyChanged.
    /// </summary>
    public class EepromData
    {
        public string sAddress { get; set; }
        public string sValDec { get; set; }
        public string sValHex { get; set; }
        public string sValAscii { get; set; }
    }
}
