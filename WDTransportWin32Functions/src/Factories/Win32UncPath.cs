namespace WDTransportWin32.Factories
{
    /// <summary>
    /// The path rules of a session on a network share (\\server\share\): those of the local file
    /// system, whose path functions take the share as the root.
    /// </summary>
    public class Win32UncPath : Win32Path
    {
    }
}
