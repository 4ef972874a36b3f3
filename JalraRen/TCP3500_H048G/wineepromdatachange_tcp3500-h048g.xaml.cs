/*
 * Edits one EEPROM byte through three linked text boxes that show the same value as decimal, hex
 * and a single character. The constructor fills the boxes. Each TextChanged handler parses the box
 * being typed in and rewrites the other two, and a bad entry shows an error box instead. Update
 * closes the dialog with DialogResult true, after which the caller reads the boxes.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;


namespace JalraRen.TCP3500_H048G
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
        /// Fills the boxes as given, with no check that the three strings agree; the handlers do
        /// nothing until a box has focus.
        /// </summary>
        public winEepromDataChange(string sAddr, string sDecVal, string sHexVal, string sAsciiVal)
        {
            InitializeComponent();   //inicializaiton 

            //assign values
            tbAddress.Text = sAddr;
            tbDec.Text = sDecVal;
            tbHex.Text = sHexVal;
            tbAscii.Text = sAsciiVal;
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult makes ShowDialog return true; closing the window any other way
            // leaves it false.
            DialogResult = true;
            Close();
        }

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Writing the other two boxes below fires their TextChanged too, but they lack
                // focus, so the update doesn't bounce back.
                if (tbDec.IsFocused)
                {
                    // Convert.ToByte accepts 0–255 only; "256", "-1", letters or an empty box
                    // throw and land in the catch. E.g. "65" gives hex "41" and character 'A'.
                    byte iDecVal = (Convert.ToByte(tbDec.Text));
                    // "X" gives uppercase hex without padding, so 10 becomes "A", not "0A".
                    tbHex.Text = (iDecVal.ToString("X"));
                    tbAscii.Text = Convert.ToChar(iDecVal).ToString();
                }
            }
            catch
            {
                MessageBox.Show("Wrong decimal value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void tbHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (tbHex.IsFocused)
                {
                    // Parses digits without a 0x prefix under invariant culture, e.g. "ff" gives
                    // 255; three or more significant hex digits overflow a byte and throw.
                    byte iHexVal = byte.Parse(tbHex.Text, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    tbDec.Text = Convert.ToString(iHexVal);
                    tbAscii.Text = Convert.ToChar(iHexVal).ToString();
                }
            }
            catch
            {
                MessageBox.Show("Wrong hex value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void tbAscii_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (tbAscii.IsFocused)
                {
                    // Any length other than one, including emptying the box while editing, shows
                    // the error box.
                    if (tbAscii.Text.Length == 1)
                    {
                        // Convert.ToByte on a char throws for code points above 255, which the
                        // catch below reports.
                        byte iAsciiVal = Convert.ToByte(tbAscii.Text[0]);
                        tbDec.Text = Convert.ToString(iAsciiVal);
                        tbHex.Text = iAsciiVal.ToString("X");
                    }
                    else
                    {
                        MessageBox.Show("Wrong Ascii value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            catch
            {
                MessageBox.Show("Wrong Ascii value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
