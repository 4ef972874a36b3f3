/*
 * Dialog for editing a single EEPROM byte, shown with its address and as decimal, hex and ASCII
 * text. The three value boxes are kept in step: typing in one parses it into a byte and rewrites
 * the other two. Each handler acts only when its own box has focus, so the writes it makes to the
 * other two boxes do not start further conversions. Update closes the dialog with DialogResult
 * true, and the edited values stay in the text boxes.
 */
using System;
using System.Windows;

namespace JalraRen.MELVIVEX
{
    /// <summary>
    /// Interaction logic for winEepromDataChange_bpeu2509.xaml
    /// </summary>
    public partial class winEepromDataChange : Window
    {
        // ====================================================================
        public winEepromDataChange()
        {
            InitializeComponent();
        }
        // --------------------------------------------------------------------
        public winEepromDataChange(string sAddr, string sDecVal, string sHexVal, string sAsciiVal)
        {
            // The boxes are filled before any of them has focus, so their TextChanged handlers
            // return without converting.
            InitializeComponent();
            tbAddress.Text = sAddr;
            tbDec.Text = sDecVal;
            tbHex.Text = sHexVal;
            tbAscii.Text = sAsciiVal;
        }
        // --------------------------------------------------------------------
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true makes ShowDialog return true to the caller.
            DialogResult = true;
            Close();
        }

        private void tbDec_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (tbDec.IsFocused == false) return; //For controlling factor of .Text =""

            try
            {
                // Empty text or a number outside 0 to 255, e.g. 300, throws and goes to the catch.
                byte b = Convert.ToByte(tbDec.Text);
                // Hex is not padded, so 10 becomes "A" rather than "0A".
                tbHex.Text = b.ToString("X");
                tbAscii.Text = Convert.ToChar(b).ToString();
            }
            catch
            {
                MessageBox.Show("Wrong decimal value !!", "Error",
                            MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void tbHex_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (tbHex.IsFocused == false) return; //For controlling factor of .Text =""

            try
            {
                // Accepts hex digits only, with no 0x prefix; e.g. "FF" gives 255.
                byte b = Byte.Parse(tbHex.Text,
                            System.Globalization.NumberStyles.HexNumber,
                            System.Globalization.CultureInfo.InvariantCulture);
                tbDec.Text = b.ToString();
                tbAscii.Text = Convert.ToChar(b).ToString();
            }
            catch
            {
                MessageBox.Show("Wrong hex value !!", "Error",
                            MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void tbAscii_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (tbAscii.IsFocused == false) return; //For controlling factor of .Text =""

            try
            {
                // Deleting the character leaves length 0, which also shows the error.
                if (tbAscii.Text.Length == 1)
                {
                    // The character code becomes the byte, so 'A' gives 65.
                    byte b = (byte)tbAscii.Text[0];
                    tbDec.Text = b.ToString();
                    tbHex.Text = b.ToString("X");
                }
                else
                {
                    MessageBox.Show("Wrong Ascii value !!", "Error",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch
            {
                MessageBox.Show("Wrong Ascii value !!", "Error",
                            MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
