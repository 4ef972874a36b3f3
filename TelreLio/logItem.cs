/*
 * Holds one line of the updater's log for the window's list box; setting sMessage to a new value
 * raises PropertyChanged so a bound item refreshes.
 */
using System.ComponentModel;

namespace TelreLio
{
    public class logItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private string _sMessage;

        public string sMessage
        {
            get
            {
                return _sMessage;
            }
            set
            {
                // Equal values are ignored, so no event fires.
                if (_sMessage != value)
                {
                    _sMessage = value;
                    NotifyPropertyChanged("sMessage");
                }
            }
        }


        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
