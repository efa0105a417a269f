/*
 * The SHA3-512 digest the extracted kernel driver must have. No driver binary ships with this
 * source, so the digest is empty and only the embedded resource comparison applies.
 */
namespace CyvoMex.Driver.Integrity
{
    internal static class EmbeddedDriverIntegrity
    {
        public const string ExpectedDriverHash = "";
    }
}
