/*
 * Turns a ushort control word into a button label for one bit, chosen by the binding's
 * ConverterParameter, and returns one of two texts depending on whether that bit is set.
 * ConvertBack always returns 0, so the binding only works one way.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace JalraRen.TCP3500_1024G
{
    public class ControlWordButtonTextValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            byte bBitMask=0;
            // A null or non-numeric parameter leaves the value at 0, so bit 0 is tested.
            byte.TryParse((string)parameter, out bBitMask );

            if (typeof(ushort) == value.GetType())
            {
                ushort uiControlWord = (ushort)value;
 
                // The parameter is a bit number, not a mask: 3 tests 0x08 and 4 tests 0x10, while
                // 2 or anything above 4 gives "error".
                switch (bBitMask)
                {
                    case 0:
                        {
                            if ((uiControlWord & 1) == 1) return "Clear StandBy";
                            else return "Set StandBy";
                        }
                    case 1:
                        {
                            if ((uiControlWord & 2) == 2) return "Clear Inhibit";
                            else return "Set Inhibit";
                        }
                    case 3:
                        {
                            if ((uiControlWord & 0x08) == 0x08) return "Set 2-Phase";
                            else return "Set 3-Phase";
                        }
                    case 4:
                        {
                            if ((uiControlWord & 0x10) == 0x10) return "Disable OVP";
                            else return "Enable OVP";
                        }
                    default:
                        return "error";
                }

              
            }
            // A value that is not a ushort, such as an int, yields the integer 0 rather than a
            // label.
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0;
        }


    }
}
