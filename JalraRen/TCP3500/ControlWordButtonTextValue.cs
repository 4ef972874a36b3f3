/*
 * Turns a UInt16 control word into a toggle-button label, with the converter parameter choosing
 * which bit and label pair to use.
 */
using System;
using System.Windows.Data;

namespace JalraRen.TCP3500
{
    public class ControlWordButtonTextValue : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte button;
            // If the parameter does not parse as a byte, TryParse leaves button at 0, so the
            // StandBy label is returned.
            byte.TryParse((string)parameter, out button);

            // A value of any other type gives the integer 0 instead of text.
            if (typeof(UInt16) == value.GetType())
            {
                UInt16 ctrWrd = (UInt16)value;

                // Each case tests one bit. A word of 9 has bits 1 and 8 set, so button 0 gives
                // "Clear StandBy" and button 3 gives "Set 2-Phase".
                switch (button)
                {
                    case 0:
                        if ((ctrWrd & 1) == 1)
                            return "Clear StandBy";
                        else
                            return "Set StandBy";
                    case 1:
                        if ((ctrWrd & 2) == 2)
                            return "Clear Inhibit";
                        else
                            return "Set Inhibit";                       
                    case 3:
                        if ((ctrWrd & 8) == 8)
                            return "Set 2-Phase";
                        else
                            return "Set 3-Phase";
                    case 4:
                        if ((ctrWrd & 16) == 16)
                            return "Disable OVP";
                        else
                            return "Enable OVP";
                    default:
                        return "error";

                }
            }
            else
                return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back ignores its input and always returns 0.
            return 0;
        }

        #endregion
    }
}
