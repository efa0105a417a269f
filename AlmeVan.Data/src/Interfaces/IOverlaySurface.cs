using Vortice;
using Vortice.Direct2D1;

namespace AlmeVan.Data.Interfaces;

/// <summary>The window that the Direct2D overlay (OverlayView) draws into: OverlaySurface or OverlaySurfaceMpo.</summary>
public interface IOverlaySurface : IDisposable
{
    nint Handle { get; }
    ID2D1Factory Factory { get; }
    bool KeepsContent { get; }
    bool IsVisible { get; }
    ID2D1RenderTarget BeginDraw(int width, int height, float dpi, bool fullRepaint);
    void EndDraw(int left, int top, int width, int height, RawRect? dirty);
    void Show();
    void Hide();
    void SetGpuPriority(int priority);
}
