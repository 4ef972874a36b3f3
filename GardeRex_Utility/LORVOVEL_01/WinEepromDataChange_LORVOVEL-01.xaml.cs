/*
 * A dialog for editing one EEPROM byte, shown as decimal, hex and ASCII text. The constructor
 * fills the boxes with strings from the caller. The three boxes then stay in sync as the user
 * types. Each TextChanged handler acts only while its own box has focus, so the text it writes
 * into the other two boxes does not start a chain of conversions. Bad input shows a message box
 * and leaves the other boxes as they were. Update closes the dialog with a true result.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace GardeRex_Utility.LORVOVEL_01
{
    public partial class winEepromDataChange : Window
    {
        public winEepromDataChange()
        {
            InitializeComponent();
        }

        public winEepromDataChange(string sAddr, string sDecVal, string sHexVal, string sAsciiVal)
        {
            InitializeComponent();
            // The address is only shown; no handler here changes it.
            tbAddress.Text = sAddr;
            tbDec.Text = sDecVal;
            tbHex.Text = sHexVal;
            tbAscii.Text = sAsciiVal;
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns true to the caller, who can then read the edited boxes.
            this.DialogResult = true;
            this.Close();
        }

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbDec.IsFocused)
            {
                try
                {
                    // Convert.ToByte accepts only 0 to 255, so "256" or an empty box throws and
                    // shows the message; for example, "65" becomes hex "41" and ASCII "A".
                    byte bTemp = Convert.ToByte(tbDec.Text);
                    // "X" gives uppercase hex with no padding, so 10 shows as "A" and not "0A".
                    tbHex.Text = bTemp.ToString("X");
                    tbAscii.Text = Convert.ToChar(bTemp).ToString();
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
                    // HexNumber takes bare hex digits with no "0x" prefix; for example, "FF" gives
                    // 255.
                    byte bTemp = Byte.Parse(tbHex.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                    tbDec.Text = bTemp.ToString();
                    tbAscii.Text = Convert.ToChar(bTemp).ToString();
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
                    // Deleting the character, or typing a second one, shows the message instead of
                    // converting.
                    if (tbAscii.Text.Length == 1)
                    {
                        // The cast keeps only the low 8 bits of the character code.
                        byte bTemp = (byte)tbAscii.Text[0];
                        tbDec.Text = bTemp.ToString();
                        tbHex.Text = bTemp.ToString("X");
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
