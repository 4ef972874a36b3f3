/*
 * A labelled text box control that checks every typed or pasted insertion with ValidationText
 * before it reaches the box, and can bind its Text to a data path. PreviewTextInput and the
 * pasting handler both use GetComposedTextFrom to build the text as it would look after the
 * insertion. If IsValidText fails for TextBoxInputType, they reject the keystroke or cancel the
 * paste. SetMyBinding attaches the Text binding, and changes in the inner box are raised again as
 * this control's TextChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using System.ComponentModel;
using static SydaRel.ValidationText;
using SydaRel.Converters;

namespace SydaRel
{
    /// <summary>
    /// Interaction logic for ucMonitorValue.xaml
    /// </summary>
    public partial class ucMonitorValue : UserControl, INotifyPropertyChanged
    {
        public ucMonitorValue()
        {
            InitializeComponent();
            // Pasting does not raise PreviewTextInput, so clipboard input needs its own handler to
            // be checked.
            DataObject.AddPastingHandler(tbValue, OnPaste);
        }

        public event RoutedEventHandler TextChanged;
        /// <summary>
        /// Raises the inner box's change again with this control as sender, so listeners can
        /// subscribe on the control instead of the box.
        /// </summary>
        private void tbValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextChanged?.Invoke(this, e);
        }

        public static readonly DependencyProperty LabelContentProperty = DependencyProperty.Register(
        "LabelContent", typeof(string), typeof(ucMonitorValue), new PropertyMetadata("LabelContent"));
        public string LabelContent
        {
            get { return (string)GetValue(LabelContentProperty); }
            // PropertyChanged is raised only when this CLR setter runs, and values set through
            // bindings or styles go straight to the dependency property without it.
            set { SetValue(LabelContentProperty, value); OnPropertyChanged("LabelContent"); }
        }

        /// <summary>
        /// Binds two-way by default, so a XAML binding on Text writes edits back without stating a
        /// Mode.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        "Text", typeof(string), typeof(ucMonitorValue), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); OnPropertyChanged("Text"); }
        }

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
        "IsReadOnly", typeof(bool), typeof(ucMonitorValue), new PropertyMetadata(false));
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); OnPropertyChanged("IsReadOnly"); }
        }

        public static readonly DependencyProperty WidthTextBoxProperty = DependencyProperty.Register(
        "WidthTextBox", typeof(int), typeof(ucMonitorValue), new PropertyMetadata(53));
        public int WidthTextBox
        {
            get { return (int)GetValue(WidthTextBoxProperty); }
            set { SetValue(WidthTextBoxProperty, value); OnPropertyChanged("WidthTextBox"); }
        }

        public static readonly DependencyProperty MaxLengthTextBoxProperty = DependencyProperty.Register(
        "MaxLengthTextBox", typeof(int), typeof(ucMonitorValue), new PropertyMetadata(10));
        public int MaxLengthTextBox
        {
            get { return (int)GetValue(MaxLengthTextBoxProperty); }
            set { SetValue(MaxLengthTextBoxProperty, value); OnPropertyChanged("MaxLengthTextBox"); }
        }

        public static readonly DependencyProperty TextBoxInputTypeProperty = DependencyProperty.Register(
        "TextBoxInputType", typeof(TextInputType), typeof(ucMonitorValue), new PropertyMetadata(TextInputType.Text));
        public TextInputType TextBoxInputType
        {
            get { return (TextInputType)GetValue(TextBoxInputTypeProperty); }
            set { SetValue(TextBoxInputTypeProperty, value); OnPropertyChanged("TextBoxInputType"); }
        }

        /// <summary>
        /// Returns the box's text as it would be after inserting addedText: a selection is
        /// replaced, and otherwise the text goes in at the caret. For example, text '1234' with
        /// '23' selected and '9' typed gives '194', and with the caret at 2 and '5' typed it gives
        /// '12534'. If anything throws, such as with a null box, whatever was built so far is
        /// returned, which is empty if nothing was built.
        /// </summary>
        private string GetComposedTextFrom(TextBox textBox, string addedText)
        {
            string composedText = "";
            try
            {
                if (textBox.SelectionLength > 0)
                {
                    composedText = textBox.Text.Substring(0, textBox.SelectionStart) + addedText;
                    composedText += textBox.Text.Substring(textBox.SelectionStart + textBox.SelectionLength, textBox.Text.Length - (textBox.SelectionStart + textBox.SelectionLength));
                }
                else
                {
                    composedText = textBox.Text.Substring(0, textBox.CaretIndex) + addedText + textBox.Text.Substring(textBox.CaretIndex, textBox.Text.Length - textBox.CaretIndex);
                }
            }
            catch { }
            return composedText;
        }

        private void tbValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled stops the character from being inserted, so a rejected key leaves
            // the text as it was.
            e.Handled = !IsValidText(GetComposedTextFrom(sender as TextBox, e.Text), TextBoxInputType);
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Only Unicode text data is checked, and other formats pass through this handler
            // unchecked.
            if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                var text = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;
                if (!IsValidText(GetComposedTextFrom(sender as TextBox, text), TextBoxInputType))
                    e.CancelCommand();
            }
        }

        /// <summary>
        /// Binds Text to bindPath on the DataContext through ReadBackValueConverter, with index as
        /// the converter parameter. A read-only binding also locks the box and flows one way.
        /// Otherwise the PropertyChanged trigger writes each accepted keystroke back at once, and
        /// stringFormat shapes the displayed value.
        /// </summary>
        public void SetMyBinding(int index, string bindPath, bool isReadOnly, string stringFormat)
        {
            Binding myBinding = new Binding();
            myBinding.Path = new PropertyPath(bindPath);
            myBinding.Converter = new ReadBackValueConverter();
            myBinding.ConverterParameter = index;
            if (isReadOnly)
            {
                IsReadOnly = true;
                myBinding.Mode = BindingMode.OneWay;
            }
            else
            {
                myBinding.Mode = BindingMode.TwoWay;
            }
            myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            myBinding.StringFormat = stringFormat;
            this.SetBinding(TextProperty, myBinding);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
