namespace ItemTest
{
    /// <summary>
    /// The reader's RShell data capture, as reached through IReader.RShell.
    /// </summary>
    public class RShellEngine
    {
    }
}
