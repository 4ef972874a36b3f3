/*
 * Eeprom holds an ObservableCollection of EepromData rows, each with four string properties.
 * Replacing the whole collection raises PropertyChanged, while adding or removing rows is
 * announced by the collection's own change events.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace JalraRen.LORBEBEX_01
{
    public class Eeprom : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();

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

    /// <summary>
    /// These rows are plain auto-properties with no change notification, so editing a row that is
    /// already shown does not refresh a bound view.
    /// </summary>
    public class EepromData
    {
        public string sAddress { get; set; }
        public string sValDec { get; set; }
        public string sValHex { get; set; }
        public string sValAscii { get; set; }
    }  
}
