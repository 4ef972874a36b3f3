/*
 * Maps true to Visible and false to Collapsed, so elements bound to false take no layout space.
 */
using System.Windows;

namespace SydaRel.Converters
{
    public class BoolToVisibility : BoolToValueConverter<Visibility>
    {
        public BoolToVisibility()
        {
            TrueValue = Visibility.Visible;
            FalseValue = Visibility.Collapsed;
        }
    }
}
