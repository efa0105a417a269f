// Stand-in for DirectWrite's text formats (Vortice.DirectWrite, part of the Direct2D renderer;
// not served here): only what AlmeVan's Direct2D overlay calls. A format keeps its settings.
namespace Vortice.DirectWrite;

public enum FontWeight { Normal = 400, Bold = 700 }
public enum FontStyle { Normal }
public enum WordWrapping { Wrap, NoWrap }
public enum TextAlignment { Leading, Trailing }

public static class DWrite
{
    public static IDWriteFactory DWriteCreateFactory() => new();
}

public class IDWriteFactory : IDisposable
{
    public IDWriteTextFormat CreateTextFormat(string fontFamily, FontWeight weight, FontStyle style, float fontSize) =>
        new(fontFamily, weight, style, fontSize);

    public void Dispose() { }
}

public class IDWriteTextFormat : IDisposable
{
    public IDWriteTextFormat(string fontFamily, FontWeight weight, FontStyle style, float fontSize)
    {
        FontFamilyName = fontFamily;
        FontWeight = weight;
        FontStyle = style;
        FontSize = fontSize;
    }

    public string FontFamilyName { get; }
    public FontWeight FontWeight { get; }
    public FontStyle FontStyle { get; }
    public float FontSize { get; }
    public WordWrapping WordWrapping { get; set; }
    public TextAlignment TextAlignment { get; set; }

    public void Dispose() { }
}
