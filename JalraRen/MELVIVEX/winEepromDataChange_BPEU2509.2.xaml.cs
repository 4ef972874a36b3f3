/*
 * Runs a dialog that shows one EEPROM byte at an address in three forms: decimal, hex and a single
 * character. Editing any one of these text boxes rewrites the other two from the parsed byte. Each
 * handler acts only while its own box has focus. Without that check, the programmatic writes would
 * fire the sibling handlers and feed changes back into the box being edited. The Update button
 * closes the dialog with DialogResult true and leaves the edited text in the boxes.
 */
namespace JalraRen.MELVIVEX
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for winEepromDataChange_BPEU2509.xaml
    /// </summary>
    public partial class winEepromDataChange : Window
    {

        public winEepromDataChange()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The four strings are copied into the boxes as given. They are not checked against each
        /// other, so they should already describe the same byte.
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
            this.DialogResult = true;
            this.Close();
        }

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbDec.IsFocused)
            {
                try
                {
                    // Text outside 0–255, text that is not a number, and an emptied box all throw
                    // here. Each case shows the error box while the other two fields keep their
                    // old values.
                    byte btNewVal = Convert.ToByte(tbDec.Text);
                    // The "X" format adds no padding, so 10 shows as "A" and 255 as "FF".
                    tbHex.Text = btNewVal.ToString("X");
                    tbAscii.Text = Convert.ToChar(btNewVal).ToString();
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
                    // The hex text has no "0x" prefix, so "1F" parses to 31.
                    byte btNewVal = byte.Parse(tbHex.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    tbDec.Text = btNewVal.ToString();
                    tbAscii.Text = Convert.ToChar(btNewVal).ToString();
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
                    // The box must hold exactly one character. Deleting it to type a new one
                    // leaves zero characters, which raises the message before the new character is
                    // typed.
                    if (tbAscii.Text.Length == 1)
                    {
                        // The character's code is cast straight to a byte, so 'A' gives decimal 65
                        // and hex "41".
                        byte btNewVal = (byte)tbAscii.Text[0];
                        tbDec.Text = btNewVal.ToString();
                        tbHex.Text = btNewVal.ToString("X");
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
