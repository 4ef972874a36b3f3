/*
 * Dialog for editing one byte shown three ways: decimal, hex and as a single character. Typing in
 * any one box rewrites the other two, and Update closes the window with DialogResult true.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Globalization;
using System.Resources;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Controls.Primitives;

namespace JalraRen.TCP3500_H060G
{
    /// <summary>
    /// Interaction logic for WinEepromDataChange.xaml
    /// </summary>
    public partial class winEepromDataChange : Window
    {
        public winEepromDataChange()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The four strings are shown as given, with no check that they agree with each other.
        /// </summary>
        public winEepromDataChange(string sAddr, string sDecVal, string sHexVal, string sAsciiVal)
        {
            InitializeComponent();
            tbAddress.Text = sAddr;
            tbDec.Text = sDecVal;
            tbHex.Text = sHexVal;
            tbAscii.Text = sAsciiVal;
        }

        #region GUI Events

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
          
        #endregion

        #region Data Control

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the box the user is typing in passes its value on. Writing to the other boxes
            // also fires their TextChanged, but those boxes are not focused, so the updates do not
            // loop.
            if (tbDec.IsFocused)
            {
                try
                {
                    // Convert.ToByte throws on empty text, non-digits or values above 255 (e.g.
                    // "300"), so clearing the box also brings up the error message.
                    byte dBuf = Convert.ToByte(tbDec.Text);
                    // "X" adds no padding, so 10 shows as "A" and 255 as "FF".
                    tbHex.Text = dBuf.ToString("X");
                    // The byte becomes the character with the same code, e.g. 65 gives "A".
                    tbAscii.Text = Convert.ToChar(dBuf).ToString();                    
                }
                catch
                {
                    System.Windows.MessageBox.Show("Wrong decimal value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void tbHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbHex.IsFocused)
            {
                try
                {
                    byte dBuf;
                    // HexNumber does not accept a "0x" prefix; "FF" parses to 255, while "100"
                    // overflows a byte and is caught below.
                    dBuf = byte.Parse(tbHex.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);

                    tbDec.Text = dBuf.ToString();
                    tbAscii.Text = Convert.ToChar(dBuf).ToString();
                }
                catch
                {
                    System.Windows.MessageBox.Show("Wrong hex value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void tbAscii_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbAscii.IsFocused)
            {
                try
                {
                    // Exactly one character is required, so deleting it or pasting two characters
                    // shows the error.
                    if (tbAscii.Text.Length == 1)
                    {
                        byte dBuf = (byte)tbAscii.Text[0];
                        tbDec.Text = dBuf.ToString();
                        tbHex.Text = dBuf.ToString("X");
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Wrong Ascii value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                catch
                {
                    System.Windows.MessageBox.Show("Wrong Ascii value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        #endregion
    }
}
