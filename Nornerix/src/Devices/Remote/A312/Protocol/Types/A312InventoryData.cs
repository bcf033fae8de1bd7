/*
 * One inventory result: a tag's PC, EPC and CRC strings, its antenna number and RSSI, or an error
 * code. The only constructor sets just the error code and antenna, leaving the strings empty and
 * RSSI at 0.
 */
namespace Nornerix.Devices.Remote.A312.Protocol.Types
{
    internal class A312InventoryData
    {
        public int ErrorCode { get; }
        public string PC { get; }
        public string EPC { get; }
        public string CRC { get; }
        public int AntNo { get; }
        public double RSSI { get; }
        public A312InventoryData(int errorCode, int antNo)
        {
            ErrorCode = errorCode;
            PC = string.Empty;
            EPC = string.Empty;
            CRC = string.Empty;
            AntNo = antNo;
            RSSI = 0;
        }
        public override string ToString()
        {
            // A nonzero error code switches to the short "error, antenna" form.
            if (ErrorCode != 0)
                return string.Format("{0}, {1}", ErrorCode, AntNo);

            return string.Format("[{0}], [{1}], [{2}], {3}, {4:0.00}", PC, EPC, CRC, AntNo, RSSI);
        }
    }
}
