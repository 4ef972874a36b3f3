/*
 * Dialog for editing one byte shown three ways at once: as a decimal number, as a hexadecimal
 * number and as a single character. The four-argument constructor fills the boxes. Typing in any
 * one box parses it and rewrites the other two. The update button closes the dialog with a true
 * DialogResult so the caller can read the boxes.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using Microsoft.Win32;


namespace JalraRen.TLP7000_H048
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
        /// The values are placed as given, with no check that the three forms agree.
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
            // Setting DialogResult to true makes ShowDialog return true to the caller, which then
            // reads the edited boxes.
            this.DialogResult = true;
            this.Close();
        }
        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the box the user is typing in reacts. The other two are then set from code
            // while unfocused, so their handlers skip and no update loop starts.
            if(tbDec.IsFocused)
            {
                try
                {
                    // Decimal text outside 0 to 255, non-numeric or empty throws and lands in the
                    // catch. For example, "300" brings up the error box, while "65" gives hex "41"
                    // and character "A".
                    byte i = System.Convert.ToByte(tbDec.Text);
                    tbHex.Text = i.ToString("X");
                    tbAscii.Text = System.Convert.ToChar(i).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong decimal value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }
        private void tbHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(tbHex.IsFocused)
            {
                try
                {
                    // Hex text is parsed without a 0x prefix, so "FF" gives 255. A value such as
                    // "100" exceeds a byte and throws.
                    byte i = byte.Parse(tbHex.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                    tbDec.Text = i.ToString();
                    tbAscii.Text = System.Convert.ToChar(i).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong hex value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void tbAscii_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbAscii.IsFocused)
            {
                try
                {
                    // Any length other than one, including an emptied box, shows the error and
                    // leaves the other boxes unchanged.
                    if(tbAscii.Text.Length == 1)
                    {
                        // The cast keeps only the low 8 bits of the character code.
                        byte i = (byte)tbAscii.Text[0];
                        tbDec.Text = i.ToString();
                        tbHex.Text = i.ToString("X");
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
