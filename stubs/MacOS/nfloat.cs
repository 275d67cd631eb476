// Stand-in for the macOS binding's nfloat (System.nfloat): the native floating point type of
// CoreGraphics, here a double with the binding's conversions.
namespace System
{
    public struct nfloat
    {
        readonly double value;

        public nfloat(double value)
        {
            this.value = value;
        }

        public static implicit operator nfloat(int value) => new nfloat(value);
        public static implicit operator nfloat(float value) => new nfloat(value);
        public static explicit operator nfloat(double value) => new nfloat(value);
        public static implicit operator double(nfloat value) => value.value;

        public static nfloat operator +(nfloat a, nfloat b) => new nfloat(a.value + b.value);
        public static nfloat operator -(nfloat a, nfloat b) => new nfloat(a.value - b.value);
        public static nfloat operator *(nfloat a, nfloat b) => new nfloat(a.value * b.value);

        public override string ToString() => value.ToString();
    }
}
