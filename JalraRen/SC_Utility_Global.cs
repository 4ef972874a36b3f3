/*
 * Four WPF value converters that pick a brush from one bit of a status value. The binding
 * parameter is a string holding the bit number j, which is 0 when it does not parse. The value is
 * a single ushort, or a ushort array in which bit j lies in word j/16 at position j%16. The
 * classes differ only in the brushes returned for a set bit and a clear bit. A null or other-typed
 * value gives the integer 0, and ConvertBack always returns 0.
 */
using System;
using System.Globalization;

namespace JalraRen
{
    /*Konverze hodnot status pola pomoci XAML*/
    public class StatusToColor : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// A set bit gives Green and a clear bit gives Red. Example: parameter "20" with an array
        /// tests bit 4 of data[1]. The array must hold at least j/16 + 1 words or the indexing
        /// throws. A parameter that is not a string throws at the cast.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Byte cnt;
            Byte.TryParse((string)parameter, out Byte j);
            
            if (typeof(ushort[]) == value?.GetType())
            {
                ushort[] data= (ushort[])value;
                cnt=(Byte) data[0];
                if ((data[j / 16] >> (j % 16)) % 2 == 1)
                {
                    return System.Windows.Media.Brushes.Green;//zelena
                }
                else
                {
                    return System.Windows.Media.Brushes.Red;//cervena
                }
            }
            else if (typeof(ushort) == value?.GetType())
            {
                ushort val = (ushort)value;
                // For a single ushort, j is used as a plain shift count, so bit numbers 16 to 31
                // always read as clear.
                if ((val >> j) % 2 == 1)
                {
                    return System.Windows.Media.Brushes.Green;//zelena
                }
                else
                {
                    return System.Windows.Media.Brushes.Red;//cervena
                }
            }
                // A null value or a value of any other type returns 0 rather than a brush.
                return 0;
        }


        //////////////////
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported; any input gives 0.
            return 0;
        }
    }

    /// <summary>
    /// Same test as StatusToColor with the colours swapped: Red for a set bit, Green for a clear
    /// one.
    /// </summary>
    public class StatusToColorInverted : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Byte cnt;
            Byte.TryParse((string)parameter, out Byte j);
            
            if (typeof(ushort[]) == value?.GetType())
            {
                ushort[] data= (ushort[])value;
                cnt=(Byte) data[0];
                if ((data[j / 16] >> (j % 16)) % 2 == 1)
                {
                    return System.Windows.Media.Brushes.Red;//cervena
                }
                else
                {
                    return System.Windows.Media.Brushes.Green;//zelena
                }
            }
            else if (typeof(ushort) == value?.GetType())
            {
                ushort val = (ushort)value;
                if ((val >> j) % 2 == 1)
                {
                    return System.Windows.Media.Brushes.Red;//cervena
                }
                else
                {
                    return System.Windows.Media.Brushes.Green;//zelena
                }
            }
                return 0;
        }


        //////////////////
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0;
        }
    }
    /// <summary>
    /// Same bit test, with Blue for a set bit and Gray for a clear one.
    /// </summary>
    public class StatusOnOffToColor : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Byte cnt;
            Byte.TryParse((string)parameter, out Byte j);
            
            if (typeof(ushort[]) == value?.GetType())
            {
                ushort[] data= (ushort[])value;
                cnt=(Byte) data[0];
                if ((data[j / 16] >> (j % 16)) % 2 == 1)
                {
                    return System.Windows.Media.Brushes.Blue;
                }
                else
                {
                    return System.Windows.Media.Brushes.Gray;
                }
            }
            else if (typeof(ushort) == value?.GetType())
            {
                ushort val = (ushort)value;
                if ((val >> j) % 2 == 1)
                {
                    return System.Windows.Media.Brushes.Blue;
                }
                else
                {
                    return System.Windows.Media.Brushes.Gray;
                }
            }
                return 0;
        }


        //////////////////
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0;
        }
    }


    /// <summary>
    /// Inverse of StatusOnOffToColor: Gray for a set bit, Blue for a clear one.
    /// </summary>
    public class StatusOnOffToColorInverted : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Byte cnt;
            Byte.TryParse((string)parameter, out Byte j);
            
            if (typeof(ushort[]) == value?.GetType())
            {
                ushort[] data= (ushort[])value;
                cnt=(Byte) data[0];
                if ((data[j / 16] >> (j % 16)) % 2 == 1)
                {
                    return System.Windows.Media.Brushes.Gray;
                }
                else
                {
                    return System.Windows.Media.Brushes.Blue;
                }
            }
            else if (typeof(ushort) == value?.GetType())
            {
                ushort val = (ushort)value;
                if ((val >> j) % 2 == 1)
                {
                    return System.Windows.Media.Brushes.Gray;
                }
                else
                {
                    return System.Windows.Media.Brushes.Blue;
                }
            }
                // As in the other converters, a value that is neither a ushort nor a ushort array
                // gives 0, not a brush.
                return 0;
        }


        //////////////////
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0;
        }
    }
}
