/*
 * Describes a disposable RShell connection: host, port, user, connection state, and connect and
 * disconnect.
 */
using System;

namespace ItemTest.source.interfaces
{
    public interface IRShellClient : IDisposable
    {
        string Hostname { get; } 
        int Port { get; } 
        string Username { get; } 
        bool IsConnected { get; } 

        void Connect();
        void Disconnect();
    }
}
