/*
 * Exposes a replaceable observable collection of rows, each holding four strings, for a view to
 * bind to. The collection reports added or removed rows itself, while the EepromContent setter
 * raises PropertyChanged only when the whole collection is swapped.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TCP3500_1048S101G
{
    public class Eeprom : INotifyPropertyChanged
    {
                
        public event PropertyChangedEventHandler PropertyChanged;
        private ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();
        public ObservableCollection<EepromData> EepromContent
        {
            get { return _EepromContent; }
            set { _EepromContent = value; OnPropertyChanged("EepromContent"); } 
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
