using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Alvotor.WPF
{
    /// <summary>
    /// Key classification and US-layout key/character conversion for WPF keys.
    /// </summary>
    public static class KeyUtilities
    {
        // Oem keys: unshifted and shifted characters on a US keyboard.
        private static readonly Dictionary<Key, string[]> _oemChars = new Dictionary<Key, string[]>
        {
            { Key.Oem1, new[] { ";", ":" } },
            { Key.OemPlus, new[] { "=", "+" } },
            { Key.OemComma, new[] { ",", "<" } },
            { Key.OemMinus, new[] { "-", "_" } },
            { Key.OemPeriod, new[] { ".", ">" } },
            { Key.Oem2, new[] { "/", "?" } },
            { Key.Oem3, new[] { "`", "~" } },
            { Key.Oem4, new[] { "[", "{" } },
            { Key.Oem5, new[] { "\\", "|" } },
            { Key.Oem6, new[] { "]", "}" } },
            { Key.Oem7, new[] { "'", "\"" } },
            { Key.Oem102, new[] { "\\", "|" } },
            { Key.Space, new[] { " ", " " } },
            { Key.Multiply, new[] { "*", "*" } },
            { Key.Add, new[] { "+", "+" } },
            { Key.Subtract, new[] { "-", "-" } },
            { Key.Decimal, new[] { ".", "." } },
            { Key.Divide, new[] { "/", "/" } },
        };

        // Shifted characters of the digit row, D0 to D9.
        private const string ShiftedDigits = ")!@#$%^&*(";

        public static bool IsKeyLetter(Key key)
        {
            return key >= Key.A && key <= Key.Z;
        }

        public static bool IsKeyNumber(Key key)
        {
            return (key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9);
        }

        /// <summary>
        /// Letters, digits, space and the punctuation keys: the keys that type a character.
        /// </summary>
        public static bool IsKeyPrintable(Key key)
        {
            return IsKeyLetter(key) || IsKeyNumber(key) || _oemChars.ContainsKey(key);
        }

        /// <summary>
        /// The digit a number key stands for, or -1 for any other key.
        /// </summary>
        public static int KeyToNumber(Key key)
        {
            if (key >= Key.D0 && key <= Key.D9) return key - Key.D0;
            if (key >= Key.NumPad0 && key <= Key.NumPad9) return key - Key.NumPad0;
            return -1;
        }

        /// <summary>
        /// The character a key types on a US keyboard (letters upper case when shifted), or "" for
        /// a key that types nothing. E.g. D5 with shift gives "%", Oem1 with shift gives ":".
        /// </summary>
        public static string KeyToString(Key key, bool shifted = false)
        {
            if (IsKeyLetter(key))
            {
                string letter = key.ToString();
                return shifted ? letter.ToUpperInvariant() : letter.ToLowerInvariant();
            }
            if (key >= Key.D0 && key <= Key.D9)
                return shifted ? ShiftedDigits[key - Key.D0].ToString() : (key - Key.D0).ToString();
            if (key >= Key.NumPad0 && key <= Key.NumPad9)
                return (key - Key.NumPad0).ToString();
            string[] chars;
            if (_oemChars.TryGetValue(key, out chars))
                return shifted ? chars[1] : chars[0];
            return "";
        }

        /// <summary>
        /// The key for a key name ("Enter", "F5", case-insensitive) or a single typed character
        /// ("a", "A", "%"); shifted tells whether that character needs shift. Anything else gives
        /// the fallback.
        /// </summary>
        public static Key StringToKey(string value, out bool shifted, Key fallback)
        {
            shifted = false;
            if (string.IsNullOrEmpty(value)) return fallback;

            if (value.Length == 1)
            {
                foreach (Key key in Enum.GetValues(typeof(Key)))
                {
                    if (!IsKeyPrintable(key) || (key >= Key.NumPad0 && key <= Key.NumPad9)) continue;
                    if (KeyToString(key, false) == value) { shifted = false; return key; }
                    if (KeyToString(key, true) == value) { shifted = true; return key; }
                }
            }

            Key named;
            if (Enum.TryParse(value, true, out named) && Enum.IsDefined(typeof(Key), named)) return named;
            return fallback;
        }
    }
}
