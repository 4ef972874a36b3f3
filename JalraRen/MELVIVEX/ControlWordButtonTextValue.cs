/*
 * Turns a 16-bit control word into the caption for a button that toggles one of its bits, with the
 * bit chosen by the binding's converter parameter; conversion only runs one way.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace JalraRen.MELVIVEX
{
    public class ControlWordButtonTextValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            byte sData;
            // The parameter is read as a decimal bit number; a missing or unparsable one leaves 0
            // and selects StandBy.
            byte.TryParse((string)parameter, out sData);

            // A value of any other type gives the integer 0, not a caption.
            if (typeof(ushort) == value.GetType())
            {
                ushort word = (ushort)value;

                // Each case tests bit n with mask 1 << n, so parameter "4" with word 0x0011 finds
                // 0x0010 set and returns "Disable OVP".
                switch (sData)
                {
                    case 0x00:      // StandBy
                        if ((word & 0x0001) == 0x0001)  // StandBy
                            return "Clear StandBy";
                        else
                            return "Set StandBy";

                    case 0x01:      // Inhibit
                        if ((word & 0x0002) == 0x0002)  // Inhibit
                            return "Clear Inhibit";
                        else
                            return "Set Inhibit";

                    case 0x03:      // 3-Phase
                        if ((word & 0x0008) == 0x0008)
                            return "Set 2-Phase";
                        else
                            return "Set 3-Phase";

                    case 0x04:      // OVP Enable
                        if ((word & 0x0010) == 0x0010)
                            return "Disable OVP";
                        else
                            return "Enable OVP";

                    case 0x05:      // Fan Control
                        if ((word & 0x0020) == 0x0020)  // Fan Control
                            return "En Fan Control";
                        else        // No Fan Control
                            return "Dis Fan Control";
                    // Bit 2 has no case, so parameter "2" or any number above 5 ends here.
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
