/*
 * Identifies tags from their TID sections through fixed lookup tables, and offers small helpers
 * for hex text and EPC strings. IdentifyTag reads the class, manufacturer and model sections of a
 * TagInfo and looks each up in its own table, falling back to an Unknown text for each part. The
 * memory bank name constants are keys both in stringToMemoryBank, which maps a name to the SDK's
 * MemoryBank value, and in the per-model bank size tables, so one name indexes both. All data is
 * static and built once, when the class is first used.
 */
using System.Collections.Generic;
using System.Text;

using Impinj.OctaneSdk;

namespace ItemTest
{
    /// <summary>
    /// The tables are static readonly, which fixes only the references: entries can still be added
    /// or changed, and every caller in the process sees any change.
    /// </summary>
    public static class TagUtilities
    {
        #region Constants

        /// <summary>
        /// GetBitLength multiplies each dash-separated group by this size.
        /// </summary>
        public const int WORD_SIZE_IN_BITS = 16;
        public const int TID_FIRST_WORD_INDEX = 0;
        public const int TID_SECOND_WORD_INDEX = 1;
        public const char WHITESPACE_CHAR = ' ';

        /// <summary>
        /// Counted in words of WORD_SIZE_IN_BITS, 32 words is 512 bits.
        /// </summary>
        public const int DEFAULT_EPC_WORD_LENGTH = 32;
        public const int DEFAULT_RESERVED_WORD_LENGTH = 32;
        public const int DEFAULT_TID_WORD_LENGTH = 32;
        public const int DEFAULT_USER_WORD_LENGTH = 32;

        /// <summary>
        /// These exact, case-sensitive strings are the keys of stringToMemoryBank and of each inner
        /// table in tidToLengthDictionary, so e.g. "Tid" finds nothing in either.
        /// </summary>
        public const string EPC_MEMORY_BANK_NAME = "EPC";
        public const string RESERVED_MEMORY_BANK_NAME = "Reserved";
        public const string TID_MEMORY_BANK_NAME = "TID";
        public const string USER_MEMORY_BANK_NAME = "User";

        /// <summary>
        /// IdentifyTag starts each part at its Unknown text and replaces it only on a table hit, so
        /// one unmatched section does not hide the other two.
        /// </summary>
        public const string UNKNOWN_CLASS           = "Unknown Class";
        public const string UNKNOWN_MODEL           = "Unknown Model";
        public const string UNKNOWN_MANUFACTURER    = "Unknown Manufacturer";

        #endregion Constants

        #region Dictionaries

        /// <summary>
        /// Keys are TID section strings as the SDK reports them. Lookups are exact and
        /// case-sensitive, so hex must use upper case, e.g. "80B", not "80b".
        /// </summary>
        public static readonly Dictionary<string, string> tidToClass = new Dictionary<string, string>()
        {
            { "E2", "Class E2" },
        };

        /// <summary>
        /// Every manufacturer has two keys that differ only in the first hex digit ("8xx" and
        /// "0xx"), so either form of the section finds the same name.
        /// </summary>
        public static readonly Dictionary<string, string> tidToManufacturer = new Dictionary<string, string>()
        {
            { "801", "Impinj" },
            { "802", "Texas Instruments" },
            { "803", "Alien Technology" },
            { "804", "Intelleflex" },
            { "805", "Atmel" },
            { "806", "NXP Semiconductors" },
            { "807", "ST Microelectronics" },
            { "809", "Motorola" },
            { "80B", "EM Microelectronics" },
            { "80C", "Renesas Technology Corp" },
            { "80D", "MStar" },
            { "80E", "Tyco International" },
            { "80F", "Quanray Electronics" },
            { "810", "Fujitsu" },
            { "811", "LSIS" },
            { "812", "CAEN RFID" },
            { "814", "Federal Electric Corp" },
            { "815", "ON Semiconductors" },
            { "816", "Cypress Semiconductors" },
            { "817", "Tego" },
            { "81A", "TransCore" },
            { "81B", "Nationz" },
            { "81C", "Invengo" },
            { "81D", "Kiloway" },
            { "81F", "Chipus Microelectronics" },
            { "820", "ORIDAO" },
            { "821", "MAINtag" },
            { "822", "Daoyuan Microelectronics" },
            { "823", "Gate Elektronik" },
            { "824", "RFMicron" },
            { "825", "RST-Invent" },
            { "826", "Crystone Technology" },
            { "828", "Farsens" },
            { "829", "Giesecke & Devrient" },

            { "001", "Impinj" },
            { "002", "Texas Instruments" },
            { "003", "Alien Technology" },
            { "004", "Intelleflex" },
            { "005", "Atmel" },
            { "006", "NXP Semiconductors" },
            { "007", "ST Microelectronics" },
            { "009", "Motorola" },
            { "00B", "EM Microelectronics" },
            { "00C", "Renesas Technology Corp" },
            { "00D", "MStar" },
            { "00E", "Tyco International" },
            { "00F", "Quanray Electronics" },
            { "010", "Fujitsu" },
            { "011", "LSIS" },
            { "012", "CAEN RFID" },
            { "014", "Federal Electric Corp" },
            { "015", "ON Semiconductors" },
            { "016", "Cypress Semiconductors" },
            { "017", "Tego" },
            { "01A", "TransCore" },
            { "01B", "Nationz" },
            { "01C", "Invengo" },
            { "01D", "Kiloway" },
            { "01F", "Chipus Microelectronics" },
            { "020", "ORIDAO" },
            { "021", "MAINtag" },
            { "022", "Daoyuan Microelectronics" },
            { "023", "Gate Elektronik" },
            { "024", "RFMicron" },
            { "025", "RST-Invent" },
            { "026", "Crystone Technology" },
            { "028", "Farsens" },
            { "029", "Giesecke & Devrient" },
        };

        /// <summary>
        /// A model key can match codes from more than one manufacturer, e.g. "806" or "001", so a
        /// model name is only meaningful together with the manufacturer.
        /// </summary>
        public static readonly Dictionary<string, string> tidToModel = new Dictionary<string, string>()
        {
            { "171", "Monza R6-A" },
            { "173", "Monza S6-C" },
            { "170", "Monza R6-P" },
            { "160", "Monza R6" },
            { "130", "Monza 5" },
            { "10C", "Monza 4E" },
            { "105", "Monza 4QT" },
            { "100", "Monza 4D" },
            { "104", "Monza 4U" },
            { "132", "Monza 5U" },
            { "140", "Monza X-2K" },
            { "141", "Monza X-2K" },
            { "150", "Monza X-8K" },
            { "040", "Monza 1" },
            { "050", "Monza 1A" },
            { "070", "Monza 2" },
            { "071", "Monza 2A" },
            { "091", "Monza 3A" },
            { "092", "Monza 3B" },
            { "093", "Monza 3C,D" },
            { "060", "Monza/ID (M2 Based)" },
            { "061", "Monza/ID (M2A Based)" },
            { "083", "Monza/ID (M3 Based)" },
            { "000", "LeMans" },
            { "411", "Higgs 2" },
            { "412", "Higgs 3" },
            { "413", "Higgs 4" },
            { "001", "EPCG2" },
            { "003", "G2XM" },
            { "004", "G2XL" },
            { "806", "G2iL" },
            { "807", "G2iL+" },
            { "80A", "G2iM" },
            { "80B", "G2iM+" },
            { "80D", "(UCODE) I2C" },
            { "88D", "(UCODE) I2C" },
            { "98C", "(UCODE) I2C" },
            { "810", "(UCODE) 7" },
            { "080", "EM4124" },
            { "03A", "Magnus S" },
        };

        /// <summary>
        /// The indexer throws KeyNotFoundException for a name not listed, such as "epc" in lower
        /// case; ContainsKey or TryGetValue avoids that.
        /// </summary>
        public static readonly Dictionary<string, MemoryBank> stringToMemoryBank = new Dictionary<string, MemoryBank>()
        {
            { EPC_MEMORY_BANK_NAME,         MemoryBank.Epc },
            { RESERVED_MEMORY_BANK_NAME,    MemoryBank.Reserved },
            { TID_MEMORY_BANK_NAME,         MemoryBank.Tid},
            { USER_MEMORY_BANK_NAME,        MemoryBank.User},
        };

        /// <summary>
        /// Bank sizes per TID model key, in words. Models not listed here have no entry, so callers
        /// must check the key before reading.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, uint>> tidToLengthDictionary = new Dictionary<string, Dictionary<string, uint>>()
        {
            { "100", new Dictionary<string, uint>()
                {
                    { EPC_MEMORY_BANK_NAME, 10 },
                    { RESERVED_MEMORY_BANK_NAME, 2 },
                    { TID_MEMORY_BANK_NAME, 6 },
                    { USER_MEMORY_BANK_NAME, 2 }
                }
            },             // Monza 4D
            { "105", new Dictionary<string, uint>()
                {
                    { EPC_MEMORY_BANK_NAME, 10 },
                    { RESERVED_MEMORY_BANK_NAME, 7 },
                    { TID_MEMORY_BANK_NAME, 12 },
                    { USER_MEMORY_BANK_NAME, 32 }
                }
            },             // Monza 4QT
            { "10C", new Dictionary<string, uint>()
                {
                    { EPC_MEMORY_BANK_NAME, 32 },
                    { RESERVED_MEMORY_BANK_NAME, 7 },
                    { TID_MEMORY_BANK_NAME, 6 },
                    { USER_MEMORY_BANK_NAME, 8 }
                }
            },             // Monza 4E
            { "130", new Dictionary<string, uint>()
                {
                    { EPC_MEMORY_BANK_NAME, 10 },
                    { RESERVED_MEMORY_BANK_NAME, 7 },
                    { TID_MEMORY_BANK_NAME, 6 },
                    { USER_MEMORY_BANK_NAME, 2 }
                }
            },             // Monza 5
            { "140", new Dictionary<string, uint>()
                {
                    { EPC_MEMORY_BANK_NAME, 10 },
                    { RESERVED_MEMORY_BANK_NAME, 11 },
                    { TID_MEMORY_BANK_NAME, 12 },
                    { USER_MEMORY_BANK_NAME, 136 }
                }
            },             // Monza X-2K
            { "150", new Dictionary<string, uint>()
                {
                    { EPC_MEMORY_BANK_NAME, 10 },
                    { RESERVED_MEMORY_BANK_NAME, 11 },
                    { TID_MEMORY_BANK_NAME, 12 },
                    { USER_MEMORY_BANK_NAME, 512 }
                }
            },             // Monza X-8K
            { "160", new Dictionary<string, uint>()
                {
                    { EPC_MEMORY_BANK_NAME, 8 },
                    { RESERVED_MEMORY_BANK_NAME, 15 },
                    { TID_MEMORY_BANK_NAME, 6 },
                    { USER_MEMORY_BANK_NAME, 0 }
                }
            },
        };


        #endregion Dictionaries

        #region Convert

        /// <summary>
        /// Converts hexidecimal string to ASCII representation
        /// </summary>
        /// <param name="hexString">hexidecimal string</param>
        /// <returns></returns>
        public static string HexToAscii(string hexString)
        {
            // All characters go into one buffer instead of being joined by repeated string
            // concatenation.
            StringBuilder asciiString = new StringBuilder();

            // Odd-length input returns an empty string, not a partial result. Any pair other than
            // ".." that is not valid hex throws FormatException.
            if (hexString.Length % 2 == 0)
            {
                // Stepping by two reads each byte as one pair, e.g. "4142" is read as "41" then
                // "42" and gives "AB".
                for (int i = 0; i < hexString.Length; i += 2)
                {
                    // Substring(i, 2) cannot run past the end, because the length is even.
                    string twoCharHex = hexString.Substring(i, 2);
                    // Skipped ".." pairs leave no trace in the result, so "41..42" gives "AB" with
                    // nothing between the letters.
                    if (twoCharHex != "..")     // ignore Boundary values
                    {
                        // Each pair is read in base 16, e.g. "41" becomes 'A'.
                        asciiString.Append(System.Convert.ToChar(System.Convert.ToUInt32(twoCharHex, 16)));
                    }
                }
            }
            // A null input throws at the Length check; an empty string returns an empty string.
            return asciiString.ToString();
        }

        #endregion Convert

        /// <summary>
        /// A tag read without a TID always gets the hint text, never a partial triple, whatever its
        /// other fields hold.
        /// </summary>
        public static string IdentifyTag(TagInfo tag)
        {
            string theClass = UNKNOWN_CLASS;
            string model = UNKNOWN_MODEL;
            string manufacturer = UNKNOWN_MANUFACTURER;
            string impinjSpecificMessage = "Unknown Tag: Turn on FastID to identify tag model";

            // Without a TID, the FastID hint is returned instead of a class, manufacturer and
            // model triple. Each part falls back to its own "Unknown" text.
            if (!string.IsNullOrEmpty(tag.TID))
            {
                // ContainsKey throws ArgumentNullException on a null key, so each section must be
                // non-null whenever TID is non-empty. The class table holds only "E2", so any
                // other class section gives Unknown Class.
                theClass = tidToClass.ContainsKey(tag.TIDClassSection) ? tidToClass[tag.TIDClassSection] : UNKNOWN_CLASS;
                manufacturer = tidToManufacturer.ContainsKey(tag.TIDManufacturerSection) ? tidToManufacturer[tag.TIDManufacturerSection] : UNKNOWN_MANUFACTURER;
                // The model section is looked up on its own; the manufacturer found above does not
                // narrow the match.
                model = tidToModel.ContainsKey(tag.TIDModelSection) ? tidToModel[tag.TIDModelSection] : UNKNOWN_MODEL;

                // The parts are joined with " : ", e.g. three misses give "Unknown Class : Unknown
                // Manufacturer : Unknown Model".
                impinjSpecificMessage = string.Format("{0} : {1} : {2}", theClass, manufacturer, model);
            }
            return impinjSpecificMessage;
        }

        /// <summary>
        /// Text between dashes is not checked, so "3000--2222" still counts three groups and gives
        /// "48". An empty string gives "16", and a null EPC throws.
        /// </summary>
        public static string GetBitLength(string EPC)
        {
            // Counts dash-separated groups and treats each one as a 16-bit word, e.g.
            // "3000-1111-2222" gives "48". A string without dashes counts as one word.
            return ((EPC.Split('-').Length) * WORD_SIZE_IN_BITS).ToString();
        }

        /// <summary>
        /// An empty string returns true.
        /// </summary>
        public static bool IsHexadecimal(string s)
        {
            // The loop condition tests isHex first, so scanning stops at the first character that
            // fails, e.g. "0x1F" stops at 'x'. A null string throws at s.Length.
            bool isHex = true;
            for (int i = 0; isHex && i < s.Length; i++)
            {
                char character = s[i];
                // Only the ASCII digits and the letters a to f in either case pass; spaces, dashes
                // and digits from other scripts all fail.
                isHex =
                    character >= '0' && character <= '9' ||
                    character >= 'a' && character <= 'f' ||
                    character >= 'A' && character <= 'F';
            }
            // The result is the test of the last character checked: false at the first failure, or
            // true after a full pass.
            return isHex;
        }
    }
}
