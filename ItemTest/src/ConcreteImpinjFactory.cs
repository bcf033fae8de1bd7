using System.Collections.Generic;
using Org.LLRP.LTK.LLRPV1;

namespace ItemTest
{
    /// <summary>
    /// Creates the readers and LLRP connections. A reader asked for by name is created once and
    /// handed out again on later calls, so a run finds a reader still connected from an earlier
    /// cycle.
    /// </summary>
    public sealed class ConcreteImpinjFactory
    {
        private static readonly ConcreteImpinjFactory instance = new ConcreteImpinjFactory();

        private readonly Dictionary<string, IReader> namedReaders = new Dictionary<string, IReader>();

        private ConcreteImpinjFactory()
        {
        }

        public static ConcreteImpinjFactory Instance => instance;

        /// <summary>
        /// A new reader, for callers that connect with an explicit address.
        /// </summary>
        public IReader CreateImpinjReader()
        {
            return new ImpinjReaderAdapter(string.Empty, string.Empty);
        }

        /// <summary>
        /// The reader for this host name; Connect() connects to it.
        /// </summary>
        public IReader CreateImpinjReader(string name, string nickname)
        {
            lock (namedReaders)
            {
                IReader reader;
                if (!namedReaders.TryGetValue(name, out reader))
                {
                    reader = new ImpinjReaderAdapter(name, nickname);
                    namedReaders.Add(name, reader);
                }
                return reader;
            }
        }

        public IConnection CreateLLRPConnection()
        {
            return new LLRPClientAdapter(new LLRPClient());
        }
    }
}
