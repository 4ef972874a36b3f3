/*
 * Turns a ushort control word into a button caption for WPF bindings, with the converter parameter
 * choosing which bit to test. Parameter "0" tests 0x0001, "1" tests 0x0002, "3" tests 0x0008 and
 * "4" tests 0x0010, and a set bit picks the first caption of each pair.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace JalraRen.TCP3500_1048G
{
    public class ControlWordButtonTextValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte bIndex;

            // A missing or non-numeric parameter fails TryParse and leaves bIndex at 0, so it
            // falls into the standby case; "2" and values above 4 return "error".
            byte.TryParse((string)parameter, out bIndex);
            // The boxed value must be exactly ushort. Any other type returns the integer 0, and a
            // null value throws at GetType.
            if (typeof(ushort) == value.GetType())
            {
                switch (bIndex)
                {
                    //this is for StandbyControlButtoTextConverter           
                    case 0:
                        // Example: the value 0x0009 gives "Clear StandBy" with parameter "0" and
                        // "Set 2-Phase" with parameter "3".
                        if ((((ushort)value) & 0x0001) == 0x0001)
                        {
                            return "Clear StandBy";
                        }
                        else
                        {
                            return "Set StandBy";
                        }
                    //this is for InhibitControlBUttons            
                    case 1:
                        if ((((ushort)value) & 0x0002) == 0x0002)
                        {
                            return "Clear Inhibit";
                        }
                        else
                        {
                            return "Set Inhibit";
                        }
                    //this is for the 2 phase button
                    case 3:
                        if ((((ushort)value) & 0x0008) == 0x0008)
                        {
                            return "Set 2-Phase";
                        }
                        else
                        {
                            return "Set 3-Phase";
                        }
                    //This is for the OVP button
                    case 4:
                        if ((((ushort)value) & 0x0010) == 0x0010)
                        {
                            return "Disable OVP";
                        }
                        else
                        {
                            return "Enable OVP";
                        }
                    default:
                        return "error";
                }
            }
            return 0;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns 0 for any input.
            return 0;
        }
    }
}
