/*
 * Shows one EEPROM byte in three linked boxes (decimal, hex and ASCII) and rewrites the other two
 * whenever the user edits one. Update closes the window with DialogResult true.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace JalraRen.TestDev
{
  /// <summary>
  /// Dialog for changing one EEPROM byte
  /// </summary>
  public partial class winEepromDataChange : Window
  {
    public winEepromDataChange()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Fills the four boxes from the caller's strings without cross-checking them.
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
      DialogResult = true;
      Close();
    }

    private void tbDec_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Only the focused box drives updates. Writing the other two boxes fires their TextChanged
      // handlers as well, but those boxes are not focused, so they return without writing back.
      if (tbDec.IsFocused)
      {
        try
        {
          // Accepts 0 to 255. Anything else, including an emptied box, throws and shows the error
          // box, leaving the other boxes unchanged.
          byte tempVal = Convert.ToByte(tbDec.Text);

          // Hex is uppercase without padding, so 10 gives "A"; the ASCII box gets the character
          // with that code, so 65 gives "A".
          tbHex.Text = tempVal.ToString("X");
          tbAscii.Text = Convert.ToChar(tempVal).ToString();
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
        try
        {
          // Parses hex without a 0x prefix, so "4F" gives 79 and "O".
          byte tempVal = byte.Parse(tbHex.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
          tbDec.Text = tempVal.ToString();
          tbAscii.Text = Convert.ToChar(tempVal).ToString();
        }
        catch
        {
          MessageBox.Show("Wrong hex value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void tbAscii_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (tbAscii.IsFocused)
        try
        {
          if (tbAscii.Text.Length == 1)
          {
            // The cast keeps only the low byte of the character code, so U+20AC gives 0xAC, which
            // is 172.
            byte tempVal = (byte)tbAscii.Text[0];

            tbDec.Text = tempVal.ToString();
            tbHex.Text = tempVal.ToString("X");
          }
          else
            MessageBox.Show("Wrong Ascii value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        catch
        {
          MessageBox.Show("Wrong Ascii value !!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
  }
}
