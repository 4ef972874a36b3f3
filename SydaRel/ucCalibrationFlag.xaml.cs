/*
 * Shows one status rectangle whose fill colour is bound to a source property through a
 * CalibrationFlagConverter. The binding is made either on Loaded, when BindingSource holds a path
 * and ByteIndex supplies the converter parameter, or from outside through SetMyBinding.
 * IsFaultStatus and IsInverted pick the colour pair when the binding is built. The CLR setters
 * also raise PropertyChanged, but only when assigned through these wrappers; values set by XAML or
 * SetValue skip them.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SydaRel {
    public partial class ucCalibrationFlag : UserControl, INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The default text "LabelContent" is shown until a label is assigned.
        /// </summary>
        public static readonly DependencyProperty LabelContentProperty = DependencyProperty.Register("LabelContent", typeof(string), typeof(ucCalibrationFlag), new PropertyMetadata("LabelContent"));
        public static readonly DependencyProperty IsInvertedProperty = DependencyProperty.Register("IsInverted", typeof(bool), typeof(ucCalibrationFlag), new PropertyMetadata(false));
        public static readonly DependencyProperty IsFaultStatusProperty = DependencyProperty.Register("IsFaultStatus", typeof(bool), typeof(ucCalibrationFlag), new PropertyMetadata(false));
        public static readonly DependencyProperty ByteIndexProperty = DependencyProperty.Register("ByteIndex", typeof(int), typeof(ucCalibrationFlag), new PropertyMetadata(0));
        /// <summary>
        /// The empty default makes the Loaded handler skip binding, leaving the fill to be set
        /// through SetMyBinding.
        /// </summary>
        public static readonly DependencyProperty BindingSourceProperty = DependencyProperty.Register("BindingSource", typeof(string), typeof(ucCalibrationFlag), new PropertyMetadata(""));

        public string LabelContent { get { return ((string)GetValue(LabelContentProperty)); } set { SetValue(LabelContentProperty, value); OnPropertyChanged("LabelContent"); } }
        public bool IsInverted { get { return ((bool)GetValue(IsInvertedProperty)); } set { SetValue(IsInvertedProperty, value); OnPropertyChanged("IsInverted"); } }
        public bool IsFaultStatus { get { return ((bool)GetValue(IsFaultStatusProperty)); } set { SetValue(IsFaultStatusProperty, value); OnPropertyChanged("IsFaultStatus"); } }
        public int ByteIndex { get { return ((int)GetValue(ByteIndexProperty)); } set { SetValue(ByteIndexProperty, value); OnPropertyChanged("ByteIndex"); } }
        public string BindingSource { get { return ((string)GetValue(BindingSourceProperty)); } set { SetValue(BindingSourceProperty, value); OnPropertyChanged("BindingSource"); } }

        public ucCalibrationFlag() {
            InitializeComponent();
        }

        /// <summary>
        /// A new converter is built on each call, so its colours are fixed when the call runs;
        /// changing IsFaultStatus or IsInverted afterwards has no effect until this is called
        /// again.
        /// </summary>
        private void SetBinding(int index, string bindPath) {
            Binding b = new Binding();
            SydaRel.Converters.CalibrationFlagConverter converter = new SydaRel.Converters.CalibrationFlagConverter();
            // The colour table, for example: fault and not inverted gives true to Green and false
            // to Red; non-fault and inverted gives true to Gray and false to Blue.
            if (IsFaultStatus)
                if (IsInverted == false) { converter.FalseValue = Brushes.Red; converter.TrueValue = Brushes.Green; }
                else                     { converter.FalseValue = Brushes.Green; converter.TrueValue = Brushes.Red; }
            else
                if (IsInverted == false) { converter.FalseValue = Brushes.Gray; converter.TrueValue = Brushes.Blue; }
                else                     { converter.FalseValue = Brushes.Blue; converter.TrueValue = Brushes.Gray; }
            b.Converter = converter;
            // No Source is set, so the path is resolved against the rectangle's inherited
            // DataContext.
            b.Path = new PropertyPath(bindPath);
            // The index reaches the converter as text, for example ByteIndex 3 becomes "3".
            b.ConverterParameter = index.ToString();
            b.Mode = BindingMode.OneWay;
            b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            // Setting the fill binding again replaces any earlier one, so repeated calls do not
            // stack.
            recStatusByte.SetBinding(Rectangle.FillProperty, b);
        }

        /// <summary>
        /// Public entry for code that picks the index and path at run time; a later Loaded event
        /// with a non-empty BindingSource replaces this binding.
        /// </summary>
        public void SetMyBinding(int index, string bindPath) {
            SetBinding(index, bindPath);
        }

        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree, and each time it
        /// rebuilds the binding from the current property values.
        /// </summary>
        private void CalibrationFlag_Loaded(object sender, RoutedEventArgs e) {
            // The Controls are fully loaded, Bind Controls to Event Handlers
            if (BindingSource.Length > 0)
                SetBinding(ByteIndex, BindingSource);
        }
    }
}
