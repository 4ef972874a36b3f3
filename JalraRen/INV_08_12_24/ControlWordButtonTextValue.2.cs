/*
 * Turns a 16-bit control word into the caption for one of several toggle buttons, which a WPF
 * binding selects through the converter parameter. The parameter names a bit position, and that
 * bit's current state picks between two captions. When the bit is set, the caption offers to
 * reverse it. For example, 0x0009 with parameter "3" gives "Set 2-Phase". The conversion only runs
 * one way.
 */
namespace JalraRen.INV_08_12_24
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    public class ControlWordButtonTextValue : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ushort control_word;
            byte line_number;            
            // If the parameter is null or not a number, TryParse leaves line_number at 0, so such
            // bindings fall back to the StandBy bit.
            byte.TryParse((string)parameter, out line_number);
            // Only a boxed ushort is decoded. Any other source type gives the integer 0 rather
            // than a caption string.
            if (typeof(System.UInt16) == value.GetType())
            {
                control_word = (ushort)value;
                // Each case tests the single bit whose mask is 1 shifted left by line_number.
                // There is no case 2, so parameter "2" and values above 5 reach the default
                // caption.
                switch (line_number)
                {
                    case 0:
                        if ((control_word & 0x0001) == 0x0001)
                        {
                            return "Clear StandBy";
                        }
                        else
                        {
                            return "Set StandBy";
                        }
                    case 1:
                        if ((control_word & 0x0002) == 0x0002)
                        {
                            return "Clear Inhibit";
                        }
                        else
                        {
                            return "Set Inhibit";
                        }
                    case 3:
                        if ((control_word & 0x0008) == 0x0008)
                        {
                            return "Set 2-Phase";
                        }
                        else
                        {
                            return "Set 3-Phase";
                        }
                    case 4:
                        if ((control_word & 0x0010) == 0x0010)
                        {
                            return "Disable OVP";
                        }
                        else
                        {
                            return "Enable OVP";
                        }
                    case 5:
                        if ((control_word & 0x0020) == 0x0020)
                        {
                            return "En Fan Control";
                        }
                        else
                        {
                            return "Dis Fan Control";
                        }
                    default:
                        return "error";
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Nothing is written back to the source, so a binding that uses this converter should stay
        /// one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
}
