/*
 * Turns a 16-bit control word into the caption of a toggle button, with the binding's converter
 * parameter choosing which bit is tested. Each caption names the action that would flip that bit's
 * current state. ConvertBack only returns 0.
 */
namespace JalraRen.LORBEBEX_01
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class ControlWordButtonTextValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            byte nParam;
            // A missing or non-numeric parameter fails TryParse and leaves nParam at 0, so the
            // standby bit is tested.
            _ = Byte.TryParse((String)parameter, out nParam);

            // Any value that is not a UInt16 gets the number 0 instead of a string, and a null
            // value throws here.
            if (typeof(UInt16) == value.GetType())
            {
                UInt16 nVal = (UInt16)value;

                // Each case tests bit 1 << nParam. Parameter 2 has no case and falls to "error".
                // For example, word 0x0011 with parameter "4" has 0x10 set and reads "Disable
                // OVP".
                switch (nParam)
                {
                    case 0: // Standby
                        if ((nVal & 0x1) == 0x1)
                            return "Clear StandBy";
                        else
                            return "Set StandBy";                        

                    case 1: // Inhibit
                        if ((nVal & 0x2) == 0x2)
                            return "Clear Inhibit";
                        else
                            return "Set Inhibit";

                    case 3: // Manual Phase 3x(a) or 2x
                        if ((nVal & 0x8) == 0x08)
                            return "Set 2-Phase";
                        else
                            return "Set 3-Phase";

                    case 4: // OVP
                        if ((nVal & 0x10) == 0x10)
                            return "Disable OVP";
                        else
                            return "Enable OVP"; 
                        
                    case 5: // Fan Control
                        if ((nVal & 0x20) == 0x20)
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
