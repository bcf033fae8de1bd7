using System;
using Nornerix.Devices.Remote.A312;

namespace Nornerix.Rfid.Types.Events
{
    /// <summary>
    /// <see cref="A312Server.AcceptClientEvent"/> 이벤트가 발생했을 때 정보를 포함하는 클래스
    /// </summary>
    public class AcceptClientEventArgs : EventArgs
    {
        /// <summary>
        /// 클라이언트 모듈 객체
        /// </summary>
        public A312Device Device { get; private set; }

        /// <summary>
        /// Stores the device reference as given; a null here makes ToString throw.
        /// </summary>
        public AcceptClientEventArgs(A312Device device)
        {
            this.Device = device;
        }

        /// <summary>
        /// Delegates to the device's own text form.
        /// </summary>
        public override string ToString()
        {
            return this.Device.ToString();
        }
    }
}
