/*
 * Base for converters that map a boolean binding value to one of two configurable values of type
 * T, and can be used directly as a XAML markup extension.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace SydaRel.Converters
{
    public abstract class BoolToValueConverter<T> : MarkupExtension, IValueConverter
    {
        protected BoolToValueConverter()
        {
            TrueValue = default(T);
            FalseValue = default(T);
        }

        public T FalseValue { get; set; }
        public T TrueValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // System.Convert.ToBoolean accepts bools, numbers and strings such as "True", and any
            // nonzero number gives TrueValue.
            return (System.Convert.ToBoolean(value)) ? TrueValue : FalseValue;
        }


        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns true only when the value coming back from the target equals TrueValue.
            return value.Equals(TrueValue);
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
