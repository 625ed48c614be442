// Stands in for the diff library's colour settings: the colours of added, deleted, changed and moved code and of conflicts.
using Avalonia.Media;

namespace Codice.CM.Client.Differences.Graphic
{
    public class ColorConfiguration
    {
        public static ColorConfiguration Value { get; } = new ColorConfiguration();

        public Color AddedColor = Color.FromRgb(0xC8, 0xEB, 0xC8);
        public Color DeletedColor = Color.FromRgb(0xF5, 0xC8, 0xC8);
        public Color ChangedColor = Color.FromRgb(0xDC, 0xE6, 0xF5);
        public Color MovedColor = Color.FromRgb(0xF5, 0xE6, 0xC3);
        public Color ConflictColor = Color.FromRgb(0xF5, 0xB4, 0x78);
    }
}
