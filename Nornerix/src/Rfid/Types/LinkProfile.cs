namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// The reader's link profile by the raw value of its default link profile register.
    /// </summary>
    public class LinkProfile
    {
        /// <summary>
        /// No profile, returned when the register cannot be read.
        /// </summary>
        public static readonly LinkProfile Unknown = new LinkProfile(uint.MaxValue);

        private LinkProfile(uint value)
        {
            this.Value = value;
        }

        public uint Value { get; private set; }

        public static LinkProfile ValueOf(uint value)
        {
            return value == Unknown.Value ? Unknown : new LinkProfile(value);
        }

        public override string ToString()
        {
            return this == Unknown ? "Unknown" : string.Format("Profile {0}", this.Value);
        }
    }
}
