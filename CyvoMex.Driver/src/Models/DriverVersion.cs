/*
 * Three-part version number, major, minor and patch, each unsigned 32-bit.
 */
namespace CyvoMex.Driver.Models
{
    public struct DriverVersion
    {
        public uint Major;
        public uint Minor;
        public uint Patch;
    }
}
