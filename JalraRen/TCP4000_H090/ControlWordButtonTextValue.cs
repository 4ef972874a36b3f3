/*
 * Turns a ushort control word into a toggle-button caption for WPF binding. The converter
 * parameter names a bit column, and the caption offers the opposite of that bit's current state.
 * ConvertBack always returns 0, so binding back to the source has no effect.
 */
using System;
using System.Windows.Data;

namespace JalraRen.TCP4000_H090
{
    public class ControlWordButtonTextValue : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte col;

            // A missing or non-numeric parameter leaves col at 0, the StandBy bit, while columns 2
            // and above 4 give "error". For example, value 0x0003 with parameter "1" has bit 1 set
            // and gives "Clear Inhibit".
            Byte.TryParse((string)parameter, out col);

            if ((value.GetType() == typeof(ushort)))
            {
                ushort data = (ushort)value;

                switch (col)
                {
                    case 0:
                        if ((data & (1)) == 0x01)
                            return "Clear StandBy";
                        else
                            return "Set StandBy";

	                case 1:
                        if ((data & (2)) == (2))
                            return "Clear Inhibit";
                        else
                            return "Set Inhibit";

	                case 3:
                        if ((data & (8)) == (8))
                            return "Set 2-Phase";
                        else
                            return "Set 3-Phase";

                    case 4:
                        if ((data & (16)) == (16))
                            return "Disable OVP";
                        else
                            return "Enable OVP";

                    default:
                        return "error";
                }
            }

            // A value of any other type yields the integer 0 rather than a caption.
            return 0;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }                              
    }
}
