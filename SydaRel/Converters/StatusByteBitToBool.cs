/*
 * Reads one bit from a ushort or byte status array for WPF bindings, taking the bit number from
 * the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace SydaRel.Converters
{
  public class StatusByteBitToBool : MarkupExtension, IValueConverter
  {
    public Brush TrueValue { get; set; }

    public Brush FalseValue { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      byte result;
      dynamic obj = null;
      // A missing or non-numeric parameter, or one outside 0 to 255, leaves result at 0, so bit 0
      // is tested.
      byte.TryParse((string) parameter, out result);
      if (typeof (ushort[]) == value?.GetType())
      {
        obj = (ushort[]) value;
        // For example, bit 21 reads element 1, bit 5.
        if ((obj[result / 16] >> (result % 16) & 1) == 1)
          return true;
        return false;
      }
      if (typeof (byte[]) == value?.GetType())
      {
        obj = (byte[]) value;
        // For example, bit 21 reads element 2, bit 5.
        if ((obj[result / 8] >> (result % 8) & 1) == 1)
          return true;
        return false;
      }
      // Any other value type yields the integer 0, not a bool.
      return 0;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => 0;

    /// <summary>
    /// Returning this instance lets XAML use the converter inline.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider) => this;
  }
}
