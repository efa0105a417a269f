/*
 * Holds one category's interval maximum, its all-time peak with the driver behind it, and its
 * interval event count, as copied by SnapshotLiveStats.
 */
namespace AlmeVan.Data;

// Snapshot-safe per-category stats produced by DpcMonitor.SnapshotLiveStats()
public sealed class LiveCategoryStat
{
    public string EventType { get; set; }
    public double Current   { get; set; }   // max since last snapshot
    public double Max       { get; set; }   // all-time peak
    public string Driver    { get; set; }
    public long   Count     { get; set; }   // ETW event count in this interval
}
