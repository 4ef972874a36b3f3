/*
 * Turns a ushort control word into the caption of a toggle button for one bit. The bit number
 * comes from the binding's ConverterParameter, and the caption names the action that would flip
 * that bit's current state.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace JalraRen.TLP7000_H048
{
    public class ControlWordButtonTextValue : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte nBit;
            // If the parameter is missing or not a number, TryParse leaves nBit at 0, so bit 0
            // (StandBy) is used.
            byte.TryParse((string)parameter, out nBit);

            if (typeof(ushort) == value.GetType())
            {
                ushort uCtrl = (ushort)value;

                // Example: uCtrl 0x0011 with parameter "4" has bit 4 set, giving "Disable OVP".
                // Bit 2 and bits above 5 fall to "error".
                switch (nBit)
                {
                    case  0: return (uCtrl & (1 << 0)) == (1 << 0) ? "Clear StandBy" : "Set StandBy";
                    case  1: return (uCtrl & (1 << 1)) == (1 << 1) ? "Clear Inhibit" : "Set Inhibit";
                    case  3: return (uCtrl & (1 << 3)) == (1 << 3) ? "Set 2-Phase"    : "Set 3-Phase";
                    case  4: return (uCtrl & (1 << 4)) == (1 << 4) ? "Disable OVP"    : "Enable OVP";
                    case  5: return (uCtrl & (1 << 5)) == (1 << 5) ? "En Fan Control" : "Dis Fan Control";
                    default: return "error";
                }
            }

            // Values that are not ushort yield the integer 0, not a string.
            return 0;
        }
        /// <summary>
        /// Binding is one-way only; edits are never converted back into the control word.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) { return 0; }
        #endregion
    }
}
