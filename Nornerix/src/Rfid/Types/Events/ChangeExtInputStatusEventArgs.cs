/*
 * Wraps the input array of an input-change event, exposing its first five entries as Input1 to
 * Input5 and the whole array as Inputs.
 */
using System;

namespace Nornerix.Rfid.Types.Events
{
    /// <summary>
    /// <see cref="Devices.A1000.A1000Device.ChangeExtInputStatusEvent"/> 이벤트가 발생했을 때 정보를 포함하는 클래스
    /// </summary>
    public class ChangeExtInputStatusEventArgs : EventArgs
    {
        private bool[] m_Inputs;

        public bool Input1 { get { return m_Inputs[0]; } }

        public bool Input2 { get { return m_Inputs[1]; } }

        public bool Input3 { get { return m_Inputs[2]; } }

        public bool Input4 { get { return m_Inputs[3]; } }

        public bool Input5 { get { return m_Inputs[4]; } }

        /// <summary>
        /// 입력 값
        /// </summary>
        public bool[] Inputs { get { return m_Inputs; } }

        /// <summary>
        /// Stores the array without copying; an array with fewer than five entries makes Input1 to
        /// Input5 and ToString throw IndexOutOfRangeException.
        /// </summary>
        internal ChangeExtInputStatusEventArgs(bool[] inputs)
        {
            this.m_Inputs = inputs;
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}, {3}, {4}", m_Inputs[0], m_Inputs[1], m_Inputs[2], m_Inputs[3], m_Inputs[4]);
        }
    }
}
