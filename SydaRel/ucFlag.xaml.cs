/*
 * A WPF user control that shows one status bit as a coloured rectangle, recStatusBit, with a
 * label. The bit comes from a property path and bit index, bound through StatusFlagToColor. The
 * binding is made either on Loaded, from BindingSource and BitIndex, or by the owner through
 * SetMyBinding and SetMyBindingAndToolTip. IsInverted, trueColor and falseColor are read only when
 * a binding is built, so they must be set before it. Changing them later leaves the current fill
 * binding as it is.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using SydaRel.Converters;

namespace SydaRel
{
    /// <summary>
    /// Interaction logic for ucFlag.xaml
    /// </summary>
    public partial class ucFlag : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty LabelContentProperty =
                                                DependencyProperty.Register("LabelContent", typeof(string), typeof(ucFlag),
                                                new PropertyMetadata("LabelContent"));

        public static readonly DependencyProperty IsInvertedProperty =
                                                DependencyProperty.Register("IsInverted", typeof(bool), typeof(ucFlag),
                                                new PropertyMetadata(false));

        /// <summary>
        /// This is passed to the converter as a string ConverterParameter. Only the automatic
        /// binding in Flag_Loaded uses it. The public binding methods take their own index.
        /// </summary>
        public static readonly DependencyProperty BitIndexProperty =
                                                DependencyProperty.Register("BitIndex", typeof(int), typeof(ucFlag),
                                                new PropertyMetadata(0));

        /// <summary>
        /// An empty path, the default, skips the automatic binding on Loaded. The owner must then
        /// call SetMyBinding or SetMyBindingAndToolTip.
        /// </summary>
        public static readonly DependencyProperty BindingSourceProperty =
                                                DependencyProperty.Register("BindingSource", typeof(string), typeof(ucFlag),
                                                new PropertyMetadata(""));


        public string LabelContent
        {
            get { return (string)GetValue(LabelContentProperty); }
            set
            {
                SetValue(LabelContentProperty, value);
                OnPropertyChanged("LabelContent");
            }
        }

        public bool IsInverted
        {
            get { return (bool)GetValue(IsInvertedProperty); }
            set
            {
                SetValue(IsInvertedProperty, value);
                OnPropertyChanged("IsInverted");
            }
        }

        public int BitIndex
        {
            get { return (int)GetValue(BitIndexProperty); }
            set
            {
                SetValue(BitIndexProperty, value);
                OnPropertyChanged("BitIndex");
            }
        }

        public string BindingSource
        {
            get { return (string)GetValue(BindingSourceProperty); }
            set
            {
                SetValue(BindingSourceProperty, value);
                OnPropertyChanged("BindingSource");
            }
        }

        /// <summary>
        /// These are plain fields copied into the converter when a binding is built. Reassigning
        /// them does not recolour an existing binding.
        /// </summary>
        public Brush trueColor = Brushes.Blue;
        public Brush falseColor = Brushes.Red;

        public ucFlag()
        {
            this.InitializeComponent();
        }

        public void SetMyBinding(int index, string bindPath)
        {
            SetBinding(index, bindPath);
        }

        /// <summary>
        /// The tooltip border uses the colour returned by SetBinding, the converter's TrueValue.
        /// That is trueColor normally and falseColor when IsInverted is set. FindResource throws if
        /// no "ToolTipFlag" style is in scope.
        /// </summary>
        public void SetMyBindingAndToolTip(int index, string bindPath, string toolTipText)
        {
            ToolTip newToolTip = new ToolTip();
            newToolTip.Style = (Style)this.FindResource("ToolTipFlag");
            newToolTip.Content = " = " + toolTipText;
            newToolTip.BorderBrush = SetBinding(index, bindPath);
            this.ToolTip = newToolTip;
        }

        private void Flag_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, for example on re-parenting. Each time, the fill
            // binding on recStatusBit is replaced with a new one.
            if (BindingSource.Length > 0)
            {                
                SetBinding(BitIndex, BindingSource);
            }
        }

        private Brush SetBinding(int bitIndex, string bindingSource)
        {
            Binding b = new Binding();
            StatusFlagToColor conv = new StatusFlagToColor();

            // Inverting swaps the two brushes, so a set bit shows falseColor and a clear bit shows
            // trueColor.
            if (this.IsInverted == false)
            {
                conv.FalseValue = falseColor;
                conv.TrueValue = trueColor;
            }
            else
            {
                conv.FalseValue = trueColor;
                conv.TrueValue = falseColor;
            }
            b.Converter = conv;
            // The binding has no Source, so the path resolves against the rectangle's inherited
            // DataContext.
            b.Path = new PropertyPath(bindingSource);
            b.ConverterParameter = bitIndex.ToString();
            // The binding is one-way, so the rectangle only reflects the source and never writes
            // back to it.
            b.Mode = BindingMode.OneWay;            //Set the mode
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            recStatusBit.SetBinding(Rectangle.FillProperty, b);
            return conv.TrueValue;
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

    }
}
