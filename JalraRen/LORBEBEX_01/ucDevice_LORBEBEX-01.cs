/*
 * Wires device readings into a WPF screen and provides a small dialog for editing one byte. Each
 * private struct takes or creates a label and a display element, sets the label text, and binds
 * the element to a property path on its DataContext in the struct's constructor. Some constructors
 * also create a WPFDL item and place it into a grid. The dialog shows one value as decimal, hex
 * and ASCII, and editing any one of these rewrites the other two.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Data;
using System.Windows.Shapes;

using WPFDL;
using GardeRex_API;

namespace JalraRen.LORBEBEX_01
{
    /// <summary>
    /// Interaction logic for ucDevice_LORBEBEX-01.xaml
    /// </summary>
    public partial class ucDevice_LORBEBEX_01 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Shows one unit state value as text, with its caption. The state index selects what
        /// UnitStateTextValue produces from the bound source.
        /// </summary>
        private struct UnitStateValue
        {
            public System.Windows.Controls.TextBox tbVal;
            public System.Windows.Controls.Label lVal;
            public string sLabel;
            public Binding bind;

            public UnitStateValue(TextBox _tbVal, Label _lVal, string _sLabel, string _sBindingSource, byte _bStateIdx)
            {
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                this.bind = new Binding();
                bind.Converter = new UnitStateTextValue();
                bind.Path = new System.Windows.PropertyPath(_sBindingSource);
                // The converter receives the index as a string, so index 3 arrives as "3" and the
                // converter must parse it.
                bind.ConverterParameter = _bStateIdx.ToString();
                // Display only: the binding carries source changes to the text box and never
                // writes back.
                this.bind.Mode = BindingMode.OneWay;
                this.bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // WPF does not allow a Binding to be changed once it is in use, so the bind field
                // must not be altered after this call.
                this.tbVal.SetBinding(TextBox.TextProperty, this.bind);
            }
        }

        /// <summary>
        /// Shows one status bit as the fill colour of a rectangle next to its caption. The bit
        /// index is passed to the colour converter as the converter parameter.
        /// </summary>
        private struct StatusBit
        {
            public System.Windows.Shapes.Rectangle recBit;
            public System.Windows.Controls.Label lBit;
            public string SBname;
            public Binding bind;

            public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, bool _bFaultbit, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                lBit.Content = _sLabel;
                SBname = _sLabel;
                bind = new Binding();
                // Two flags choose among four converters: fault or on/off colouring, then normal
                // or inverted logic. For example, _bFaultbit false with _bLogicInverted true picks
                // StatusOnOffToColorInverted.
                if (_bFaultbit == true)
                {
                    if (!_bLogicInverted)
                    { this.bind.Converter = new StatusToColor(); }
                    else
                    { this.bind.Converter = new StatusToColorInverted(); }
                }
                else
                {
                    if (!_bLogicInverted)
                    { this.bind.Converter = new StatusOnOffToColor(); }
                    else
                    { this.bind.Converter = new StatusOnOffToColorInverted(); }
                }
                bind.Path = new System.Windows.PropertyPath(_sBindingSource);
                bind.ConverterParameter = _bBitIdx.ToString();
                this.bind.Mode = BindingMode.OneWay;
                this.bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                this.recBit.SetBinding(Rectangle.FillProperty, this.bind);
            }
            /// <summary>
            /// Creates its own FlagItem instead of taking existing controls, uses that item's
            /// rectangle and label, and places the item in the given grid once the binding is set.
            /// </summary>
            public StatusBit(string _sLabel, bool _bLogicInverted, bool _bFaultbit, string _sBindingSource, byte _bBitIdx, byte _IGridColumnPosition, byte _IGridrowPosition, System.Windows.Controls.Grid _gDestinationGridName)
            {
                WPFDL.FlagItem flagItem = new WPFDL.FlagItem(_sLabel, _bBitIdx, _IGridColumnPosition);
                recBit = flagItem.flagRectangle;
                lBit = flagItem.flagLabel;
                lBit.Content = _sLabel;
                SBname = _sLabel;
                bind = new Binding();
                if (_bFaultbit == true)
                {
                    if (!_bLogicInverted)
                    { this.bind.Converter = new StatusToColor(); }
                    else
                    { this.bind.Converter = new StatusToColorInverted(); }
                }
                else
                {
                    if (!_bLogicInverted)
                    { this.bind.Converter = new StatusOnOffToColor(); }
                    else
                    { this.bind.Converter = new StatusOnOffToColorInverted(); }
                }
                bind.Path = new System.Windows.PropertyPath(_sBindingSource);
                bind.ConverterParameter = _bBitIdx.ToString();
                this.bind.Mode = BindingMode.OneWay;
                this.bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                this.recBit.SetBinding(Rectangle.FillProperty, this.bind);
                // The grid placement uses the row and column position arguments, while the
                // FlagItem was built from the bit index and column position.
                flagItem.Add(_gDestinationGridName, _IGridrowPosition, _IGridColumnPosition);
            }
            /// <summary>
            /// Same as the grid-placing constructor, except that the FlagItem is built from the
            /// in-column row and column numbers instead of the bit index. Grid placement still uses
            /// _IGridrowPosition and _IGridColumnPosition.
            /// </summary>
            public StatusBit(string _sLabel, bool _bLogicInverted, bool _bFaultbit, string _sBindingSource, byte _bBitIdx, byte _IGridColumnPosition, byte _IGridrowPosition, System.Windows.Controls.Grid _gDestinationGridName, byte _inColumnRowNumber, byte _inColumnColumnNumber)
            {
                WPFDL.FlagItem flagItem = new WPFDL.FlagItem(_sLabel, _inColumnRowNumber, _inColumnColumnNumber);
                recBit = flagItem.flagRectangle;
                lBit = flagItem.flagLabel;
                lBit.Content = _sLabel;
                SBname = _sLabel;
                bind = new Binding();
                if (_bFaultbit == true)
                {
                    if (!_bLogicInverted)
                    { this.bind.Converter = new StatusToColor(); }
                    else
                    { this.bind.Converter = new StatusToColorInverted(); }
                }
                else
                {
                    if (!_bLogicInverted)
                    { this.bind.Converter = new StatusOnOffToColor(); }
                    else
                    { this.bind.Converter = new StatusOnOffToColorInverted(); }
                }
                bind.Path = new System.Windows.PropertyPath(_sBindingSource);
                bind.ConverterParameter = _bBitIdx.ToString();
                this.bind.Mode = BindingMode.OneWay;
                this.bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                this.recBit.SetBinding(Rectangle.FillProperty, this.bind);
                flagItem.Add(_gDestinationGridName, _IGridrowPosition, _IGridColumnPosition);
            }
        }

        /// <summary>
        /// Shows a read-back value as text with a caption. The binding has no converter, so WPF's
        /// default conversion turns the source value into a string.
        /// </summary>
        private struct ReadBackValue
        {
            public System.Windows.Controls.TextBox tbVal;
            public System.Windows.Controls.Label lVal;
            public string sValueName;
            public string sLabel;
            public Binding bind;

            public ReadBackValue(TextBox _tbVal, Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                sValueName = _sValueName;
                this.bind = new Binding();
                bind.Path = new System.Windows.PropertyPath(_sBindingSource);
                this.bind.Mode = BindingMode.OneWay;
                this.bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                this.tbVal.SetBinding(TextBox.TextProperty, this.bind);
            }

            public ReadBackValue(string _sLabel, string _sBindingSource, string _sValueName, byte _IGridColumnPosition, byte _IGridrowPosition, System.Windows.Controls.Grid _gDestinationGridName, byte _inColumnRowNumber, byte _inColumnColumnNumber)
            {
                // The InfoTBox gets the value name and the in-column row and column numbers, while
                // its placement in the grid uses the separate grid position arguments.
                WPFDL.InfoTBox infoTBox = new WPFDL.InfoTBox(_sValueName, _inColumnRowNumber,_inColumnColumnNumber);
                tbVal = infoTBox.infoTextBox;
                lVal = infoTBox.infoLabel;
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                sValueName = _sValueName;
                // The value name becomes the WPF element name, so it must be a valid element name
                // or the assignment throws.
                infoTBox.infoTextBox.Name = _sValueName;
                this.bind = new Binding();
                bind.Path = new System.Windows.PropertyPath(_sBindingSource);
                this.bind.Mode = BindingMode.OneWay;
                this.bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                this.tbVal.SetBinding(TextBox.TextProperty, this.bind);
                infoTBox.Add(_gDestinationGridName, _IGridrowPosition, _IGridColumnPosition);
            }
        }

        /// <summary>
        /// Holds one calibration entry. Only the default value is written into a control here;
        /// tbValue is stored but not filled or bound.
        /// </summary>
        public struct CalibrationVal
        {
            public System.Windows.Controls.TextBox tbValue;
            public System.Windows.Controls.TextBox tbDefaultValue;

            public System.Windows.Controls.Label lValue;
            public UInt16 uiDefaultValue;

            public CalibrationVal(TextBox _tbDefaultValue, UInt16 _uiDefaultValue, TextBox _tbValue, Label _lValue, string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                // The default appears in decimal, so 512 shows as "512".
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }

    }



    /// <summary>
    /// Interaction logic for winEepromDataChange.xaml
    /// </summary>
    public partial class winEepromDataChange : Window
    {
        public winEepromDataChange()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Pre-fills the four fields. These assignments do not trigger cross-updates, because the
        /// change handlers act only on the focused box.
        /// </summary>
        public winEepromDataChange(string sAddr, string sDecVal, string sHexVal, string sAsciiVal)
        {
            InitializeComponent();

            tbAddress.Text = sAddr;
            tbDec.Text = sDecVal;
            tbHex.Text = sHexVal;
            tbAscii.Text = sAsciiVal;
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The caller can read the edited text boxes once ShowDialog returns true.
            this.DialogResult = true;
            this.Close(); 

        }

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each handler writes the other two boxes, which raises their TextChanged events too.
            // Only the box the user is typing in passes its value on, and this stops the handlers
            // from feeding each other.
            if (tbDec.IsFocused)
            {
                try
                {
                    // Only accepts 0 to 255: "65" gives hex "41" and ASCII "A", while "300", "abc"
                    // or a cleared box throw and show the error box.
                    byte decVal = System.Convert.ToByte(tbDec.Text);
                    // The "X" format does not pad, so 10 shows as "A" instead of "0A".
                    tbHex.Text = decVal.ToString("X");
                    tbAscii.Text = System.Convert.ToChar(decVal).ToString();
                }
                catch
                { System.Windows.MessageBox.Show("Wrong decimal value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand); }
            }
        }

        private void tbHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbHex.IsFocused)
            {
                try
                {
                    // Parses hex digits without a prefix, so "ff" gives 255, while "0x41" or a
                    // third digit that pushes the value past 255 fails.
                    byte hexVal = byte.Parse(this.tbHex.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                    tbDec.Text = hexVal.ToString();
                    tbAscii.Text = System.Convert.ToChar(hexVal).ToString();
                }
                catch
                { System.Windows.MessageBox.Show("Wrong hex value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand); }
            }
        }

        private void tbAscii_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbAscii.IsFocused)
            {
                try
                {
                    // Exactly one character is required. Clearing the box or typing a second
                    // character shows the error box.
                    if (tbAscii.Text.Length == 1)
                    {
                        // Casting the char to byte keeps only its low 8 bits in an unchecked
                        // context, so characters above code 255 do not round-trip.
                        byte asciiVal = (byte)tbAscii.Text[0];
                        tbDec.Text = asciiVal.ToString();
                        tbHex.Text = asciiVal.ToString("X");
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Wrong Ascii value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                catch
                { System.Windows.MessageBox.Show("Wrong Ascii value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand); }
            }
        }
    }
}
