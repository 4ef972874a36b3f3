/*
 * Edits one byte of data at a given address in a dialog that shows the byte in three forms:
 * decimal, hexadecimal and a character. Typing in any one of the three boxes parses it and
 * rewrites the other two. The Update button closes the dialog with a true DialogResult.
 */
namespace JalraRen.INV_08_12_24
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;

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
        /// Fills the boxes with text supplied by the caller, without checking that the three value
        /// forms agree with each other.
        /// </summary>
        public winEepromDataChange(string sAddr, string sDecVal, string sHexVal, string sAsciiVal)
        {
            InitializeComponent();
            this.tbAddress.Text = sAddr;
            this.tbDec.Text = sDecVal;
            this.tbHex.Text = sHexVal;
            this.tbAscii.Text = sAsciiVal;
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the box the user is typing in converts. The two boxes it rewrites fire their
            // own TextChanged, but they are unfocused, so they neither convert back nor loop.
            if (tbDec.IsFocused)
            {
                try
                {
                    // Byte.Parse accepts only 0 to 255, so "300" or an emptied box throws and
                    // shows the error. An input of 65 gives hex "41" and character 'A'.
                    var ReadValue = Byte.Parse(tbDec.Text);
                    // The "X" format adds no padding, so 10 shows as "A", not "0A".
                    tbHex.Text = ReadValue.ToString("X");
                    tbAscii.Text = Convert.ToChar(ReadValue).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong decimal value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void tbHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbHex.IsFocused)
            {
                try
                {
                    // Hex text "ff" or "FF" gives 255; a value above FF overflows a byte and shows
                    // the error.
                    var ReadValue = Byte.Parse(tbHex.Text, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    tbDec.Text = ReadValue.ToString();
                    tbAscii.Text = Convert.ToChar(ReadValue).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong hex value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void tbAscii_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbAscii.IsFocused)
            {
                try
                {
                    // Only a single character converts. Deleting it or typing a second one shows
                    // the error and leaves the other boxes as they were.
                    if (tbAscii.Text.Length == 1)
                    {
                        var ReadValue = (Byte)tbAscii.Text[0];
                        tbDec.Text = ReadValue.ToString();
                        tbHex.Text = ReadValue.ToString("X");
                    }
                    else
                         MessageBox.Show("Wrong Ascii value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch
                {
                    MessageBox.Show("Wrong Ascii value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
