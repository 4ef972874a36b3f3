/*
 * Checks whether a text box's candidate content fits one of several numeric or hex formats chosen
 * by TextInputType, and the patterns also accept partial entries, so a value can be typed one
 * character at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace SydaRel
{
    public static class ValidationText
    {
        public enum TextInputType
        {
            Text,
            Double,
            PositiveDouble,
            Int,
            Uint,
            Byte,
            Hex
        }

        public static bool IsValidText(string text, TextInputType inputType)
        {
            Regex regex = null;
            switch (inputType)
            {
                case TextInputType.Double:
                    // A lone '-' and a trailing separator such as '12,' both match, so half-typed
                    // numbers pass, and both '.' and ',' count as the decimal separator.
                    regex = new Regex("^-$|^-{0,}\\d{1,}(\\.|\\,){0,1}\\d{0,}$");
                    break;
                case TextInputType.PositiveDouble:
                    regex = new Regex("^\\d{1,}(\\.|\\,){0,1}\\d{0,}$");
                    break;
                case TextInputType.Int:
                    regex = new Regex("^-$|^-{0,}\\d{1,}$");
                    break;
                case TextInputType.Uint:
                    // Also matches the empty string.
                    regex = new Regex("^\\d{0,}$");
                    break;
                case TextInputType.Byte:
                    // Only 0 to 255 without leading zeros: '255' matches, while '256' and '05' do
                    // not.
                    regex = new Regex("^([0-9]|[1-9][0-9]|[1][0-9][0-9]|2[0-4][0-9]|25[0-5])$");
                    break;
                case TextInputType.Hex:
                    regex = new Regex(@"^(\d|[a-fA-FxX])$|^((0[xX]){0,1}|[xX])[0-9a-fA-F]{0,}$");
                    break;
                case TextInputType.Text:
                    return true;
            }
            if (regex != null)
                return regex.IsMatch(text);
            else
                return false;
        }
    }
}
