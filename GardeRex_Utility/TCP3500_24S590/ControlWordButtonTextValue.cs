/*
 * Picks the caption for a button that toggles one bit of a 16-bit control word, with the converter
 * parameter giving the bit index. The caption names the action the current bit state offers; for
 * example, bit 0 set in 0x0001 gives "Clear StandBy". A value that is not a ushort gives the
 * integer 0, and ConvertBack always returns 0.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GardeRex_Utility.TCP3500_24S590
{
    public class ControlWordButtonTextValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            byte b;
            // A null or non-numeric parameter leaves b at 0, so the button falls back to the
            // StandBy bit.
            byte.TryParse((string)parameter, out b);

            if (typeof(ushort) == value.GetType())
            {
                ushort uw = (ushort)value;
                switch (b)
                {
                    // Each case masks with 1 shifted left by the index: index 3 tests 0x0008 and
                    // index 5 tests 0x0020.
                    case 0:
                        if ((uw & 0x0001) == 0x0001)
                            return "Clear StandBy";
                        else
                            return "Set StandBy";
                    case 1:
                        if ((uw & 0x0002) == 0x0002)
                            return "Clear Inhibit";
                        else
                            return "Set Inhibit";
                    // Index 2, and any index above 5, has no case and falls to the default "error"
                    // caption.
                    case 3:
                        if ((uw & 0x0008) == 0x0008)
                            return "Set 2-Phase";
                        else
                            return "Set 3-Phase";
                    case 4:
                        if ((uw & 0x0010) == 0x0010)
                            return "Disable OVP";
                        else
                            return "Enable OVP";
                    case 5:
                        if ((uw & 0x0020) == 0x0020)
                            return "En Fan Control";
                        else
                            return "Dis Fan Control";
                    default:
                        return "error";
                }
            }
            else
                return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0;
        }
    }
}
