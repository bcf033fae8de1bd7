/*
 * Static helpers for reader setup: converting transmit power between index steps and dBm, turning
 * CSV strings and sector or ring checkbox arrays into number lists, choosing antenna ports per
 * reader model, and finding a reader by name. Both power conversions clamp using WAMConfiguration
 * limits and apply the step and minimum constants declared here.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Diagnostics.Eventing;
using System.Text;

using Impinj.OctaneSdk;

namespace ItemTest
{
    public class ReaderUtilities
    {
        public const int LLRP_TIMEOUT = 5000;
        public const int DELAY = 0;        // in milliseconds
        public const bool TID_ENABLED = false;
        public const bool ENABLE_EXTS = true;
        /// <summary>
        /// Clamps the index into the WAMConfiguration range, then maps it linearly: index 1 is
        /// POWER_MINIMUM_DBM and each step adds 0.25, so index 5 gives 4 * 0.25 + 10 = 11 dBm.
        /// </summary>
        public static double PowerIndexTodB(uint powerIndex)
        {
            powerIndex = Math.Min(WAMConfiguration.BRICK_POWER_MAX_INDEX, powerIndex);
            powerIndex = Math.Max(WAMConfiguration.POWER_MIN_INDEX, powerIndex);

            return (powerIndex - 1) * POWER_STEP_DBM + POWER_MINIMUM_DBM;
        }

        /// <summary>
        /// Clamps dBm into range, then truncates to the lower step: 12.3 dBm gives 2.3 / 0.25 =
        /// 9.2, cast to 9, plus 1 = index 10, which converts back to 12.25 dBm.
        /// </summary>
        public static uint PowerdBToIndex(double powerdBm)
        {
            powerdBm = Math.Min(WAMConfiguration.DEFAULT_POWER_MAX_DBM, powerdBm);
            powerdBm = Math.Max(POWER_MINIMUM_DBM, powerdBm);

            return (uint)((powerdBm - POWER_MINIMUM_DBM) / POWER_STEP_DBM) + 1;
        }

        public const double POWER_STEP_DBM = 0.25;
        public const double POWER_MINIMUM_DBM = 10;

        public const string SINGLE_TARGET = "Single_Target";
        public const string DUAL_TARGET = "Dual_Target";
        public const string SINGLE_TARGET_WITH_SUPPRESSION = "Single_Target_With_Suppression";
        public const string SINGLE_TARGET_RESET = "Single_Target_Reset";
        public const string DUAL_TARGET_SELECT_B_TO_A = "6";

        /// <summary>
        /// Produces "1,2,3" for [1, 2, 3] with no trailing comma; null or empty input yields an
        /// empty string.
        /// </summary>
        public static string IntListToCsv(List<uint> ints)
        {
            StringBuilder sb = new StringBuilder(string.Empty);
            if (ints != null && ints.Count > 0)
            {
                sb.Append(ints[0]);
                for (int i = 1; i < ints.Count; i++)
                    sb.Append("," + ints[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Entries that are not valid ushort values are dropped silently, so "1,x,70000,3" yields
        /// [1, 3]; null yields an empty list.
        /// </summary>
        public static List<ushort> StringToIntList(string s)
        {
            List<ushort> list = new List<ushort>();
            if (s != null)
            {
                string[] split = s.Split(',');
                foreach (string e in split)
                {
                    ushort result;
                    if (ushort.TryParse(e, out result))
                        list.Add(result);
                }
            }
            return list;
        }

        public static List<uint> GetSectorIntList(bool[] activeSectors)
        {
            List<uint> activeSectorList = new List<uint>();
            // The array must have exactly ANTENNA_SECTOR_COUNT - 1 entries or an empty list is
            // returned; each true entry at position i becomes sector START_SECTOR + i.
            if  (activeSectors != null && activeSectors.Length == DirectionConfiguration.ANTENNA_SECTOR_COUNT - 1)
            {
                for (uint i = 0; i < activeSectors.Length; i++)
                {
                    if (activeSectors[i])
                    {
                        activeSectorList.Add(DirectionConfiguration.START_SECTOR + i);
                    }
                }
            }
            return activeSectorList;
        }

        public static List<uint> GetRingsIntList(bool[] array)
        {
            List<uint> list = new List<uint>();
            uint startNumber = DirectionConfiguration.START_RING;
            // Any length other than ANTENNA_RING_COUNT gives an empty list; a true entry at
            // position i maps to ring START_RING + i.
            if (array != null && array.Length == DirectionConfiguration.ANTENNA_RING_COUNT)
            {
                for (uint i = 0; i < array.Length; i++)
                {
                    if (array[i])
                        list.Add(startNumber + i);
                }
            }
            return list;
        }

        /// <summary>
        /// Models not named in the switch fall back to WAMConfiguration.UNKNOWN_MAX_ANTENNA.
        /// </summary>
        public static uint GetMaxAntenna(ReaderModel type)
        {
            uint max = WAMConfiguration.UNKNOWN_MAX_ANTENNA;
            switch (type)
            {
                case ReaderModel.SpeedwayR120:
                    max = 2;
                    break;
                case ReaderModel.SpeedwayR220:
                    max = 4;
                    break;
                case ReaderModel.XArray:
                case ReaderModel.XArrayWM:
                    max = WAMConfiguration.XARRAY_MAX_ANTENNA;
                    break;
                case ReaderModel.XPortal:
                    max = WAMConfiguration.XPORTAL_MAX_ANTENNA;
                    break;
                case ReaderModel.XSpan:
                    max = WAMConfiguration.XSPAN_MAX_ANTENNA;
                    break;
                case ReaderModel.SpeedwayR420:
                    max = WAMConfiguration.SPEEDWAYR_4_MAX_ANTENNA;
                    break;
                default:
                    max = WAMConfiguration.UNKNOWN_MAX_ANTENNA;
                    break;
            }
            return max;
        }

        public static string GetRecommendedAntennaString(ReaderModel reader_type)
        {
            string antStr = string.Empty;
            ICollection<ushort> recommended_list = Impinj.OctaneSdk.AntennaUtilities.GetOptimizedAntennaList(reader_type);
            if (recommended_list.Count > 0)
            {
                antStr = string.Join(",", recommended_list);
            }
            else
            {
                // if no recommended antennas were found, use the ALL option
                uint maxAntenna = ReaderUtilities.GetMaxAntenna(reader_type);
                // comma_str is empty only before the first port, so a maximum of 4 yields
                // "1,2,3,4" and a maximum of 0 yields an empty string.
                string comma_str = "";
                for (int i = 1; i <= maxAntenna; i++)
                {
                    antStr += comma_str + i;
                    comma_str = ",";
                }
            }
            return antStr;
        }
        
        /// <summary>
        /// Returns the position of the match in ActiveReaders, or -1 for an empty address or no
        /// match.
        /// </summary>
        public static int GetReaderIndex(AllReaders allReaders, string readerAddress)
        {
            int readerIndex = -1;
            if (!String.IsNullOrEmpty(readerAddress))
            {
                foreach (var readerConfig in allReaders.ActiveReaders)
                {
                    // readerIndex is incremented before the comparison, so it equals the
                    // zero-based position of the entry being checked; String.Compare here is
                    // case-sensitive.
                    readerIndex++;
                    if (String.Compare(readerConfig.Name, readerAddress) == 0)
                    {
                        return readerIndex;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Only the four listed array-type models remap the number: horizontal gives 2n - 1 and
        /// otherwise 2n, so antenna 3 becomes 5 or 6; other models return it unchanged.
        /// </summary>
        static public ushort getPolarizedAntennaNumber(ushort antennaNumber, bool isHorizontalPolarization, ReaderModel readerModel)
        {
            ushort returnAntennaNumber = antennaNumber;
            if (
                readerModel == ReaderModel.XArray ||
                readerModel == ReaderModel.XArrayWM ||
                readerModel == ReaderModel.XPortal ||
                readerModel == ReaderModel.XSpan
                )
            {
                returnAntennaNumber = (ushort)(2 * antennaNumber + (isHorizontalPolarization ? -1 : 0));
            }
            return returnAntennaNumber;
        }
    }


}
