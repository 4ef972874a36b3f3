/*
 * Shows one address and its byte value three ways, as decimal, hex and a single character, and
 * keeps the three boxes in step while the user edits any one of them. Each TextChanged handler
 * converts only when its own box has focus, so the text it writes into the other two boxes does
 * not set off their handlers in turn. Update closes the window with DialogResult true, and the
 * caller then reads the edited boxes back.
 */
using System;
using System.Globalization;
using System.Windows;

namespace JalraRen.TCP3500_1024G
{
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
        /// Fills the boxes with values the caller has already made consistent; the TextChanged
        /// handlers skip these assignments because none of the boxes has focus yet.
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
            // Setting DialogResult to true makes ShowDialog return true, which tells the caller to
            // take the new values.
            DialogResult = true;
            Close();
        }

        private void tbDec_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The focus check limits conversion to edits the user makes in this box; without it
            // the writes below would start the other handlers and bounce values back and forth.
            if (tbDec.IsFocused)
            {
                try
                {
                    // Convert.ToByte accepts only 0 to 255, so "256", letters or an emptied box
                    // throw and fall into the message; for example "65" gives hex "41" and
                    // character "A".
                    byte btTemp = Convert.ToByte(tbDec.Text);
                    // The "X" format has no padding, so 10 shows as "A" rather than "0A".
                    tbHex.Text = btTemp.ToString("X");
                    tbAscii.Text = Convert.ToChar(btTemp).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong decimal value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void tbHex_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (tbHex.IsFocused)
            {
                try
                {
                    // Parses without a 0x prefix, so "FF" gives 255 and "100" overflows a byte and
                    // shows the error.
                    byte btTemp = Byte.Parse(tbHex.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    tbDec.Text = btTemp.ToString();
                    tbAscii.Text = Convert.ToChar(btTemp).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong hex value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void tbAscii_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (tbAscii.IsFocused)
            {
                try
                {
                    // Exactly one character is accepted, so deleting the character or typing a
                    // second one shows the message instead of converting.
                    if (tbAscii.Text.Length == 1)
                    {
                        // The char-to-byte cast keeps only the low 8 bits in an unchecked context,
                        // so a character above U+00FF yields a different byte.
                        byte btTemp = (byte)(tbAscii.Text[0]);
                        tbDec.Text = btTemp.ToString();
                        tbHex.Text = btTemp.ToString("X");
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
