/*
 * Shows one EEPROM byte at a given address in three linked forms: decimal, hexadecimal and a
 * single ASCII character. Typing in one value box parses the byte and rewrites the other two
 * boxes. Each TextChanged handler acts only while its own box has focus, so the text it writes
 * elsewhere does not set off the other handlers in turn. Update closes the dialog with
 * DialogResult true.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.INV_08_12_24
{
    public partial class winEepromDataChange : Window
    {
        public winEepromDataChange()
        {
            InitializeComponent();
        }

        public winEepromDataChange(String sAddr, String sDecVal, String sHexVal, String sAsciiVal)
        {
            InitializeComponent();

            tbAddress.Text = sAddr;
            tbDec.Text = sDecVal;
            tbHex.Text = sHexVal;
            tbAscii.Text = sAsciiVal;
        }


        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbDec.IsFocused)
            {
                try
                {
                    // Convert.ToByte accepts only 0 to 255, so "300" overflows. An empty box fails
                    // to parse, so clearing the box to retype brings up the message below.
                    byte i = Convert.ToByte(tbDec.Text);
                    // Format X gives uppercase hex with no padding, e.g. 10 becomes "A".
                    tbHex.Text = i.ToString("X");
                    tbAscii.Text = Convert.ToChar(i).ToString();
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
                    // HexNumber takes bare digits with no 0x prefix, e.g. "FF" gives 255.
                    byte i = byte.Parse(tbHex.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                    tbDec.Text = i.ToString();
                    tbAscii.Text = Convert.ToChar(i).ToString();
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
                    // Exactly one character is required. Deleting the character to type a new one
                    // leaves length zero and shows the message.
                    if (tbAscii.Text.Length == 1)
                    {
                        byte i = (byte)tbAscii.Text[0];
                        tbDec.Text = i.ToString();
                        tbHex.Text = i.ToString("X");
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
