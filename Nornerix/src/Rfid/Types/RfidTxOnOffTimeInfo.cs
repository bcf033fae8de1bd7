namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// RF 출력 제어 시간 정보를 저장하는 클래스
    /// </summary>
    public class RfidTxOnOffTimeInfo
    {
        /// <summary>
        /// RF 출력 제어 여부 <see langword="true"/>: 사용, <see langword="false"/>: 사용 안 함
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// 전파 출력 시간
        /// </summary>
        public int OnTime { get; set; }

        /// <summary>
        /// 전파 출력 중지 시간
        /// </summary>
        public int OffTime { get; set; }

        /// <summary>
        /// Defaults to disabled with both times zero.
        /// </summary>
        public RfidTxOnOffTimeInfo()
        {
            this.Enable = false;
            this.OnTime = 0;
            this.OffTime = 0;
        }
        /// <summary>
        /// Stores the values without checking them, so negative or zero times are kept as given.
        /// </summary>
        public RfidTxOnOffTimeInfo(bool enable, int onTime, int offTime)
        {
            this.Enable = enable;
            this.OnTime = onTime;
            this.OffTime = offTime;
        }

        /// <summary>
        /// Prints in field order, e.g. "True, 100, 50".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}", this.Enable, this.OnTime, this.OffTime);
        }
    }
}
