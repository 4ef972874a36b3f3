/*
 * A dialog for editing one byte at a shown address, displayed in decimal, in hex and as one
 * character. The constructor fills all four boxes. Editing any one of the three value boxes
 * recomputes the other two. Update closes the dialog with DialogResult set to true.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;


namespace JalraRen.LORVOVEL_01
{
    /// <summary>
    /// Interaction logic for winEepromDataChange.xaml
    /// </summary>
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
            this.DialogResult = true;
            this.Close();
        }


        private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The handler acts only on user typing. Setting the other boxes' Text below also
            // raises their TextChanged, and this focus check stops those boxes from converting
            // back in a loop.
            if ((tbDec.IsFocused) == true)
            {

                try
                {
                    // This throws for empty text or for values outside 0..255, such as "256", and
                    // the error box appears. Clearing the box also shows it.
                    Byte di = Convert.ToByte(tbDec.Text);

                    // "X" gives uppercase hex with no leading zero, so 10 becomes "A".
                    tbHex.Text = di.ToString("X");
                    tbAscii.Text = Convert.ToChar(di).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong decimal value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                }
            }

        }

        private void tbHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ((tbHex.IsFocused) == true)
            {
                try
                {
                    // Example: "ff" parses to 255, so the decimal box shows "255".
                    Byte di = Convert.ToByte(Byte.Parse(tbHex.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture));

                    tbDec.Text = di.ToString();
                    tbAscii.Text = Convert.ToChar(di).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong hex value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                }
            }
        }

        private void tbAscii_TextChanged(object sender, TextChangedEventArgs e)
        {

            if ((tbAscii.IsFocused) == true)
            {

                try
                {
                    // The box must hold exactly one character. Deleting it or pasting two
                    // characters shows the error.
                    if (tbAscii.Text.Length == 1)
                    {
                        Byte di = Convert.ToByte((byte)tbAscii.Text[0]);

                        tbDec.Text = di.ToString();
                        tbHex.Text = di.ToString("X");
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
