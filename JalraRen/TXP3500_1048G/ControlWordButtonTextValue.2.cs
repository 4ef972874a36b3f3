/*
 * Turns a ushort control word into the caption for one of several buttons: the converter parameter
 * picks the button and one bit of the word picks which of its two captions is shown.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;

namespace JalraRen.TXP3500_1048G
{
    public class ControlWordButtonTextValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte btnIndex = 0;
            // A missing or non-numeric parameter fails to parse and leaves index 0, so that button
            // acts as the first one.
            byte.TryParse((string)parameter, out btnIndex);

            if (value.GetType() == typeof(ushort))
            {
                ushort usData = (ushort)value;
                // For the word 0x0011, index 4 tests 0x10 and gives "Disable OVP", while index 0
                // tests 0x01 and gives "Clear StandBy". Index 2 and any index above 5 fall through
                // to "error".
                switch (btnIndex)
                {
                    case 0:
                        if ((usData & 0x01) == 0x01)
                            return "Clear StandBy";
                        else
                            return "Set StandBy";

                    case 1:
                        if ((usData & 0x02) == 0x02)
                            return "Clear Inhibit";
                        else
                            return "Set Inhibit";
                    case 3:
                        if ((usData & 0x08) == 0x08)
                            return "Set 2-Phase";
                        else
                            return "Set 3-Phase";
                    case 4:
                        if ((usData & 0x10) == 0x10)
                            return "Disable OVP";
                        else
                            return "Enable OVP";
                    case 5:
                        if ((usData & 0x20) == 0x20)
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
        /// <summary>
        /// Binding back to the source always yields 0; the word is not rebuilt from a caption.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
}
