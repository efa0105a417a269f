/*
 * The Direct2D overlay's window: a click-through, topmost layered window that never takes focus.
 * Direct2D draws into a 32-bit DIB section through a DC render target, and
 * UpdateLayeredWindowIndirect puts the bitmap on screen with per-pixel alpha at the panel's
 * position. The DIB keeps its pixels between frames, so a partial frame updates only its dirty
 * rectangle.
 */
using System.Runtime.InteropServices;
using AlmeVan.Data.Interfaces;
using Vortice;
using Vortice.DCommon;
using Vortice.Direct2D1;
using Vortice.Mathematics;

namespace AlmeVan.Data.Controls;

public sealed unsafe class OverlaySurface : IOverlaySurface
{
    private readonly ID2D1DCRenderTarget _target;
    private readonly nint _screenDc;
    private readonly nint _memDc;
    private nint _bitmap;
    private nint _oldBitmap;
    private int _width;
    private int _height;

    public OverlaySurface()
    {
        Handle = OverlayNative.CreateOverlayWindow();
        Factory = D2D1.D2D1CreateFactory<ID2D1Factory>();
        _target = Factory.CreateDCRenderTarget(new RenderTargetProperties
        {
            PixelFormat = new PixelFormat(Vortice.DXGI.Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied), DpiX = 96, DpiY = 96,
        });
        _screenDc = OverlayNative.GetDC(0);
        _memDc = OverlayNative.CreateCompatibleDC(_screenDc);
    }

    public nint Handle { get; }
    public ID2D1Factory Factory { get; }
    public bool KeepsContent => true;
    public bool IsVisible => OverlayNative.IsWindowVisible(Handle);

    public ID2D1RenderTarget BeginDraw(int width, int height, float dpi, bool fullRepaint)
    {
        if (_bitmap == 0 || width != _width || height != _height)
        {
            ReleaseBitmap();
            var header = new OverlayNative.BITMAPINFOHEADER
            {
                biSize = (uint)sizeof(OverlayNative.BITMAPINFOHEADER),
                biWidth = width,
                // A negative height makes the DIB top-down, like the layered window's surface.
                biHeight = -height,
                biPlanes = 1,
                biBitCount = 32,
            };
            _bitmap = OverlayNative.CreateDIBSection(_screenDc, ref header, 0, out _, 0, 0);
            if (_bitmap == 0) throw new InvalidOperationException("CreateDIBSection failed.");
            _oldBitmap = OverlayNative.SelectObject(_memDc, _bitmap);
            _width = width;
            _height = height;
            fullRepaint = true;
        }

        _target.BindDC(_memDc, new RawRect(0, 0, width, height));
        _target.Dpi = new System.Numerics.Vector2(dpi, dpi);
        _target.BeginDraw();
        if (fullRepaint)
            _target.Clear(new Color4(0f, 0f, 0f, 0f));
        return _target;
    }

    public void EndDraw(int left, int top, int width, int height, RawRect? dirty)
    {
        _target.EndDraw();
        var dst = new OverlayNative.POINT { X = left, Y = top };
        var size = new OverlayNative.SIZE { cx = width, cy = height };
        var src = new OverlayNative.POINT();
        var blend = new OverlayNative.BLENDFUNCTION { SourceConstantAlpha = 255, AlphaFormat = OverlayNative.AC_SRC_ALPHA };
        var rect = dirty ?? default;
        var info = new OverlayNative.UPDATELAYEREDWINDOWINFO
        {
            cbSize = (uint)sizeof(OverlayNative.UPDATELAYEREDWINDOWINFO),
            pptDst = &dst,
            psize = &size,
            hdcSrc = _memDc,
            pptSrc = &src,
            pblend = &blend,
            dwFlags = OverlayNative.ULW_ALPHA,
            prcDirty = dirty.HasValue ? &rect : null,
        };
        OverlayNative.UpdateLayeredWindowIndirect(Handle, ref info);
    }

    public void Show() => OverlayNative.ShowWindow(Handle, OverlayNative.SW_SHOWNOACTIVATE);

    public void Hide() => OverlayNative.ShowWindow(Handle, OverlayNative.SW_HIDE);

    /// <summary>
    /// Like the WPF overlay, this surface has no device of its own: the DC target renders through
    /// GDI interop and exposes no DXGI device whose GPU thread priority could be set, so the value
    /// has nothing to apply to here.
    /// </summary>
    public void SetGpuPriority(int priority) { }

    private void ReleaseBitmap()
    {
        if (_bitmap == 0) return;
        OverlayNative.SelectObject(_memDc, _oldBitmap);
        OverlayNative.DeleteObject(_bitmap);
        _bitmap = 0;
    }

    public void Dispose()
    {
        _target.Dispose();
        ReleaseBitmap();
        OverlayNative.DeleteDC(_memDc);
        OverlayNative.ReleaseDC(0, _screenDc);
        OverlayNative.DestroyWindow(Handle);
        Factory.Dispose();
    }
}

/// <summary>The user32/gdi32/dwmapi calls of the overlay surfaces.</summary>
internal static unsafe class OverlayNative
{
    private const string ClassName = "AlmeVanOverlaySurface";
    private const uint WS_POPUP = 0x80000000;
    private const uint WS_EX_TOPMOST = 0x8, WS_EX_TRANSPARENT = 0x20, WS_EX_TOOLWINDOW = 0x80,
        WS_EX_LAYERED = 0x80000, WS_EX_NOACTIVATE = 0x08000000;
    public const int SW_HIDE = 0, SW_SHOWNOACTIVATE = 4;
    public const uint SWP_NOZORDER = 0x4, SWP_NOACTIVATE = 0x10;
    public const uint ULW_ALPHA = 2, LWA_ALPHA = 2;
    public const byte AC_SRC_ALPHA = 1;
    private static ushort _classAtom;

    [StructLayout(LayoutKind.Sequential)] public struct POINT { public int X, Y; }
    [StructLayout(LayoutKind.Sequential)] public struct SIZE { public int cx, cy; }
    [StructLayout(LayoutKind.Sequential)] public struct MARGINS { public int Left, Right, Top, Bottom; }

    [StructLayout(LayoutKind.Sequential)]
    public struct BLENDFUNCTION { public byte BlendOp, BlendFlags, SourceConstantAlpha, AlphaFormat; }

    [StructLayout(LayoutKind.Sequential)]
    public struct BITMAPINFOHEADER
    {
        public uint biSize;
        public int biWidth, biHeight;
        public ushort biPlanes, biBitCount;
        public uint biCompression, biSizeImage;
        public int biXPelsPerMeter, biYPelsPerMeter;
        public uint biClrUsed, biClrImportant;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct UPDATELAYEREDWINDOWINFO
    {
        public uint cbSize;
        public nint hdcDst;
        public POINT* pptDst;
        public SIZE* psize;
        public nint hdcSrc;
        public POINT* pptSrc;
        public uint crKey;
        public BLENDFUNCTION* pblend;
        public uint dwFlags;
        public RawRect* prcDirty;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WNDCLASSEXW
    {
        public uint cbSize, style;
        public nint lpfnWndProc;
        public int cbClsExtra, cbWndExtra;
        public nint hInstance, hIcon, hCursor, hbrBackground;
        public string? lpszMenuName;
        public string lpszClassName;
        public nint hIconSm;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern ushort RegisterClassExW(ref WNDCLASSEXW wc);
    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern nint CreateWindowExW(uint exStyle, string className, string windowName, uint style,
        int x, int y, int width, int height, nint parent, nint menu, nint instance, nint param);
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)] private static extern nint GetModuleHandleW(string? name);
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)] private static extern nint LoadLibraryW(string name);
    [DllImport("kernel32.dll", CharSet = CharSet.Ansi)] private static extern nint GetProcAddress(nint module, string name);
    [DllImport("user32.dll")] public static extern bool DestroyWindow(nint hwnd);
    [DllImport("user32.dll")] public static extern bool ShowWindow(nint hwnd, int cmd);
    [DllImport("user32.dll")] public static extern bool IsWindowVisible(nint hwnd);
    [DllImport("user32.dll")] public static extern bool SetWindowPos(nint hwnd, nint after, int x, int y, int cx, int cy, uint flags);
    [DllImport("user32.dll")] public static extern bool SetLayeredWindowAttributes(nint hwnd, uint key, byte alpha, uint flags);
    [DllImport("user32.dll")] public static extern bool UpdateLayeredWindowIndirect(nint hwnd, ref UPDATELAYEREDWINDOWINFO info);
    [DllImport("user32.dll")] public static extern nint GetDC(nint hwnd);
    [DllImport("user32.dll")] public static extern int ReleaseDC(nint hwnd, nint hdc);
    [DllImport("gdi32.dll")] public static extern nint CreateCompatibleDC(nint hdc);
    [DllImport("gdi32.dll")] public static extern bool DeleteDC(nint hdc);
    [DllImport("gdi32.dll")] public static extern nint SelectObject(nint hdc, nint obj);
    [DllImport("gdi32.dll")] public static extern bool DeleteObject(nint obj);
    [DllImport("gdi32.dll")]
    public static extern nint CreateDIBSection(nint hdc, ref BITMAPINFOHEADER header, uint usage, out nint bits, nint section, uint offset);
    [DllImport("dwmapi.dll")] public static extern int DwmExtendFrameIntoClientArea(nint hwnd, ref MARGINS margins);

    /// <summary>A hidden, click-through, topmost tool window that never takes focus.</summary>
    public static nint CreateOverlayWindow()
    {
        var instance = GetModuleHandleW(null);
        if (_classAtom == 0)
        {
            var wc = new WNDCLASSEXW
            {
                cbSize = (uint)Marshal.SizeOf<WNDCLASSEXW>(),
                lpfnWndProc = GetProcAddress(LoadLibraryW("user32.dll"), "DefWindowProcW"),
                hInstance = instance,
                lpszClassName = ClassName,
            };
            _classAtom = RegisterClassExW(ref wc);
            if (_classAtom == 0) throw new System.ComponentModel.Win32Exception();
        }
        var hwnd = CreateWindowExW(WS_EX_LAYERED | WS_EX_TRANSPARENT | WS_EX_TOPMOST | WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE,
            ClassName, "AlmeVan overlay", WS_POPUP, 0, 0, 1, 1, 0, 0, instance, 0);
        if (hwnd == 0) throw new System.ComponentModel.Win32Exception();
        return hwnd;
    }
}
