using System.Globalization;
using System.Resources;

namespace CyvoMex.Core.Extensions;

public static class ResourceManagerExtensions
{
    /// <summary>
    /// The resource string for the key in the culture (with the manager's fallback), or the key
    /// itself when no resource holds it.
    /// </summary>
    public static string GetStringOrKey(this ResourceManager resourceManager, string key, CultureInfo? culture)
        => resourceManager.GetString(key, culture) ?? key;
}
