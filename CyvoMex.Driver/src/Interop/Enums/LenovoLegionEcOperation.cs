/*
 * Query, set-target, restore and release actions for the Lenovo Legion embedded controller.
 */
namespace CyvoMex.Driver.Interop.Enums
{
    public enum LenovoLegionEcOperation : uint
    {
        Query = 0,
        SetTarget = 1,
        Restore = 2,
        Release = 3,
    }
}
