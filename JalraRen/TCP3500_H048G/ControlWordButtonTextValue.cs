/*
 * Turns a ushort control word into a button caption for a WPF binding: the converter parameter, a
 * string holding a bit number, picks which bit to test, and the caption depends on whether that
 * bit is set. For example, value 0x0009 with parameter "3" gives 9 & 8 = 8, so "Set 2-Phase".
 */
using System;
using System.Windows.Data;

namespace JalraRen.TCP3500_H048G
{
    public class ControlWordButtonTextValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte bParam;
            // A null or non-numeric parameter makes TryParse fail and leaves bParam at 0, so bit 0
            // (StandBy) is tested.
            byte.TryParse((string)parameter, out bParam);
            if (typeof(ushort) == value.GetType())
            {
                ushort uiControlWord = (ushort)value;
                // Only bit numbers 0, 1, 3 and 4 have captions; any other parameter gives "error".
                switch (bParam)
                { 
                    case 0:
                        if ((uiControlWord & 1) == 1)
                            return "Clear StandBy";
                        else
                            return "Set StandBy";
                    case 1:
                        if ((uiControlWord & 2) == 2)
                            return "Clear Inhibit";
                        else
                            return "Set Inhibit";
                    case 3:
                        if ((uiControlWord & 8) == 8)
                            return "Set 2-Phase";
                        else
                            return "Set 3-Phase";
                    case 4:
                        if ((uiControlWord & 16) == 16)
                            return "Disable OVP";
                        else
                            return "Enable OVP";
                    default:
                        return "error";
                }
            }
            else
                return 0;
        }

        /// <summary>
        /// Always returns 0, so no control word is ever rebuilt from a caption.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
}
