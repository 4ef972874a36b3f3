/*
 * Shows one bit of a bound status value as the fill color of the recStatusBit rectangle. The bound
 * value may be a single ushort or a ushort array, and BitIndex or the index argument picks the
 * bit, which is passed as a string parameter to one of four private converters. IsFaultStatus
 * chooses green/red coloring over blue/gray on/off coloring, and IsInverted swaps the two colors.
 * The binding is built either by calling SetMyBinding from code or on Loaded when BindingSource is
 * non-empty. Both read IsFaultStatus and IsInverted at that moment, so those must be set first,
 * and later changes do not switch the converter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;

namespace SydaRel
{
    /// <summary>
    /// Interaction logic for ucStatusFlag.xaml
    /// </summary>
    public partial class ucStatusFlag : UserControl, INotifyPropertyChanged
    {
        public ucStatusFlag()
        {
            InitializeComponent();
        }
        public static readonly DependencyProperty LabelContentProperty = DependencyProperty.Register(
        "LabelContent", typeof(string), typeof(ucStatusFlag), new PropertyMetadata("LabelContent"));
        public string LabelContent
        {
            get { return (string)GetValue(LabelContentProperty); }
            // As with the other properties here, PropertyChanged fires only when this setter is
            // used, not when a binding or style sets the value.
            set { SetValue(LabelContentProperty, value); OnPropertyChanged("LabelContent"); }
        }
        public static readonly DependencyProperty IsInvertedProperty = DependencyProperty.Register(
        "IsInverted", typeof(bool), typeof(ucStatusFlag), new PropertyMetadata(false));
        public bool IsInverted
        {
            get { return (bool)GetValue(IsInvertedProperty); }
            set { SetValue(IsInvertedProperty, value); OnPropertyChanged("IsInverted"); }
        }
        /// <summary>
        /// Selects the green/red converters when true and the blue/gray ones when false, and is
        /// read only while the binding is being built.
        /// </summary>
        public static readonly DependencyProperty IsFaultStatusProperty = DependencyProperty.Register(
        "IsFaultStatus", typeof(bool), typeof(ucStatusFlag), new PropertyMetadata(false));
        public bool IsFaultStatus
        {
            get { return (bool)GetValue(IsFaultStatusProperty); }
            set { SetValue(IsFaultStatusProperty, value); OnPropertyChanged("IsFaultStatus"); }
        }
        /// <summary>
        /// The bit to show: for a ushort array the bits run across the words, so 37 means word
        /// 37/16 = 2, bit 37%16 = 5.
        /// </summary>
        public static readonly DependencyProperty BitIndexProperty = DependencyProperty.Register(
        "BitIndex", typeof(int), typeof(ucStatusFlag), new PropertyMetadata(0));
        public int BitIndex
        {
            get { return (int)GetValue(BitIndexProperty); }
            set { SetValue(BitIndexProperty, value); OnPropertyChanged("BitIndex"); }
        }
        /// <summary>
        /// Property path for the binding made on Loaded, and the default empty string means no
        /// binding is made there.
        /// </summary>
        public static readonly DependencyProperty BindingSourceProperty = DependencyProperty.Register(
        "BindingSource", typeof(string), typeof(ucStatusFlag), new PropertyMetadata(""));
        public string BindingSource
        {
            get { return (string)GetValue(BindingSourceProperty); }
            set { SetValue(BindingSourceProperty, value); OnPropertyChanged("BindingSource"); }
        }
        /// <summary>
        /// Fault coloring: a set bit gives Green and a clear bit gives Red.
        /// </summary>
        private class StatusToColor : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                byte index;
                // The index arrives as a string, and if it does not parse as a byte (negative or
                // above 255), index stays 0 and bit 0 is shown.
                byte.TryParse((string)parameter, out index);
                // The exact runtime type is compared, so only ushort[] or ushort values are
                // colored, while null or any other type, such as int, returns the integer 0
                // instead of a brush.
                if (typeof(ushort[]) == value?.GetType())
                {
                    ushort[] word = (ushort[])value;
                    // Picks word index/16 and shifts bit index%16 down to position 0, so index 18
                    // tests bit 2 of word[1].
                    if (((word[index / 16] >> (index % 16)) & 1) == 1)
                    {
                        return Brushes.Green;
                    }
                    else
                    {
                        return Brushes.Red;
                    }
                }
                else if (typeof(ushort) == value?.GetType())
                {
                    // For a single word the index is used as the shift directly, so index 3 on
                    // 0x0008 yields 1 and gives Green.
                    if ((((ushort)value >> index) & 1) == 1)
                    {
                        return Brushes.Green;
                    }
                    else
                    {
                        return Brushes.Red;
                    }
                }
                else
                {
                    return 0;
                }
            }
            /// <summary>
            /// The bindings built in this control are OneWay, so they never call ConvertBack.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return 0;
            }
        }
        /// <summary>
        /// Same bit test as StatusToColor with the colors swapped: a set bit gives Red and a clear
        /// bit gives Green.
        /// </summary>
        private class StatusToColorInverted : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                byte index;
                byte.TryParse((string)parameter, out index);
                if (typeof(ushort[]) == value?.GetType())
                {
                    ushort[] word = (ushort[])value;
                    if (((word[index / 16] >> (index % 16)) & 1) == 1)
                    {
                        return Brushes.Red;
                    }
                    else
                    {
                        return Brushes.Green;
                    }
                }
                else if (typeof(ushort) == value?.GetType())
                {
                    if ((((ushort)value >> index) & 1) == 1)
                    {
                        return Brushes.Red;
                    }
                    else
                    {
                        return Brushes.Green;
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

        /// <summary>
        /// On/off coloring: a set bit gives Blue and a clear bit gives Gray.
        /// </summary>
        private class StatusOnOffToColor : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                byte index;
                byte.TryParse((string)parameter, out index);
                if (typeof(ushort[]) == value?.GetType())
                {
                    ushort[] word = (ushort[])value;
                    if (((word[index / 16] >> (index % 16)) & 1) == 1)
                    {
                        return Brushes.Blue;
                    }
                    else
                    {
                        return Brushes.Gray;
                    }
                }
                else if (typeof(ushort) == value?.GetType())
                {
                    if ((((ushort)value >> index) & 1) == 1)
                    {
                        return Brushes.Blue;
                    }
                    else
                    {
                        return Brushes.Gray;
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
        /// <summary>
        /// Same bit test with the on/off colors swapped: a set bit gives Gray and a clear bit gives
        /// Blue.
        /// </summary>
        private class StatusOnOffToColorInverted : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                byte index;
                byte.TryParse((string)parameter, out index);
                if (typeof(ushort[]) == value?.GetType())
                {
                    ushort[] word = (ushort[])value;
                    if (((word[index / 16] >> (index % 16)) & 1) == 1)
                    {
                        return Brushes.Gray;
                    }
                    else
                    {
                        return Brushes.Blue;
                    }
                }
                else if (typeof(ushort) == value?.GetType())
                {
                    if ((((ushort)value >> index) & 1) == 1)
                    {
                        return Brushes.Gray;
                    }
                    else
                    {
                        return Brushes.Blue;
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

        /// <summary>
        /// Binds the rectangle's Fill to bindPath on the DataContext to show bit index. The
        /// converter is chosen from IsFaultStatus and IsInverted as they are at this moment, so set
        /// those before calling, and calling again replaces the earlier Fill binding.
        /// </summary>
        public void SetMyBinding(int index, string bindPath)
        {
            Binding mybinding = new Binding();
            if (IsFaultStatus)
            {
                if (!IsInverted)
                {
                    mybinding.Converter = new StatusToColor();
                }
                else
                {
                    mybinding.Converter = new StatusToColorInverted();
                }
            }
            else
            {
                if (!IsInverted)
                {
                    mybinding.Converter = new StatusOnOffToColor();
                }
                else
                {
                    mybinding.Converter = new StatusOnOffToColorInverted();
                }
            }
            mybinding.Path = new PropertyPath(bindPath);
            // Passed as a string because the converters read the parameter with a string cast and
            // byte.TryParse.
            mybinding.ConverterParameter = index.ToString();
            // One way only: the color follows the source, and Fill never writes back.
            mybinding.Mode = BindingMode.OneWay;
            mybinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            recStatusBit.SetBinding(Rectangle.FillProperty, mybinding);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Builds the same binding as SetMyBinding from BindingSource and BitIndex, and with an
        /// empty BindingSource it does nothing, leaving Fill as it was.
        /// </summary>
        private void StatusFlag_Loaded(object sender, RoutedEventArgs e)
        {
            // Length is read directly, so BindingSource must not be null here, and an empty string
            // skips the binding.
            if (BindingSource.Length > 0)
            {
                Binding mybinding = new Binding();
                if (IsFaultStatus)
                {
                    if (!IsInverted)
                    {
                        mybinding.Converter = new StatusToColor();
                    }
                    else
                    {
                        mybinding.Converter = new StatusToColorInverted();
                    }
                }
                else
                {
                    if (!IsInverted)
                    {
                        mybinding.Converter = new StatusOnOffToColor();
                    }
                    else
                    {
                        mybinding.Converter = new StatusOnOffToColorInverted();
                    }
                }
                mybinding.Path = new PropertyPath(BindingSource);
                mybinding.ConverterParameter = BitIndex.ToString();
                mybinding.Mode = BindingMode.OneWay;
                mybinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                recStatusBit.SetBinding(Rectangle.FillProperty, mybinding);

            }
        }
    }
}
