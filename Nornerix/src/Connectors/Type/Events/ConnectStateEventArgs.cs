/*
 * Payload of the connector's state-change event: the new state and the result code that came with
 * it, formatted as "state, result".
 */
using System;

namespace Nornerix.Connectors.Type.Events
{
    public class ConnectStateEventArgs : EventArgs
    {
        public ConnectState State { get; }
        public int Result { get; }

        internal ConnectStateEventArgs(ConnectState state, int result)
        {
            State = state;
            Result = result;
        }
        public override string ToString()
        {
            return string.Format("{0}, {1}", State, Result);
        }
    }
}
