// Stand-in for DirectWrite's text formats (Vortice.DirectWrite, part of the Direct2D renderer;
// not served here): only what AlmeVan's Direct2D overlay calls, in the library's shapes. A format
// keeps the wrapping and alignment set on it.
namespace Vortice.DirectWrite;

public enum FontWeight { Normal = 400, Bold = 700 }
public enum FontStyle { Normal }
public enum WordWrapping { NoWrap = 1 }
public enum TextAlignment { Leading, Trailing }

public static class DWrite
{
    public static T DWriteCreateFactory<T>() where T : IDWriteFactory => Activator.CreateInstance<T>();
}

public class IDWriteFactory : IDisposable
{
    public IDWriteTextFormat CreateTextFormat(string fontFamilyName, FontWeight fontWeight, FontStyle fontStyle, float fontSize) => new();

    public void Dispose() { }
}

public class IDWriteTextFormat : IDisposable
{
    public WordWrapping WordWrapping { get; set; }
    public TextAlignment TextAlignment { get; set; }

    public void Dispose() { }
}
