/*
 * Turns a ushort control word into the caption of a button for one bit, chosen by the binding's
 * ConverterParameter. Each case picks one of two fixed captions depending on whether its bit is
 * set. Conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace JalraRen.TXP4000_1110G
{
    public class ControlWordButtonTextValue:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            byte iIndex;
            // The parameter must be a string or null; a failed parse leaves the index at 0, so an
            // unparsable parameter behaves as bit 0.
            byte.TryParse((string)parameter, out iIndex);

            if (value.GetType()==typeof(ushort))
            {
                ushort iValue = (ushort)value;
                // The index picks the mask 0→1, 1→2, 3→8, 4→16 or 5→32; index 2 or any other value
                // falls to "error". E.g. value 0x0009 with index 3 gives "Set 2-Phase".
                switch (iIndex)
                {
                    case 0:
                        if ((iValue & 1) == 1)
                        {
                            return "Clear StandBy";
                        }
                        else
                        {
                            return "Set StandBy";
                        }
                        
                    case 1:
                        if ((iValue & 2) == 2)
                        {
                            return "Clear Inhibit";
                        }
                        else
                        {
                            return "Set Inhibit";
                        }
                       
                    case 3:
                        if ((iValue & 8) == 8)
                        {
                            return "Set 2-Phase";
                        }
                        else
                        {
                            return "Set 3-Phase";
                        }
                        
                    case 4:
                        if ((iValue & 16) == 16)
                        {
                            return "Disable OVP";
                        }
                        else
                        {
                            return "Enable OVP";
                        }
                        
                    case 5:
                        if ((iValue & 32) == 32)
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
            // A value that isn't a ushort yields the integer 0 rather than a string.
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns 0 for any input, so nothing is written back from the button.
            return 0;
        }
       
     }
}
