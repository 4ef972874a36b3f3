/*
 * A status light control: on load it binds the Fill of recStatusBit to the path named in
 * BindingSource, through a converter that tests bit BitIndex of the bound UInt16 or UInt16 array.
 * IsFaultStatus chooses green/red coloring over blue/gray, and IsInverted swaps the two colors.
 * The dependency properties are read only in StatusFlag_Loaded, so they must be set before the
 * control loads; later changes do not rebuild the binding. The nested converters return null for a
 * null source value.
 */
using GardeRex_API;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SydaRel
{
    /// <summary>
    /// Interaction logic for ucStatusFlag.xaml
    /// </summary>
    public partial class ucStatusFlag : UserControl
    {
        /// <summary>
        /// Raised only by the CLR property setters below; values set from XAML or by a binding go
        /// straight through SetValue and do not raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this,
                new PropertyChangedEventArgs(name));
        }
        public static readonly DependencyProperty LabelContentProperty =
            DependencyProperty.Register("LabelContent", typeof(string), typeof(ucStatusFlag), new PropertyMetadata("LabelContent"));

        public string LabelContent
        {
            get { return (string)GetValue(LabelContentProperty); }
            set { SetValue(LabelContentProperty, value); OnPropertyChanged("LabelContent"); }
        }

        public static readonly DependencyProperty IsInvertedProperty =
            DependencyProperty.Register("IsInverted", typeof(bool), typeof(ucStatusFlag), new PropertyMetadata(false));

        /// <summary>
        /// When true, the converter returns the second color for a set bit: Red instead of Green,
        /// or Gray instead of Blue.
        /// </summary>
        public bool IsInverted
        {
            get { return (bool)GetValue(IsInvertedProperty); }
            set { SetValue(IsInvertedProperty, value); OnPropertyChanged("IsInverted"); }
        }
        
        public static readonly DependencyProperty IsFaultStatusProperty =
            DependencyProperty.Register("IsFaultStatus", typeof(bool), typeof(ucStatusFlag), new PropertyMetadata(false));

        /// <summary>
        /// Selects the Green/Red converters when true and the Blue/Gray ones when false.
        /// </summary>
        public bool IsFaultStatus
        {
            get { return (bool)GetValue(IsFaultStatusProperty); }
            set { SetValue(IsFaultStatusProperty, value); OnPropertyChanged("IsFaultStatus"); }
        }

        public static readonly DependencyProperty BitIndexProperty =
            DependencyProperty.Register("BitIndex", typeof(int), typeof(ucStatusFlag), new PropertyMetadata(0));

        /// <summary>
        /// Passed to the converter as decimal text that it parses as a byte, so a value below 0 or
        /// above 255, e.g. 300, falls back to bit 0. With a single UInt16 source, bits 16 to 31
        /// read as clear; higher bits need a UInt16[] source.
        /// </summary>
        public int BitIndex
        {
            get { return (int)GetValue(BitIndexProperty); }
            set { SetValue(BitIndexProperty, value); OnPropertyChanged("BitIndex"); }
        }

        public static readonly DependencyProperty BindingSourceProperty =
            DependencyProperty.Register("(BindingSource", typeof(string), typeof(ucStatusFlag), new PropertyMetadata(""));

        /// <summary>
        /// The empty default makes StatusFlag_Loaded skip the binding setup entirely.
        /// </summary>
        public string BindingSource
        {
            get { return (string)GetValue(BindingSourceProperty); }
            set { SetValue(BindingSourceProperty, value); OnPropertyChanged("BindingSource"); }
        }
        public ucStatusFlag()
        {
            InitializeComponent();           
        }

        /// <summary>
        /// Same logic as GardeRex_Utility.StatusToColor. StatusFlag_Loaded creates these nested
        /// copies, not the public ones.
        /// </summary>
        private class StatusToColor : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                byte bitIndex;
                byte.TryParse((string)parameter, out bitIndex);
                // A null source value gives a null brush, which leaves the Fill empty, instead of
                // int 0.
                if (value == null)
                {
                    return null;
                }
                if (typeof(UInt16[]) == value.GetType())
                {
                    UInt16[] status = (UInt16[])value;
                    UInt16 blockOffset = status[0]; //1st Byte = offset
                    // Bit n is bit n % 16 of word n / 16; BitIndex 19 tests bit 3 of status[1].
                    if ((status[bitIndex / 16] >> (bitIndex % 16)  & 0x01) == 0x01)
                    {
                        return System.Windows.Media.Brushes.Green;
                    }
                    else
                    {
                        return System.Windows.Media.Brushes.Red;
                    }
                }
                else if (typeof(UInt16) == value.GetType())
                {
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
        private class StatusToColorInverted : IValueConverter
        {
            /// <summary>
            /// Fault colors inverted: a set bit gives Red, a clear bit Green.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                byte bitIndex;
                byte.TryParse((string)parameter, out bitIndex);
                if (value == null)
                {
                    return null;
                }
                if (typeof(UInt16[]) == value.GetType())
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
                else if (typeof(UInt16) == value.GetType())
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
        private class StatusOnOffToColor : IValueConverter
        {
            /// <summary>
            /// On/off colors: a set bit gives Blue, a clear bit Gray.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                byte bitIndex;
                byte.TryParse((string)parameter, out bitIndex);
                if (value == null)
                {
                    return null;
                }
                if (typeof(UInt16[]) == value.GetType())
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
                else if (typeof(UInt16) == value.GetType())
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
        private class StatusOnOffToColorInverted : IValueConverter
        {
            /// <summary>
            /// On/off colors inverted: Gray for a set bit, Blue for a clear one.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                byte bitIndex;
                byte.TryParse((string)parameter, out bitIndex);
                if (value == null)
                {
                    return null;
                }
                if (typeof(UInt16[]) == value.GetType())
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
                else if (typeof(UInt16) == value.GetType())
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

        /// <summary>
        /// Runs on each Loaded event; WPF can raise Loaded again when the control is re-added to
        /// the visual tree, and SetBinding then replaces the earlier binding on Fill.
        /// </summary>
        private void StatusFlag_Loaded(object sender, RoutedEventArgs e)
        {
            if (BindingSource.Length > 0)
            {
                Binding binding = new Binding();
                String lbl = LabelContent;
                UInt16 bitIn = (UInt16)BitIndex;

                // Four cases: fault and not inverted gives StatusToColor, fault and inverted
                // StatusToColorInverted, and the matching pair of OnOff converters when
                // IsFaultStatus is false.
                if (IsFaultStatus)
                {
                    if (!IsInverted)
                    {
                        binding.Converter = new StatusToColor();
                    }
                    else
                    {
                        binding.Converter = new StatusToColorInverted();
                    }
                }
                else
                {
                    if (!IsInverted)
                    {
                        binding.Converter = new StatusOnOffToColor();
                    }
                    else
                    {
                        binding.Converter = new StatusOnOffToColorInverted();
                    }
                }
                // No Source, ElementName or RelativeSource is set, so the path resolves against
                // the DataContext recStatusBit inherits.
                binding.Path = new PropertyPath(BindingSource);
                // Sent as text because the converters cast the parameter to string; passing the
                // int itself would throw there.
                binding.ConverterParameter = BitIndex.ToString();
                // OneWay, so the converters' ConvertBack is never called.
                binding.Mode = BindingMode.OneWay;
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // The converter's brush now colors the rectangle and follows each change of the
                // bound value.
                recStatusBit.SetBinding(System.Windows.Shapes.Shape.FillProperty, binding);
            }
        }
    }
}
