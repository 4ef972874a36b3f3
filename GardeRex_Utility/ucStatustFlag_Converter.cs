/*
 * WPF value converters that turn a bound status into a brush. BusActivity maps a bool; the four
 * Status converters test one bit, chosen by the converter parameter, of a UInt16 or a UInt16
 * array, and differ only in the two colors they return; CalibrationValue returns one array
 * element. Every ConvertBack returns 0, so none of them turns a target value back into a source
 * value.
 */
using System;
using System.Windows.Data;

namespace GardeRex_Utility
{
    public class BusActivity : IValueConverter
    {
        /// <summary>
        /// value must be a boxed bool; null or another type throws on the cast. true gives
        /// OrangeRed, false Transparent.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool)value)
            {
                return System.Windows.Media.Brushes.OrangeRed;
            }
            else
            {
                return System.Windows.Media.Brushes.Transparent;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
    public class StatusToColor : IValueConverter
    {
        /// <summary>
        /// Green when the selected bit is set, Red when clear; any other value type, null included,
        /// gives int 0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte bitIndex;
            // parameter must be a string or null; null or text that is not a number from 0 to 255
            // leaves bitIndex at 0.
            byte.TryParse((string)parameter, out bitIndex);
            if (typeof(UInt16[]) == value?.GetType())
            {
                UInt16[] status = (UInt16[])value;
                UInt16 blockOffset = status[0]; //1st Byte = offset
                // For an array, bit n sits in word n / 16 at position n % 16, e.g. parameter "19"
                // tests bit 3 of status[1]; the array needs at least n / 16 + 1 elements or
                // indexing throws.
                if ((status[bitIndex / 16] >> (bitIndex % 16) & 0x01) == 0x01)
                {
                    return System.Windows.Media.Brushes.Green;
                }
                else
                {
                    return System.Windows.Media.Brushes.Red;
                }
            }
            else if (typeof(UInt16) == value?.GetType())
            {
                // For a single word the shift is done on int, whose shift count uses only its low
                // five bits, so indices 16 to 31 read as clear and 32 tests bit 0 again.
                if (((UInt16)value >> (bitIndex) & 0x01) == 0x01)
                {
                    return System.Windows.Media.Brushes.Green;
                }
                else
                {
                    return System.Windows.Media.Brushes.Red;
                }

            }
            else
            {
                return 0;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
    public class StatusToColorInverted : IValueConverter
    {
        /// <summary>
        /// Same tests as StatusToColor with the colors swapped: a set bit gives Red, a clear bit
        /// Green.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte bitIndex;
            byte.TryParse((string)parameter, out bitIndex);
            if (typeof(UInt16[]) == value?.GetType())
            {
                UInt16[] status = (UInt16[])value;
                UInt16 blockOffset = status[0]; //1st Byte = offset
                if ((status[bitIndex / 16] >> (bitIndex % 16) & 0x01) == 0x01)
                {
                    return System.Windows.Media.Brushes.Red;
                }
                else
                {
                    return System.Windows.Media.Brushes.Green;
                }
            }
            else if (typeof(UInt16) == value?.GetType())
            {
                if (((UInt16)value >> (bitIndex) & 0x01) == 0x01)
                {
                    return System.Windows.Media.Brushes.Red;
                }
                else
                {
                    return System.Windows.Media.Brushes.Green;
                }

            }
            else
            {
                return 0;
            }

        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
    public class StatusOnOffToColor : IValueConverter
    {
        /// <summary>
        /// Same bit tests as StatusToColor, but a set bit gives Blue and a clear bit Gray.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte bitIndex;
            byte.TryParse((string)parameter, out bitIndex);
            if (typeof(UInt16[]) == value?.GetType())
            {
                UInt16[] status = (UInt16[])value;
                UInt16 blockOffset = status[0]; //1st Byte = offset
                if ((status[bitIndex / 16] >> (bitIndex % 16) & 0x01) == 0x01)
                {
                    return System.Windows.Media.Brushes.Blue;
                }
                else
                {
                    return System.Windows.Media.Brushes.Gray;
                }
            }
            else if (typeof(UInt16) == value?.GetType())
            {
                if (((UInt16)value >> (bitIndex) & 0x01) == 0x01)
                {
                    return System.Windows.Media.Brushes.Blue;
                }
                else
                {
                    return System.Windows.Media.Brushes.Gray;
                }

            }
            else
            {
                return 0;
            }

        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
    public class StatusOnOffToColorInverted : IValueConverter
    {
        /// <summary>
        /// Same bit tests, with Gray for a set bit and Blue for a clear one.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte bitIndex;
            byte.TryParse((string)parameter, out bitIndex);
            if (typeof(UInt16[]) == value?.GetType())
            {
                UInt16[] status = (UInt16[])value;
                UInt16 blockOffset = status[0]; //1st Byte = offset
                if ((status[bitIndex / 16] >> (bitIndex % 16) & 0x01) == 0x01)
                {
                    return System.Windows.Media.Brushes.Gray;
                }
                else
                {
                    return System.Windows.Media.Brushes.Blue;
                }
            }
            else if (typeof(UInt16) == value?.GetType())
            {
                if (((UInt16)value >> (bitIndex) & 0x01) == 0x01)
                {
                    return System.Windows.Media.Brushes.Gray;
                }
                else
                {
                    return System.Windows.Media.Brushes.Blue;
                }

            }
            else
            {
                return 0;
            }

        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }

    public class CalibrationValue : IValueConverter
    {
        /// <summary>
        /// The parameter is used as an element index, not a bit: "2" returns ((UInt16[])value)[2]
        /// as a boxed UInt16, and an index past the end throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte bitIndex;
            byte.TryParse((string)parameter, out bitIndex);

            if (typeof(UInt16[]) == value?.GetType())
            {
                return ((UInt16[])value)[bitIndex];
            }
            else
            {
                // For null or anything but a UInt16[], the result is int 0.
                return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
}
