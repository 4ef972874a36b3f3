/*
 * Raises PropertyChanged so bound views can follow changes. SetProperty stores a value and
 * notifies only when it changes, OnPropertyChanged notifies for one property, and
 * UpdateAllPropertyChanged raises the event with an empty name.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GardeRex_Devices
{
    public class BindingBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When called from a property setter, CallerMemberName fills propertyName with that
        /// property's name.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Object.Equals accepts null on both sides, so assigning null over null returns false
            // and raises nothing.
            if (Object.Equals(storage, value))
                return false;

            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>       
        /// This method notifies all property have been changed.
        /// </summary>       
        public void UpdateAllPropertyChanged()
        {
            string propertyName = "";
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
