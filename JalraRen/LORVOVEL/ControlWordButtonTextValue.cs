/*
 * Turns a ushort status word into the caption for a toggle button, for use as a WPF binding
 * converter. The converter parameter, a string, picks which bit to test. If that bit is set, the
 * caption offers to undo the state; otherwise it offers to set it. Values that are not ushort give
 * the integer 0, and ConvertBack always gives 0.
 */
using System.Globalization;
using System.Windows.Data;

namespace JalraRen.LORVOVEL
{
    public class ControlWordButtonTextValue : IValueConverter
    {

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Parameters that are null or don't parse leave this at 0, so they select the StandBy
            // caption.
            byte bConverterParameter;
            byte.TryParse((string)parameter, out bConverterParameter);

            // value must not be null, since GetType is called on it.
            if (typeof(ushort) == value.GetType())
            {
                ushort uiStatusByte = (ushort)value;

                switch (bConverterParameter)
                {
                    case (byte)(0):
                        if ((uiStatusByte & 1) == 1)
                        {
                            return "Clear StandBy";
                        }
                        else
                        {
                            return "Set StandBy";
                        }

                    case (byte)(1):
                        if ((uiStatusByte & 2) == 2)
                        {
                            return "Clear Inhibit";
                        }
                        else
                        {
                            return "Set Inhibit";
                        }
                    case (byte)(3):
                        // Example: status 9 with parameter "3" gives 9 & 8 = 8, so the caption is
                        // "Set 2-Phase".
                        if ((uiStatusByte & 8) == 8)
                        {
                            return "Set 2-Phase";
                        }
                        else
                        {
                            return "Set 3-Phase";
                        }

                    case (byte)(4):
                        if ((uiStatusByte & 16) == 16)
                        {
                            return "Disable OVP";
                        }
                        else
                        {
                            return "Enable OVP";
                        }

                    // Any parameter other than 0, 1, 3 and 4 lands here, and that includes 2.
                    default:
                        return "error";
                }


            }

            return 0;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
}
