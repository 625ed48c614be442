// Stand-in for the UI library's colour helpers: a colour to and from a signed 32-bit ARGB value,
// a brighter tone of a colour.
namespace Avalonia.Media
{
    public static class ColorExtensions
    {
        public static int ToArgb(this Color color)
        {
            return unchecked((int)color.ToUInt32());
        }

        // amount 0..1: how far each channel moves towards white
        public static Color Brighten(this Color color, double amount)
        {
            return Color.FromArgb(
                color.A,
                (byte)(color.R + (255 - color.R) * amount),
                (byte)(color.G + (255 - color.G) * amount),
                (byte)(color.B + (255 - color.B) * amount));
        }

        public static Color FromArgb(int argb)
        {
            return Color.FromUInt32(unchecked((uint)argb));
        }
    }
}
