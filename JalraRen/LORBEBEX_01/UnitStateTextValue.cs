/*
 * Turns a UInt16 unit state into its name by indexing Device_LORBEBEX_01.saState. It returns
 * "Incorrect State" for an index past the table or for a parameter that parses to anything but 0.
 */
using System;
using System.Windows.Data;
using ZennoTec;

namespace JalraRen.LORBEBEX_01
{
    public class UnitStateTextValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte n;
            // The cast needs a boxed UInt16, and any other value type throws here.
            UInt16 uiVal = (UInt16)(value);

            // A missing or unparseable parameter also leaves n at 0.
            byte.TryParse((string)parameter, out n);

            if (n == 0)
            {
                if (uiVal < Device_LORBEBEX_01.saState.Length)
                    return Device_LORBEBEX_01.saState[uiVal];
                else
                    return "Incorrect State";
            }
            return "Incorrect State";
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
}
