/*
 * Binds a boolean to a green brush when true and gray when false.
 */
using System.Windows.Media;

namespace SydaRel.Converters
{
    public class BoolToBrush : BoolToValueConverter<Brush>
    {
        public BoolToBrush()
        {
            TrueValue = Brushes.Green;
            FalseValue = Brushes.Gray;
        }
    }
}
