/*
 * Value converter that turns a UInt16 control word and a button number, given as the converter
 * parameter string, into a caption for the button that toggles one bit. Button n tests bit 1 << n,
 * and the caption names the action that would change the bit's current state. ConvertBack always
 * returns 0.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace JalraRen.TestDev
{
    public class ControlWordButtonTextValue : System.Windows.Data.IValueConverter
    {
        public object Convert(object value,
                             Type targetType,
                             object parameter,
                             System.Globalization.CultureInfo culture)
        {
            byte iButton;
            // A missing or non-numeric parameter leaves iButton at 0, so the StandBy caption is
            // returned.
            byte.TryParse((string)parameter, out iButton);
            // Values of any other type skip the switch and get the integer 0 from the end of the
            // method.
            if (typeof(System.UInt16) == value.GetType())
            {
                ushort control_word = (ushort)value;

                switch ((byte)iButton)
                {
                    case 0:
                        if ((control_word & 0x1) == 0x1)
                        {
                            return "Clear StandBy";
                        }
                        else
                        {
                            return "Set StandBy";
                        }

                    case 1:
                        if ((control_word & 0x2) == 0x2)
                        {
                            return "Clear Inhibit";
                        }
                        else
                        {
                            return "Set Inhibit";
                        }

                  
                    // Button 2, bit 0x4, has no case and falls to the "error" caption.
                    case 3:
                        if ((control_word & 0x8) == 0x8)
                        {
                            return "Set 2-Phase";
                        }
                        else
                        {
                            return "Set 3-Phase";
                        }

                    case 4:
                        if ((control_word & 0x10) == 0x10)
                        {
                            return "Disable OVP";
                        }
                        else
                        {
                            return "Enable OVP";
                        }

                    
                    case 5:
                        if ((control_word & 0x20) == 0x20)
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

            // Returns the integer 0 rather than a string.
            return 0;
        }

        public object ConvertBack(object value,
                                 Type targetType,
                                 object parameter,
                                 System.Globalization.CultureInfo culture)
        {
            // A two-way binding through this converter always writes 0 back to the source.
            return 0;
        }
    }
}
