/*
 * Lets the user edit one EEPROM byte, shown with its address and as decimal, hex and
 * single-character values, and keeps the three value boxes in step. Each TextChanged handler
 * converts only while its own box has focus. The text it writes into the other two boxes raises
 * their handlers too, but those handlers skip conversion because their boxes are not focused.
 * Update sets DialogResult to true, and the caller then reads the boxes back.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace GardeRex_Utility.TXP4000_1110G
{
    /// <summary>
    /// Interaction logic for winEepromDataChange_TXP4000-1110G.xaml
    /// </summary>
    public partial class winEepromDataChange : Window
    {
        public winEepromDataChange()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills all four boxes. No box has focus yet, so the TextChanged handlers raised by these
        /// assignments skip conversion.
        /// </summary>
        public winEepromDataChange(string sAddr,string sDecVal, string sHexVal, string sAsciiVal)
        {
            InitializeComponent();
            tbAddress.Text = sAddr;
            tbDec.Text = sDecVal;
            tbHex.Text = sHexVal;
            tbAscii.Text = sAsciiVal;
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult works only on a window opened with ShowDialog, and it makes
            // ShowDialog return true.
            this.DialogResult = true;
            this.Close();
        }

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbDec.IsFocused)
            {
                try
                {
                    // byte.Parse accepts only 0–255, so an empty box or a value like 256 goes to
                    // the catch. Example: 65 gives hex 41 and the character A; ToString("X") adds
                    // no padding, so 10 gives hex A, not 0A.
                    byte val = byte.Parse(tbDec.Text);
                    tbHex.Text = val.ToString("X");
                    tbAscii.Text = Convert.ToChar(val).ToString();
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
                    // Takes digits only, with no 0x prefix: FF gives 255, while 1FF overflows a
                    // byte and shows the error.
                    byte val = byte.Parse(tbHex.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    tbDec.Text = val.ToString();
                    tbAscii.Text = Convert.ToChar(val).ToString();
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
                    // An empty box or more than one character shows the error, so clearing the box
                    // also triggers it.
                    if (tbAscii.Text.Length == 1)
                    {
                        // A character above U+00FF throws and shows the error.
                        byte val = Convert.ToByte(tbAscii.Text[0]);
                        tbDec.Text = val.ToString();
                        tbHex.Text = val.ToString("X");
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
