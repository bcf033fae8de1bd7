namespace Nornerix.Devices
{
    public abstract class Device
    {
        /// <summary>
        /// TAG 이름
        /// </summary>
        protected readonly string TAG;
        /// <summary>
        /// The four flags are compile-time constants, all true, so any code guarded by them always
        /// runs.
        /// </summary>
        protected const bool E = true;
        protected const bool I = true;
        protected const bool D = true;
        protected const bool W = true;

        /// <summary>
        /// 모듈 이름
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 모듈 객체를 생성
        /// </summary>
        /// <param name="tag"></param>
        public Device(string tag)
        {
            // TAG is set only here and is readonly, so a subclass cannot change it after
            // construction.
            this.TAG = tag;
            // Name starts as an empty string, not null, so callers can use it right away.
            this.Name = string.Empty;
        }

        /// <summary>
        /// 모듈 객체를 생성
        /// </summary>
        /// <param name="tag"></param>
        public Device(string tag, string name)
        {
            this.TAG = tag;
            this.Name = name;
        }
    }
}
