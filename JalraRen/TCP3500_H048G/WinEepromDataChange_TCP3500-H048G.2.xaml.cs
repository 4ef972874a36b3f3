/*
 * A dialog that shows one EEPROM byte as decimal, hex and ASCII and keeps the three boxes in step.
 * Typing into the focused box rewrites the other two, and invalid input raises an error box
 * instead. The Update button accepts the dialog.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Media;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TCP3500_H048G
{
    public partial class winEepromDataChange : Window
    {
        public winEepromDataChange()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the boxes with the caller's strings unchanged; nothing checks that the three
        /// values agree until one box is edited.
        /// </summary>
        public winEepromDataChange(string sAddr, string sDecVal, string sHexVal, string sAsciiVal)
        {
            InitializeComponent();
            this.tbAddress.Text = sAddr;
            this.tbDec.Text = sDecVal;
            this.tbHex.Text = sHexVal;
            this.tbAscii.Text = sAsciiVal;
        }

        /// <summary>
        /// Setting DialogResult to true marks the dialog as accepted for a ShowDialog caller, and
        /// the boxes keep whatever values were last typed.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the box the user is typing in reacts. When this handler writes tbHex and
            // tbAscii, their own handlers see an unfocused box and do nothing, which stops the
            // three handlers from updating each other in a loop.
            if (this.tbDec.IsFocused)
            {
                try
                {
                    // Convert.ToByte accepts only 0 to 255. For example, "65" gives hex "41" (the
                    // "X" format has no padding, so 10 gives "A") and ASCII "A". Empty text,
                    // letters or "256" throw and show the error box.
                    this.tbHex.Text = Convert.ToByte(this.tbDec.Text).ToString("X");
                    this.tbAscii.Text = Convert.ToChar(Convert.ToByte(this.tbDec.Text)).ToString();

                }
                catch
                {
                    System.Windows.MessageBox.Show("Wrong decimal value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void tbHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.tbHex.IsFocused == true)
            {
                try
                {
                    // Parses without a 0x prefix and ignores culture. For example, "ff" gives 255;
                    // "100" overflows a byte and goes to the error box.
                    this.tbDec.Text = byte.Parse(this.tbHex.Text, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture).ToString();
                    this.tbAscii.Text = Convert.ToChar(byte.Parse(this.tbHex.Text, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToString();
                }
                catch
                {
                    System.Windows.MessageBox.Show("Wrong hex value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void tbAscii_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.tbAscii.IsFocused == true)
            {
                try
                {
                    // Anything other than exactly one character is rejected, including the empty
                    // box left after deleting the character.
                    if (this.tbAscii.Text.Length == 1)
                    {
                        // Casting the char to byte keeps only its low 8 bits, so characters above
                        // U+00FF wrap (U+0141 becomes 0x41, "41").
                        this.tbDec.Text = ((byte)(this.tbAscii.Text[0])).ToString();
                        this.tbHex.Text = ((byte)(this.tbAscii.Text[0])).ToString("X");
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
    }
}
