/*
 * Holds the state a WPF view binds to during upload, log read, log erase and force boot. Each
 * settable property stores its value and raises PropertyChanged through OnPropertyChanged, which
 * stays silent while IsEnabledPropertyChanged is false. Each of the four in-progress flags also
 * raises the computed UploaderInProgress and UploaderNotInProgress, since those have no setters to
 * announce their own change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FenriTro
{
    public class BindingData : INotifyPropertyChanged
    {

        private double _ProgressMax = 1;
        private double _ProgressVal;
        private string _UploadLog = "";
        private bool _UploadInProgress;
        private bool _LogReadInProgress;
        private bool _LogEraseInProgress;
        private bool _ForceBootInProgress;
        private string _FilePath = "";
        private bool _LogIsReaded;
        /// <summary>
        /// Starts as Visible, the default Visibility value, until ConfigDataChanged in
        /// base_Uploader sets it.
        /// </summary>
        private System.Windows.Visibility _EraseLogVisibility; 

        /// <summary>
        /// When false, setters still store values but raise nothing, and nothing raises the skipped
        /// names later, so bound controls show old values until the property is set again.
        /// </summary>
        public bool IsEnabledPropertyChanged = true;

        public event PropertyChangedEventHandler PropertyChanged;
        public double ProgressMax
        {
            get { return _ProgressMax; }
            set
            {
                _ProgressMax = value;
                OnPropertyChanged("ProgressMax");
            }
        }

        public double ProgressVal
        {
            get { return _ProgressVal; }
            set
            {
                _ProgressVal = value;
                OnPropertyChanged("ProgressVal");
            }
        }

        public string UploadLog
        {
            get { return _UploadLog; }
            set
            {
                _UploadLog = value;
                OnPropertyChanged("UploadLog");
            }
        }

        public bool UploadInProgress
        {
            get { return _UploadInProgress; }
            set
            {
                _UploadInProgress = value;
                OnPropertyChanged("UploadInProgress");
                // Raising the two computed names here is the only thing that refreshes them; a
                // flag added to their getters needs the same pair of calls in its setter.
                OnPropertyChanged("UploaderNotInProgress");
                OnPropertyChanged("UploaderInProgress");
            }
        }

        public bool LogReadInProgress
        {
            get { return _LogReadInProgress; }
            set
            {
                _LogReadInProgress = value;
                OnPropertyChanged("LogReadInProgress");
                OnPropertyChanged("UploaderNotInProgress");
                OnPropertyChanged("UploaderInProgress");
            }
        }

        public bool LogEraseInProgress
        {
            get { return _LogEraseInProgress; }
            set
            {
                _LogEraseInProgress = value;
                OnPropertyChanged("LogEraseInProgress");
                OnPropertyChanged("UploaderNotInProgress");
                OnPropertyChanged("UploaderInProgress");
            }
        }

        public bool ForceBootInProgress
        {
            get { return _ForceBootInProgress; }
            set
            {
                _ForceBootInProgress = value;
                OnPropertyChanged("ForceBootInProgress");
                OnPropertyChanged("UploaderNotInProgress");
                OnPropertyChanged("UploaderInProgress");
            }
        }
        public bool UploaderInProgress
        {
            get
            {
                // True when at least one of the four in-progress flags is set.
                if (LogReadInProgress || UploadInProgress || LogEraseInProgress || ForceBootInProgress)
                    return true;
                else
                    return false;
            }
        }

        public bool UploaderNotInProgress
        {
            get
            {
                // Exact inverse of UploaderInProgress, as a separate property for bindings that
                // need the negated value.
                if (LogReadInProgress || UploadInProgress || LogEraseInProgress || ForceBootInProgress)
                    return false;
                else
                    return true;
            }
        }
        public string FilePath
        {
            get { return _FilePath; }
            set
            {
                _FilePath = value;
                OnPropertyChanged("FilePath");
            }
        }
        public bool LogIsReaded
        {
            get { return _LogIsReaded; }
            set
            {
                _LogIsReaded = value;
                OnPropertyChanged("LogIsReaded");
            }
        }

        public System.Windows.Visibility EraseLogVisibility
        {
            get { return _EraseLogVisibility; }
            set
            {
                _EraseLogVisibility = value;
                OnPropertyChanged("EraseLogVisibility");
            }
        }

        /// <summary>
        /// The setters pass names explicitly; the CallerMemberName default fills in the calling
        /// member only when the argument is omitted, and names must match property names for
        /// bindings to refresh.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if(IsEnabledPropertyChanged)
                if (this.PropertyChanged != null)
                    this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
