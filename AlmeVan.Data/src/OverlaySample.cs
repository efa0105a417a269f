namespace AlmeVan.Data;

/// <summary>Одно снятие показаний: сэмплер создаёт, ViewModel раскладывает по полям. Любая величина null, если не удалось прочитать.</summary>
public readonly record struct OverlaySample(
    float? CpuLoad, float? CpuTemp, float? CpuClockMhz, float? CpuPower,
    string? GpuName, float? GpuLoad, float? GpuTemp, float? GpuClockMhz, float? GpuPower,
    float? VramUsedMb, float? VramTotalMb, float[] CoreLoads, string[] CoreNames,
    float? GpuHotSpot = null, int GpuCount = 0);
