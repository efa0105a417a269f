/*
 * Outcome enums for installing and removing the Linux DKMS module; installation also separates
 * missing prerequisites and unsupported distributions from plain failure.
 */
using CyvoMex.Driver.Models;

namespace CyvoMex.Driver.Services.Linux;

public enum LinuxDkmsInstallationState
{
    AlreadyInstalled,
    Installed,
    MissingDependencies,
    UnsupportedDistribution,
    RequiresRoot,
    Failed,
}

public enum LinuxDkmsUninstallationState
{
    Uninstalled,
    RequiresRoot,
    Failed,
}
