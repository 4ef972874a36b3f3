using System.Collections.ObjectModel;
using System.ComponentModel;

namespace JalraRen.TCP3500_H048G
{
	// This class is storaging EEPROM table: data, HEX value ot the data, DEC value of the data and readable description if needed
	public class Eeprom : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		// This is EEPROM data entry
		private ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();

		public ObservableCollection<EepromData> EepromContent
		{
			get { return this._EepromContent; }
			set
			{
				this._EepromContent = value;
				this.OnPropertyChanged("EepromContent");
			}
		}

		// NotifyPropertyChanged will raise the PropertyChanged event passing the
		// source property that is being updated.
		protected void OnPropertyChanged(string name)
		{
			// No handler attached means no notification is sent.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
