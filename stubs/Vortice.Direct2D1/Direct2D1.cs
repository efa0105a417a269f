// Stand-in for the Direct2D library (Vortice.Direct2D1, a renderer; not served here). It holds
// only the members that AlmeVan's Direct2D overlay calls. Resources keep the values they are made
// with; drawing calls do nothing.
using System.Numerics;
using Vortice.DirectWrite;
using Vortice.Mathematics;

namespace Vortice.Direct2D1;

public enum AntialiasMode { PerPrimitive, Aliased }
public enum AlphaMode { Premultiplied, Ignore }
public enum CapStyle { Flat, Round }
public enum DashStyle { Solid, Custom }

public struct RenderTargetProperties
{
    public AlphaMode AlphaMode;
    public float DpiX;
    public float DpiY;
}

public struct StrokeStyleProperties
{
    public CapStyle StartCap;
    public CapStyle EndCap;
    public CapStyle DashCap;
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
    public static ID2D1Factory D2D1CreateFactory() => new();
}

public class ID2D1Resource : IDisposable
{
    public bool IsDisposed { get; private set; }
    public void Dispose() => IsDisposed = true;
}

public class ID2D1Factory : ID2D1Resource
{
    public ID2D1DCRenderTarget CreateDCRenderTarget(RenderTargetProperties properties) => new(properties);

    public ID2D1HwndRenderTarget CreateHwndRenderTarget(RenderTargetProperties properties, nint hwnd, int width, int height) =>
        new(properties, hwnd, width, height);

    public ID2D1StrokeStyle CreateStrokeStyle(StrokeStyleProperties properties, float[] dashes) => new(properties, dashes);
}

public class ID2D1Brush : ID2D1Resource
{
    public float Opacity { get; set; } = 1f;
}

public class ID2D1SolidColorBrush : ID2D1Brush
{
    public ID2D1SolidColorBrush(Color4 color) => Color = color;
    public Color4 Color { get; set; }
}

public class ID2D1StrokeStyle : ID2D1Resource
{
    public ID2D1StrokeStyle(StrokeStyleProperties properties, float[] dashes)
    {
        Properties = properties;
        Dashes = dashes;
    }

    public StrokeStyleProperties Properties { get; }
    public float[] Dashes { get; }
}

public class ID2D1RenderTarget : ID2D1Resource
{
    public ID2D1RenderTarget(RenderTargetProperties properties)
    {
        Properties = properties;
        Dpi = new Vector2(properties.DpiX, properties.DpiY);
    }

    public RenderTargetProperties Properties { get; }
    public Vector2 Dpi { get; set; }
    public AntialiasMode AntialiasMode { get; set; }

    public ID2D1SolidColorBrush CreateSolidColorBrush(Color4 color) => new(color);

    public void BeginDraw() { }
    public void EndDraw() { }
    public void Clear(Color4 color) { }
    public void PushAxisAlignedClip(RawRectF clip, AntialiasMode mode) { }
    public void PopAxisAlignedClip() { }
    public void FillRectangle(RawRectF rect, ID2D1Brush brush) { }
    public void FillRoundedRectangle(RoundedRectangle rect, ID2D1Brush brush) { }
    public void DrawLine(Vector2 from, Vector2 to, ID2D1Brush brush, float width, ID2D1StrokeStyle? style = null) { }
    public void DrawText(string text, IDWriteTextFormat format, RawRectF layout, ID2D1Brush brush) { }
}

/// <summary>A target that draws into a GDI device context's bitmap.</summary>
public class ID2D1DCRenderTarget : ID2D1RenderTarget
{
    public ID2D1DCRenderTarget(RenderTargetProperties properties) : base(properties) { }

    public nint Hdc { get; private set; }
    public RawRect Bounds { get; private set; }

    public void BindDC(nint hdc, RawRect bounds)
    {
        Hdc = hdc;
        Bounds = bounds;
    }
}

/// <summary>A target that draws into a window.</summary>
public class ID2D1HwndRenderTarget : ID2D1RenderTarget
{
    public ID2D1HwndRenderTarget(RenderTargetProperties properties, nint hwnd, int width, int height) : base(properties)
    {
        Hwnd = hwnd;
        Width = width;
        Height = height;
    }

    public nint Hwnd { get; }
    public int Width { get; private set; }
    public int Height { get; private set; }

    public void Resize(int width, int height)
    {
        Width = width;
        Height = height;
    }
}
