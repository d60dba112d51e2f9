// Stand-in for iOS's CoreGraphics and CoreAnimation: plain geometry values and layer properties.
namespace CoreGraphics
{
    public struct CGPoint(nfloat x, nfloat y)
    {
        public nfloat X = x, Y = y;
        public static readonly CGPoint Empty = default;
    }

    public struct CGSize(nfloat width, nfloat height)
    {
        public nfloat Width = width, Height = height;
        public static readonly CGSize Empty = default;
    }

    public struct CGRect
    {
        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height) { Location = new CGPoint(x, y); Size = new CGSize(width, height); }
        public CGRect(CGPoint location, CGSize size) { Location = location; Size = size; }
        public CGPoint Location;
        public CGSize Size;
        public nfloat X => Location.X;
        public nfloat Y => Location.Y;
        public nfloat Width => Size.Width;
        public nfloat Height => Size.Height;
        public nfloat GetMidX() => X + Width / 2;
        public nfloat GetMidY() => Y + Height / 2;
        public override string ToString() => $"{{{X}, {Y}, {Width}, {Height}}}";
    }

    public class CGColor(string name)
    {
        public override string ToString() => name;
    }
}

namespace CoreAnimation
{
    using CoreGraphics;

    public class CALayer
    {
        /// <summary>
        /// Plain fields that only hold the values they are given. On iOS these are layer properties
        /// that change how the layer is drawn and can be animated.
        /// </summary>
        public nfloat ShadowRadius, CornerRadius, BorderWidth;
        public float ShadowOpacity;
        public CGColor BorderColor, BackgroundColor;
        public CGSize ShadowOffset;
        public bool AllowsGroupOpacity;
    }
}
