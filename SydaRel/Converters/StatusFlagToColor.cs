/*
 * Tests one status bit inside a bound UInt16 or Byte array, with the bit number given as the
 * converter parameter. It returns TrueValue (red by default) when the bit is set and FalseValue
 * (green) when it is clear.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace SydaRel.Converters
{
    public class StatusFlagToColor : MarkupExtension, IValueConverter
    {
        public Brush TrueValue { get; set; }
        public Brush FalseValue { get; set; }

        public StatusFlagToColor()
        {
            TrueValue = Brushes.Red;
            FalseValue = Brushes.Green;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            byte bitIndex;
			dynamic parts = null;

            // An unparsable parameter leaves bitIndex at 0, which tests the lowest bit of the
            // first element.
            Byte.TryParse((String)parameter, out bitIndex);

            if (typeof(UInt16[]) == value?.GetType())
            {
                parts = (UInt16[])value;
                // Bit 19 reads element 1 (19/16) at bit 3 (19%16), counting from the least
                // significant bit.
                return (((parts[(int)(bitIndex / 16)] >> (bitIndex % 16)) & 1) == 1) ? TrueValue : FalseValue;
            }
            else if (typeof(Byte[]) == value?.GetType())
            {
                parts = (Byte[])value;
                return (((parts[(int)(bitIndex / 8)] >> (bitIndex % 8)) & 1) == 1) ? TrueValue : FalseValue;
            }
            else
            {
                return 0;
            }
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
