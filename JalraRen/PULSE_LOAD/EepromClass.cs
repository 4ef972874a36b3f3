using System.Collections.ObjectModel;
using System.ComponentModel;

namespace JalraRen.PULSE_LOAD
{
    /// <summary>
    /// Holds the EEPROM table rows; adding or removing rows notifies through ObservableCollection.
    /// </summary>
    public class Eeprom : INotifyPropertyChanged    //<- this class created to be use for storing EEPROM data to array
    {
        public event PropertyChangedEventHandler PropertyChanged;
        ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();
        public ObservableCollection<EepromData> EepromContent { get { return _EepromContent; } set { _EepromContent = value; OnPropertyChanged("EepromContent"); } }
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
    /// <summary>
    /// One EEPROM row as text; it has no change notification, so later edits to a row are not
    /// pushed to the screen.
    /// </summary>
    public class EepromData     //<- this class created to be used for EEPROM addresss and data formatting
    {
        public string sAddress { get; set; }
        public string sValDec { get; set; }
        public string sValHex { get; set; }
        public string sValAscii { get; set; }
    }
    /// <summary>
    /// Plain properties, so a later change to bSelected or uiFwRevision is not pushed to bindings.
    /// </summary>
    public class ConnectedDevice
    {
        public string sAddress { get; set; }
        public ushort uiFwRevision { get; set; }
        public bool bSelected { get; set; }
    }
}
