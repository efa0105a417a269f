// Stand-in for the Direct2D library (Vortice.Direct2D1, a renderer; not served here). It holds
// only the members that AlmeVan's Direct2D overlay calls, in the library's shapes. Render targets
// keep the DPI and antialias mode set on them and brushes their opacity; drawing calls do nothing.
using System.Numerics;
using Vortice.DCommon;
using Vortice.DirectWrite;
using Vortice.DXGI;
using Vortice.Mathematics;

namespace Vortice.Direct2D1;

public enum AntialiasMode { PerPrimitive, Aliased }
public enum CapStyle { Round = 2 }
public enum DashStyle { Custom = 5 }

public struct RenderTargetProperties
{
    public PixelFormat PixelFormat;
    public float DpiX;
    public float DpiY;
}

public struct StrokeStyleProperties
{
    public CapStyle StartCap;
    public CapStyle EndCap;
    public DashStyle DashStyle;
}

public struct RoundedRectangle
{
    public RawRectF Rect;
    public float RadiusX;
    public float RadiusY;

    public RoundedRectangle(RawRectF rect, float radiusX, float radiusY)
    {
        Rect = rect;
        RadiusX = radiusX;
        RadiusY = radiusY;
    }
}

public static class D2D1
{
    public static T D2D1CreateFactory<T>() where T : ID2D1Factory => Activator.CreateInstance<T>();
}

public class ID2D1Resource : IDisposable
{
    public void Dispose() { }
}

public class ID2D1Factory : ID2D1Resource
{
    public ID2D1DCRenderTarget CreateDCRenderTarget(RenderTargetProperties renderTargetProperties) => new();

    /// <summary>A target that draws into a DXGI surface, such as a swap chain's back buffer.</summary>
    public ID2D1RenderTarget CreateDxgiSurfaceRenderTarget(IDXGISurface dxgiSurface, RenderTargetProperties renderTargetProperties) => new();

    public ID2D1StrokeStyle CreateStrokeStyle(StrokeStyleProperties strokeStyleProperties, float[] dashes) => new();
}

public class ID2D1Brush : ID2D1Resource
{
    public float Opacity { get; set; } = 1f;
}

public class ID2D1SolidColorBrush : ID2D1Brush { }

public class ID2D1StrokeStyle : ID2D1Resource { }

public class ID2D1RenderTarget : ID2D1Resource
{
    public Vector2 Dpi { get; set; }
    public AntialiasMode AntialiasMode { get; set; }

    public ID2D1SolidColorBrush CreateSolidColorBrush(Color4 color) => new();

    public void BeginDraw() { }
    public void EndDraw() { }
    public void Clear(Color4? clearColor) { }
    public void PushAxisAlignedClip(RawRectF clipRect, AntialiasMode antialiasMode) { }
    public void PopAxisAlignedClip() { }
    public void FillRectangle(RawRectF rect, ID2D1Brush brush) { }
    public void FillRoundedRectangle(RoundedRectangle roundedRect, ID2D1Brush brush) { }
    public void DrawLine(Vector2 point0, Vector2 point1, ID2D1Brush brush, float strokeWidth, ID2D1StrokeStyle? strokeStyle = null) { }
    public void DrawText(string text, IDWriteTextFormat textFormat, RawRectF layoutRect, ID2D1Brush defaultFillBrush) { }
}

/// <summary>A target that draws into a GDI device context's bitmap.</summary>
public class ID2D1DCRenderTarget : ID2D1RenderTarget
{
    public void BindDC(nint hDC, RawRect subRect) { }
}
