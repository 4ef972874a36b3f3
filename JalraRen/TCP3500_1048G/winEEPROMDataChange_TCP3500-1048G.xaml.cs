/*
 * Shows one EEPROM byte as a decimal number, a hex number and a single character, and keeps the
 * three boxes in step while the user edits any one of them. Each TextChanged handler converts only
 * when its own box has focus. When a handler writes into the other two boxes, their handlers fire
 * but do nothing, so the updates never loop. Update closes the dialog with DialogResult set to
 * true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace JalraRen.TCP3500_1048G
{
    /// <summary>
    /// Interaction logic for winEEPROMDataChange_TCP3500-1048G.xaml
    /// </summary>
    public partial class winEepromDataChange : Window
    {
        public winEepromDataChange()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Fills the boxes as given, with no check that the three values agree.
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
            DialogResult = true;
            Close();
        }

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbDec.IsFocused == true)
            {
                try
                {
                    // Convert.ToByte rejects any text that is not a number in 0–255, including an
                    // empty box, so clearing the box while typing shows the error. For example,
                    // "300" overflows and shows the message, while "65" gives hex "41" and
                    // character "A".
                    byte n = Convert.ToByte(tbDec.Text);
                    // The "X" format writes no leading zero, so 10 shows as "A" rather than "0A".
                    tbHex.Text = n.ToString("X");
                    tbAscii.Text = Convert.ToChar(n).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong decimal value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void tbHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbHex.IsFocused == true)
            {
                try
                {
                    // "ff" and "FF" both give 255; a "0x" prefix or a value above FF lands in the
                    // catch.
                    byte n = byte.Parse(tbHex.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    tbDec.Text = n.ToString();
                    tbAscii.Text = Convert.ToChar(n).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong hex value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void tbAscii_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbAscii.IsFocused == true)
            {
                try
                {
                    // Exactly one character is accepted; an empty box or a second character shows
                    // the error and leaves the other boxes unchanged.
                    if( tbAscii.Text.Length == 1)
                    {
                        // The character code becomes the byte, so 'A' gives decimal 65 and hex
                        // "41".
                        byte n = (byte)(tbAscii.Text[0]);
                        tbDec.Text = n.ToString();
                        tbHex.Text = n.ToString("X");
                    }
                    else
                    {
                        MessageBox.Show("Wrong Ascii value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                catch
                {
                    MessageBox.Show("Wrong Ascii value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

    }
}
