using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TCP3500
{
    /// <summary>
    /// Interaction logic for winEepromDataChange.xaml
    /// </summary>
    public partial class winEepromDataChange : Window
    {

        #region winEepromDataChange
        /// <summary>
        /// winEepromDataChange default constructor
        /// </summary>
        public winEepromDataChange()
        {
            InitializeComponent();
        }
        /// <summary>
        /// winEepromDataChange construct with all parameters
        /// </summary>
        /// <param name="sAddr"></param>
        /// <param name="sDecVal"></param>
        /// <param name="sHexVal"></param>
        /// <param name="sAsciiVal"></param>
        public winEepromDataChange(string sAddr, string sDecVal, string sHexVal, string sAsciiVal)
        {
            InitializeComponent();

            // Text set here fires the TextChanged handlers, but no box has focus yet, so the given
            // strings are kept as passed and are not cross-checked.
            tbAddress.Text = sAddr;
            tbDec.Text = sDecVal;
            tbHex.Text = sHexVal;
            tbAscii.Text = sAsciiVal;
        }
        #endregion winEepromDataChange

        #region Event management
        /// <summary>
        /// btnUpdate Click event to close window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window by itself when it was opened with ShowDialog;
            // the caller reads the edited values back from the text boxes.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// tbDec event treatment
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            // set dec, hex and ascii values
            if (tbDec.IsFocused)
            {
                // Empty text, text outside 0 to 255 and text that is not a number all throw here,
                // so clearing the box to retype it raises the error box.
                try
                {
                    // get decimal
                    byte b = Convert.ToByte(tbDec.Text);

                    // Hex is written without padding, so 10 shows as "A" and 255 as "FF"; the hex
                    // handler parses both forms.
                    tbHex.Text = b.ToString("X");
                    // Convert.ToChar maps the byte straight to a UTF-16 code unit, so values 0 to
                    // 31 give control characters and 128 to 255 give Latin-1 characters.
                    tbAscii.Text = Convert.ToChar(b).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong decimal value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// tbHex event treatment
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            // set dec, hex and ascii values
            if (tbHex.IsFocused)
            {
                // The HexNumber style takes no "0x" prefix, and more than two significant digits
                // overflow a byte, so both land in the catch.
                try
                {
                    // get byte
                    byte b = byte.Parse(tbHex.Text, System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture);

                    tbDec.Text = b.ToString();
                    tbAscii.Text = Convert.ToChar(b).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong hex value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// tbAscii event treatment
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbAscii_TextChanged(object sender, TextChangedEventArgs e)
        {
            // set dec, hex and ascii values
            if (tbAscii.IsFocused)
            {
                try
                {
                    // Only a single character maps to one byte; clearing the box or pasting two
                    // characters shows the error without changing the other boxes.
                    if (tbAscii.Text.Length == 1)
                    {
                        // get byte
                        byte b = (byte)(tbAscii.Text[0]);

                        tbDec.Text = b.ToString();
                        tbHex.Text = b.ToString("X");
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
        #endregion Event management

    }
}
