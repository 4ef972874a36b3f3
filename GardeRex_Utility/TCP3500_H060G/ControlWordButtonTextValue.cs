/*
 * Converts a UInt16 control word into the caption for a button that toggles one bit, chosen by the
 * converter parameter; the caption names the action that would flip that bit's current state.
 */
using System;
using System.Windows;

namespace GardeRex_Utility.TCP3500_H060G
{
    public class ControlWordButtonTextValue : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The parameter is parsed as a byte, and a failed parse leaves 0, which selects bit 0.
        /// Parameters 0, 1, 3 and 4 test bits 0x1, 0x2, 0x8 and 0x10; any other value, including 2,
        /// returns "error". For example, word 0x0011 with "4" gives "Disable OVP". A value that is
        /// not a UInt16 returns the integer 0, and a null value throws at GetType.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
                          System.Globalization.CultureInfo culture)
        {
            byte bParameter;
            byte.TryParse((string)parameter, out bParameter);
            if (typeof(UInt16) == value.GetType())
            {
                UInt16 uiControlWord = (UInt16)value;
                switch (bParameter)
                {
                    case 0:
                        if ((uiControlWord & 0x1) == 0x1)
                            return "Clear StandBy";
                        else
                            return "Set StandBy";
                    case 1:
                        if ((uiControlWord & 0x2) == 0x2)
                            return "Clear Inhibit";
                        else
                            return "Set Inhibit";
                    case 3:
                        if ((uiControlWord & 0x8) == 0x8)
                            return "Set 2-Phase";
                        else
                            return "Set 3-Phase";
                    case 4:
                        if ((uiControlWord & 0x10) == 0x10)
                            return "Disable OVP";
                        else
                            return "Enable OVP";
                    default:
                        return "error";
                }
            }
            else return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            //This function will never be called. It is to follow the interface
            return 0;
        }
    }
}
