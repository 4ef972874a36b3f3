/*
 * Turns a ushort control word into a toggle button's label. The binding's ConverterParameter picks
 * the bit, and the label offers the opposite of that bit's current state.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace GardeRex_Utility.TestDev
{
    public class ControlWordButtonTextValue : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte iCmd;
            // A parameter that is not a number leaves iCmd at 0, which selects the StandBy label.
            byte.TryParse((string)parameter, out iCmd);
            ushort ctlw;
            if (typeof(ushort) == value.GetType()) ctlw = (ushort)value; else return 0;
            // Case n tests bit n: parameter "4" with 0x0010 gives "Disable OVP". Parameter 2, or
            // any value above 5, gives "error".
            switch (iCmd)
            {
                case 0: if ((ctlw & 0x01) == 0x01)  return "Clear StandBy"; else return "Set StandBy";
                case 1: if ((ctlw & 0x02) == 0x02)  return "Clear Inhibit"; else return "Set Inhibit";
                case 3: if ((ctlw & 0x08) == 0x08)  return "Set 2-Phase"; else return "Set 3-Phase";
                case 4: if ((ctlw & 0x10) == 0x10)  return "Disable OVP"; else return "Enable OVP";
                case 5: if ((ctlw & 0x20) == 0x20)  return "En Fan Control"; else return "Dis Fan Control";
                default: return "error";
            }
                     
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
}
