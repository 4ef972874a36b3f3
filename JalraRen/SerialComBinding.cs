/*
 * Exposes one activity flag to WPF binding and raises PropertyChanged on every set, even when the
 * value has not changed; COMport clears the flag whenever a read finds its receive ring empty.
 */
using System.ComponentModel;

namespace JalraRen
{
    public class SerialComBinding : INotifyPropertyChanged
    {
        private bool _bComActivity;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool bComActivity
        {
            get { return _bComActivity; }
            set
            {
                _bComActivity = value;
                OnPropertyChanged("bComActivity");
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
}
