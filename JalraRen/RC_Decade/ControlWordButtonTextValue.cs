/*
 * Turns a UInt16 control word into the caption for a toggle button. The converter parameter picks
 * which bit is tested, and the caption names the action that would flip that bit's current state.
 */
using System;
using System.Windows.Data;

namespace JalraRen.RC_Decade
{
    public class ControlWordButtonTextValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte ibyteParam;
            // The parse result is ignored, so a null or non-numeric string parameter leaves 0 and
            // tests bit 0. A parameter that is not a string throws on the cast.
            byte.TryParse((string)parameter, out ibyteParam);

            Type expectedTargetType = typeof(UInt16);
            // The value must be exactly a boxed UInt16. For any other type the method returns 0,
            // and a null value throws.
            if (expectedTargetType == value.GetType())
            {
                UInt16 ui16value = (UInt16)value;
                switch (ibyteParam)
                {
                    case 0:
                        if ((ui16value & (0x0001)) == (0x0001))
                        { return "Clear StandBy"; }
                        else
                        { return "Set StandBy"; }
                    case 1:
                        if ((ui16value & (0x0002)) == (0x0002))
                        { return "Clear Inhibit"; }
                        else
                        { return "Set Inhibit"; }
                    // There is no case for bit 2, so parameter 2 yields "error". For example,
                    // value 0x0009 with parameter 3 has bit 3 set and gives "Set 2-Phase".
                    case 3:
                        if ((ui16value & (0x0008)) == (0x0008))
                        { return "Set 2-Phase"; }
                        else
                        { return "Set 3-Phase"; }
                    case 4:
                        if ((ui16value & (0x0010)) == (0x0010))
                        { return "Disable OVP"; }
                        else
                        { return "Enable OVP"; }
                    default:
                        return "error";
                }
            }
            return 0;
        }

        /// <summary>
        /// There is no reverse conversion, so this converter only suits one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
}
