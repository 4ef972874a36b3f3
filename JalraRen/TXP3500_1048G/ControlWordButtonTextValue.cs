/*
 * Turns a control word into the caption of the button that toggles one of its bits, with the bit
 * chosen by the converter parameter. Each caption names the action that flips the bit's current
 * state, so a set standby bit gives "Clear StandBy". ConvertBack always returns 0.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace JalraRen.TXP3500_1048G
{
    public class ControlWordButtonTextValue : IValueConverter
    {
        #region IValueConverter Members
        // Here we get Text(in our case this is Control Word bit's 'value') from source.
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            byte bControlWord;
            // If the parameter is null or its text is not a byte, TryParse leaves 0, so the
            // standby bit is used; a non-string parameter makes the cast throw.
            byte.TryParse((string)parameter, out bControlWord);
            // A null value makes GetType throw; a value of any type other than UInt16 returns the
            // integer 0 instead of text.
            if (typeof(UInt16) == value.GetType())
            {
                UInt16 uiValue = (UInt16)value;
                switch (bControlWord)
                {
                    // 0 means standby bit
                    case 0:
                        {
                            if ((uiValue & 0x01) == 0x01)
                                return ("Clear StandBy");
                            return ("Set StandBy");
                        }
                    // 1 means Inhibit bit
                    case 1:
                        {
                            if ((uiValue & 0x02) == 0x02)
                                return ("Clear Inhibit");
                            return ("Set Inhibit");
                        }
    
                    // Each case tests the mask 1 shifted by the parameter, so parameter 3 tests
                    // 0x08.
                    case 3:
                        {
                            if ((uiValue & 0x08) == 0x08)
                                return ("Set 2-Phase");
                            return ("Set 3-Phase");
                        }
                    case 4:
                        {
                            if ((uiValue & 0x10) == 0x10)
                                return ("Disable OVP");
                            return ("Enable OVP");
                        }
                    // Parameter 5 tests the mask 0x20.
                    case 5:
                        {
                            if ((uiValue & 0x20) == 0x20)
                                return ("En Fan Control");
                            return ("Dis Fan Control");
                        }
                        
                }
                // Parameter 2, and any value above 5, has no case and reaches this line.
                return ("error");
            }
            return (0);
        }

        // ConvertBack method is for converting Text from destination into source(if we need that in this case).
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (0);
        }

        #endregion
    }
}
