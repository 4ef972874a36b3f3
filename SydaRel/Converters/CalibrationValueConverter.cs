/*
 * Returns one element of a bound register array, with the element index taken from the converter
 * parameter, for Int32, UInt32, Int16 or UInt16 arrays; null or any other type yields 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SydaRel.Converters
{
    public class CalibrationValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            byte registerIndex;
            // If parsing fails, registerIndex stays 0, so the first element is returned.
            byte.TryParse((string)parameter, out registerIndex);
            if (value == null)
            {
                return 0;
            }
            if (value.GetType() == typeof(Int32[]))
            {
                // The element is returned boxed in its own type, not converted to int.
                return ((Int32[])value)[registerIndex];
            }
            if (value.GetType() == typeof(UInt32[]))
            {
                return ((UInt32[])value)[registerIndex];
            }
            if (value.GetType() == typeof(Int16[]))
			{
                return ((Int16[])value)[registerIndex];
			}
            if (value.GetType() == typeof(UInt16[]))
            {
                return ((UInt16[])value)[registerIndex];
            }
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0;
        }
    }
}
