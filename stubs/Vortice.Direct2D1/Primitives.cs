// Stand-in for the rectangle and colour types of the Direct2D renderer's library (Vortice; not
// served here): only what AlmeVan's Direct2D overlay calls.
namespace Vortice
{
    public struct RawRect
    {
        public int Left, Top, Right, Bottom;

        public RawRect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    public struct RawRectF
    {
        public float Left, Top, Right, Bottom;

        public RawRectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}

namespace Vortice.Mathematics
{
    /// <summary>A colour with float channels from 0 to 1.</summary>
    public readonly struct Color4
    {
        public Color4(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public float R { get; }
        public float G { get; }
        public float B { get; }
        public float A { get; }
    }
}
