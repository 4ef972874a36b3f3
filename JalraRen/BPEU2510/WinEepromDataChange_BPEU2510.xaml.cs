/*
 * Lets the user edit one EEPROM byte shown three ways at once (decimal, hexadecimal and a single
 * ASCII character) next to its address. Typing in any of the three boxes converts the text to a
 * byte and rewrites the other two. The focus check in each handler stops those programmatic writes
 * from triggering the other handlers in turn. The update button closes the window with
 * DialogResult set to true, which ShowDialog then returns.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.BPEU2510
{
    public partial class winEepromDataChange : System.Windows.Window
    {
        public winEepromDataChange()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The four strings are written as given, with no checks; the TextChanged handlers raised
        /// by these writes do nothing while no box has focus.
        /// </summary>
        public winEepromDataChange(string sAddr, string sDecVal, string sHexVal, string sAsciiVal)
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            tbAddress.Text = sAddr;
            tbDec.Text = sDecVal;
            tbHex.Text = sHexVal;
            tbAscii.Text = sAsciiVal;
        }



        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbDec.IsFocused == true)
            {
                try
                {
                    // Convert.ToByte throws on text that is not a number from 0 to 255, including
                    // an empty box, so "65" gives hex "41" and ASCII "A" while "256" shows the
                    // error.
                    byte sData = Convert.ToByte(tbDec.Text);
                    tbHex.Text = sData.ToString("X");
                    tbAscii.Text = Convert.ToChar(sData).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong decimal value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
                return;
        }

        private void tbHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbHex.IsFocused == true)
            {
                try
                {
                    byte sData = (byte.Parse(tbHex.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture));
                    tbDec.Text = sData.ToString();
                    tbAscii.Text = Convert.ToChar(sData).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong hex value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
                return;
        }

        private void tbAscii_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbAscii.IsFocused == true)
            {
                try
                {
                    if (tbAscii.Text.Length == 1)
                    {
                        // The cast keeps only the low 8 bits of the character code, so a character
                        // above 255 does not throw.
                        byte sData = (byte)tbAscii.Text[0];
                        tbDec.Text = sData.ToString();
                        tbHex.Text = sData.ToString("X");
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
            else
                return;
        }
    }
}
