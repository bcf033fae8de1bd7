using System;
using System.Globalization;
using System.Xml.Linq;

namespace ItemTest
{
    /// <summary>
    /// Base of the settings XML classes: reads element values with a fallback and builds elements
    /// for writing.
    /// </summary>
    public class XMLHandler
    {
        /// <summary>
        /// Matches the framework parsers, e.g. bool.TryParse, uint.TryParse or Enum.TryParse.
        /// </summary>
        public delegate bool TryParseHandler<T>(string value, out T result);

        /// <summary>
        /// A missing element gives default(T), which is null for strings.
        /// </summary>
        public static T GetValue<T>(XElement element)
        {
            return element == null ? default(T) : (T)Convert.ChangeType(element.Value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A missing element or a value that does not parse gives default(T).
        /// </summary>
        public static T GetValue<T>(XElement element, TryParseHandler<T> tryParse)
        {
            return GetValue<T>(element, tryParse, default(T));
        }

        /// <summary>
        /// A missing element or a value that does not parse gives defaultValue.
        /// </summary>
        public static T GetValue<T>(XElement element, TryParseHandler<T> tryParse, T defaultValue)
        {
            T result;
            if (element == null || !tryParse(element.Value, out result))
            {
                result = defaultValue;
            }
            return result;
        }

        /// <summary>
        /// A null value gives an empty element.
        /// </summary>
        public static XElement GetNewXElement(string name, object value)
        {
            return new XElement(name, value);
        }
    }
}
