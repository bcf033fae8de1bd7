/*
 * Builds an in-memory index of tags of interest from per-list text files and answers per-EPC
 * questions about colour, membership and active state. ReloadTagOfInterestInformation clears
 * everything. For each active configuration it then registers a TOIFileInfo under its list
 * position and parses toi/<Filename> line by line into TagInfo entries keyed by EPC. Three
 * dictionaries share that state: file index to file info, nickname to file index, and EPC to
 * TagInfo, where each TagInfo records the file indices it was read from. A separate stray
 * pseudo-file with index -1 holds EPCs kept apart from the lists, and Clear resets it along with
 * the dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Windows.Media;

namespace ItemTest
{
    public class CaptureInformation
    {
        private const string COLOR_STRING = "Color";
        private const string MESSAGE_STRING = "Message";
        private const string STRAY_TAG_FILENAME = "Strays";
        /// <summary>
        /// -1 keeps the stray pseudo-file apart from list positions, which start at 0 in
        /// ReloadTagOfInterestInformation.
        /// </summary>
        private const int STRAY_TAG_FILE_INDEX = -1;

        public TOIFileInfo StrayTagFileInfo { get; set; }
        /// <summary>
        /// Counts every parsed tag line across all files, so an EPC listed in two files adds 2;
        /// reset to 0 by Clear.
        /// </summary>
        public uint TotalTOICount { get; private set; }

        private Dictionary<int, TOIFileInfo> indexToFileInfo = new Dictionary<int, TOIFileInfo>();
        private Dictionary<string, int> nicknameToFileIndex = new Dictionary<string, int>();
        /// <summary>
        /// Keyed by EPC; holds tags read from list files plus any added through AddTagInfo, which
        /// is why GetStrayTagInfoList filters it with IsTOITag.
        /// </summary>
        private Dictionary<string, TagInfo> toiTagInfo = new Dictionary<string, TagInfo>();
        public CaptureInformation()
        {
            StrayTagFileInfo = new TOIFileInfo(STRAY_TAG_FILENAME, STRAY_TAG_FILENAME, STRAY_TAG_FILE_INDEX);
            TotalTOICount = 0;
        }

        /// <summary>
        /// The list position i becomes the file index, so inactive entries leave gaps: for
        /// configurations [active, inactive, active] the stored indices are 0 and 2. An active
        /// nickname already used by an earlier active entry makes nicknameToFileIndex.Add throw
        /// ArgumentException after that file's tags have already been parsed.
        /// </summary>
        public void ReloadTagOfInterestInformation(List<TagOfInterestConfiguration> tagOfInterestConfigurations)
        {
            Clear();

            for(int i = 0; i < tagOfInterestConfigurations.Count; ++i)
            {
                TagOfInterestConfiguration config = tagOfInterestConfigurations[i];
                if(config.IsActive)
                {
                    TOIFileInfo fileInfo = new TOIFileInfo(config.Filename, config.Nickname, i);
                    indexToFileInfo.Add(i, fileInfo);

                    ParseTagOfInterestFile(fileInfo);
                    nicknameToFileIndex.Add(config.Nickname, i);
                }
            }
        }

        /// <summary>
        /// Stray membership is checked first and decides alone. Otherwise a listed tag is active
        /// only if every file it came from is active, and an EPC found nowhere counts as active.
        /// Example: a tag read from files 0 and 2, where file 2 is inactive, returns false.
        /// </summary>
        public bool GetIsActive(string epc)
        {
            bool isActive = true;
            if(StrayTagFileInfo.EPCs.Contains(epc))
            {
                isActive = StrayTagFileInfo.IsActive;
            }
            else if(toiTagInfo.TryGetValue(epc, out TagInfo tagInfo))
            {
                foreach(int fileIndex in tagInfo.Files)
                {
                    if(!indexToFileInfo[fileIndex].IsActive)
                    {
                        isActive = false;
                        break;
                    }
                }
            }
            return isActive;
        }

        /// <summary>
        /// Throws ArgumentException if the EPC is already present, unlike
        /// ParseTagOfInterestFileLine, which merges into the existing entry.
        /// </summary>
        public void AddTagInfo(string epc, TagInfo newInfo)
        {
            toiTagInfo.Add(epc, newInfo);
        }
        public bool ContainsEPC(string epc)
        {
            return toiTagInfo.ContainsKey(epc);
        }
        public bool TryGetTagInfo(string epc, out TagInfo tagInfo)
        {
            return toiTagInfo.TryGetValue(epc, out tagInfo);
        }

        public bool TryGetFileIndexFromNickname(string nickname, out int fileIndex)
        {
            return nicknameToFileIndex.TryGetValue(nickname, out fileIndex);
        }
        public int GetFileIndexFromNickname(string nickname)
        {
            return nicknameToFileIndex[nickname];
        }

        public bool TryGetFileInfo(int fileIndex, out TOIFileInfo fileInfo)
        {
            return indexToFileInfo.TryGetValue(fileIndex, out fileInfo);
        }

        /// <summary>
        /// On a miss the out colour is TagInfo.DEFAULT_COLOR rather than default(Color), so callers
        /// can use it without checking the result.
        /// </summary>
        public bool TryGetTagColor(string epc, out Color color)
        {
            bool foundTag = toiTagInfo.TryGetValue(epc, out TagInfo info);
            color = TagInfo.DEFAULT_COLOR;
            if(foundTag)
            {
                color = info.TagColor;
            }
            return foundTag;
        }
        /// <summary>
        /// Throws KeyNotFoundException for an EPC not in the map; TryGetTagColor is the
        /// non-throwing form.
        /// </summary>
        public Color GetColor(string epc)
        {
            return toiTagInfo[epc].TagColor;
        }

        public bool TryGetFileEPCCount(int fileIndex, out int epcCount)
        {
            epcCount = 0;
            bool foundInfo = indexToFileInfo.TryGetValue(fileIndex, out TOIFileInfo fileInfo);
            if(foundInfo)
            {
                epcCount = fileInfo.TotalCount;
            }
            return foundInfo;
        }
        /// <summary>
        /// Throws KeyNotFoundException for an index that was not loaded, which includes inactive
        /// list positions and the stray index -1.
        /// </summary>
        public int GetFileEPCCount(int fileIndex)
        {
           return indexToFileInfo[fileIndex].TotalCount;
        }

        /// <summary>
        /// Keeps the file's EPC order and skips EPCs with no TagInfo; throws KeyNotFoundException
        /// when the index was not loaded.
        /// </summary>
        public List<TagInfo> GetFileTagInfoList(int fileIndex)
        {
            TOIFileInfo fileInfo = indexToFileInfo[fileIndex];
            List<TagInfo> infoList = new List<TagInfo>();

            foreach(string epc in fileInfo.EPCs)
            {
                if(TryGetTagInfo(epc, out TagInfo tagInfo))
                {
                    infoList.Add(tagInfo);
                }
            }

            return infoList;
        }
        /// <summary>
        /// Scans every stored tag, so the cost grows with the whole map rather than with what this
        /// reader found.
        /// </summary>
        public List<TagInfo> GetStrayTagInfoList(ReaderRow readerRow)
        {
            List<TagInfo> infoList = new List<TagInfo>();
            foreach(TagInfo info in toiTagInfo.Values)
            {
                if(!info.IsTOITag() && info.WasFoundBy(readerRow))
                {
                    infoList.Add(info);
                }
            }

            return infoList;
        }

        /// <summary>
        /// An EPC not in the map counts as stray while IsTOITag returns false for it, so for every
        /// EPC exactly one of the two returns true.
        /// </summary>
        public bool IsStrayTag(string epc)
        {
            bool isStray = true;
            if(toiTagInfo.TryGetValue(epc, out TagInfo tagInfo))
            {
                isStray = !tagInfo.IsTOITag();
            }
            return isStray;
        }

        public bool IsTOITag(string epc)
        {
            bool isTOI = false;
            if(toiTagInfo.TryGetValue(epc, out TagInfo tagInfo))
            {
                isTOI = tagInfo.IsTOITag();
            }
            return isTOI;
        }

        /// <summary>
        /// Reads toi/&lt;Filename&gt; relative to the working directory, and a missing file is
        /// skipped silently. On a read error a message box is shown and parsing stops, but tags
        /// added from earlier lines stay in the maps and counts.
        /// </summary>
        private void ParseTagOfInterestFile(TOIFileInfo fileInfo)
        {
            string file = Path.Combine("toi", fileInfo.Filename);
            if (File.Exists(file))
            {
                try
                {
                    // Read access alone, so a read-only list loads; the stream is closed on an
                    // error too.
                    using (FileStream filestream = File.Open(file, FileMode.Open, FileAccess.Read))
                    {
                        var streamReader = new StreamReader(filestream);

                        string currentLine;
                        while ((currentLine = streamReader.ReadLine()) != null)
                        {
                            ParseTagOfInterestFileLine(currentLine, fileInfo);
                        }
                    }
                }
                catch (Exception error)
                {
                    MessageBox.Show(string.Format("Unable to read file {0}: {1}", file, error.Message), "Error");
                    return;
                }
            }
        }
        /// <summary>
        /// Trimmed lines that are empty or start with // are skipped. For
        /// "ABC1,Color=Red,Message=Bin 4" the EPC is ABC1. If ABC1 was already read from another
        /// file, its TagInfo is reused, gains this file index, and this file's Color and Message
        /// replace the earlier ones. Fields are split on commas, so a message cannot contain one.
        /// </summary>
        private void ParseTagOfInterestFileLine(string line, TOIFileInfo fileInfo)
        {
            line = line.Trim();
            if (!line.StartsWith("//") && !string.IsNullOrEmpty(line))
            {
                string[] args = line.Split(',');
                string epc = args[0];

                TagInfo tagInfo;
                if (!toiTagInfo.ContainsKey(epc))
                {
                    tagInfo = new TagInfo(epc);
                    toiTagInfo.Add(epc, tagInfo);
                }
                else
                {
                    tagInfo = toiTagInfo[epc];
                }

                tagInfo.Files.Add(fileInfo.FileIndex);
                ParseTagArguments(args, tagInfo);

                fileInfo.EPCs.Add(epc);
                TotalTOICount++;
            }
        }
        /// <summary>
        /// Only pairs that split into exactly two parts on '=' are used, with keys matched ignoring
        /// case: "message=a=b" is ignored, and with several Color keys the last one wins. The
        /// colour goes through the WPF ColorConverter, which accepts names such as Red and hex such
        /// as #FF0000; a value it rejects leaves TagColor as it was.
        /// </summary>
        private void ParseTagArguments(string[] args, TagInfo tagInfo)
        {
            string colorString = string.Empty;
            for (int i = 1; i < args.Length; ++i)
            {
                string[] splitArg = args[i].Split('=');

                if (splitArg.Length == 2)
                {
                    if (string.Equals(splitArg[0], COLOR_STRING, StringComparison.OrdinalIgnoreCase))
                    {
                        colorString = splitArg[1];
                    }
                    if (string.Equals(splitArg[0], MESSAGE_STRING, StringComparison.OrdinalIgnoreCase))
                    {
                        tagInfo.Message = splitArg[1];
                    }
                }
            }
            if (!string.IsNullOrEmpty(colorString))
            {
                try
                {
                    object maybeColor = System.Windows.Media.ColorConverter.ConvertFromString(colorString);
                    tagInfo.TagColor = (Color)maybeColor;
                }
                catch (Exception)
                {
                }
            }
        }


        /// <summary>
        /// Replacing StrayTagFileInfo drops its EPCs and active state; anything still holding the
        /// old instance keeps the old one.
        /// </summary>
        public void Clear()
        {
            indexToFileInfo.Clear();
            TotalTOICount = 0;
            nicknameToFileIndex.Clear();
            toiTagInfo.Clear();
            StrayTagFileInfo = new TOIFileInfo(STRAY_TAG_FILENAME, STRAY_TAG_FILENAME, STRAY_TAG_FILE_INDEX);
        }

    }
}
