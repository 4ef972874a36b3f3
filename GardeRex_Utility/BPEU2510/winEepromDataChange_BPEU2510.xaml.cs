/*
 * Shows a dialog for editing a single EEPROM byte as decimal, hex and ASCII text, keeping the
 * three boxes in step as the user types. Closing with the update button returns true from the
 * dialog. A second namespace holds a binding converter that picks a button caption from one bit of
 * a 16-bit control word.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace GardeRex_Utility.BPEU2510
{
    public partial class winEepromDataChange : Window
    {
        public winEepromDataChange()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Copies the caller's strings into the boxes unchanged, without parsing or checking that
        /// they agree.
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
            // Only the box the user is typing in converts; when this handler sets tbHex or
            // tbAscii, their TextChanged fires but they are not focused, so the updates cannot
            // bounce back and forth.
            if (tbDec.IsFocused == true)
            {
                try
                {
                    // Accepts 0 to 255, so "65" gives hex "41" and ASCII "A"; empty text or "256"
                    // throws, shows the message and leaves the other boxes as they were.
                    Byte val = Convert.ToByte(tbDec.Text);
                    tbHex.Text = val.ToString("X");
                    tbAscii.Text = Convert.ToChar(val).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong decimal value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void tbHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbHex.IsFocused == true)
            {
                try
                {
                    // Hex is parsed without a prefix, so "ff" gives 255, while the "X" format
                    // writes uppercase without padding, so 10 shows as "A".
                    Byte val = Byte.Parse(tbHex.Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                    tbDec.Text = val.ToString();
                    tbAscii.Text = Convert.ToChar(val).ToString();
                }
                catch
                {
                    MessageBox.Show("Wrong hex value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void tbAscii_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbAscii.IsFocused == true)
            {
                try
                {
                    // Any length other than one, including an empty box, shows the message and
                    // updates nothing.
                    if (tbAscii.Text.Length == 1)
                    {
                        // The character code becomes the byte, so 'A' sets decimal 65 and hex 41.
                        Byte val = (Byte)tbAscii.Text[0];
                        tbDec.Text = val.ToString();
                        tbHex.Text = val.ToString("X");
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
}

namespace GardeRex_Utility.MELVIVEX
{
    public class ControlWordButtonTextValue : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte cn;
            // A null or non-numeric parameter leaves cn at 0, which selects the first case.
            byte.TryParse((string)parameter, out cn);
            System.Type tp = typeof(System.UInt16);
            if (tp == value.GetType())
            {
                UInt16 intVal = (UInt16)value;
                // Case n tests mask 1 << n, so parameter "4" tests 0x0010; a set bit returns the
                // first caption of the pair.
                switch (cn)
                {
                    case (0): //>>> Device Mode
                        if ((intVal & (0x0001)) == 0x0001) return "Clear StandBy";
                        else return "Set StandBy";
                    case (1):
                        if ((intVal & (0x0002)) == 0x0002) return "Clear Inhibit";
                        else return "Set Inhibit";
                    case (3): //>>> Dual Phase Operation
                        if ((intVal & (0x0008)) == 0x0008) return "Set 2-Phase";
                        else return "Set 3-Phase";
                    case (4): //>>> Disable OVP
                        if ((intVal & (0x0010)) == 0x0010) return "Disable OVP";
                        else return "Enable OVP";
                    case (5):
                        if ((intVal & (0x0020)) == 0x0020) return "En Fan Control";
                        else return "Dis Fan Control";
                    default: return "error";
                }
            }
            else return 0;
        }

        /// <summary>
        /// Returns 0 whatever the input, so no caption is turned back into a control word.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
}
