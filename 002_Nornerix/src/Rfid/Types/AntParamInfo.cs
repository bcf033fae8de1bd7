using System.Text;

namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// Used flag, dwell time and power (whole units) of each reader antenna, in antenna order.
    /// </summary>
    public class AntParamInfo
    {
        private AntParam[] m_Params;

        /// <summary>
        /// One entry per index of the arrays, which must have the same length.
        /// </summary>
        public AntParamInfo(bool[] used, int[] dwellTimes, int[] powers)
        {
            m_Params = new AntParam[used.Length];
            for (int i = 0; i < m_Params.Length; i++)
            {
                m_Params[i] = new AntParam(used[i], dwellTimes[i], powers[i]);
            }
        }

        public int Count { get { return m_Params.Length; } }

        public AntParam this[int index] { get { return m_Params[index]; } }

        /// <summary>
        /// Entries in brackets, e.g. "[True, 100, 30], [False, 100, 30], ...".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            foreach (AntParam param in m_Params)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }

                sb.AppendFormat("[{0}]", param);
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// One antenna's entry. The member types are the wire field sizes: bool is one byte, int four.
    /// </summary>
    public class AntParam
    {
        public bool Used { get; set; }
        public int DWellTime { get; set; }
        public int Power { get; set; }

        public AntParam(bool used, int dwellTime, int power)
        {
            this.Used = used;
            this.DWellTime = dwellTime;
            this.Power = power;
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}", this.Used, this.DWellTime, this.Power);
        }
    }
}
