/*
 * Turns a 16-bit control word into the caption for a toggle button. The converter parameter picks
 * one bit, and the caption depends on whether that bit is set. A value that is not a UInt16
 * returns the integer 0, and an unmatched parameter returns "error". Converting back always yields
 * 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace GardeRex_Utility.BPEU2510
{
    public class ControlWordButtonTextValue : IValueConverter
    {
        public object Convert(object value, Type targetType, Object parameter, CultureInfo culture)
        {
            Byte controlRecord;         //declare a variable called controlRecord
            // If TryParse fails it leaves controlRecord at 0, so a null or non-numeric string
            // parameter selects the StandBy bit in case 0.
            Byte.TryParse((String)parameter, out controlRecord);
            // The boxed value must be exactly UInt16; an Int32 or any other type goes to the else
            // branch.
            if (typeof(UInt16) == value.GetType())
            {
                UInt16 Control_Word = (UInt16)value;
                // Each case tests the bit whose number equals the parameter, using mask 1 << n.
                // For example, parameter "4" tests mask 16. There is no case 2, so "2" falls
                // through to "error".
                switch (controlRecord)
                {
                    case 0:
                        if ((Control_Word & 1) == 1)
                        {
                            return "Clear StandBy";
                        }
                        else
                        {
                            return "Set StandBy";
                        }
                    case 1:
                        if ((Control_Word & 2) == 2)
                        {
                            return "Clear Inhibit";
                        }
                        else
                        {
                            return "Set Inhibit";
                        }
                    case 3:
                        if ((Control_Word & 8) == 8)
                        {
                            return "Set 2-Phase";
                        }
                        else
                        {
                            return "Set 3-Phase";
                        }
                    case 4:
                        if ((Control_Word & 16) == 16)
                        {
                            return "Disable OVP";
                        }
                        else
                        {
                            return "Enable OVP";
                        }
                    case 5:
                        if ((Control_Word & 32) == 32)
                        {
                            return "En Fan Control";
                        }
                        else
                        {
                            return "Dis Fan Control";
                        }
                }
                return "error";
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Conversion back is not supported; it returns 0 whatever the input.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0;
        }
    }

}
