/*
 * Wraps SSH.NET's SshClient behind ISshClient: the constructor sets up password login without
 * connecting, Connect must open the session before SendCommand, and each command's exit status,
 * output and error text come back as an SshResult.
 */
using ItemTest.source.interfaces;
using Renci.SshNet;

namespace ItemTest.source.datacapture
{
    /// <summary>
    /// ISshClient over SSH.NET's SshClient, with password authentication.
    /// </summary>
    public class SshClientAdapter : ISshClient
    {
        private readonly SshClient client;

        public SshClientAdapter(string hostname, int port, string username, string password)
        {
            client = new SshClient(hostname, port, username, password);
        }

        /// <summary>
        /// These read back the connection settings given to the constructor.
        /// </summary>
        public string Hostname => client.ConnectionInfo.Host;
        public int Port => client.ConnectionInfo.Port;
        public string Username => client.ConnectionInfo.Username;
        public bool IsConnected => client.IsConnected;

        public void Connect()
        {
            client.Connect();
        }

        /// <summary>
        /// Runs the command and waits for it to end.
        /// </summary>
        public SshResult SendCommand(string commandText)
        {
            // RunCommand blocks until the command ends; the using disposes the command once its
            // results are copied out.
            using (SshCommand command = client.RunCommand(commandText))
            {
                return new SshResult(command.ExitStatus, command.Result, command.Error);
            }
        }

        public void Disconnect()
        {
            client.Disconnect();
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
