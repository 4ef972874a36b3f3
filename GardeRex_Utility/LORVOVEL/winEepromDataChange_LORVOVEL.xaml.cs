/*
 * Dialog for editing one EEPROM byte, showing its address and its value as decimal, hex and an
 * ASCII character. Typing in one value box recomputes the other two. Each handler runs only while
 * its own box has focus, so its writes to the other boxes, and the constructor's initial fill, do
 * not start further conversions. Update sets DialogResult to true and closes; any other way of
 * closing makes ShowDialog return false.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace GardeRex_Utility.LORVOVEL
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
        /// The boxes are not focused during construction, so these assignments do not trigger the
        /// conversion handlers.
        /// </summary>
        public winEepromDataChange(String sAddr, String sDecVal, String sHexVal, String sAsciiVal)
        {
            InitializeComponent();
            tbAddress.Text = sAddr;
            tbDec.Text = sDecVal;
            tbHex.Text = sHexVal;
            tbAscii.Text = sAsciiVal;
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult can be set only on a window opened with ShowDialog; otherwise WPF
            // throws InvalidOperationException.
            DialogResult = true;
            Close();
        }

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbDec.IsFocused == true)
            {
                try
                {
                    // Accepts only 0 to 255. For example, "256" overflows and an emptied box
                    // throws a format error, and both show the error message.
                    Byte bVal = Convert.ToByte(tbDec.Text);
                    // "X" gives uppercase hex with no padding, e.g. 10 gives "A" and 200 gives
                    // "C8".
                    tbHex.Text = bVal.ToString("X");
                    // Maps the byte to the character with that code, e.g. 65 gives "A".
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
            if (tbHex.IsFocused == true)
            {
                try
                {
                    // HexNumber does not accept a "0x" prefix, and three digits such as "1FF"
                    // overflow a byte.
                    Byte bVal = byte.Parse(tbHex.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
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
            if (tbAscii.IsFocused == true)
            {
                try
                {
                    // Exactly one character is required; clearing the box or typing a second
                    // character shows the error.
                    if (tbAscii.Text.Length == 1)
                    {
                        // In the default unchecked context this keeps only the low 8 bits: 'A'
                        // gives 65, and U+0141 also gives 0x41.
                        Byte bVal = (Byte)tbAscii.Text[0];
                        tbDec.Text = bVal.ToString();
                        tbHex.Text = bVal.ToString("X");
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
