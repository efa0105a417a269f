namespace AlmeVan.Data;

/// <summary>How the game's frames reach the screen, as OverlayFpsMonitor classifies them.</summary>
public enum PresentMode
{
    Unknown,
    IndependentFlipMpo,
    IndependentFlip,
    ComposedFlip,
    ComposedCopy,
    ExclusiveFullscreen,
}
