/*
 * Describes a reader-mode configuration that can be cloned, written to and read back from XML, and
 * rendered as one comma-separated line.
 */
using Impinj.Location.Algorithms.Interfaces;
using Impinj.Location.Algorithms;
using Impinj.OctaneSdk;
using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.DataType;
using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using System.Xml.Linq;

namespace ItemTest
{
    public interface IReaderModeConfiguration : ICloneable
    {
        /// <summary>
        /// The power argument is nullable, so callers can pass null.
        /// </summary>
        string GetCommaSeparatedList(double? marginTestCurrentPower);
        XElement ToXElement();
        void FromXElement(XElement root);
    }
}
