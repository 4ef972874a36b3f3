/*
 * A WPF converter that gives a button's label from a UInt16 control word. The converter parameter
 * is a bit number as a string, and the label flips with that bit, so bit 4 set gives "Disable
 * OVP". An unparsable parameter falls back to bit 0. Bit 2 and bits above 4 give "error".
 */
using System;
using System.Windows.Data;

namespace JalraRen.TCP3500_1048S368G
{
    public class ControlWordButtonTextValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte bCwBit = 0;
            byte.TryParse((string)parameter, out bCwBit);

            if (typeof(UInt16) == value.GetType())
            {
                UInt16 uiValue = (UInt16)value;

                switch (bCwBit)
                {
                    case 0: //STANDBY
                        if ((uiValue & 1) == 1 << 0) return "Clear StandBy";
                        else return "Set StandBy";

                    case 1: //INHIBIT
                        if ((uiValue & 2) == 1 << 1) return "Clear Inhibit";
                        else return "Set Inhibit";

                    case 3: //2-PHASE
                        if ((uiValue & 8) == 1 << 3) return "Set 2-Phase";
                        else return "Set 3-Phase";

                    case 4: //OVP
                        if ((uiValue & 16) == 1 << 4) return "Disable OVP";
                        else return "Enable OVP";

                    default :
                        return "error";
                }
            }
            // A value that is not a UInt16 gives the integer 0 instead of a label.
            return 0;
        }

        /// <summary>
        /// Conversion works one way only; any value becomes 0.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
}
