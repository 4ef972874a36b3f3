/*
 * Dialog for editing one byte shown as decimal, hexadecimal and ASCII text, keeping the three
 * boxes in step as the user types. Each TextChanged handler acts only while its own box has focus,
 * so the text it writes into the other two boxes does not set off conversions back. The Update
 * button ends the dialog with a true result.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
namespace JalraRen.TCP3500_24S590
{
    public partial class winEepromDataChange : Window
    {
        public winEepromDataChange()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Prefills the four boxes as given; nothing is parsed or checked here.
        /// </summary>
        public winEepromDataChange(string sAddr, string sDecVal, string sHexVal, string sAsciiVal)
        {
            InitializeComponent();

            tbAddress.Text = sAddr;
            tbDec.Text = sDecVal;
            tbHex.Text = sHexVal;
            tbAscii.Text = sAsciiVal;
        }

        #region EVENT HANDLERS
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns true; the box values are not checked again.
            DialogResult = true;
            Close();
        }

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbDec.IsFocused)
            {
                try
                {
                    // Empty text, non-numeric text or values outside 0 to 255 throw and show the
                    // error, so clearing the box also shows it.
                    byte val = Convert.ToByte(tbDec.Text);
                    // Hex is uppercase with no padding: 10 becomes A, 255 becomes FF.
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
                    // Exactly one character is accepted, so deleting the character shows the
                    // error.
                    if (tbAscii.Text.Length == 1)
                    {
                        // The cast keeps only the character's low eight bits.
                        byte val = (byte)(tbAscii.Text[0]);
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
        #endregion
    }
}
