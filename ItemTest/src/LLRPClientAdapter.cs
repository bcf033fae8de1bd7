/*
 * Lets code written against IConnection drive a real LLRP reader. Each member hands its arguments
 * and timeout to the one wrapped LLRPClient, then returns that client's result and out values
 * unchanged. The adapter adds no checks, retries or state of its own, so failure and timeout
 * behaviour is whatever LLRPClient does.
 */
using System;
using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace ItemTest
{
    /// <summary>
    /// IConnection over the LLRP toolkit's LLRPClient; every call is passed straight through.
    /// </summary>
    public class LLRPClientAdapter : IConnection
    {
        /// <summary>
        /// Set once in the constructor and never replaced, so every call reaches the same client
        /// and its connection.
        /// </summary>
        private readonly LLRPClient client;

        public LLRPClientAdapter(LLRPClient client)
        {
            this.client = client;
        }

        public void AddOnRoAccessReportReceived(Action<MSG_RO_ACCESS_REPORT> handler)
        {
            // This adds to the client's event, so the handler runs wherever LLRPClient raises it;
            // calling this twice with the same handler delivers each report twice.
            client.OnRoAccessReportReceived += handler;
        }

        /// <summary>
        /// The result comes back twice: the bool return and the connection attempt status in
        /// status.
        /// </summary>
        public bool Open(string address, int timeout, out ENUM_ConnectionAttemptStatusType status) => client.Open(address, timeout, out status);
        public void Close() => client.Close();
        /// <summary>
        /// Each message call below sends msg and waits up to timeout for the reply, which is
        /// returned; an error reply from the reader comes back in err.
        /// </summary>
        public Message CUSTOM_MESSAGE(Message msg, out MSG_ERROR_MESSAGE err, int timeout) => client.CUSTOM_MESSAGE(msg, out err, timeout);
        public MSG_SET_READER_CONFIG_RESPONSE SET_READER_CONFIG(MSG_SET_READER_CONFIG msg, out MSG_ERROR_MESSAGE err, int timeout) => client.SET_READER_CONFIG(msg, out err, timeout);
        public MSG_GET_READER_CONFIG_RESPONSE GET_READER_CONFIG(MSG_GET_READER_CONFIG msg, out MSG_ERROR_MESSAGE err, int timeout) => client.GET_READER_CONFIG(msg, out err, timeout);
        public MSG_GET_READER_CAPABILITIES_RESPONSE GET_READER_CAPABILITIES(MSG_GET_READER_CAPABILITIES msg, out MSG_ERROR_MESSAGE err, int timeout) => client.GET_READER_CAPABILITIES(msg, out err, timeout);
        public MSG_ADD_ROSPEC_RESPONSE ADD_ROSPEC(MSG_ADD_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeout) => client.ADD_ROSPEC(msg, out err, timeout);
        public MSG_DELETE_ROSPEC_RESPONSE DELETE_ROSPEC(MSG_DELETE_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeout) => client.DELETE_ROSPEC(msg, out err, timeout);
        public MSG_ENABLE_ROSPEC_RESPONSE ENABLE_ROSPEC(MSG_ENABLE_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeout) => client.ENABLE_ROSPEC(msg, out err, timeout);
        public MSG_START_ROSPEC_RESPONSE START_ROSPEC(MSG_START_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeout) => client.START_ROSPEC(msg, out err, timeout);
        public MSG_STOP_ROSPEC_RESPONSE STOP_ROSPEC(MSG_STOP_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeout) => client.STOP_ROSPEC(msg, out err, timeout);
    }
}
