/*
 * A one-way WPF value converter that labels a control button from one bit of a ushort control
 * word. The binding's ConverterParameter picks the button and therefore the bit, and the label
 * names the action that would toggle that bit.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace JalraRen.TXP4000_1110G
{
    public class ControlWordButtonTextValue : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte btnIndex = 0;
            // Text that does not parse leaves btnIndex at 0, so the button is treated as button 0.
            byte.TryParse((string)parameter, out btnIndex);
            // A null value throws on GetType, and a value of any type other than ushort gets the
            // integer 0 instead of a label.
            if (typeof(ushort) == value.GetType())
            {
                UInt16 CW = (UInt16)value;
                // Buttons 0, 1, 3, 4 and 5 test bits 0x01, 0x02, 0x08, 0x10 and 0x20. For example,
                // a word of 0x0009 with parameter "3" has 0x08 set and gives "Set 2-Phase".
                switch (btnIndex)
                {
                    case 0:
                        if ((CW & 0x01) == 0x01)
                        {
                            return "Clear StandBy";
                        }
                        else
                        {
                            return "Set StandBy";
                        }
                    case 1:
                        if ((CW & 0x02) == 0x02)
                        {
                            return "Clear Inhibit";
                        }
                        else
                        {
                            return "Set Inhibit";
                        }
                    case 3:
                        if ((CW & 0x08) == 0x08)
                        {
                            return "Set 2-Phase";
                        }
                        else
                        {
                            return "Set 3-Phase";
                        }
                    case 4:
                        if ((CW & 0x10) == 0x10)
                        {
                            return "Disable OVP";
                        }
                        else
                        {
                            return "Enable OVP";
                        }
                    case 5:
                        if ((CW & 0x20) == 0x20)
                        {
                            return "En Fan Control";
                        }
                        else
                        {
                            return "Dis Fan Control";
                        }
                    // Index 2 and any index above 5 have no bit assigned and show "error".
                    default:
                        return "error";
                }
            }
            else return 0;
        }

        /// <summary>
        /// Always returns 0, because the control word is never rebuilt from a label.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }

    }


}
