// Stands in for Android.Graphics.Color (Mono.Android): an ARGB colour, usable as the int Android takes.
namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int r, int g, int b, int a)
        {
            _argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
        }

        public int ToArgb()
        {
            return _argb;
        }

        public static implicit operator int(Color color)
        {
            return color._argb;
        }
    }
}
