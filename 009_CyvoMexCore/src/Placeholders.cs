/*
 * Namespaces that CyvoMex files import but from which they use no member. A namespace exists in
 * a compiled assembly only through a type, so each holds one empty internal class.
 */
namespace CyvoMex.Core.Constants
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace CyvoMex.Core.Security.Cryptography
{
    internal static class NamespacePlaceholder
    {
    }
}
