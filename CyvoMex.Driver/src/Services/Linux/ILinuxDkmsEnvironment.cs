/*
 * Gathers the host checks, file reads and process launches that Linux DKMS module installation
 * relies on, so an installer can run against a substitute implementation.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CyvoMex.Driver.Services.Linux;

internal interface ILinuxDkmsEnvironment
{
    bool IsLinux();

    bool IsElevated();

    bool FileExists(string path);

    bool DirectoryExists(string path);

    bool AreInstalledSourcesTrusted();

    string[] ReadAllLines(string path);

    string ReadAllText(string path);

    /// <summary>
    /// Runs a program with an explicit argument list and working directory, takes a cancellation
    /// token, and yields the process result.
    /// </summary>
    Task<LinuxProcessResult> RunProcessAsync(string fileName, IReadOnlyList<string> arguments, string workingDirectory, CancellationToken cancellationToken);
}
