using System;
using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace ItemTest
{
    /// <summary>
    /// A direct LLRP connection to one reader. The calls take the message, give any error message
    /// through err, and wait at most timeout milliseconds; a null response means a timeout.
    /// </summary>
    public interface IConnection
    {
        /// <summary>
        /// The handler receives every RO_ACCESS_REPORT the reader sends.
        /// </summary>
        void AddOnRoAccessReportReceived(Action<MSG_RO_ACCESS_REPORT> handler);
        bool Open(string address, int timeout, out ENUM_ConnectionAttemptStatusType status);
        void Close();
        Message CUSTOM_MESSAGE(Message msg, out MSG_ERROR_MESSAGE err, int timeout);
        MSG_SET_READER_CONFIG_RESPONSE SET_READER_CONFIG(MSG_SET_READER_CONFIG msg, out MSG_ERROR_MESSAGE err, int timeout);
        MSG_GET_READER_CONFIG_RESPONSE GET_READER_CONFIG(MSG_GET_READER_CONFIG msg, out MSG_ERROR_MESSAGE err, int timeout);
        MSG_GET_READER_CAPABILITIES_RESPONSE GET_READER_CAPABILITIES(MSG_GET_READER_CAPABILITIES msg, out MSG_ERROR_MESSAGE err, int timeout);
        MSG_ADD_ROSPEC_RESPONSE ADD_ROSPEC(MSG_ADD_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeout);
        MSG_DELETE_ROSPEC_RESPONSE DELETE_ROSPEC(MSG_DELETE_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeout);
        MSG_ENABLE_ROSPEC_RESPONSE ENABLE_ROSPEC(MSG_ENABLE_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeout);
        MSG_START_ROSPEC_RESPONSE START_ROSPEC(MSG_START_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeout);
        MSG_STOP_ROSPEC_RESPONSE STOP_ROSPEC(MSG_STOP_ROSPEC msg, out MSG_ERROR_MESSAGE err, int timeout);
    }
}
