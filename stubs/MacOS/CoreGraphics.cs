// Stand-in for the macOS CoreGraphics binding: the point, size and rectangle values.
using System;

namespace CoreGraphics
{
    public struct CGPoint
    {
        public static readonly CGPoint Empty;

        public CGPoint(nfloat x, nfloat y)
        {
            X = x;
            Y = y;
        }

        public nfloat X { get; set; }
        public nfloat Y { get; set; }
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

    public struct CGRect
    {
        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height)
        {
            Location = new CGPoint(x, y);
            Size = new CGSize(width, height);
        }

        public CGRect(CGPoint location, CGSize size)
        {
            Location = location;
            Size = size;
        }

        public CGPoint Location { get; set; }
        public CGSize Size { get; set; }
        /// <summary>
        /// Read-only in this stub, unlike the binding's CGRect, which lets X, Y, Width and Height
        /// be set directly.
        /// </summary>
        public nfloat X => Location.X;
        public nfloat Y => Location.Y;
        public nfloat Width => Size.Width;
        public nfloat Height => Size.Height;

        public static CGRect FromLTRB(nfloat left, nfloat top, nfloat right, nfloat bottom) => new CGRect(left, top, right - left, bottom - top);

        public nfloat GetMidX() => (nfloat)(X + Width / 2);
        public nfloat GetMidY() => (nfloat)(Y + Height / 2);

        public bool Contains(CGPoint point) => point.X >= X && point.X < X + Width && point.Y >= Y && point.Y < Y + Height;

        /// <summary>
        /// Makes this rectangle the overlap of both; an empty one when they do not overlap.
        /// </summary>
        public void Intersect(CGRect rect)
        {
            var left = Math.Max(X, rect.X);
            var top = Math.Max(Y, rect.Y);
            var right = Math.Min(X + Width, rect.X + rect.Width);
            var bottom = Math.Min(Y + Height, rect.Y + rect.Height);
            this = right < left || bottom < top ? new CGRect() : FromLTRB((nfloat)left, (nfloat)top, (nfloat)right, (nfloat)bottom);
        }
    }
}
