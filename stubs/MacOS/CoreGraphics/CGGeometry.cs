// Stand-in for Apple's CoreGraphics geometry types: plain values, no drawing.
#pragma warning disable CS8981 // lower-case alias, as in Apple's SDK
global using nfloat = System.Runtime.InteropServices.NFloat;

namespace CoreGraphics;

public struct CGRect
{
    public CGRect(nfloat x, nfloat y, nfloat width, nfloat height)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    public nfloat X { get; set; }

    public nfloat Y { get; set; }

    public nfloat Width { get; set; }

    public nfloat Height { get; set; }

    internal bool Contains(nfloat x, nfloat y) => x >= X && x < X + Width && y >= Y && y < Y + Height;
}

public struct CGSize
{
    public CGSize(nfloat width, nfloat height)
    {
        Width = width;
        Height = height;
    }

    public nfloat Width { get; set; }

    public nfloat Height { get; set; }
}

public struct CGPoint
{
    public CGPoint(nfloat x, nfloat y)
    {
        X = x;
        Y = y;
    }

    public nfloat X { get; set; }

    public nfloat Y { get; set; }
}
