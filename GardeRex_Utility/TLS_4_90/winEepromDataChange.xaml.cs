/*
 * Dialog for editing one byte at a shown address, which it displays as decimal, hex and a
 * character. The three boxes stay in step as the user types. Each TextChanged handler acts only
 * while its own box has focus, so the text it writes into the other two boxes does not start
 * further conversions. Clicking Update closes the dialog with DialogResult true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GardeRex_Utility.TLS_4_90
{
    /// <summary>
    /// Logique d'interaction pour winEepromDataChange.xaml
    /// </summary>

    public partial class winEepromDataChange : Window
    {
        public winEepromDataChange()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The four strings are shown exactly as passed; they are not checked against each other.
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
            // On a window opened with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            DialogResult = true;
            this.Close();
        }

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbDec.IsFocused)
            {
                try
                {
                    // Accepts 0 to 255; "65" gives hex "41" and character "A". Empty, non-numeric
                    // or out-of-range text throws and shows the error box, which also happens
                    // while the box is briefly empty during editing.
                    byte v = Convert.ToByte(tbDec.Text);
                    // Format "X" adds no padding, so 10 shows as "A", not "0A".
                    tbHex.Text = v.ToString("X");
                    tbAscii.Text = Convert.ToChar(v).ToString();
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
                    // The invariant culture and HexNumber style make "41" parse to 65; "100"
                    // overflows a byte and reaches the catch.
                    byte v = byte.Parse(tbHex.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                    tbDec.Text = v.ToString();
                    tbAscii.Text = Convert.ToChar(v).ToString();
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
                    // Deleting the character before typing a new one leaves an empty box, which
                    // also shows this error.
                    if (tbAscii.Text.Length == 1)
                    {
                        // A character above code 255, such as "€", makes this throw and reaches
                        // the catch.
                        byte v = Convert.ToByte(tbAscii.Text[0]);
                        tbDec.Text = v.ToString();
                        tbHex.Text = v.ToString("X");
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
