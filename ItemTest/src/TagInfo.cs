using System.Collections.Generic;
using System.Windows.Media;

namespace ItemTest
{
    /// <summary>
    /// What is known about one EPC: its TID and the sections of it that identify the tag, the tag
    /// of interest files that list it, and the antennas of each reader that saw it.
    /// </summary>
    public class TagInfo
    {
        public static readonly Color DEFAULT_COLOR = Colors.Black;

        // TID hex layout: 2 characters of class, 3 of manufacturer, 3 of model, e.g. "E2 801 105".
        private const int TID_CLASS_START = 0;
        private const int TID_CLASS_LENGTH = 2;
        private const int TID_MANUFACTURER_START = 2;
        private const int TID_MANUFACTURER_LENGTH = 3;
        private const int TID_MODEL_START = 5;
        private const int TID_MODEL_LENGTH = 3;

        public TagInfo(string epc)
        {
            EPC = epc;
            TagColor = DEFAULT_COLOR;
            Files = new List<int>();
            Antennas = new Dictionary<ReaderRow, List<int>>();
        }

        public string EPC { get; private set; }
        public string TID { get; set; }
        public string TIDClassSection => GetTIDSection(TID_CLASS_START, TID_CLASS_LENGTH);
        public string TIDManufacturerSection => GetTIDSection(TID_MANUFACTURER_START, TID_MANUFACTURER_LENGTH);
        public string TIDModelSection => GetTIDSection(TID_MODEL_START, TID_MODEL_LENGTH);
        public string TagModel => TagUtilities.IdentifyTag(this);
        /// <summary>
        /// The words of the memory bank last read, as 4-digit hex strings.
        /// </summary>
        public string[] ActiveMemoryData { get; set; }
        public Color TagColor { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Indexes of the tag of interest files that list this EPC.
        /// </summary>
        public List<int> Files { get; private set; }
        public Dictionary<ReaderRow, List<int>> Antennas { get; private set; }

        public bool IsTOITag()
        {
            return Files.Count > 0;
        }

        public bool WasFoundBy(ReaderRow readerRow)
        {
            return Antennas.ContainsKey(readerRow);
        }

        /// <summary>
        /// A TID too short for the section gives an empty string.
        /// </summary>
        private string GetTIDSection(int start, int length)
        {
            string tid = TID ?? string.Empty;
            return tid.Length >= start + length ? tid.Substring(start, length) : string.Empty;
        }
    }
}
