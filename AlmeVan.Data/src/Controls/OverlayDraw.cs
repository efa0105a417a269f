/*
 * Paints the Direct2D overlay's shapes and text in logical units; the target's DPI turns them into
 * device pixels. Text is drawn through DirectWrite formats and measured with WPF's text engine over
 * the same font, so Measure and Text agree. Brushes belong to one target and are dropped when the
 * target changes.
 */
using System.Globalization;
using System.Numerics;
using System.Windows;
using System.Windows.Media;
using Vortice;
using Vortice.Direct2D1;
using Vortice.DirectWrite;
using Vortice.Mathematics;
using FontStyle = Vortice.DirectWrite.FontStyle;
using FontWeight = Vortice.DirectWrite.FontWeight;
using TextAlignment = Vortice.DirectWrite.TextAlignment;
using DashStyle = Vortice.Direct2D1.DashStyle;

namespace AlmeVan.Data.Controls;

public sealed class OverlayDraw : IDisposable
{
    private const string FontName = "Segoe UI";
    private static readonly FontFamily Family = new(FontName);
    private static readonly Typeface RegularFace = new(Family, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
    private static readonly Typeface BoldFace = new(Family, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);

    private readonly IDWriteFactory _dwrite = DWrite.DWriteCreateFactory<IDWriteFactory>();
    private readonly Dictionary<(double Size, bool Bold, TextAlignment Align), IDWriteTextFormat> _formats = new();
    private readonly Dictionary<uint, ID2D1SolidColorBrush> _brushes = new();
    private readonly ID2D1StrokeStyle _dash;
    private readonly ID2D1StrokeStyle _round;
    private ID2D1RenderTarget? _target;

    public OverlayDraw(ID2D1Factory factory)
    {
        _dash = factory.CreateStrokeStyle(new StrokeStyleProperties { DashStyle = DashStyle.Custom }, new[] { 3f, 3f });
        _round = factory.CreateStrokeStyle(new StrokeStyleProperties { StartCap = CapStyle.Round, EndCap = CapStyle.Round }, Array.Empty<float>());
    }

    public ID2D1RenderTarget? Target
    {
        get => _target;
        set
        {
            if (ReferenceEquals(value, _target)) return;
            DisposeBrushes();
            _target = value;
        }
    }

    /// <summary>Multiplies the alpha of everything drawn, 0 to 1.</summary>
    public double Opacity { get; set; } = 1.0;

    /// <summary>Starts a frame: antialiased shapes, every brush at this frame's opacity.</summary>
    public void BeginFrame()
    {
        _target!.AntialiasMode = AntialiasMode.PerPrimitive;
        foreach (var brush in _brushes.Values)
            brush.Opacity = (float)Opacity;
    }

    /// <summary>Width and height of one line of text.</summary>
    public (float, float) Measure(string? text, double size, bool bold)
    {
        var ft = new FormattedText(text ?? string.Empty, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            bold ? BoldFace : RegularFace, size, Brushes.White, 1.0);
        return ((float)ft.WidthIncludingTrailingWhitespace, (float)ft.Height);
    }

    public float LineHeight(double size, bool bold = false) => Measure("Ag", size, bold).Item2;

    public float Width(string? text, double size) => Measure(text, size, false).Item1;

    public void Text(string? text, double size, bool bold, uint color, float x, float y, float maxWidth) =>
        _target!.DrawText(text ?? string.Empty, Format(size, bold, TextAlignment.Leading),
            new RawRectF(x, y, x + maxWidth, y + LineHeight(size, bold)), Brush(color));

    /// <summary>Text whose right edge sits at <paramref name="right"/>, inside a box of that width.</summary>
    public void TextRight(string? text, double size, bool bold, uint color, float right, float y, float width) =>
        _target!.DrawText(text ?? string.Empty, Format(size, bold, TextAlignment.Trailing),
            new RawRectF(right - width, y, right, y + LineHeight(size, bold)), Brush(color));

    public void Rect(float x, float y, float width, float height, uint color) =>
        _target!.FillRectangle(new RawRectF(x, y, x + width, y + height), Brush(color));

    public void RoundedRect(float x, float y, float width, float height, float radius, uint color) =>
        _target!.FillRoundedRectangle(new RoundedRectangle(new RawRectF(x, y, x + width, y + height), radius, radius), Brush(color));

    public void Polyline(Vector2[] points, uint color, float thickness)
    {
        var brush = Brush(color);
        for (var i = 1; i < points.Length; i++)
            _target!.DrawLine(points[i - 1], points[i], brush, thickness, _round);
    }

    /// <summary>A one-unit horizontal dashed line from x0 to x1.</summary>
    public void DashedLine(float x0, float x1, float y, uint color) =>
        _target!.DrawLine(new Vector2(x0, y), new Vector2(x1, y), Brush(color), 1f, _dash);

    private IDWriteTextFormat Format(double size, bool bold, TextAlignment align)
    {
        if (!_formats.TryGetValue((size, bold, align), out var format))
        {
            format = _dwrite.CreateTextFormat(FontName, bold ? FontWeight.Bold : FontWeight.Normal, FontStyle.Normal, (float)size);
            format.WordWrapping = WordWrapping.NoWrap;
            format.TextAlignment = align;
            _formats[(size, bold, align)] = format;
        }
        return format;
    }

    /// <summary>A brush for a packed ARGB colour (alpha in the top byte).</summary>
    private ID2D1SolidColorBrush Brush(uint argb)
    {
        if (!_brushes.TryGetValue(argb, out var brush))
        {
            brush = _target!.CreateSolidColorBrush(new Color4(
                ((argb >> 16) & 0xFF) / 255f, ((argb >> 8) & 0xFF) / 255f, (argb & 0xFF) / 255f, (argb >> 24) / 255f));
            _brushes[argb] = brush;
        }
        brush.Opacity = (float)Opacity;
        return brush;
    }

    private void DisposeBrushes()
    {
        foreach (var brush in _brushes.Values) brush.Dispose();
        _brushes.Clear();
    }

    public void Dispose()
    {
        DisposeBrushes();
        foreach (var format in _formats.Values) format.Dispose();
        _formats.Clear();
        _dash.Dispose();
        _round.Dispose();
        _dwrite.Dispose();
    }
}
