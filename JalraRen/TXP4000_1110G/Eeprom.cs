/*
 * Exposes a list of EEPROM rows for binding. Eeprom raises PropertyChanged only when the whole
 * EepromContent collection is replaced, while the ObservableCollection itself announces rows being
 * added or removed. EepromData is four plain string properties with no change events, so editing a
 * row after it is shown does not refresh the view.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace JalraRen.TXP4000_1110G
{
    //Binding Eeprom Content.
    public class Eeprom : INotifyPropertyChanged
    {
        private ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();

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

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    public class EepromData
    {
        public string sAddress { get; set; }
        public string sValDec { get; set; }
        public string sValHex { get; set; }
        public string sValAscii { get; set; }
    }
}
