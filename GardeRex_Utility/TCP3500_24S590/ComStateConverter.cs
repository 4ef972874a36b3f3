/*
 * Turns a communication state enum into display text for WPF bindings: None gives an empty string,
 * OK and Error give their names, and a value of any other type also gives an empty string.
 * ConvertBack ignores its input and returns the integer 0.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using GardeRex_Devices.TCP3500_24S590;

namespace GardeRex_Utility.TCP3500_24S590
{
    public class ComStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string sComState = string.Empty;

            // The exact runtime type is compared, so only a boxed eComState enters the switch, and
            // an enum value with no case also leaves the empty string.
            if (value.GetType() == typeof(Protocol_TCP3500_24S590.eComState))
            {
                switch ((Protocol_TCP3500_24S590.eComState)value)
                {
                    case Protocol_TCP3500_24S590.eComState.None:
                        sComState = string.Empty;
                        break;
                    case Protocol_TCP3500_24S590.eComState.OK:
                        sComState = "OK";
                        break;
                    case Protocol_TCP3500_24S590.eComState.Error:
                        sComState = "Error";
                        break;
                }
            }

            return sComState;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0;
        }
    }
}
