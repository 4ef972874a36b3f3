/*
 * A WPF user control for one calibration value, with a label, an EEPROM text, a RAM text and Read
 * and Write buttons. Typed and pasted text is checked against the value type before the inner text
 * box accepts it. The button clicks are forwarded to the owner as ReadClicked and WriteClicked,
 * with the control as sender, so a handler can read Address and the texts. Its dependency property
 * setters also raise PropertyChanged, but only when code assigns through the CLR wrapper. Bindings
 * and XAML call SetValue directly and raise no PropertyChanged.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SydaRel
{
    /// <summary>
    /// Interaction logic for ucCalibrationValue.xaml
    /// </summary>
    public partial class ucCalibrationValue : UserControl, INotifyPropertyChanged
    {
        public enum InputType : int
        {
            Text   = 0, 
            Double = 1, 
            PositiveDouble = 2, 
            Int    = 3, 
            Uint   = 4, 
            Hex    = 5 
        }

        /// <summary>
        /// The default "LabelContent" is shown until a label is set, so an unset label appears as
        /// that literal word.
        /// </summary>
        public static readonly DependencyProperty LabelContentProperty =
                                                DependencyProperty.Register("LabelContent", typeof(string), typeof(ucCalibrationValue),
                                                new PropertyMetadata("LabelContent"));

        /// <summary>
        /// This defaults to two-way binding, so text edited in the control is written back to the
        /// bound source without Mode=TwoWay in XAML.
        /// </summary>
        public static readonly DependencyProperty TextEEpromProperty =
                                                DependencyProperty.Register("TextEEprom", typeof(string), typeof(ucCalibrationValue),
                                                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty TextRamProperty =
                                                DependencyProperty.Register("TextRam", typeof(string), typeof(ucCalibrationValue),
                                                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty TextRamWidthProperty =
                                                DependencyProperty.Register("TextRamWidth", typeof(int), typeof(ucCalibrationValue),
                                                new PropertyMetadata(70));                                                

        public static readonly DependencyProperty VisiblityEepromProperty =
                                                DependencyProperty.Register("VisiblityEeprom", typeof(Visibility), typeof(ucCalibrationValue),
                                                new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty VisiblityWriteProperty =
                                                DependencyProperty.Register("VisiblityWrite", typeof(Visibility), typeof(ucCalibrationValue),
                                                new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty VisiblityReadProperty =
                                                DependencyProperty.Register("VisiblityRead", typeof(Visibility), typeof(ucCalibrationValue),
                                                new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// This decides which rule ValidationText.IsValidText applies to typed and pasted text. It
        /// defaults to Text.
        /// </summary>
        public static readonly DependencyProperty TextBoxInputTypeProperty =
                                                DependencyProperty.Register("TextBoxInputType", typeof(ValidationText.TextInputType), typeof(ucCalibrationValue),
                                                new PropertyMetadata(ValidationText.TextInputType.Text));

        /// <summary>
        /// This is a plain CLR property, not a dependency property. It cannot be bound and raises
        /// no PropertyChanged. It is there for the owner to read, for example from the sender of
        /// ReadClicked or WriteClicked.
        /// </summary>
        public byte Address { get; set; }
        public string LabelContent
        {
            get { return (string)GetValue(LabelContentProperty); }
            // If this wrapper is bypassed, as a binding does, PropertyChanged is not raised for
            // LabelContent. The same holds for every wrapper below.
            set
            {
                SetValue(LabelContentProperty, value);
                OnPropertyChanged("LabelContent");
            }
        }

        public string TextEEprom
        {
            get { return (string)GetValue(TextEEpromProperty); }
            set
            {
                SetValue(TextEEpromProperty, value);
                OnPropertyChanged("TextEEprom");
            }
        }

        public string TextRam
        {
            get { return (string)GetValue(TextRamProperty); }
            set
            {
                SetValue(TextRamProperty, value);
                OnPropertyChanged("TextRam");
            }
        }

        public int TextRamWidth
        {
            get { return (int)GetValue(TextRamWidthProperty); }
            set
            {
                SetValue(TextRamWidthProperty, value);
                OnPropertyChanged("TextRamWidth");
            }
        }

        public Visibility VisiblityEeprom
        {
            get { return (Visibility)GetValue(VisiblityEepromProperty); }
            set
            {
                SetValue(VisiblityEepromProperty, value);
                OnPropertyChanged("VisiblityEeprom");
            }
        }

        public Visibility VisiblityWrite
        {
            get { return (Visibility)GetValue(VisiblityWriteProperty); }
            set
            {
                SetValue(VisiblityWriteProperty, value);
                OnPropertyChanged("VisiblityWrite");
            }
        }

        public Visibility VisiblityRead
        {
            get { return (Visibility)GetValue(VisiblityReadProperty); }
            set
            {
                SetValue(VisiblityReadProperty, value);
                OnPropertyChanged("VisiblityRead");
            }
        }

        public ValidationText.TextInputType TextBoxInputType
        {
            get { return (ValidationText.TextInputType)GetValue(TextBoxInputTypeProperty); }
            set
            {
                SetValue(TextBoxInputTypeProperty, value);
                OnPropertyChanged("TextBoxInputType");
            }
        }

        public event EventHandler WriteClicked;
        public event EventHandler ReadClicked;


        /// <summary>
        /// InitializeComponent must run first because tbValue does not exist until then. A paste
        /// raises no PreviewTextInput, so without the pasting handler a paste would skip
        /// validation.
        /// </summary>
        public ucCalibrationValue()
        {
            this.InitializeComponent();

            DataObject.AddPastingHandler(tbValue, new DataObjectPastingEventHandler(OnPaste));
        }

        /// <summary>
        /// The null check means a click with no subscribers does nothing.
        /// </summary>
        private void BtnWrite_Click(object sender, RoutedEventArgs e)
        {
            if (WriteClicked != null)
                WriteClicked(this, EventArgs.Empty);
        }

        private void BtnRead_Click(object sender, RoutedEventArgs e)
        {
            if (ReadClicked != null)
                ReadClicked(this, EventArgs.Empty);
        }


        
        /// <summary>
        /// Builds the text the box would hold if addedText were accepted. A selection is replaced,
        /// otherwise addedText goes in at the caret. Example: "1234" with SelectionStart 1 and
        /// SelectionLength 2, given "9", gives "1" + "9" + "4" = "194". "12.5" with caret 2, given
        /// "3", gives "123.5". Any exception, such as a null textBox, is swallowed and the empty
        /// string is returned.
        /// </summary>
        private String GetComposedTextFrom(TextBox textBox, string addedText)
        {
            string newText = "";
            try
            {
                if (textBox.SelectionLength > 0)
                {
                    newText = textBox.Text.Substring(0, textBox.SelectionStart) + addedText;
                    newText += textBox.Text.Substring(textBox.SelectionStart + textBox.SelectionLength, textBox.Text.Length - (textBox.SelectionStart + textBox.SelectionLength));
                }
                else
                {
                    newText = textBox.Text.Substring(0, textBox.CaretIndex) + addedText +
                    textBox.Text.Substring(textBox.CaretIndex, textBox.Text.Length - textBox.CaretIndex);
                }
            }
            catch { }
            return newText;
        }


        private void tbValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed characters. The whole resulting text is
            // checked, not just the new characters.
            e.Handled = !ValidationText.IsValidText(GetComposedTextFrom(sender as TextBox, e.Text), TextBoxInputType);
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // GetDataPresent is called with autoConvert true, so data that can be converted to
            // Unicode text is checked too. A paste with no text format passes through unchecked.
            if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                var from = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;

                // CancelCommand aborts the whole paste. A paste that would make the text invalid
                // is rejected entirely, not trimmed.
                if (!ValidationText.IsValidText(GetComposedTextFrom(sender as TextBox, from), TextBoxInputType))
                    e.CancelCommand();
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }


    }
}
