using System;
using System.Diagnostics;
using System.Text;

namespace Nornerix.Util.Diagnostics
{
    /// <summary>
    /// Trace log with one method per level. Each call names its class (tag) and passes a switch;
    /// nothing is written while the switch is false. No method ever throws, so it is safe inside
    /// catch blocks and just before a throw.
    /// </summary>
    public static class ATrace
    {
        /// <summary>
        /// Information
        /// </summary>
        public static void i(string tag, bool enabled, string format, params object[] args)
        {
            Write("I", tag, enabled, null, format, args);
        }

        /// <summary>
        /// Debug
        /// </summary>
        public static void d(string tag, bool enabled, string format, params object[] args)
        {
            Write("D", tag, enabled, null, format, args);
        }

        /// <summary>
        /// Warning
        /// </summary>
        public static void w(string tag, bool enabled, string format, params object[] args)
        {
            Write("W", tag, enabled, null, format, args);
        }

        /// <summary>
        /// Error
        /// </summary>
        public static void e(string tag, bool enabled, string format, params object[] args)
        {
            Write("E", tag, enabled, null, format, args);
        }

        /// <summary>
        /// Error with the exception that caused it; its stack trace follows the message.
        /// </summary>
        public static void e(string tag, bool enabled, Exception ex, string format, params object[] args)
        {
            Write("E", tag, enabled, ex, format, args);
        }

        /// <summary>
        /// Bytes as two-digit upper-case hex joined by a space. Null gives an empty string.
        /// </summary>
        public static string Dump(byte[] data)
        {
            return Dump(data, " ");
        }

        public static string Dump(byte[] data, string separator)
        {
            return Dump(data, 0, data != null ? data.Length : 0, separator);
        }

        public static string Dump(byte[] data, int offset, int length)
        {
            return Dump(data, offset, length, " ");
        }

        /// <summary>
        /// A range that reaches outside the array is cut to the part inside it. Example: {0xAA,
        /// 0x0B} with ":" gives "AA:0B".
        /// </summary>
        public static string Dump(byte[] data, int offset, int length, string separator)
        {
            if (data == null || offset < 0 || length <= 0 || offset >= data.Length)
            {
                return string.Empty;
            }

            int end = Math.Min(data.Length, offset + length);
            StringBuilder sb = new StringBuilder();
            for (int i = offset; i < end; i++)
            {
                if (i > offset)
                {
                    sb.Append(separator);
                }
                sb.Append(data[i].ToString("X2"));
            }

            return sb.ToString();
        }

        private static void Write(string level, string tag, bool enabled, Exception ex, string format, params object[] args)
        {
            if (!enabled)
            {
                return;
            }

            try
            {
                string message;
                try
                {
                    message = args != null && args.Length > 0 ? string.Format(format, args) : format;
                }
                catch (FormatException)
                {
                    message = format;
                }

                Trace.WriteLine(string.Format("{0:HH:mm:ss.fff} {1}/{2}: {3}", DateTime.Now, level, tag, message));
                if (ex != null)
                {
                    Trace.WriteLine(ex.ToString());
                }
            }
            catch (Exception)
            {
                // A failing listener must not reach the caller.
            }
        }
    }
}
