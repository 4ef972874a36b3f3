/*
 * Edits one EEPROM byte shown in three linked forms. The constructor fills the address box and the
 * decimal, hex and ASCII boxes, and typing in any of the three rewrites the other two from the
 * parsed byte. Each handler acts only while its own box has focus, so the text it writes into the
 * other boxes does not set off their handlers in turn. Update closes the window with DialogResult
 * true.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TCP4000_H090
{
    public partial class winEepromDataChange : Window
    {
        /* constructor */
        public winEepromDataChange() { InitializeComponent(); }

        /// <summary>
        /// Fills the boxes exactly as given, without checking that the three values agree.
        /// </summary>
        public winEepromDataChange(string sAddr, string sDecVal, string sHexVal, string sAsciiVal)
        {
            InitializeComponent();
            tbAddress.Text = sAddr;
            tbDec.Text = sDecVal;
            tbHex.Text = sHexVal;
            tbAscii.Text = sAsciiVal;
        }

        /* event */
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        /* event */
        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbDec.IsFocused == true)
            {
                try
                {
                    // Convert.ToByte accepts 0 to 255; an empty box, as after deleting the last
                    // digit, or a value such as 256 throws and shows the error. Hex output is
                    // unpadded, so 10 shows as "A".
                    byte value = Convert.ToByte(tbDec.Text);
                    tbHex.Text = value.ToString("X");
                    tbAscii.Text = Convert.ToChar(value).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong decimal value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /* event */
        private void tbHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbHex.IsFocused == true)
            {
                try
                {
                    // Parses hex without a prefix, so "FF" gives 255 while "0x1F" or "100" fail;
                    // the ASCII box gets the character with that code, for example 0x41 gives "A".
                    byte value = byte.Parse(tbHex.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                    tbDec.Text = value.ToString();
                    tbAscii.Text = Convert.ToChar(value).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong hex value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /* event */
        private void tbAscii_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbAscii.IsFocused == true)
            {
                try
                {
                    // Exactly one character is accepted; an empty box or pasted text of two
                    // characters shows the error.
                    if (tbAscii.Text.Length == 1)
                    {
                        // A character above 255 throws and is rejected.
                        byte value = Convert.ToByte(tbAscii.Text[0]);
                        tbDec.Text = value.ToString();
                        tbHex.Text = value.ToString("X");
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
