/*
 * A dialog for editing one EEPROM byte shown three ways: decimal, hex and a single ASCII
 * character. Typing in any box rewrites the other two. The IsFocused checks stop the resulting
 * programmatic edits from converting again, because their TextChanged events fire on boxes that do
 * not have focus. Update closes the dialog with DialogResult true, and the caller reads the boxes
 * afterwards.
 */
using System;
namespace JalraRen.TestDev {
    /// <summary>
    /// Interaction logic for WinEepromDataChange_TestDev.xaml
    /// </summary>
    public partial class winEepromDataChange : System.Windows.Window {
        public winEepromDataChange() {
            InitializeComponent();
        }
        /// <summary>
        /// Prefills the fields from the caller's values as given, without checking that the three
        /// representations agree.
        /// </summary>
        public winEepromDataChange(string sAddr, string sDecVal, string sHexVal, string sAsciiVal) {
            InitializeComponent();
            this.tbAddress.Text = sAddr;
            this.tbDec.Text = sDecVal;
            this.tbHex.Text = sHexVal;
            this.tbAscii.Text = sAsciiVal;
        }
        private void btnUpdate_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.DialogResult = true;
            this.Close();
        }
        private void tbDec_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            if (this.tbDec.IsFocused) {
                try {
                    // Convert.ToByte throws on empty text, non-digits or values above 255, for
                    // example "300". Each case shows the error box, so clearing the box before
                    // typing a new value also triggers it.
                    Byte bDecValue = Convert.ToByte(this.tbDec.Text);
                    tbHex.Text = bDecValue.ToString("X");
                    this.tbAscii.Text = Convert.ToChar(bDecValue).ToString();
                }
                catch {
                    System.Windows.MessageBox.Show("Wrong decimal value !!", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }
        private void tbHex_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            if (this.tbHex.IsFocused) {
                try {
                    // Parses the text as a hex byte, for example "FF" becomes 255. Empty text, a
                    // prefix or more than two significant digits shows the error box.
                    Byte bHexToDec = System.Byte.Parse(this.tbHex.Text, System.Globalization.NumberStyles.HexNumber,
                                                            System.Globalization.CultureInfo.InvariantCulture);
                    this.tbDec.Text = bHexToDec.ToString();
                    this.tbAscii.Text = Convert.ToChar(bHexToDec).ToString();
                }
                catch {
                    System.Windows.MessageBox.Show("Wrong hex value !!", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }
        private void tbAscii_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            if (this.tbAscii.IsFocused) {
                try {
                    // Exactly one character is required, so deleting the character or typing a
                    // second one shows the error box.
                    if (this.tbAscii.Text.Length == 1) {
                        Byte bAscii = (Byte)tbAscii.Text[0];
                        this.tbDec.Text = bAscii.ToString();
                        this.tbHex.Text = bAscii.ToString("X");
                    }
                    else {
                        System.Windows.MessageBox.Show("Wrong Ascii value !!", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                }
                catch {
                    System.Windows.MessageBox.Show("Wrong Ascii value !!", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }
    }
}
