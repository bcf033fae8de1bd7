using System;
using System.IO;
using System.Xml.Serialization;

namespace Nornerix.Util
{
    /// <summary>
    /// Base of settings kept as an XML file; a subclass needs a public parameterless constructor
    /// and public read/write members for XmlSerializer.
    /// </summary>
    public class XmlConfig
    {
        /// <summary>
        /// Reads the file as type. Throws when the file is missing or does not hold that type.
        /// </summary>
        public static object Load(string fileName, Type type)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }

        /// <summary>
        /// Writes this object over the file.
        /// </summary>
        public void Save(string fileName)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(GetType()).Serialize(stream, this);
            }
        }
    }
}
