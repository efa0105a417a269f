namespace CyvoMex.Hardware.Memory.Reading;
/// <summary>
/// Represents how DDR5 PMIC VIN_BULK samples are chosen.
/// </summary>
public enum MemoryPMICVoltageRefreshMode
{
    /// <summary>
        /// Reads one configured channel per refresh cycle.
    /// </summary>
    RoundRobin,
    /// <summary>
                /// Reads every channel set to [0..7] and [B,D,H,L]
    /// </summary>
    AllChannels
}
