/*
 * The Direct2D overlay's window drawn by the GPU: a Direct3D 11 device of its own renders into a
 * flip-model swap chain made for composition, with premultiplied alpha, which DirectComposition
 * binds to the window. DWM composes it with per-pixel alpha and no GDI bitmap copy, so it may
 * promote it to a hardware overlay plane (MPO). Direct2D draws into the swap chain's back buffer.
 * The back buffer is not kept between frames, so every frame is drawn whole. Without a Direct3D 11
 * device or DWM composition the constructor throws and OverlayView takes OverlaySurface.
 */
using System.Runtime.InteropServices;
using AlmeVan.Data.Interfaces;
using Vortice;
using Vortice.DCommon;
using Vortice.Direct2D1;
using Vortice.Direct3D;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Vortice.Mathematics;
using AlphaMode = Vortice.DCommon.AlphaMode;

namespace AlmeVan.Data.Controls;

public sealed class OverlaySurfaceMpo : IOverlaySurface
{
    private readonly ID3D11Device _device;
    private readonly IDXGIDevice _dxgiDevice;
    private readonly IDXGISwapChain1 _swapChain;
    private readonly OverlayComposition _composition;
    private ID2D1RenderTarget? _target;
    private int _width;
    private int _height;

    public OverlaySurfaceMpo()
    {
        Handle = OverlayNative.CreateOverlayWindow();
        try
        {
            // Click-through needs the layered style; a constant full alpha leaves the pixels to DWM.
            OverlayNative.SetLayeredWindowAttributes(Handle, 0, 255, OverlayNative.LWA_ALPHA);
            var margins = new OverlayNative.MARGINS { Left = -1, Right = -1, Top = -1, Bottom = -1 };
            Marshal.ThrowExceptionForHR(OverlayNative.DwmExtendFrameIntoClientArea(Handle, ref margins));
            D3D11.D3D11CreateDevice(null, DriverType.Hardware, DeviceCreationFlags.BgraSupport, null, out var device).CheckError();
            _device = device!;
            _dxgiDevice = _device.QueryInterface<IDXGIDevice>();
            using (var adapter = _dxgiDevice.GetAdapter())
            using (var dxgiFactory = adapter.GetParent<IDXGIFactory2>())
            {
                // The buffers get the panel's size on the first BeginDraw.
                _swapChain = dxgiFactory.CreateSwapChainForComposition(_dxgiDevice, new SwapChainDescription1
                {
                    Width = 1,
                    Height = 1,
                    Format = Format.B8G8R8A8_UNorm,
                    SampleDescription = new SampleDescription(1, 0),
                    BufferUsage = Usage.RenderTargetOutput,
                    BufferCount = 2,
                    Scaling = Scaling.Stretch,
                    SwapEffect = SwapEffect.FlipSequential,
                    AlphaMode = Vortice.DXGI.AlphaMode.Premultiplied,
                });
            }
            _composition = new OverlayComposition(_dxgiDevice.NativePointer, Handle, _swapChain.NativePointer);
            Factory = D2D1.D2D1CreateFactory<ID2D1Factory>();
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    public nint Handle { get; }
    public ID2D1Factory Factory { get; }
    public bool KeepsContent => false;
    public bool IsVisible => OverlayNative.IsWindowVisible(Handle);

    public ID2D1RenderTarget BeginDraw(int width, int height, float dpi, bool fullRepaint)
    {
        if (_target is null || width != _width || height != _height)
        {
            // The target holds the back buffer, which must be let go before the buffers are resized.
            _target?.Dispose();
            _target = null;
            _swapChain.ResizeBuffers(0, (uint)width, (uint)height).CheckError();
            _width = width;
            _height = height;
            using var backBuffer = _swapChain.GetBuffer<IDXGISurface>(0);
            _target = Factory.CreateDxgiSurfaceRenderTarget(backBuffer, new RenderTargetProperties
            {
                PixelFormat = new PixelFormat(Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied), DpiX = 96, DpiY = 96,
            });
        }
        _target.Dpi = new System.Numerics.Vector2(dpi, dpi);
        _target.BeginDraw();
        _target.Clear(new Color4(0f, 0f, 0f, 0f));
        return _target;
    }

    public void EndDraw(int left, int top, int width, int height, RawRect? dirty)
    {
        _target!.EndDraw();
        _swapChain.Present(1).CheckError();
        OverlayNative.SetWindowPos(Handle, 0, left, top, width, height, OverlayNative.SWP_NOZORDER | OverlayNative.SWP_NOACTIVATE);
    }

    public void Show() => OverlayNative.ShowWindow(Handle, OverlayNative.SW_SHOWNOACTIVATE);

    public void Hide() => OverlayNative.ShowWindow(Handle, OverlayNative.SW_HIDE);

    /// <summary>The GPU thread priority of this surface's own DXGI device, -7 to 7.</summary>
    public void SetGpuPriority(int priority) => _dxgiDevice.SetGPUThreadPriority(priority).CheckError();

    public void Dispose()
    {
        // The constructor calls this too when it fails, so any resource may still be missing.
        _target?.Dispose();
        _composition?.Dispose();
        _swapChain?.Dispose();
        _dxgiDevice?.Dispose();
        _device?.Dispose();
        OverlayNative.DestroyWindow(Handle);
        Factory?.Dispose();
    }
}

/// <summary>
/// DirectComposition (dcomp.dll, COM through its vtable): a device on the DXGI device, a target
/// for the window and one visual whose content is the swap chain, committed once.
/// </summary>
internal sealed unsafe class OverlayComposition : IDisposable
{
    private static readonly Guid IID_IDCompositionDevice = new("c37ea93a-e7aa-450d-b16f-9746cb0407f3");

    // vtable slots: IUnknown 0-2; IDCompositionDevice Commit 3, CreateTargetForHwnd 6,
    // CreateVisual 7; IDCompositionTarget SetRoot 3; IDCompositionVisual SetContent 15.
    private const int SlotRelease = 2, SlotCommit = 3, SlotCreateTargetForHwnd = 6, SlotCreateVisual = 7,
        SlotSetRoot = 3, SlotSetContent = 15;

    [DllImport("dcomp.dll")]
    private static extern int DCompositionCreateDevice(nint dxgiDevice, in Guid iid, out nint device);

    private nint _device;
    private nint _target;
    private nint _visual;

    public OverlayComposition(nint dxgiDevice, nint hwnd, nint swapChain)
    {
        try
        {
            Marshal.ThrowExceptionForHR(DCompositionCreateDevice(dxgiDevice, IID_IDCompositionDevice, out _device));
            nint target, visual;
            // topmost = TRUE: the visual sits above the window's own (empty) content.
            Marshal.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<nint, nint, int, nint*, int>)Slot(_device, SlotCreateTargetForHwnd))(_device, hwnd, 1, &target));
            _target = target;
            Marshal.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<nint, nint*, int>)Slot(_device, SlotCreateVisual))(_device, &visual));
            _visual = visual;
            Marshal.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<nint, nint, int>)Slot(_visual, SlotSetContent))(_visual, swapChain));
            Marshal.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<nint, nint, int>)Slot(_target, SlotSetRoot))(_target, _visual));
            Marshal.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<nint, int>)Slot(_device, SlotCommit))(_device));
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    private static nint Slot(nint obj, int index) => (*(nint**)obj)[index];

    private static void Release(nint obj)
    {
        if (obj != 0) ((delegate* unmanaged[Stdcall]<nint, uint>)Slot(obj, SlotRelease))(obj);
    }

    public void Dispose()
    {
        Release(_visual);
        Release(_target);
        Release(_device);
        _visual = _target = _device = 0;
    }
}
