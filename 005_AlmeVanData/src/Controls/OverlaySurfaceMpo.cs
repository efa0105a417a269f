/*
 * The Direct2D overlay's window drawn by the GPU: Direct2D renders straight into the window
 * through a window render target and DWM composes it with per-pixel alpha (its frame extended
 * over the whole client area), with no GDI bitmap copy, so DWM may promote it to a hardware
 * overlay plane (MPO). The back buffer is not kept between frames, so every frame is drawn
 * whole. Without DWM composition the constructor throws and OverlayView takes OverlaySurface.
 */
using System.Runtime.InteropServices;
using AlmeVan.Data.Interfaces;
using Vortice;
using Vortice.Direct2D1;
using Vortice.Mathematics;

namespace AlmeVan.Data.Controls;

public sealed class OverlaySurfaceMpo : IOverlaySurface
{
    private readonly ID2D1HwndRenderTarget _target;

    public OverlaySurfaceMpo()
    {
        Handle = OverlayNative.CreateOverlayWindow();
        try
        {
            // Click-through needs the layered style; a constant full alpha leaves the pixels to DWM.
            OverlayNative.SetLayeredWindowAttributes(Handle, 0, 255, OverlayNative.LWA_ALPHA);
            var margins = new OverlayNative.MARGINS { Left = -1, Right = -1, Top = -1, Bottom = -1 };
            Marshal.ThrowExceptionForHR(OverlayNative.DwmExtendFrameIntoClientArea(Handle, ref margins));
            Factory = D2D1.D2D1CreateFactory();
            _target = Factory.CreateHwndRenderTarget(
                new RenderTargetProperties { AlphaMode = AlphaMode.Premultiplied, DpiX = 96, DpiY = 96 }, Handle, 1, 1);
        }
        catch
        {
            OverlayNative.DestroyWindow(Handle);
            throw;
        }
    }

    public nint Handle { get; }
    public ID2D1Factory Factory { get; }
    public bool KeepsContent => false;
    public bool IsVisible => OverlayNative.IsWindowVisible(Handle);

    public ID2D1RenderTarget BeginDraw(int width, int height, float dpi, bool fullRepaint)
    {
        if (width != _target.Width || height != _target.Height)
            _target.Resize(width, height);
        _target.Dpi = new System.Numerics.Vector2(dpi, dpi);
        _target.BeginDraw();
        _target.Clear(new Color4(0f, 0f, 0f, 0f));
        return _target;
    }

    public void EndDraw(int left, int top, int width, int height, RawRect? dirty)
    {
        _target.EndDraw();
        OverlayNative.SetWindowPos(Handle, 0, left, top, width, height, OverlayNative.SWP_NOZORDER | OverlayNative.SWP_NOACTIVATE);
    }

    public void Show() => OverlayNative.ShowWindow(Handle, OverlayNative.SW_SHOWNOACTIVATE);

    public void Hide() => OverlayNative.ShowWindow(Handle, OverlayNative.SW_HIDE);

    /// <summary>
    /// The window target owns its Direct3D device and exposes no DXGI device whose GPU thread
    /// priority could be set, so the value has nothing to apply to here.
    /// </summary>
    public void SetGpuPriority(int priority) { }

    public void Dispose()
    {
        _target.Dispose();
        OverlayNative.DestroyWindow(Handle);
        Factory.Dispose();
    }
}
