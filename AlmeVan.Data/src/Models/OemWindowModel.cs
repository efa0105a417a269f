/*
 * Plain bag of nullable text fields describing a driver package entry, plus an array of source
 * disk file names, with no logic of its own.
 */
using AlmeVan.Data.Localization;

namespace AlmeVan.Data.Models;

public class OemWindowModel
{
    public string? FileName { get; set; }
    public string? StoreLocation { get; set; }
    public string? Class { get; set; }
    public string? Provider { get; set; }
    public string? Catalog { get; set; }
    public string? DriverVer { get; set; }
    public string? DriverDate { get; set; }
    public string[]? SourceDisksFiles { get; set; }
}
