// Stands in for the differences library's colour: alpha, red, green and blue, compared by value.
namespace Codice.CM.Client.Differences.Graphic
{
    public class ArgbColor
    {
        public int A { get; private set; }
        public int R { get; private set; }
        public int G { get; private set; }
        public int B { get; private set; }

        public ArgbColor(int a, int r, int g, int b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public override bool Equals(object obj)
        {
            ArgbColor other = obj as ArgbColor;
            return other != null && A == other.A && R == other.R && G == other.G && B == other.B;
        }

        public override int GetHashCode()
        {
            return (A << 24) | ((R & 0xff) << 16) | ((G & 0xff) << 8) | (B & 0xff);
        }
    }
}
