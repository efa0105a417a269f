/*
 * Gives callers a public entry point to the internal message-profile table, passing the processor
 * family and model straight through.
 */
using CyvoMex.Hardware.Chipset.Models;

namespace CyvoMex.Hardware.Chipset.Detection;

public static class AmdPmtConfigurationResolver
{
    public static bool TryGetMessageProfile(int family, int model, out AmdPmtMessageProfile profile) =>
        AmdPmtMessageProfileDatabase.TryGet(family, model, out profile);
}
