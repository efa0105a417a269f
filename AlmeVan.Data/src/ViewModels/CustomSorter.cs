/*
 * Compares two FileTabModel rows by SizeByte for list sorting: ascending while the shared static
 * Sort flag is true, descending otherwise.
 */
using System.Collections;
using AlmeVan.Data.Models;

namespace AlmeVan.Data.ViewModels;

public class CustomSorter : IComparer
{
    public static bool Sort { get; set; } = true;

    public int Compare(object? x, object? y)
    {
        FileTabModel a = x as FileTabModel;
        FileTabModel b = y as FileTabModel;
        return Sort == true ? a!.SizeByte.CompareTo(b!.SizeByte) : b!.SizeByte.CompareTo(a!.SizeByte);
    }
}
