/*
 * Describes a disposable SSH connection that, between Connect and Disconnect, sends command text
 * and returns each command's result as an SshResult.
 */
using System;
using ItemTest.source.datacapture;

namespace ItemTest.source.interfaces
{
    public interface ISshClient : IDisposable
    {
        string Hostname { get; } 
        int Port { get; } 
        string Username { get; } 
        bool IsConnected { get; } 

        void Connect();
        SshResult SendCommand(string commandText);
        void Disconnect();
    }
}
