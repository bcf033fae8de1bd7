using System;

namespace Nornerix.Rfid.Types.Events
{
    /// <summary>
    /// <see cref="Devices.A1001.A1001Device.ChangInputStatusEvent"/> 이벤트가 발생했을 때 정보를 포함하는 클래스
    /// </summary>
    public class ChangeInputStatusEventArgs : EventArgs
    {
        /// <summary>
        /// 입력 상태 <see langword="true"/>: High, <see langword="false"/>: Low
        /// </summary>
        public bool Input { get; private set; }

        /// <summary>
        /// Takes a single input level: true is High, false is Low.
        /// </summary>
        internal ChangeInputStatusEventArgs(bool input)
        {
            this.Input = input;
        }

        public override string ToString()
        {
            // Prints "True" or "False".
            return string.Format("{0}", this.Input);
        }
    }
}
