/*
 * Converts a ushort control word and a bit number, passed as the binding's converter parameter,
 * into a button caption. Each handled bit picks one of two captions depending on whether that bit
 * is set in the word.
 */
using System;
using System.Windows.Data;

namespace JalraRen.TCP3500_1048S101G
{
    public class ControlWordButtonTextValue : IValueConverter
    {
        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte bBit;
            ushort usCtrlWord;
            // If the parameter does not parse as a byte, TryParse leaves bBit at 0, so the StandBy
            // captions are returned.
            byte.TryParse((string)parameter, out bBit);

            // Only a boxed ushort is decoded; an int or any other type skips the switch and
            // returns 0.
            if (typeof(ushort) == value.GetType())
            {
                usCtrlWord = (ushort)value;

                // Bit 2 and bits above 4 have no case and fall through to "error". Example: word
                // 0x0009 with parameter "3" gives 9 & 8 == 8, so "Set 2-Phase".
                switch (bBit)
                {
                    case 0:
                        if ((usCtrlWord & 1) == 1)
                        {
                            return "Clear StandBy";
                        }
                        else
                        {
                            return "Set StandBy";
                        }
                    case 1:
                        if ((usCtrlWord & 2) == 2)
                        {
                            return "Clear Inhibit";
                        }
                        else
                        {
                            return "Set Inhibit";
                        }
                    case 3:
                        if ((usCtrlWord & 8) == 8)
                        {
                            return "Set 2-Phase";
                        }
                        else
                        {
                            return "Set 3-Phase";
                        }
                    case 4:
                        if ((usCtrlWord & 16) == 16)
                        {
                            return "Disable OVP";
                        }
                        else
                        {
                            return "Enable OVP";
                        }
                }
                return "error";
            }
            return 0;
        }
        /// <summary>
        /// ConvertBack
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Ignores its input, so values bound through this converter are never written back as
            // a control word.
            return 0;
        }
    }
}
