using Nornerix.Devices.Remote.A312.Types;

namespace Nornerix.Rfid.Types
{
    /// <summary>
    /// A frequency region by its code, the value of the reader's custom global band register.
    /// Two bands are equal when their codes are, so a band read from GlobalBand.config matches
    /// the static one of the same code.
    /// </summary>
    public class GlobalBand
    {
        public static readonly GlobalBand Unknown = new GlobalBand(0, "Unknown");
        public static readonly GlobalBand Korea = new GlobalBand(1, A312Const.GLOBALBAND_KOREA);
        public static readonly GlobalBand FCC = new GlobalBand(3, A312Const.GLOBALBAND_USA);
        public static readonly GlobalBand ETSI = new GlobalBand(4, A312Const.GLOBALBAND_EUROPE);
        public static readonly GlobalBand Japan = new GlobalBand(5, A312Const.GLOBALBAND_JAPAN);

        /// <summary>
        /// For XmlSerializer.
        /// </summary>
        public GlobalBand()
        {
            this.Name = string.Empty;
        }

        public GlobalBand(long code, string name)
        {
            this.Code = code;
            this.Name = name;
        }

        public long Code { get; set; }
        public string Name { get; set; }

        public override bool Equals(object obj)
        {
            GlobalBand band = obj as GlobalBand;
            return (object)band != null && band.Code == this.Code;
        }

        public override int GetHashCode() { return this.Code.GetHashCode(); }

        public static bool operator ==(GlobalBand band1, GlobalBand band2) { return object.Equals(band1, band2); }
        public static bool operator !=(GlobalBand band1, GlobalBand band2) { return !object.Equals(band1, band2); }

        public override string ToString()
        {
            return string.Format("{0} ({1})", this.Name, this.Code);
        }
    }
}
