/*
 * A dialog shows one byte at an address in decimal, hex and ASCII form, and an edit in the focused
 * box rewrites the other two. Each TextChanged handler acts only for the focused box, so the
 * values it writes into the other boxes do not set off their handlers. Update closes the dialog
 * with DialogResult true.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Controls.DataVisualization;
using System.Windows.Controls.DataVisualization.Charting.Primitives;
using Microsoft.Win32;
using System.Windows.Interop;
using System.Windows.Threading;

namespace JalraRen.TCP3500_1048S368G
{
    public partial class winEepromDataChange : Window
    {
        public winEepromDataChange()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the four boxes as given. None has focus yet, so no conversion runs and the strings
        /// are shown as passed.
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
                    // Convert.ToByte accepts only whole numbers from 0 to 255. Anything else, an
                    // emptied box included, shows the error and leaves the other boxes unchanged.
                    byte bVal = Convert.ToByte(tbDec.Text);
                    // Hex is written in upper case without a leading zero, so 10 gives "A".
                    tbHex.Text = bVal.ToString("X");
                    // The byte is shown as the character with that code point, 0 to 255.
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
                    // Parses hex digits without a 0x prefix, so "ff" gives 255; values above FF
                    // fail the byte range.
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
                    // Exactly one character is required; an empty box or a second character shows
                    // the error.
                    if (tbAscii.Text.Length == 1)
                    {
                        // A character above 255 throws and shows the error.
                        byte bVal = Convert.ToByte(tbAscii.Text[0]);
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
