/*
 * Lets the user edit one byte shown in three linked forms: decimal, hexadecimal and a single
 * character. Editing any box recalculates the other two, and each handler acts only while its own
 * box has focus. Its own writes into the other boxes fire their TextChanged handlers, but those
 * boxes are not focused, so they return at once and the updates do not bounce back and forth.
 * Clicking Update sets DialogResult to true and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GardeRex_Devices.RC_Decade;

namespace JalraRen.RC_Decade
{
    public partial class winEepromDataChange : Window
    {
        public winEepromDataChange()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The caller's strings are shown as given, without validation.
        /// </summary>
        public winEepromDataChange(string sAddr,
                                    string sDecVal,
                                    string sHexVal,
                                    string sAsciiVal) 
        {
            InitializeComponent();

            tbAddress.Text = sAddr;
            tbDec.Text = sDecVal;
            tbHex.Text = sHexVal;
            tbAscii.Text = sAsciiVal;
        }

        /// <summary>
        /// Handles update button click and closes the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // true returns the data to the caller
            this.DialogResult = true;

            // close the window
            this.Close();
        }

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbDec.IsFocused == false)
            {
                return;
            }
            try
            {
                // Out-of-range or non-numeric text such as "256", or an empty box, throws and
                // reaches the message box.
                byte bTemp = Convert.ToByte(tbDec.Text);
                // The hex text has no padding: 10 becomes "A" and 255 becomes "FF".
                tbHex.Text = bTemp.ToString("X");
                tbAscii.Text = Convert.ToChar(bTemp).ToString();
            }
            catch
            {
                MessageBox.Show("Wrong decimal value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void tbHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbHex.IsFocused == false)
            {
                return;
            }

            try
            {
                // Accepts digits without a prefix, for example "41" gives 65 and the character
                // 'A'; "1FF" overflows and shows the error.
                byte bTemp = (byte)byte.Parse(tbHex.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                tbDec.Text = bTemp.ToString();
                tbAscii.Text = Convert.ToChar(bTemp).ToString();
            }
            catch
            {
                MessageBox.Show("Wrong hex value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void tbAscii_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbAscii.IsFocused == false)
            {
                return;
            }

            try
            {
                // Anything other than exactly one character, including an empty box after
                // deletion, is rejected with the same message.
                if (tbAscii.Text.Length == 1)
                {
                    Byte bData = (Byte)(tbAscii.Text)[0];
                    tbDec.Text = bData.ToString();
                    tbHex.Text = bData.ToString("X");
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
