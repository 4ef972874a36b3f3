/*
 * Turns a 16-bit control word into the caption for a toggle button. The converter parameter picks
 * which bit to test, and whether that bit is set picks one of two labels. Only Convert produces
 * text; ConvertBack returns 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace JalraRen.INV_08_12_24
{
    public class ControlWordButtonTextValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            byte pm;
            // A missing or non-numeric parameter leaves pm at 0, so the StandBy bit is tested.
            byte.TryParse((string)parameter, out pm);
            // Any value not boxed as UInt16 yields the number 0 instead of a caption.
            if (typeof(UInt16) == value.GetType())
            {
                UInt16 i = (UInt16)value;
                switch (pm)
                {
                    case 0:
                        // Parameter n tests mask 1 << n; e.g. parameter 4 with value 0x0011 finds
                        // 0x0010 set and returns "Disable OVP".
                        if ((i & (UInt16)0x0001) == 0x0001)
                            return "Clear StandBy";
                        return "Set StandBy";
                    case 1:
                        if ((i & (UInt16)0x0002) == 0x0002)
                            return "Clear Inhibit";
                        return "Set Inhibit";
                    case 3:
                        if ((i & (UInt16)0x0008) == 0x0008)
                            return "Set 2-Phase";
                        return "Set 3-Phase";
                    case 4:
                        if ((i & (UInt16)0x0010) == 0x0010)
                            return "Disable OVP";
                        return "Enable OVP";
                    case 5:
                        if ((i & (UInt16)0x0020) == 0x0020)
                            return "En Fan Control";
                        return "Dis Fan Control";
                    // Parameter 2 and any parameter above 5 land here.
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
