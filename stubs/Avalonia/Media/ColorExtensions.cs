// Stand-in for the UI library's colour helpers: a colour to and from a signed 32-bit ARGB value.
namespace Avalonia.Media
{
    public static class ColorExtensions
    {
        public static int ToArgb(this Color color)
        {
            return unchecked((int)color.ToUInt32());
        }

        public static Color FromArgb(int argb)
        {
            return Color.FromUInt32(unchecked((uint)argb));
        }
    }
}
