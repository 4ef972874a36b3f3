/*
 * Extracts the Value of the ReadBackValue at the index given by the converter parameter, returning
 * 0 when the bound value is not such an array or any step throws.
 */
using ZennoTec;
using System;
using System.Globalization;
using System.Windows.Data;

namespace SydaRel.Converters
{
    public class ReadBackValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value.GetType() == typeof(ReadBackValue[]))
                    return ((ReadBackValue[])value)[System.Convert.ToInt32(parameter)].Value;
            }
            catch	{}
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0;
        }
    }
}
