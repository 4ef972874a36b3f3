/*
 * Dialog for editing one byte shown at an address in three linked forms: decimal, hex and a single
 * ASCII character. The constructor fills the four text boxes, and editing any one of the value
 * boxes rewrites the other two from the parsed byte. Clicking update closes the window with
 * DialogResult true, so the caller reads the edited boxes afterwards.
 */
using System;
using System.Text;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TCP3500_1048G
{
    /// <summary>
    /// Interaction logic for winEepromDataChange.xaml
    /// </summary>
    public partial class winEepromDataChange : Window
    {
        /// <summary>
        /// Leaves every box empty; only the four-argument constructor fills them.
        /// </summary>
        public winEepromDataChange()
        {
            InitializeComponent();
        }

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
            this.Close();
        }


        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each handler writes into the other two boxes, which raises their TextChanged too;
            // acting only for the focused box keeps those programmatic updates from bouncing back.
            if (tbDec.IsFocused)
            {
                try
                {
                    // Accepts 0 to 255, so "65" gives hex "41" and ASCII "A"; "256", letters or an
                    // emptied box throw and show the error box.
                    byte bVal = Convert.ToByte(tbDec.Text);
                    tbHex.Text = bVal.ToString("X");
                    tbAscii.Text = Convert.ToChar(bVal).ToString();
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
                    // HexNumber takes digits without a "0x" prefix, so "ff" gives 255 and "FF" in
                    // the decimal box; blanks around the digits are allowed.
                    byte bVal = byte.Parse(tbHex.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                    tbDec.Text = bVal.ToString();
                    tbAscii.Text = Convert.ToChar(bVal).ToString();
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
                    // Exactly one character is required; an empty box or a second typed character
                    // shows the error instead.
                    if (tbAscii.Text.Length == 1)
                    {
                        byte bVal = (byte)tbAscii.Text[0];
                        tbDec.Text = bVal.ToString();
                        tbHex.Text = bVal.ToString("X");
                    }
                    else
                        MessageBox.Show("Wrong Ascii value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch
                {
                    MessageBox.Show("Wrong Ascii value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
