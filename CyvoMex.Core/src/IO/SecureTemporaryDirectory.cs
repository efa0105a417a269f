namespace CyvoMex.Core.IO;

public static class SecureTemporaryDirectory
{
    /// <summary>
    /// Creates a new directory with a random name under the temporary folder, readable only by the
    /// current user on Unix, and returns its full path.
    /// </summary>
    public static string Create(string prefix) => Directory.CreateTempSubdirectory(prefix).FullName;
}
