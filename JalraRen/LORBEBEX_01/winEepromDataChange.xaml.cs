/*
 * A dialog for editing one EEPROM byte, shown as decimal, hex and a single character. Typing in
 * any one box parses it and rewrites the other two. Each handler acts only while its own box has
 * focus, so the text it writes into the other boxes does not set off their handlers in turn. The
 * Update button closes the dialog with a true result, and the caller then reads the boxes.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;


namespace JalraRen.LORBEBEX_01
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
        /// Setting the initial texts raises TextChanged, but no box has focus yet, so nothing is
        /// converted.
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
            // A true DialogResult makes ShowDialog return true for the caller.
            this.DialogResult = true;
            this.Close();
        }

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbDec.IsFocused)
            {
                try
                {
                    // Convert.ToByte throws on empty, non-numeric or out-of-range input, for
                    // example "256", so clearing the box while retyping also shows the error. For
                    // example, "65" gives hex "41" and the character 'A'.
                    byte iAsciiData = Convert.ToByte(tbDec.Text);
                

                    // "X" does not pad, so 10 becomes "A", not "0A".
                    tbHex.Text = iAsciiData.ToString("X");
                    tbAscii.Text = Convert.ToChar(iAsciiData).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong decimal value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void tbHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.tbHex.IsFocused)
            {
                try
                {
                    // "FF" parses to 255, while "100" overflows a byte and shows the error.
                    byte iAscii = byte.Parse(tbHex.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    tbDec.Text = iAscii.ToString();
                    tbAscii.Text = Convert.ToChar(iAscii).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong hex value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void tbAscii_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.tbAscii.IsFocused)
            {
                try
                {
                    if (tbAscii.Text.Length == 1)
                    {
                        // The character's code becomes the value, for example 'A' gives decimal 65
                        // and hex "41".
                        byte iDecVal = (byte)tbAscii.Text[0];

                        tbDec.Text = iDecVal.ToString();
                        tbHex.Text = iDecVal.ToString("X");
                    }
                    else
                    {
                        // Any length other than one, including an empty box, shows this error.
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
