/*
 * Dialog for editing one EEPROM byte at a given address, shown in decimal, hex and as a single
 * character. Whichever of the three boxes has focus is parsed on each keystroke, and the other two
 * are rewritten from the parsed byte. Each TextChanged handler runs only when its own box is
 * focused, so the writes it makes to the other boxes don't trigger their handlers and convert
 * back. Update closes the dialog with DialogResult true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TXP4000_1110G
{
    /// <summary>
    /// Interaction logic for WinEepromDataChange.xaml
    /// </summary>

    // operation for EEPROM data change
    public partial class winEepromDataChange : Window
    {

        public winEepromDataChange()
        {
            InitializeComponent(); 

 
        }

        /// <summary>
        /// Setting Text here fires the TextChanged handlers, but their focus checks keep these
        /// assignments from being converted or reported as errors.
        /// </summary>
        public winEepromDataChange( string sAddr, string sDecVal, string sHexVal,string sAsciiVal)
        {
            InitializeComponent();
            tbAddress.Text = sAddr;
            tbDec.Text = sDecVal;
            tbHex.Text = sHexVal;
            tbAscii.Text = sAsciiVal;

        }
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult makes ShowDialog return true; Close then ends the dialog.
            this.DialogResult = true;
            Close();
        }

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(tbDec.IsFocused)
            {
                try
                {
                    byte i;
                    // Convert.ToByte accepts only "0" to "255". Any keystroke that leaves another
                    // value, such as "256" or an emptied box, throws and shows the message.
                    i = Convert.ToByte(tbDec.Text);
                    // "X" gives uppercase hex with no padding, so 10 becomes "A" and 255 becomes
                    // "FF".
                    tbHex.Text = i.ToString("X");// HEX
                    // Convert.ToChar maps the byte to the character with the same code, so 65
                    // shows as "A".
                    tbAscii.Text = Convert.ToChar(i).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong decimal value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }

        }

        private void tbHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbHex.IsFocused)
            {
                try
                {
                    byte i;
                    // HexNumber takes bare hex digits with no "0x" prefix. "ff" parses to 255, and
                    // "100" overflows a byte and shows the message.
                    i = byte.Parse(tbHex.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                    tbDec.Text = i.ToString();
                    tbAscii.Text = Convert.ToChar(i).ToString();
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
                    // Exactly one character is required, so deleting the character also shows the
                    // message.
                    if(tbAscii.Text.Length == 1)
                    {
                        byte i;
                        // Characters above 255 throw and show the error.
                        i = Convert.ToByte(tbAscii.Text[0]);
                        tbDec.Text = i.ToString();
                        tbHex.Text = i.ToString("X");// HEX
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
