/*
 * Picks a control-word button caption from a UInt16 control word. The converter parameter is a
 * digit naming which flag to read, and the caption returned depends on whether that bit is set.
 * ConvertBack only returns 0.
 */
using System;
using System.Windows.Data;
using ZennoTec;

namespace JalraRen.LORBEBEX_01
{
    public class ControlWordButtonTextValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte n;

            // A missing or non-numeric parameter leaves n at 0, which selects the StandBy caption.
            byte.TryParse((string)parameter, out n);

            // Values that are not UInt16 skip the switch and get the integer 0 at the end.
            if (typeof(UInt16) == value.GetType())
            {
                UInt16 uiVal = (UInt16)(value);

                // Each case tests mask 1<<n. For example, control word 0x0011 with parameter "4"
                // has bit 0x10 set and yields "Disable OVP".
                switch (n)
                {
                    case 0: // StandBy
                        if ((uiVal & 0x1) == 0x1)
                            return "Clear StandBy";
                        else
                            return "Set StandBy";

                    case 1:     // Inhibit
                        if ((uiVal & 0x2) == 0x2)
                            return "Clear Inhibit";
                        else
                            return "Set Inhibit";

                    case 2:         //  Phase
                        break;

                    case 3:         //  Set/Clear 2-Phase default is 3-Phase
                        if ((uiVal & 0x8) == 0x8)
                            return "Set 2-Phase";
                        else
                            return "Set 3-Phase";

                    case 4:         //  Disable OVP
                        if ((uiVal & 0x10) == 0x10)
                            return "Disable OVP";
                        else
                            return "Enable OVP";

                    case 5:         //  Enable Fan Control
                        if ((uiVal & 0x20) == 0x20)
                            return "En Fan Control";
                        else
                            return "Dis Fan Control";
                }
                // Reached for parameter 2, which has no caption, and for any n above 5.
                return "error";
            }
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
}
