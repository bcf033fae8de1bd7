/*
 * Passes every call and property straight to the ISshClient it is given, so the remote shell
 * connection is that SSH connection and shares its lifetime.
 */
using ItemTest.source.interfaces;

namespace ItemTest.source.datacapture
{
    /// <summary>
    /// A connection to the reader's remote shell, which is reached over SSH.
    /// </summary>
    public class RShellClient : IRShellClient
    {
        private readonly ISshClient sshClient;

        public RShellClient(ISshClient sshClient)
        {
            this.sshClient = sshClient;
        }

        public string Hostname => sshClient.Hostname;
        public int Port => sshClient.Port;
        public string Username => sshClient.Username;
        public bool IsConnected => sshClient.IsConnected;

        public void Connect()
        {
            sshClient.Connect();
        }

        public void Disconnect()
        {
            sshClient.Disconnect();
        }

        /// <summary>
        /// Disposing also disposes the wrapped client, so this object owns the one it was given.
        /// </summary>
        public void Dispose()
        {
            sshClient.Dispose();
        }
    }
}
