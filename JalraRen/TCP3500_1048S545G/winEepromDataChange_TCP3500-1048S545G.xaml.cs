/*
 * A dialog for editing one memory byte shown three ways: in decimal, in hex and as a single
 * character. Each box's change handler parses its own text and rewrites the other two boxes. The
 * Update button closes the dialog with DialogResult true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TCP3500_1048S545G
{
    public partial class winEepromDataChange : Window
    {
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
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Only the focused box converts. Writing the other two boxes raises their TextChanged as
        /// well, and without this check each of them would convert again in turn.
        /// </summary>
        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.tbDec.IsFocused)
            {
                try
                {
                    // Convert.ToByte accepts 0 to 255. "256", letters or an empty box (as while
                    // retyping) throw and show the message. For example, "65" gives hex "41" (no
                    // leading zero, so 10 shows as "A") and the character "A".
                    byte bValue = Convert.ToByte(this.tbDec.Text);
                    this.tbHex.Text = bValue.ToString("X");
                    this.tbAscii.Text = Convert.ToChar(bValue).ToString();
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
                    // Accepts "ff" or "FF" as 255 with no prefix; an empty box or a value above FF
                    // shows the message.
                    byte bValue = byte.Parse(tbHex.Text,System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    this.tbDec.Text = bValue.ToString();
                    this.tbAscii.Text = Convert.ToChar(bValue).ToString();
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
                    // Only exactly one character is accepted, and its code becomes the byte value.
                    // Clearing the box to type another character shows the message first.
                    if (tbAscii.Text.Length == 1)
                    {
                        byte bValue = (byte)this.tbAscii.Text[0];
                        this.tbDec.Text = bValue.ToString();
                        this.tbHex.Text = bValue.ToString("X");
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
