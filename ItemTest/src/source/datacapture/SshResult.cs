namespace ItemTest.source.datacapture
{
    /// <summary>
    /// The outcome of one command sent over SSH.
    /// </summary>
    public class SshResult
    {
        public SshResult(int exitStatus, string output, string error)
        {
            ExitStatus = exitStatus;
            Output = output;
            Error = error;
        }

        public int ExitStatus { get; private set; }
        public string Output { get; private set; }
        public string Error { get; private set; }
    }
}
