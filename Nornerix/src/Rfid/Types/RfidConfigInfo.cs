using System;
using System.Text;

namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// RFID 설정 정보를 저장하는 클래스
    /// </summary>
    public class RfidConfigInfo
    {
        /// <summary>
        /// Always holds exactly four entries after either constructor; Count, Config1..Config4 and
        /// ToString rely on that length.
        /// </summary>
        private RfidConfig[] m_Configs;

        /// <summary>
        /// 생성자 (4개의 기본 설정 정보)
        /// </summary>
        public RfidConfigInfo()
        {
            m_Configs = new RfidConfig[] { new RfidConfig(), new RfidConfig(), new RfidConfig(), new RfidConfig() };
        }

        /// <summary>
        /// 생성자 (4개의 설정 정보)
        /// </summary>
        /// <param name="enables">안테나 On/Off 순서에 따른 Array</param>
        /// <param name="dwellTimes">안테나 체류 시간 순서에 따른 Array</param>
        /// <param name="powers">안테나 파워 순서엥 따른 Array</param>
        public RfidConfigInfo(bool[] enables, int[] dwellTimes, int[] powers)
        {
            // Reads only indexes 0 to 3 of each array; shorter arrays throw
            // IndexOutOfRangeException, longer ones are silently truncated, and null arrays throw
            // NullReferenceException.
            m_Configs = new RfidConfig[] { new RfidConfig(enables[0], dwellTimes[0], powers[0]),
                                           new RfidConfig(enables[1], dwellTimes[1], powers[1]),
                                           new RfidConfig(enables[2], dwellTimes[2], powers[2]),
                                           new RfidConfig(enables[3], dwellTimes[3], powers[3]) };
        }

        /// <summary>
        /// 설정 정보 개수
        /// </summary>
        public int Count { get { return m_Configs.Length; } }

        /// <summary>
        /// RfidConfig 배열 인덱서
        /// </summary>
        /// <param name="index">배열 인덱스</param>
        /// <returns>RfidConfig 객체</returns>
        public RfidConfig this[int index] { get { return m_Configs[index]; } set { m_Configs[index] = value; } }

        /// <summary>
        /// Config1 through Config4 alias indexes 0 to 3, so setting one is the same as setting
        /// this[index].
        /// </summary>
        public RfidConfig Config1 { get { return m_Configs[0]; } set { m_Configs[0] = value; } }

        public RfidConfig Config2 { get { return m_Configs[1]; } set { m_Configs[1] = value; } }

        public RfidConfig Config3 { get { return m_Configs[2]; } set { m_Configs[2] = value; } }

        public RfidConfig Config4 { get { return m_Configs[3]; } set { m_Configs[3] = value; } }

        /// <summary>
        /// 객체를 문자열 값으로 표시
        /// </summary>
        /// <returns>문자열</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            foreach (RfidConfig config in m_Configs)
            {
                // A separator is added before every entry but the first, giving e.g. "[False, 0,
                // 0], [False, 0, 0], ...".
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                
                sb.AppendFormat("[{0}]", config);
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// One entry's on/off flag, dwell time and power; values are stored without range checks.
    /// </summary>
    public class RfidConfig
    {
        public bool Enabled { get; set; }
        public bool Used { get { return this.Enabled; } set { this.Enabled = value; } }
        public int DWellTime { get; set; }
        public int Power { get; set; }

        public RfidConfig()
        {
            this.Enabled = false;
            this.DWellTime = 0;
            this.Power = 0;
        }

        public RfidConfig(bool enable, int dwellTime, int power)
        {
            this.Enabled = enable;
            this.DWellTime = dwellTime;
            this.Power = power;
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}", this.Enabled, this.DWellTime, this.Power);
        }
    }
}
