using System.Collections;
using System.Collections.Generic;

using Nornerix.Devices.Remote.A312.Types;

namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// Antenna parameters together with the echo check that tells which antennas are attached.
    /// Antenna 1 and 2 sit on reverse-power detector input 0 and 1. An antenna there counts as
    /// attached when its reverse reading (AntRevInfo.Rev0/Rev1) is below the open-port
    /// calibration of that input (OEM RFCAL_REVPWR_A0/A1): an open port reflects the most. The
    /// other antennas have no detector input and count as attached when they are used.
    /// </summary>
    public class AntParamExInfo : IEnumerable<AntParamEx>
    {
        private AntParamEx[] m_Params;
        private AntRevInfo m_RevInfo;
        private int m_nRevCal0;
        private int m_nRevCal1;

        /// <summary>
        /// Four unused antennas, none attached.
        /// </summary>
        public AntParamExInfo()
        {
            m_Params = new AntParamEx[A312Const.MAX_ANT_COUNT];
            for (int i = 0; i < m_Params.Length; i++)
            {
                m_Params[i] = new AntParamEx(new RfidConfig());
            }
            m_RevInfo = new AntRevInfo(0, 0, 0, 0);
        }

        /// <summary>
        /// True when any antenna is attached.
        /// </summary>
        public bool Enabled
        {
            get
            {
                foreach (AntParamEx param in m_Params)
                {
                    if (param.Enabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Takes the antennas' parameters and the echo check values; attached flags are kept until
        /// SetAntennaDetection.
        /// </summary>
        public void SetParamInfo(AntParamInfo info, AntRevInfo revInfo, int revCal0, int revCal1)
        {
            for (int i = 0; i < m_Params.Length && i < info.Count; i++)
            {
                m_Params[i].Param = info[i];
            }
            m_RevInfo = revInfo;
            m_nRevCal0 = revCal0;
            m_nRevCal1 = revCal1;
        }

        /// <summary>
        /// Sets each antenna's attached flag by the rule in the class summary.
        /// </summary>
        public void SetAntennaDetection()
        {
            for (int i = 0; i < m_Params.Length; i++)
            {
                switch (i)
                {
                    case 0:     m_Params[i].Enabled = m_RevInfo.Rev0 < m_nRevCal0;   break;
                    case 1:     m_Params[i].Enabled = m_RevInfo.Rev1 < m_nRevCal1;   break;
                    default:    m_Params[i].Enabled = m_Params[i].Used;         break;
                }
            }
        }

        /// <summary>
        /// The current used flags, dwell times and powers, as SetAntParam sends them.
        /// </summary>
        public AntParamInfo GetParamInfo()
        {
            bool[] used = new bool[m_Params.Length];
            int[] dwellTimes = new int[m_Params.Length];
            int[] powers = new int[m_Params.Length];
            for (int i = 0; i < m_Params.Length; i++)
            {
                used[i] = m_Params[i].Used;
                dwellTimes[i] = m_Params[i].Param.DWellTime;
                powers[i] = m_Params[i].Param.Power;
            }
            return new AntParamInfo(used, dwellTimes, powers);
        }

        public IEnumerator<AntParamEx> GetEnumerator() { return ((IEnumerable<AntParamEx>)m_Params).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public override string ToString()
        {
            return string.Format("{0} rev [{1}] cal [{2}, {3}]", GetParamInfo(), m_RevInfo, m_nRevCal0, m_nRevCal1);
        }
    }

    /// <summary>
    /// One antenna's parameters and whether the echo check found it attached.
    /// </summary>
    public class AntParamEx
    {
        internal RfidConfig Param { get; set; }

        internal AntParamEx(RfidConfig param)
        {
            this.Param = param;
        }

        public bool Enabled { get; internal set; }

        public bool Used { get { return Param.Used; } set { Param.Used = value; } }
    }
}
