// Stand-in for a reader device: the simulated reader shared by the LLRP toolkit stand-in and the reader SDK
// stand-in (model, host check, GPO outputs, GPI inputs, report cycle, and the tag population with its tag memory).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Org.LLRP.LTK.LLRPV1
{
    /// <summary>
    /// Hex text to 16-bit words and back.
    /// </summary>
    internal static class Hex
    {
        /// <summary>
        /// Whitespace is ignored; a last partial word is padded with zeros on the right.
        /// </summary>
        internal static ushort[] ToWords(string hex)
        {
            string digits = new string((hex ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray());
            if (digits.Any(c => !Uri.IsHexDigit(c)))
            {
                throw new FormatException("Not a hex string: " + hex);
            }
            digits = digits.PadRight((digits.Length + 3) / 4 * 4, '0');
            ushort[] words = new ushort[digits.Length / 4];
            for (int i = 0; i < words.Length; i++)
            {
                words[i] = ushort.Parse(digits.Substring(i * 4, 4), NumberStyles.HexNumber);
            }
            return words;
        }

        internal static string FromWords(IEnumerable<ushort> words)
        {
            return string.Concat((words ?? new ushort[0]).Select(w => w.ToString("X4")));
        }
    }

    /// <summary>
    /// One tag of the population, with its Gen2 memory banks as words.
    /// </summary>
    internal class SimulatedTag
    {
        internal const int RESERVED_BANK = 0, EPC_BANK = 1, TID_BANK = 2, USER_BANK = 3;
        internal const int USER_WORDS = 32;

        /// <summary>
        /// Reserved: kill and access passwords. EPC: CRC, PC, then the EPC. TID. User.
        /// </summary>
        internal readonly List<ushort>[] Banks = new List<ushort>[4];
        /// <summary>
        /// 0 when the tag file names no antenna or sector.
        /// </summary>
        internal ushort Antenna;
        internal ushort Sector;
        internal double Rssi = -60;
        internal double XCm;
        internal double YCm;

        internal SimulatedTag(string epc, string tid)
        {
            ushort[] epcWords = Hex.ToWords(epc);
            Banks[RESERVED_BANK] = new List<ushort>(new ushort[4]);
            // The PC word's top five bits give the EPC length in words.
            Banks[EPC_BANK] = new List<ushort>() { 0, (ushort)(epcWords.Length << 11) };
            Banks[EPC_BANK].AddRange(epcWords);
            Banks[TID_BANK] = new List<ushort>(Hex.ToWords(tid));
            Banks[USER_BANK] = new List<ushort>(new ushort[USER_WORDS]);
        }

        internal ushort[] EpcWords
        {
            get { return Banks[EPC_BANK].Skip(2).Take(Banks[EPC_BANK][1] >> 11).ToArray(); }
        }

        internal ushort[] TidWords
        {
            get { return Banks[TID_BANK].ToArray(); }
        }

        /// <summary>
        /// True when bitCount bits of the bank from bitPointer equal the mask's leading bits. An empty
        /// mask matches every tag.
        /// </summary>
        internal bool Matches(int bank, int bitPointer, string hexMask, int bitCount)
        {
            ushort[] mask = Hex.ToWords(hexMask);
            bitCount = Math.Min(bitCount, mask.Length * 16);
            List<ushort> words = Banks[bank];
            if (bitPointer + bitCount > words.Count * 16)
            {
                return false;
            }
            for (int i = 0; i < bitCount; i++)
            {
                int bit = bitPointer + i;
                if (((words[bit / 16] >> (15 - bit % 16)) & 1) != ((mask[i / 16] >> (15 - i % 16)) & 1))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Null when the words lie outside the bank. A count of 0 reads to the end of the bank.
        /// </summary>
        internal ushort[] Read(int bank, int wordPointer, int wordCount)
        {
            List<ushort> words = Banks[bank];
            if (wordCount == 0)
            {
                wordCount = words.Count - wordPointer;
            }
            if (wordPointer + wordCount > words.Count || wordCount < 0)
            {
                return null;
            }
            return words.GetRange(wordPointer, wordCount).ToArray();
        }

        /// <summary>
        /// False when the data runs past the end of the bank; nothing is written then.
        /// </summary>
        internal bool Write(int bank, int wordPointer, ushort[] data)
        {
            List<ushort> words = Banks[bank];
            if (wordPointer + data.Length > words.Count)
            {
                return false;
            }
            for (int i = 0; i < data.Length; i++)
            {
                words[wordPointer + i] = data[i];
            }
            return true;
        }
    }

    /// <summary>
    /// What the simulated reader is, and what it sees. The environment variables READER_STANDIN_MODEL
    /// (model name, default "Speedway R420"), READER_STANDIN_TAGS (tag-population file),
    /// READER_STANDIN_GPI (GPI input file) and READER_STANDIN_CYCLE_MS (report cycle, default 500) set it up.
    /// </summary>
    internal static class SimulatedReader
    {
        /// <summary>
        /// Held while tag memory is read or changed.
        /// </summary>
        internal static readonly object Sync = new object();
        internal static readonly string[] MODEL_NAMES = { "Speedway R120", "Speedway R220", "Speedway R420", "xArray", "xArray WM", "xPortal", "xSpan" };
        internal static readonly ushort[] ANTENNA_COUNTS = { 2, 4, 4, 52, 52, 4, 13 };
        internal const int GPI_COUNT = 4;
        const int DEFAULT_MODEL = 2;
        /// <summary>
        /// The hop table: 50 channels from 902.75 to 927.25 MHz, in kHz.
        /// </summary>
        internal static readonly uint[] HOP_TABLE_KHZ = Enumerable.Range(0, 50).Select(i => (uint)(902750 + i * 500)).ToArray();

        static readonly Dictionary<string, bool[]> gpoStates = new Dictionary<string, bool[]>();
        static string tagFileKey;
        static List<SimulatedTag> tags = new List<SimulatedTag>();

        /// <summary>
        /// Index into MODEL_NAMES of the model that READER_STANDIN_MODEL names, spaces and case ignored.
        /// </summary>
        internal static int ModelIndex
        {
            get
            {
                string name = (Environment.GetEnvironmentVariable("READER_STANDIN_MODEL") ?? string.Empty).Replace(" ", string.Empty);
                int index = Array.FindIndex(MODEL_NAMES, m => string.Equals(m.Replace(" ", string.Empty), name, StringComparison.OrdinalIgnoreCase));
                return index < 0 ? DEFAULT_MODEL : index;
            }
        }

        internal static int CycleMs
        {
            get
            {
                int ms;
                return int.TryParse(Environment.GetEnvironmentVariable("READER_STANDIN_CYCLE_MS"), out ms) && ms > 0 ? ms : 500;
            }
        }

        internal static ulong NowMicroseconds
        {
            get { return (ulong)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / 10; }
        }

        /// <summary>
        /// True when the host is an address or a name that resolves.
        /// </summary>
        internal static bool Resolves(string host)
        {
            IPAddress address;
            if (string.IsNullOrWhiteSpace(host))
            {
                return false;
            }
            if (IPAddress.TryParse(host, out address))
            {
                return true;
            }
            try
            {
                return Dns.GetHostAddresses(host).Length > 0;
            }
            catch (Exception e) when (e is SocketException || e is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// The four GPO output states of the reader at this host, kept for the life of the process.
        /// </summary>
        internal static bool[] GpoStates(string host)
        {
            lock (gpoStates)
            {
                string key = (host ?? string.Empty).Trim().ToLowerInvariant();
                if (!gpoStates.ContainsKey(key))
                {
                    gpoStates[key] = new bool[4];
                }
                return gpoStates[key];
            }
        }

        /// <summary>
        /// The states of GPI inputs 1 to GPI_COUNT: high for the ports that the file READER_STANDIN_GPI
        /// lists, e.g. "1" or "1,3"; no file, every input low.
        /// </summary>
        internal static bool[] GpiStates()
        {
            string path = Environment.GetEnvironmentVariable("READER_STANDIN_GPI");
            string[] high = !string.IsNullOrEmpty(path) && File.Exists(path) ? File.ReadAllText(path).Split(',').Select(f => f.Trim()).ToArray() : new string[0];
            return Enumerable.Range(1, GPI_COUNT).Select(port => high.Contains(port.ToString(CultureInfo.InvariantCulture))).ToArray();
        }

        /// <summary>
        /// The tag population from the file that READER_STANDIN_TAGS names; no file, no tags. One tag a line:
        /// EPC[,antenna[,RSSI dBm[,TID[,sector[,x cm,y cm]]]]]; empty fields keep their defaults and a line
        /// starting with '#' is a comment. The file is read again when it changes, which resets tag memory.
        /// </summary>
        internal static List<SimulatedTag> Tags()
        {
            string path = Environment.GetEnvironmentVariable("READER_STANDIN_TAGS");
            bool exists = !string.IsNullOrEmpty(path) && File.Exists(path);
            string key = exists ? path + "|" + File.GetLastWriteTimeUtc(path).Ticks : null;
            lock (Sync)
            {
                if (key != tagFileKey)
                {
                    tags = exists ? ReadTagFile(path) : new List<SimulatedTag>();
                    tagFileKey = key;
                }
                return tags;
            }
        }

        static List<SimulatedTag> ReadTagFile(string path)
        {
            List<SimulatedTag> result = new List<SimulatedTag>();
            string[] lines = File.ReadAllLines(path);
            for (int n = 0; n < lines.Length; n++)
            {
                string line = lines[n].Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] fields = line.Split(',').Select(f => f.Trim()).ToArray();
                Func<int, string> field = i => i < fields.Length ? fields[i] : string.Empty;
                try
                {
                    SimulatedTag tag = new SimulatedTag(fields[0], field(3));
                    tag.Antenna = field(1) == string.Empty ? tag.Antenna : ushort.Parse(field(1), CultureInfo.InvariantCulture);
                    tag.Rssi = field(2) == string.Empty ? tag.Rssi : double.Parse(field(2), CultureInfo.InvariantCulture);
                    tag.Sector = field(4) == string.Empty ? tag.Sector : ushort.Parse(field(4), CultureInfo.InvariantCulture);
                    tag.XCm = field(5) == string.Empty ? tag.XCm : double.Parse(field(5), CultureInfo.InvariantCulture);
                    tag.YCm = field(6) == string.Empty ? tag.YCm : double.Parse(field(6), CultureInfo.InvariantCulture);
                    result.Add(tag);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                    throw new FormatException(string.Format("{0} line {1}: {2}", path, n + 1, e.Message), e);
                }
            }
            return result;
        }
    }
}
