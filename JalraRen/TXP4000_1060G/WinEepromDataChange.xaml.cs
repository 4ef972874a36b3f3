/*
 * Dialog for editing one byte, shown as its address and as decimal, hex and ASCII. Typing in any
 * of the three value boxes converts the entry and rewrites the other two. The Update button closes
 * the dialog with DialogResult true.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TXP4000_1060G
{
    public partial class winEepromDataChange : Window
    {
        public winEepromDataChange()
        {
            InitializeComponent();
        }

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
            // Setting DialogResult makes ShowDialog return true to the caller.
            this.DialogResult=true;
            this.Close();
        }

        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the box with focus reacts, so text this handler writes into the other boxes
            // does not set off their handlers in turn. Convert.ToByte accepts 0 to 255; an empty
            // box or a value such as 256 throws and shows the error. Entering 65 gives hex 41 and
            // ASCII A.
            if (tbDec.IsFocused)
            {

                try
                {
                    byte bData = Convert.ToByte(tbDec.Text);
                    // Format X has no leading zero, so 10 shows as A.
                    tbHex.Text = bData.ToString("X");
                    tbAscii.Text = ((char)bData).ToString();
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
                    // Parsed as hex digits without a prefix, so FF gives 255; a value above FF or
                    // any non-hex character shows the error.
                    byte bData = Byte.Parse(tbHex.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                    tbDec.Text = bData.ToString();
                    tbAscii.Text = ((char)bData).ToString();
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
                    // Any length other than one character, including a cleared box, shows the
                    // error.
                    if (tbAscii.Text.Length == 1)
                    {
                        // A character above 255 throws and shows the error.
                        byte bData = Convert.ToByte(tbAscii.Text[0]);
                        tbDec.Text = bData.ToString();
                        tbHex.Text = bData.ToString("X");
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
