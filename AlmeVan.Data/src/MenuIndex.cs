/*
 * Section numbers that a closed monitoring pop-out sends through Messenger.OnClosedPop; the
 * monitoring tab matches them in Instance_ClosedPop (1 CPU, 2 GPU, 3 motherboard).
 */
namespace AlmeVan.Data;

public static class MenuIndex
{
    public const int CPU = 1;
    public const int GPU = 2;
    public const int MoboLogger = 3;
}
