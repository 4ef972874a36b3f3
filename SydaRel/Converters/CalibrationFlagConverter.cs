/*
 * Picks a brush for one calibration register flag. The bound value is an SByte array and the
 * converter parameter is the register index as a string. A flag of 1 selects TrueValue, 0 selects
 * FalseValue, and anything else selects UndefValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace SydaRel.Converters
{
    public class CalibrationFlagConverter : MarkupExtension, IValueConverter
    {
        public Brush TrueValue { get; set; }
        public Brush FalseValue { get; set; }
        public Brush UndefValue { get; set; }

        public CalibrationFlagConverter()
        {
            // All three brushes start transparent, so no colour shows until XAML sets them.
            TrueValue = Brushes.Transparent;
			FalseValue = Brushes.Transparent;
			UndefValue = Brushes.Transparent;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value.GetType() == typeof(SByte[]))
            {
                byte registerIndex;
                SByte[] flags = (SByte[])value;
                // A parameter that does not parse as a byte, or an index past the array end, falls
                // through to UndefValue; for example, parameter "3" on a 2-element array.
                if (Byte.TryParse((String)parameter, out registerIndex))
                    if (registerIndex < flags.Length)
                        switch (flags[registerIndex])
                        {
                            case 0:
                                return FalseValue;
                            case 1:
                                return TrueValue;
                            case -1:
                                return UndefValue;
                            default:
                                return UndefValue;
                        }
            }
            return UndefValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
