/*
 * Flag and value sets for CreateFileW: access rights, sharing mode, open disposition and file
 * attributes.
 */
namespace CyvoMex.Core.Interop.Windows.Enums;

[Flags]
public enum DesiredAccess : uint
{
    GENERIC_NONE = 0,
    GENERIC_WRITE = 0x40000000,
    GENERIC_READ = 0x80000000
}

[Flags]
public enum FileShareMode : uint
{
    None = 0,
    Read = 1,
    Write = 2,
    Delete = 4,
    /// <summary>
    /// All ORs the three sharing bits, 1 | 2 | 4 = 7.
    /// </summary>
    All = Read | Write | Delete
}

public enum FileCreationDisposition : uint
{
    OpenExisting = 3
}

[Flags]
public enum FileFlagsAndAttributes : uint
{
    Normal = 0x80
}
