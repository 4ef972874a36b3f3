/*
 * Chooses the caption of a control-word button from a UInt16 control word and a button id passed
 * as the binding parameter. Each id tests one bit of the word, and the caption offered depends on
 * whether that bit is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GardeRex_Devices.TLS_4_90;

namespace JalraRen.TLS_4_90
{
    public class ControlWordButtonTextValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte bButtonId;
            // A parameter that does not parse as a byte leaves the id at 0, so it is treated as
            // the standby button.
            byte.TryParse((string)parameter, out bButtonId);

            // Only a UInt16 value is decoded; any other type yields the integer 0 instead of a
            // caption.
            if(typeof(System.UInt16) == value.GetType())
            {
                UInt16 wData = (UInt16)value;
                // Ids map to bits 0, 1, 3, 4 and 5 (masks 1, 2, 8, 16 and 32). Id 2 and any other
                // id fall to the default and show "error". For example, word 9 with id 3 has the 8
                // bit set and shows "Set 2-Phase".
                switch(bButtonId)
                {
                    case 0:
                        {
                            if((wData & 1) == 1)
                                return "Clear StandBy";
                            else
                                return "Set StandBy";
                        }
                    case 1:
                        {
                            if((wData & 2) == 2)
                                return "Clear Inhibit";
                            else
                                return "Set Inhibit";
                        }
                    case 3: // Phase
                        {
                            if((wData & 8) == 8)
                                return "Set 2-Phase";
                            else
                                return "Set 3-Phase";
                        }
                    case 4: // OVP
                        {
                            if((wData & 16) == 16)
                                return "Disable OVP";
                            else
                                return "Enable OVP";
                        }
                    case 5: // Fan Control
                        {
                            if((wData & 32) == 32)
                                return "En Fan Control";
                            else
                                return "Dis Fan Control";
                        }
                    default:
                        return "error";
                }
            }
            else
                return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // There is no reverse conversion; 0 is returned.
            return 0;
        }
    }
}
