// Stand-in for the LLRP toolkit's XML message parser: turns an LLRP XML document into the message that its
// root element names.
using System;
using System.Xml;
using System.Xml.Linq;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace Org.LLRP.LTK.LLRPV1
{
    public static class LLRPXmlParser
    {
        /// <summary>
        /// The root element SET_READER_CONFIG or ADD_ROSPEC gives that message. Any other document, or
        /// text that is not XML, gives a null message.
        /// </summary>
        public static void ParseXMLToLLRPMessage(string xml, out Message msg, out ENUM_LLRP_MSG_TYPE type)
        {
            msg = null;
            type = default(ENUM_LLRP_MSG_TYPE);
            XElement root;
            try
            {
                root = XDocument.Parse(xml).Root;
            }
            catch (XmlException)
            {
                return;
            }

            if (root.Name.LocalName == "SET_READER_CONFIG")
            {
                msg = new MSG_SET_READER_CONFIG();
                type = ENUM_LLRP_MSG_TYPE.SET_READER_CONFIG;
            }
            else if (root.Name.LocalName == "ADD_ROSPEC")
            {
                msg = new MSG_ADD_ROSPEC();
                type = ENUM_LLRP_MSG_TYPE.ADD_ROSPEC;
            }
        }
    }
}
