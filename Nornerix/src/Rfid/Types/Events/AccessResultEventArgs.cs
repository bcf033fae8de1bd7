using System;

namespace Nornerix.Rfid.Types.Events
{
    /// <summary>
    /// <see cref="Devices.A252Device.AccessResultEvent"/>, <see cref="Devices.A1000.A1000Device.AccessResultEvent"/>, <see cref="Devices.A8000.A8000Device.AccessResultEvent"/> 이벤트가 발생했을 때 정보를 포함하는 클래스
    /// </summary>
    public class AccessResultEventArgs : EventArgs
    {
        /// <summary>
        /// 동작
        /// </summary>
        public ActionState Action { get; private set; }

        /// <summary>
        /// Access 명령 수행 결과 (수행 결과가 문자열인 경우, 이 값은 0)
        /// </summary>
        public uint Result { get; private set; }

        /// <summary>
        /// Access 명령 수행 결과 (수행 결과가 문자열이 아닌 경우, 이 값은 Empty 값)
        /// </summary>
        public string Data { get; private set; }

        /// <summary>
        /// For text results Result is fixed at 0, which is also the SUCCESS value, so it says
        /// nothing about the outcome.
        /// </summary>
        internal AccessResultEventArgs(ActionState action, string data)
        {
            this.Action = action;
            this.Result = 0;
            this.Data = data;
        }

        /// <summary>
        /// For numeric results Data is always empty, which is how ToString picks the shorter
        /// format.
        /// </summary>
        internal AccessResultEventArgs(ActionState action, uint result)
        {
            this.Action = action;
            this.Result = result;
            this.Data = string.Empty;
        }

        public override string ToString()
        {
            // A text result that is null or empty prints like a numeric one, e.g. "Read, 0".
            if (!string.IsNullOrEmpty(this.Data))
            {
                return string.Format("{0}, {1}, [{2}]", this.Action, this.Result, this.Data);
            }
            else
            {
                return string.Format("{0}, {1}", this.Action, this.Result);
            }
        }
    }
}
