/*
 * Declares an empty internal class with no members or state.
 */
namespace AlmeVan.Data.Models
{
    internal class MonitoringTabModel
    {
    }
}
