/*
 * Maps a Protocol_TLS_4_90.eComState value to display text for a one-way binding. A value of 1
 * shows "OK" and 2 shows "Error". A value of 0, any other number or a value of another type shows
 * an empty string.
 */
using System;
using System.Windows.Data;
using GardeRex_Devices.TLS_4_90;

namespace JalraRen.TLS_4_90
{
    public class ComStateConverter : IValueConverter
    {
        #region IValueConverter メンバ

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string Result = string.Empty;
            if(typeof(Protocol_TLS_4_90.eComState) == value.GetType())
            {
                // The enum is compared through its integer value written as text, so the cases
                // match by number, not by member name.
                switch(System.Convert.ToInt32(value).ToString())
                {
                    case "0":
                        {
                            Result = string.Empty;
                            break;
                        }
                    case "1":
                        {
                            Result = "OK";
                            break;
                        }
                    case "2":
                        {
                            Result = "Error";
                            break;
                        }
                    default:
                        break;
                }
            }
            return Result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Edits are not converted back; 0 is returned.
            return 0;
        }
        #endregion
    }
}
