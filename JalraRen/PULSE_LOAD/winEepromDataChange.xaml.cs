/*
 * Edits one EEPROM byte shown three ways: decimal, hexadecimal and a single character. The
 * constructor fills the boxes. Each TextChanged handler turns the focused box's text into a byte
 * and rewrites the other two boxes. The update button closes the dialog with a true result.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.PULSE_LOAD
{
    /// <summary>
    /// Cell editor of the EEPROM table (ucDevice_PULSE_LOAD reads tbDec back after ShowDialog),
    /// after TCP3500's winEepromDataChange: the box being typed in fills the other two.
    /// </summary>
    public partial class winEepromDataChange : Window
    {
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
            // Only the focused box reacts, so the text this handler writes into the other boxes
            // does not set off their handlers in turn.
            if (tbDec.IsFocused)
            {
                try
                {
                    // Convert.ToByte accepts only 0 to 255, so 256, letters or an emptied box
                    // bring up the error box. The hex text has no padding, so 10 gives "A".
                    byte b = Convert.ToByte(tbDec.Text);
                    tbHex.Text = b.ToString("X");
                    tbAscii.Text = Convert.ToChar(b).ToString();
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
                    byte b = byte.Parse(tbHex.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    tbDec.Text = b.ToString();
                    tbAscii.Text = Convert.ToChar(b).ToString();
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
                if (tbAscii.Text.Length == 1)
                {
                    // The cast keeps only the low eight bits of the character code, so code 321
                    // gives 65.
                    byte b = (byte)(tbAscii.Text[0]);
                    tbDec.Text = b.ToString();
                    tbHex.Text = b.ToString("X");
                }
                else
                {
                    MessageBox.Show("Wrong Ascii value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
