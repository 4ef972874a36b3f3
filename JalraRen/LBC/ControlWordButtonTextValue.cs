/*
 * Converts a UInt16 control word into a toggle button's text. The bit number comes from the
 * converter parameter string. When that bit is set, the text offers to clear or switch it;
 * otherwise it offers to set it. Bits 0, 1, 3 and 4 have texts, any other bit gives "error", and a
 * value that is not UInt16 gives 0.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace JalraRen.LBC
{
    public class ControlWordButtonTextValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            byte bitNo;
            // A null or non-numeric parameter leaves bitNo at 0, so that binding reads bit 0. A
            // null value throws at GetType.
            byte.TryParse(((string)parameter), out bitNo);
            if (typeof(UInt16) == value.GetType())
            {
                UInt16 uiControlWord = (UInt16)value;
                switch (bitNo)
                {
                    case 0:
                        if ((uiControlWord & 0x01) == 0x01)
                        {
                            return "Clear StandBy";
                        }
                        else
                        {
                            return "Set StandBy";
                        }
                    case 1:
                        if ((uiControlWord & 0x02) == 0x02)
                        {
                            return "Clear Inhibit";
                        }
                        else
                        {
                            return "Set Inhibit";
                        }

                    case 3:
                        if ((uiControlWord & 0x08) == 0x08)
                        {
                            return "Set 2-Phase";
                        }
                        else
                        {
                            return "Set 3-Phase";
                        }
                    case 4:
                        if ((uiControlWord & 0x10) == 0x10)
                        {
                            return "Disable OVP";
                        }
                        else
                        {
                            return "Enable OVP";
                        }
                    default:
                        break;
                }
                return "error";
            }
            else
            {
                return 0;
            }

        }
        /// <summary>
        /// Returns 0 for every input, so nothing is written back from the button to the control
        /// word.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0;
        }
    }
}
