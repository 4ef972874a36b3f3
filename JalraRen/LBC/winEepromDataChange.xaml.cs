/*
 * Shows an address and one byte value in three linked text boxes (decimal, hex and ASCII) and lets
 * the user edit the value. Typing in any one box converts the text to a byte and rewrites the
 * other two. The window closes with a positive DialogResult when Update is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace JalraRen.LBC
{
    /// <summary>
    /// Interaction logic for winEepromDataChange_LBC.xaml
    /// </summary>
    public partial class winEepromDataChange : Window
    {
        public winEepromDataChange()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting Text here raises the TextChanged handlers, but no box has focus yet, so the four
        /// values are shown exactly as passed and are not cross-converted.
        /// </summary>
        public winEepromDataChange(String sAddr, String sDecVal, String sHexVal, String sAsciiVal)
        {
            InitializeComponent();

            tbAddress.Text = sAddr;
            tbDec.Text     = sDecVal;
            tbHex.Text     = sHexVal;
            tbAscii.Text   = sAsciiVal;
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult makes ShowDialog return true to the caller, which can then read
            // the edited boxes.
            this.DialogResult = true;
            this.Close();
        }

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the box the user is typing in converts, so writing the other boxes from here
            // does not set off their handlers in a loop.
            if (tbDec.IsFocused)
            {
                try
                {
                    // Text outside 0–255 (e.g. "300") or an empty box throws and shows the error;
                    // "65" gives hex "41" and ASCII "A".
                    Byte bDec = System.Convert.ToByte(tbDec.Text);

                    // "X" has no padding, so 10 shows as "A", not "0A".
                    tbHex.Text   = bDec.ToString("X");
                    tbAscii.Text = System.Convert.ToChar(bDec).ToString();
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
                    // Hex text is parsed as one byte, so "ff" gives decimal "255" and "100" throws
                    // as too large.
                    Byte bHex = Byte.Parse(tbHex.Text, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture);

                    tbDec.Text   = bHex.ToString();
                    tbAscii.Text = System.Convert.ToChar(bHex).ToString();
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
                    // Clearing the box or typing a second character shows the error and leaves the
                    // other boxes unchanged.
                    if (tbAscii.Text.Length == 1)
                    {
                        // In the default unchecked context the cast keeps only the low 8 bits of
                        // the character code.
                        Byte bAscii = (Byte)tbAscii.Text[0];

                        tbDec.Text = bAscii.ToString();
                        tbHex.Text = bAscii.ToString("X");
                    }
                    else
                    {
                        MessageBox.Show("Wrong Ascii value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                catch
                {
                    MessageBox.Show("Wrong Ascii value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
