/*
 * Turns a 16-bit control word into the caption for one toggle button in a WPF binding. The
 * ConverterParameter string gives a row number, and that row picks which bit of the word is tested
 * and which pair of captions can come back. A set bit gives one caption and a clear bit gives the
 * other. Values that are not UInt16 produce the integer 0 instead of text. ConvertBack always
 * returns 0, so the binding works one way only.
 */
using System;
using System.Windows.Data;
using Microsoft.Win32;
using System.Windows;

namespace GardeRex_Utility.BPEU2510
{
    public class ControlWordButtonTextValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            byte _iRowNumber;
            // If the parameter does not parse, _iRowNumber is left at 0, so the StandBy row is
            // used; a non-string parameter fails the cast before parsing.
            byte.TryParse((string)parameter, out _iRowNumber);

            // check value type
            if (typeof(UInt16) == value.GetType())
            {
                // Row n tests bit n, with mask 1 << n; for example, value 0x0009 at row 3 gives
                // 0x0009 & 0x0008 = 0x0008, so "Set 2-Phase" is returned.
                switch (_iRowNumber)
                {
                    case 0:
                        {
                            // A set bit means the feature is on, so the caption offers to clear
                            // it.
                            if (((UInt16)value & 0x0000000000000001) == 0x0000000000000001)
                            { return "Clear StandBy"; }
                            else
                            { return "Set StandBy"; }
                        }
                    case 1:
                        {
                            if (((UInt16)value & 0x0000000000000002) == 0x0000000000000002)
                            { return "Clear Inhibit"; }
                            else
                            { return "Set Inhibit"; }
                        }
                    case 3:
                        {
                            if (((UInt16)value & 0x0000000000000008) == 0x0000000000000008)
                            { return "Set 2-Phase"; }
                            else
                            { return "Set 3-Phase"; }
                        }
                    case 4:
                        {
                            if (((UInt16)value & 0x0000000000000010) == 0x0000000000000010)
                            { return "Disable OVP"; }
                            else
                            { return "Enable OVP"; }
                        }
                    case 5:
                        {
                            if (((UInt16)value & 0x0000000000000020) == 0x0000000000000020)
                            { return "En Fan Control"; }
                            else
                            { return "Dis Fan Control"; }
                        }
                    // Row 2 has no case, so it lands here together with every row above 5.
                    default:
                        return "error";
                }

            }
            else
            {
                // This returns a boxed int, not a string, so the bound text shows 0.
                return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
}
