/*
 * WPF value converter that turns a ushort control word into a toggle-button caption. The converter
 * parameter picks the bit, and whether that bit is set picks the text. ConvertBack returns 0.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace JalraRen.TXP4000_1060G
{
  public class ControlWordButtonTextValue : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      Byte paramValue;
      // A parameter that does not parse leaves paramValue at 0, which selects the standby bit.
      Byte.TryParse((String)parameter, out paramValue);

      if (typeof(ushort) == value.GetType())
      {
        ushort uiValue = (ushort)value;

        // Parameter n tests bit n, so 0x0012 with "4" finds 0x10 set and returns "Disable OVP";
        // other parameters return "error".
        switch (paramValue)
        {
          case 0:

            if ((uiValue & 0x0001) == 1)
              return "Clear StandBy";
            else
              return "Set StandBy";

          case 1:

            if ((uiValue & 0x0002) == 0x0002)
              return "Clear Inhibit";
            else
              return "Set Inhibit";

          case 3:


            if ((uiValue & 0x0008) == 0x0008)
              return "Set 2-Phase";
            else
              return "Set 3-Phase";

          case 4:

            if ((uiValue & 0x0010) == 0x0010)
              return "Disable OVP";
            else
              return "Enable OVP";

          case 5:

            if ((uiValue & 0x0020) == 0x0020)
              return "En Fan Control";
            else
              return "Dis Fan Control";

        }
        return "error";
      }
      return 0;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return 0;
    }
  }
}
