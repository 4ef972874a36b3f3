/*
 * Dialog that edits one byte shown three ways, as decimal, hex and a single character, and keeps
 * the three boxes in step as the user types. It closes with DialogResult true when Update is
 * clicked.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TXP3500_1048G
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
        /// Fills the boxes with the given strings as they are; they are not checked against each
        /// other.
        /// </summary>
        public winEepromDataChange(string sAddr,string sDecVal,string sHexVal,string sAsciiVal)
        {
            InitializeComponent();
            tbAddress.Text = sAddr;
            tbDec.Text = sDecVal;
            tbHex.Text = sHexVal;
            tbAscii.Text = sAsciiVal;            
        }
        /// <summary>
        /// Setting DialogResult to true makes ShowDialog return true; closing the window any other
        /// way makes it return false.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();            
        }

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the focused box propagates, so the text written into the other two boxes does
            // not trigger conversions back. Convert.ToByte accepts 0 to 255. Input such as "300"
            // or non-digits throws and shows the message, and the other boxes keep their previous
            // text.
            if (tbDec.IsFocused)
            {
                try
                {
                    byte unValue = Convert.ToByte(tbDec.Text);
                    // Hex output is unpadded, so 10 shows as A.
                    tbHex.Text = unValue.ToString("X");
                    tbAscii.Text = Convert.ToChar(unValue).ToString();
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
                    // Parses hex without a 0x prefix; for example, 4A gives 74 and the character
                    // J.
                    byte unValue = byte.Parse(tbHex.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                    tbDec.Text = unValue.ToString();
                    tbAscii.Text = Convert.ToChar(unValue).ToString();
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
                    // Exactly one character is required, so deleting the character before typing
                    // another one shows the message.
                    if (tbAscii.Text.Length == 1)
                    {
                        // A character above 255 throws and shows the error.
                        byte unValue = Convert.ToByte(tbAscii.Text[0]);
                        tbDec.Text = unValue.ToString();
                        tbHex.Text = unValue.ToString("X");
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
