namespace Nornerix.Devices.Remote.Config.Types
{
    /// <summary>
    /// Unknown is -1, so it stays outside the ordinal range of the known modes.
    /// </summary>
    public enum NetMode
    {
        //
        // 요약:
        //     TCP Client.
        TcpClient,
        //
        // 요약:
        //     TCP Server.
        TcpServer,
        //
        // 요약:
        //     HTTP Server.
        HttpServer,
        //
        // 요약:
        //     Unknown.
        Unknown = -1
    }
}
