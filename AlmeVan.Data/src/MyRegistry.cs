/*
 * Opens registry subkeys for the cleaners and tools without throwing: a key that is missing, or
 * that this account may not open, comes back as null, which every caller already tests for.
 */
using System.Security;
using Microsoft.Win32;

namespace AlmeVan.Data;

public static class MyRegistry
{
    /// <summary>root\path opened read-only or writable; null when it is absent or access is refused.</summary>
    public static RegistryKey? OpenSubKey(RegistryKey root, string path, bool IsWriteable)
    {
        try
        {
            return root.OpenSubKey(path, IsWriteable);
        }
        catch (Exception ex) when (ex is SecurityException or UnauthorizedAccessException or IOException)
        {
            return null;
        }
    }
}
