/*
 * Provides a WPF window that reads and writes one RFID tag's memory through the Impinj Octane SDK.
 * The access settings (memory bank, word offset, word count, reader and password) are held in a
 * TagAccessOperation built from the given TagRow. The tag's ActiveMemoryData holds one
 * four-hex-digit string per word. Choosing a memory bank rebuilds the word offset and word count
 * combo boxes from per-model word limits, and each of those two handlers rebuilds the other while
 * detaching the other's handler so they cannot trigger each other. Reading fills the hex boxes and
 * an ASCII view, and writing sends the first ActiveWordCount hex boxes as one hex string; typing
 * in the ASCII view rewrites the hex boxes, so read and write detach that handler while they
 * update the display.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Impinj.OctaneSdk;

namespace ItemTest
{
    /// <summary>
    /// Interaction logic for TagAccessWindow.xaml
    /// </summary>
    public partial class TagAccessWindow : Window, INotifyPropertyChanged
    {
        public const ushort DEFAULT_LABEL_HEIGHT = 27;
        /// <summary>
        /// Placeholder shown in a word box that holds no read data, such as a box past the read
        /// data or a box disabled by the word count.
        /// </summary>
        public const string DEFAULT_MEMORY_STRING = "....";
        /// <summary>
        /// Marks every word box after a failed read, a tag that was not found, or a write that was
        /// refused for non-hex input.
        /// </summary>
        public const string ERROR_MEMORY_STRING = "xxxx";
        /// <summary>
        /// One ASCII character is two hex digits, so one word of four hex digits holds two ASCII
        /// characters.
        /// </summary>
        public const int HEX_CHARS_PER_ASCII_CHAR = 2;
        /// <summary>
        /// Four hex digits make one 16-bit word; this is both the MaxLength of each word box and
        /// the width that short words are zero-padded to before a write.
        /// </summary>
        public const int CHARS_PER_WORD = 4;
        /// <summary>
        /// Hex for a zero byte, used to fill the second half of a word when the ASCII text has an
        /// odd length.
        /// </summary>
        public const string NULL_ASCII_IN_HEX = "00";


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Kept from the constructor; it is the source of the TagAccessOperation and of the reader
        /// choices.
        /// </summary>
        private TagRow tagRow;
        /// <summary>
        /// Used to turn a reader nickname chosen in the combo box into a reader configuration.
        /// </summary>
        private AllReaders allReaders;

        private TagAccessOperation tagOperationValue;
        /// <summary>
        /// Shared state for every handler: the chosen bank, offset, word count, reader and password
        /// are all written here before a read or write uses them.
        /// </summary>
        private TagAccessOperation TagOperation
        {
            get { return tagOperationValue; }
            set { tagOperationValue = value; NotifyPropertyChanged("TagOperation"); }
        }

        public string DashedEPC { get
            {
                // Reuses the dash formatting from ChangeEPCWindow so the EPC looks the same in
                // both windows.
                return ChangeEPCWindow.addDashes(TagOperation.ActiveTag.EPC);
            }
        }

        public TagInfo TargetTag { get
            {
                return TagOperation.ActiveTag;
            }
        }

        /// <summary>
        /// Rebuilt by SetupWordCountComboBox each time the bank or offset changes; box i shows the
        /// word at ActiveWordOffset plus i.
        /// </summary>
        private TextBox[] memoryTextBoxValues;
        public TextBox[] MemoryTextBoxes { get
            {
                return memoryTextBoxValues;
            }
            private set
            {
                memoryTextBoxValues = value;
                NotifyPropertyChanged("MemoryTextBoxes");
            }
        }


        #region Initialization
        /// <summary>
        /// Order matters: TagOperation must exist before DashedEPC, TargetTag or any combo box
        /// setup reads it. ClearWords accepts a null ActiveMemoryData, and UpdateMemoryDisplays
        /// then reports that the bank has no memory.
        /// </summary>
        public TagAccessWindow(TagRow tagRow, AllReaders allReaders)
        {
            InitializeComponent();
            this.tagRow = tagRow;
            this.allReaders = allReaders;
            TagOperation = new TagAccessOperation(tagRow);
            groupBoxTagAccess.Header = TagOperation.ActiveTag.TagModel;
            textBoxEPC.Text = DashedEPC;
            // Appends the bit length to the label text set in XAML.
            labelEPCBitLength.Content += TagUtilities.GetBitLength(DashedEPC).ToString();
            ChangeEPCWindow.SetupReaderToUseComboBox(tagRow, comboBoxUseReader, allReaders);
            SetupMemoryBankComboBox();
            ClearWords(TargetTag.ActiveMemoryData);
            UpdateMemoryDisplays();
        }

        /// <summary>
        /// EPC and TID are always offered. Of the dictionary keys, only "Reserved" and "User" are
        /// considered, and each is left out only when the tag model is known and lists zero or
        /// fewer words for that bank; an unknown model offers both.
        /// </summary>
        private void SetupMemoryBankComboBox()
        {
            comboBoxMemoryBank.Items.Clear();
            comboBoxMemoryBank.Items.Add("EPC");
            comboBoxMemoryBank.Items.Add("TID");

            foreach (string key in TagUtilities.stringToMemoryBank.Keys)
            {
                if (key == "Reserved")
                {
                    if (TagUtilities.tidToLengthDictionary.ContainsKey(TargetTag.TIDModelSection)
                        && TagUtilities.tidToLengthDictionary[TargetTag.TIDModelSection]["Reserved"] <= 0)
                    {
                        continue;
                    }
                }
                else if (key == "User")
                {
                    if (TagUtilities.tidToLengthDictionary.ContainsKey(TargetTag.TIDModelSection)
                        && TagUtilities.tidToLengthDictionary[TargetTag.TIDModelSection]["User"] <= 0)
                    {
                        continue;
                    }
                }
                else
                {
                    continue;
                }
                comboBoxMemoryBank.Items.Add(key);
            }

            //Set the selected item after all component items have been added.
            comboBoxMemoryBank.SelectedItem = "EPC";
        }

        /// <summary>
        /// Shows at most 32 word boxes, starting at the current offset. Example: max_words 12 and
        /// offset 4 give 8 boxes and 8 count choices. The memory data is replaced with a fresh
        /// array of "...." placeholders, so any previously read data is dropped. If no words remain
        /// past the offset, the panels are left empty and MemoryTextBoxes keeps its previous array.
        /// </summary>
        private void SetupWordCountComboBox(uint max_words, string selected_item = "1")
        {
            comboBoxWordCount.Items.Clear();
            memoryBoxes.Children.Clear();
            memoryAddressLabelsPanel.Children.Clear();
            
            if (max_words - TagOperation.ActiveWordOffset > 0)
            {
                ushort numWords = (ushort)Math.Min(max_words - TagOperation.ActiveWordOffset, 32);
                TargetTag.ActiveMemoryData = new string[numWords];
                ClearWords(TargetTag.ActiveMemoryData);

                MemoryTextBoxes = new TextBox[numWords];

                for (int i = 0; i < numWords; i++)
                {
                    comboBoxWordCount.Items.Add((i + 1).ToString());

                    MemoryTextBoxes[i] = new TextBox();

                    // A null selection, such as when the word count combo had nothing selected,
                    // falls back to one word.
                    if (selected_item == null)
                    {
                        selected_item = "1";
                    }
                    // Only the first selected_item boxes can be edited; with "3", boxes 0 to 2 are
                    // enabled.
                    MemoryTextBoxes[i].IsEnabled = i < int.Parse(selected_item) ? true : false;
                    FormatMemoryTextBox(MemoryTextBoxes[i]);
                    MemoryTextBoxes[i].Text = TargetTag.ActiveMemoryData[i];
                    memoryBoxes.Children.Add(MemoryTextBoxes[i]);
                }

                //divide by 8 because there are 8 memory boxes per row
                int rows = ((MemoryTextBoxes.Length - 1) / 8) + 1;
                // One address label per row of eight boxes, showing the word address at the start
                // of the row. Example: 20 boxes at offset 4 give (19 / 8) + 1 = 3 rows labelled 4,
                // 12 and 20.
                for (uint i = 0; i < rows; i++)
                {
                    Label memLabel = new Label();
                    FormatMemoryLabel(memLabel, (i * 8) + TagOperation.ActiveWordOffset);
                    memoryAddressLabelsPanel.Children.Add(memLabel);
                }

                comboBoxWordCount.SelectedItem = selected_item;
            }
        }

        /// <summary>
        /// Fills offsets 0 to max_offset inclusive, so a max_offset of 5 gives six choices.
        /// </summary>
        private void SetupWordOffsetComboBox(uint max_offset, string selected_item = "0")
        {
            comboBoxWordOffset.Items.Clear();

            for(int i = 0; i <= max_offset; i++)
            {
                comboBoxWordOffset.Items.Add(i.ToString());
            }

            comboBoxWordOffset.SelectedItem = selected_item;
        }

        private void FormatMemoryTextBox(TextBox memBox)
        {
            memBox.VerticalAlignment = VerticalAlignment.Top;
            memBox.HorizontalAlignment = HorizontalAlignment.Left;
            memBox.Width = 40;
            memBox.FontFamily = new FontFamily("Courier New");
            memBox.Margin = new Thickness(3, 6, 3, 5);
            memBox.MaxLength = CHARS_PER_WORD;
        }

        private void FormatMemoryLabel(Label memLabel, uint index)
        {
            memLabel.Content = index.ToString();
            memLabel.HorizontalAlignment = HorizontalAlignment.Right;
            memLabel.VerticalAlignment = VerticalAlignment.Top;
            memLabel.Height = DEFAULT_LABEL_HEIGHT;
        }

        #endregion

        #region Event Handling Operations

        /// <summary>
        /// Raised by the TagOperation and MemoryTextBoxes setters so that bindings refresh.
        /// </summary>
        public void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Looks up how many words the tag model has in the given bank. When the model is not in
        /// the dictionary, it uses 32 for every bank; an enum value outside the four banks throws.
        /// </summary>
        private uint GetMaxWords(MemoryBank memory_bank)
        {
            uint maxWords = 32;

            switch (memory_bank)
            {
                case MemoryBank.Epc:
                    if (TagUtilities.tidToLengthDictionary.ContainsKey(TargetTag.TIDModelSection))
                    {
                        maxWords = TagUtilities.tidToLengthDictionary[TargetTag.TIDModelSection]["EPC"];
                    }
                    break;
                case MemoryBank.Reserved:
                    if (TagUtilities.tidToLengthDictionary.ContainsKey(TargetTag.TIDModelSection))
                    {
                        maxWords = TagUtilities.tidToLengthDictionary[TargetTag.TIDModelSection]["Reserved"];
                    }
                    break;
                case MemoryBank.Tid:
                    if (TagUtilities.tidToLengthDictionary.ContainsKey(TargetTag.TIDModelSection))
                    {
                        maxWords = TagUtilities.tidToLengthDictionary[TargetTag.TIDModelSection]["TID"];
                    }
                    break;
                case MemoryBank.User:
                    if (TagUtilities.tidToLengthDictionary.ContainsKey(TargetTag.TIDModelSection))
                    {
                        maxWords = TagUtilities.tidToLengthDictionary[TargetTag.TIDModelSection]["User"];
                    }
                    break;
                default:
                    throw new InvalidEnumArgumentException("Memory bank does not exist");
            }

            return maxWords;
        }

        private void OnUseReaderSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The newly selected nickname is the first added item.
            TagOperation.ActiveReaderToUse = allReaders.GetReaderConfigurationFromNickname(e.AddedItems[0] as string);
        }

        /// <summary>
        /// The word count handler is detached while the count combo is rebuilt, because setting its
        /// SelectedItem would otherwise fire that handler, which rebuilds this offset combo in
        /// turn. The current count is passed on so the user's choice survives the new offset.
        /// Rebuilding resets every word box to "....".
        /// </summary>
        private void OnWordOffsetSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                comboBoxWordCount.SelectionChanged -= OnWordCountSelectionChanged;
                TagOperation.ActiveWordOffset = ushort.Parse(e.AddedItems[0] as string);
                SetupWordCountComboBox(GetMaxWords(TagOperation.ActiveMemoryBank), comboBoxWordCount.SelectedItem as string);
                comboBoxWordCount.SelectionChanged += OnWordCountSelectionChanged;
            }
        }

        /// <summary>
        /// Mirrors the offset handler: the offset handler is detached while the offset combo is
        /// rebuilt, so the two rebuilds do not call each other back.
        /// </summary>
        private void OnWordCountSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                comboBoxWordOffset.SelectionChanged -= OnWordOffsetSelectionChanged;
                ushort activeWords = ushort.Parse(e.AddedItems[0] as string);
                TagOperation.ActiveWordCount = activeWords;
                // Two hex characters per selected word; this caps typing in the ASCII box, which
                // fills two characters per word.
                textBoxASCIIMemoryDisplay.MaxLength = activeWords * HEX_CHARS_PER_ASCII_CHAR;
                for (int i = 0; i < MemoryTextBoxes.Count(); i++)
                {
                    MemoryTextBoxes[i].IsEnabled = i < activeWords;
                    if (!MemoryTextBoxes[i].IsEnabled)
                    {
                        // Boxes past the count are reset so that stale values are not shown beside
                        // the active words.
                        MemoryTextBoxes[i].Text = DEFAULT_MEMORY_STRING;
                    }
                }

                // Offsets are limited so that offset plus count stays within the bank. Example: 8
                // words in the bank and a count of 3 allow offsets 0 to 5.
                SetupWordOffsetComboBox(GetMaxWords(TagOperation.ActiveMemoryBank) - activeWords, comboBoxWordOffset.SelectedItem as string);
                comboBoxWordOffset.SelectionChanged += OnWordOffsetSelectionChanged;
            }
        }

        /// <summary>
        /// Switching banks resets the offset list to every word in the bank and the count to one
        /// word, and clears the ASCII view because the old bank's text no longer applies.
        /// </summary>
        private void OnMemoryBankSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MemoryBank chosenMemoryBank = TagUtilities.stringToMemoryBank[e.AddedItems[0] as string];

            TagOperation.ActiveMemoryBank = chosenMemoryBank;

            // TID memory can be read only here, so Write is turned off for it; EnableComponents
            // keeps it off.
            buttonWriteMemory.IsEnabled = (TagOperation.ActiveMemoryBank == MemoryBank.Tid) ? false : true;

            textBoxASCIIMemoryDisplay.Clear();

            uint maxWords = GetMaxWords(chosenMemoryBank);
            SetupWordOffsetComboBox(maxWords - 1);
            SetupWordCountComboBox(maxWords);
        }

        /// <summary>
        /// Controls are disabled for the duration of the read. The ASCII TextChanged handler is
        /// detached so that filling the ASCII view from the read data does not write back into the
        /// hex boxes.
        /// </summary>
        private void OnReadMemoryClick(object sender, RoutedEventArgs e)
        {
            DisableComponents();
            
            TagOperation.AccessPassword = textBoxAccessPassword.Text;
            textBoxASCIIMemoryDisplay.TextChanged -= OnASCIITextChanged;
            
            TagReadOpResult tagResults = TagOperation.ReadMemory();

            //tagResult only null if tag is not found
            if (tagResults != null)
            {
                UpdateMemoryDisplays();
                UpdateStatusTextBox(tagResults.Result);
            }
            else
            {
                UpdateGUIForTimeout();
            }

            textBoxASCIIMemoryDisplay.TextChanged += OnASCIITextChanged;
            EnableComponents();
        }

        /// <summary>
        /// Sends exactly ActiveWordCount words taken from the first boxes, joined into one hex
        /// string, so "0041" and "4243" become "00414243".
        /// </summary>
        private void OnWriteMemoryClick(object sender, RoutedEventArgs e)
        {
            DisableComponents();
            TagOperation.AccessPassword = textBoxAccessPassword.Text;

            textBoxASCIIMemoryDisplay.TextChanged -= OnASCIITextChanged;

            string[] strings_to_write = new string[TagOperation.ActiveWordCount];
            for (int i = 0; i < strings_to_write.Length; i++)
            {
                // A single non-hex box aborts the whole write. Nothing is sent and every box is
                // marked "xxxx". A short word is padded with leading zeros, so "1" is written as
                // "0001".
                if (TagUtilities.IsHexadecimal(MemoryTextBoxes[i].Text))
                {
                    strings_to_write[i] = MemoryTextBoxes[i].Text.PadLeft(CHARS_PER_WORD, '0');
                }
                else
                {
                    textBoxStatus.Foreground = new SolidColorBrush(Colors.Red);
                    textBoxStatus.Text = "ERROR: Can only write hexadecimal data to tags.";
                    for (int j = 0; j < MemoryTextBoxes.Length; j++)
                    {
                        MemoryTextBoxes[j].Text = ERROR_MEMORY_STRING;
                    }
                    textBoxASCIIMemoryDisplay.Clear();
                    // The early return must also reattach the ASCII handler and re-enable the
                    // controls, as the normal path does below.
                    textBoxASCIIMemoryDisplay.TextChanged += OnASCIITextChanged;
                    EnableComponents();
                    return;
                }
            }

            TagData memory_to_write = TagData.FromHexString(string.Join("", strings_to_write));
            TagWriteOpResult tagResult = TagOperation.WriteMemory(memory_to_write);

            if (tagResult != null)
            {
                UpdateStatusTextBox(tagResult.Result);
            }
            else
            {
                UpdateGUIForTimeout();
            }

            textBoxASCIIMemoryDisplay.TextChanged += OnASCIITextChanged;
            EnableComponents();
        }

        /// <summary>
        /// UpdateMemoryDisplays runs first because it clears the status box; the error boxes and
        /// message written afterwards are what remains on screen.
        /// </summary>
        private void UpdateGUIForTimeout()
        {
            UpdateMemoryDisplays();

            //Change all memory blocks to error
            foreach (TextBox textBox in MemoryTextBoxes)
            {
                textBox.Text = ERROR_MEMORY_STRING;
            }
            textBoxASCIIMemoryDisplay.Clear();

            textBoxStatus.Foreground = new SolidColorBrush(Colors.Red);
            textBoxStatus.Text = "ERROR: Tag could not be found.";
        }

        private void UpdateStatusTextBox(ReadResultStatus readStatus)
        {
            switch(readStatus)
            {
                case ReadResultStatus.Success:
                    textBoxStatus.Foreground = new SolidColorBrush(Colors.Green);
                    // The count shown comes from the word count combo, not from the length of the
                    // returned data.
                    textBoxStatus.Text = "SUCCESS! " + comboBoxWordCount.SelectedItem.ToString() + " word(s) read.";
                    break;
                case ReadResultStatus.NonspecificReaderError:
                    textBoxStatus.Foreground = new SolidColorBrush(Colors.Red);
                    textBoxStatus.Text = "ERROR: An unidentified reader error occurred.";
                    break;
                case ReadResultStatus.NonspecificTagError:
                    textBoxStatus.Foreground = new SolidColorBrush(Colors.Red);
                    textBoxStatus.Text = "ERROR: An unidentified tag error occurred.";
                    break;
                case ReadResultStatus.NoResponseFromTag:
                    textBoxStatus.Foreground = new SolidColorBrush(Colors.Red);
                    textBoxStatus.Text = "ERROR: No ACK response was received from the tag in response to the operation.";
                    break;
                default:
                    textBoxStatus.Foreground = new SolidColorBrush(Colors.Red);
                    textBoxStatus.Text = "ERROR: An unknown error occurred.";
                    break;
            }
        }

        /// <summary>
        /// Same pattern as the read overload, with extra cases for power, locked memory and
        /// overrun.
        /// </summary>
        private void UpdateStatusTextBox(WriteResultStatus writeResult)
        {
            switch (writeResult)
            {
                case WriteResultStatus.Success:
                    textBoxStatus.Foreground = new SolidColorBrush(Colors.Green);
                    textBoxStatus.Text = "SUCCESS! "+ comboBoxWordCount.SelectedItem.ToString() + " word(s) written.";
                    break;
                case WriteResultStatus.InsufficientPower:
                    textBoxStatus.Foreground = new SolidColorBrush(Colors.Red);
                    textBoxStatus.Text = "ERROR: The tag did not meet the required RSSI threshold.";
                    break;
                case WriteResultStatus.NonspecificReaderError:
                    textBoxStatus.Foreground = new SolidColorBrush(Colors.Red);
                    textBoxStatus.Text = "ERROR: An unidentified reader error occurred.";
                    break;
                case WriteResultStatus.NonspecificTagError:
                    textBoxStatus.Foreground = new SolidColorBrush(Colors.Red);
                    textBoxStatus.Text = "ERROR: An unidentified tag error occurred.";
                    break;
                case WriteResultStatus.NoResponseFromTag:
                    textBoxStatus.Foreground = new SolidColorBrush(Colors.Red);
                    textBoxStatus.Text = "ERROR: No ACK response was received from the tag in response to the operation.";
                    break;
                case WriteResultStatus.TagMemoryLockedError:
                    textBoxStatus.Foreground = new SolidColorBrush(Colors.Red);
                    textBoxStatus.Text = "ERROR: The target memory bank is in the locked state.";
                    break;
                case WriteResultStatus.TagMemoryOverrunError:
                    textBoxStatus.Foreground = new SolidColorBrush(Colors.Red);
                    textBoxStatus.Text = "ERROR: The write operation request contained more data than can fit in the target memory bank.";
                    break;
                default:
                    textBoxStatus.Foreground = new SolidColorBrush(Colors.Red);
                    textBoxStatus.Text = "ERROR: An unknown error occurred.";
                    break;
            }
        }

        /// <summary>
        /// Reverses DisableComponents, except that Write stays off while the TID bank is selected.
        /// </summary>
        private void EnableComponents()
        {
            comboBoxMemoryBank.IsEnabled = true;
            comboBoxUseReader.IsEnabled = true;
            comboBoxWordCount.IsEnabled = true;
            comboBoxWordOffset.IsEnabled = true;
            textBoxASCIIMemoryDisplay.IsEnabled = true;
            buttonReadMemory.IsEnabled = true;
            textBoxAccessPassword.IsEnabled = true;
            if (TagOperation.ActiveMemoryBank != MemoryBank.Tid)
            {
                buttonWriteMemory.IsEnabled = true;
            }
        }

        private void DisableComponents()
        {
            comboBoxMemoryBank.IsEnabled = false;
            comboBoxUseReader.IsEnabled = false;
            comboBoxWordCount.IsEnabled = false;
            comboBoxWordOffset.IsEnabled = false;
            textBoxASCIIMemoryDisplay.IsEnabled = false;
            buttonReadMemory.IsEnabled = false;
            buttonWriteMemory.IsEnabled = false;
            textBoxAccessPassword.IsEnabled = false;
        }

        /// <summary>
        /// Clears the status and ASCII boxes, then refills them from ActiveMemoryData. A single
        /// empty string is treated as a failed read and shows "xxxx" in every box. Otherwise, boxes
        /// past the data show "....", and the ASCII view is decoded from all words joined together.
        /// A null array means the model has no memory in this bank.
        /// </summary>
        private void UpdateMemoryDisplays()
        {
            bool noError = true;
            textBoxStatus.Clear();
            textBoxASCIIMemoryDisplay.Clear();
            if (TargetTag.ActiveMemoryData != null)
            {
                if (TargetTag.ActiveMemoryData.Length == 1 && TargetTag.ActiveMemoryData[0] == string.Empty)
                {
                    noError = false;
                    foreach (TextBox textBox in MemoryTextBoxes)
                    {
                        textBox.Text = ERROR_MEMORY_STRING;
                    }
                }
                if (noError)
                {
                    for (int i = 0; i < MemoryTextBoxes.Length; i++)
                    {
                        MemoryTextBoxes[i].Text = i < TargetTag.ActiveMemoryData.Length ? TargetTag.ActiveMemoryData[i] : DEFAULT_MEMORY_STRING;
                    }
                    string all_memory = string.Join("", TargetTag.ActiveMemoryData);
                    textBoxASCIIMemoryDisplay.Text = TagUtilities.HexToAscii(all_memory);
                }
            }
            else
            {
                textBoxStatus.Foreground = new SolidColorBrush(Colors.Red);
                textBoxStatus.Text = "ERROR: This tag model has no memory in the selected memory bank.";
            }
        }

        /// <summary>
        /// Fills the array in place with "....". A null array is ignored.
        /// </summary>
        private void ClearWords(string[] memory_strings)
        {
            if (memory_strings != null)
            {
                for (int i = 0; i < memory_strings.Length; i++)
                {
                    memory_strings[i] = DEFAULT_MEMORY_STRING;
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the hex boxes from the ASCII text, two characters per word. Example: "ABC" puts
        /// "41" then "4142" in box 0 and "43" in box 1; box 1 is padded to "4300", and every later
        /// enabled box becomes "0000". Disabled boxes after the text are left as they are.
        /// </summary>
        private void OnASCIITextChanged(object sender, TextChangedEventArgs e)
        {
            char[] ascii_message = (sender as TextBox).Text.ToCharArray();
            ushort word_index = 0; // Char index within the word
            ushort index = 0; // MemoryTextBoxes index

            //Add chars to memory textboxes
            foreach (char c in ascii_message)
            {
                AddASCIICharToHexTextbox(c, word_index, index);

                // Go to the next word when word_index is 1
                if (word_index == 0)
                {
                    word_index++;
                }
                else
                {
                    index++;
                    word_index = 0;
                }
            }

            //Add chars (00) to word if the last char isn't full
            if (word_index == 1)
            {
                // Keeps the first two hex digits and appends "00" so the half-filled word is four
                // digits long.
                var current_string = new StringBuilder(MemoryTextBoxes[index].Text);
                current_string.Insert(word_index * HEX_CHARS_PER_ASCII_CHAR, NULL_ASCII_IN_HEX);
                MemoryTextBoxes[index].Text = current_string.ToString(0, CHARS_PER_WORD);
                index++;
            }

            //Clear remaining textboxes
            for (int j = index; j < MemoryTextBoxes.Length; j++)
            {
                if (MemoryTextBoxes[j].IsEnabled)
                {
                    MemoryTextBoxes[j].Text = "0000";
                }
            }
        }

        /// <summary>
        /// For the first character of a word, inserts its hex at the start and keeps only two
        /// digits, which drops the box's old content: "4142" plus 'Z' gives "5A". For the second
        /// character, inserts at position 2 and keeps four digits: "5A" plus 'B' gives "5A42".
        /// </summary>
        private void AddASCIICharToHexTextbox(char c, ushort word_index, ushort index)
        {
            var current_string = new StringBuilder(MemoryTextBoxes[index].Text);
            string ascii_in_hex = GetHexChar(c);
            current_string.Insert(word_index * HEX_CHARS_PER_ASCII_CHAR, ascii_in_hex);
            MemoryTextBoxes[index].Text = word_index == 1 ? current_string.ToString(0, CHARS_PER_WORD) : current_string.ToString(0, HEX_CHARS_PER_ASCII_CHAR);
        }

        private string GetHexChar(char c)
        {
            // Gives two uppercase hex digits, so 'A' gives "41". A character that does not fit in
            // one byte is written as '?' ("3F").
            return Convert.ToInt32(c > 0xFF ? '?' : c).ToString("X2");
        }

        /// <summary>
        /// Copies the enabled memory boxes to the Windows clipboard
        /// </summary>
        private void OnCopyToClipboardClicked(object sender, RoutedEventArgs e)
        {
            // Only enabled boxes are copied, joined with no separator, so "4142" and "4300" become
            // "41424300".
            Clipboard.SetText(string.Join(string.Empty, MemoryTextBoxes.Where(mtb => mtb.IsEnabled).Select(mtb => mtb.Text)));
            textBoxStatus.Foreground = new SolidColorBrush(Colors.Green);
            textBoxStatus.Text = "Memory contents successfully copied to clipboard!";
        }
    }
}
