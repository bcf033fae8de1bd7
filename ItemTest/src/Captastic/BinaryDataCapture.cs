namespace Captastic
{
    /// <summary>
    /// One chunk read from a capture stream: the first size bytes of buffer are the data.
    /// </summary>
    public class BinaryDataCapture
    {
        public int size;
        public byte[] buffer;
    }
}
