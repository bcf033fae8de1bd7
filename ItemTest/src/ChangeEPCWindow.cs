using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ItemTest
{
    /// <summary>
    /// Only the helpers that the tag access window shares; no code opens this window.
    /// </summary>
    public class ChangeEPCWindow : Window
    {
        /// <summary>
        /// Splits the EPC hex into 16-bit words joined by '-', e.g. "300011112222" gives
        /// "3000-1111-2222". A last group shorter than a word is kept as it is.
        /// </summary>
        public static string addDashes(string epc)
        {
            List<string> words = new List<string>();
            for (int i = 0; i < epc.Length; i += TagAccessWindow.CHARS_PER_WORD)
            {
                words.Add(epc.Substring(i, Math.Min(TagAccessWindow.CHARS_PER_WORD, epc.Length - i)));
            }
            return string.Join("-", words);
        }

        /// <summary>
        /// Lists the nicknames of the active readers, in ActiveReaders order, and selects the
        /// reader that last saw the tag (its index is a position in that list); the first reader
        /// when that index is out of range.
        /// </summary>
        public static void SetupReaderToUseComboBox(TagRow tagRow, ComboBox comboBox, AllReaders allReaders)
        {
            comboBox.Items.Clear();
            foreach (ReaderConfiguration reader in allReaders.ActiveReaders)
            {
                comboBox.Items.Add(reader.Nickname);
            }

            if (comboBox.Items.Count > 0)
            {
                bool lastReaderKnown = tagRow.LastReaderIndex >= 0 && tagRow.LastReaderIndex < comboBox.Items.Count;
                comboBox.SelectedIndex = lastReaderKnown ? tagRow.LastReaderIndex : 0;
            }
        }
    }
}
