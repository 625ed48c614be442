// Stands in for the diff library's colour settings: the colours of added, deleted, changed and moved code and of conflicts.
using Avalonia.Media;

namespace Codice.CM.Client.Differences.Graphic
{
    public class ColorConfiguration
    {
        public static ColorConfiguration Value { get { return mValue; } }

        public Color AddedColor { get; set; }
        public Color DeletedColor { get; set; }
        public Color ChangedColor { get; set; }
        public Color MovedColor { get; set; }
        public Color ConflictColor { get; set; }

        static readonly ColorConfiguration mValue = new ColorConfiguration
        {
            AddedColor = Color.FromArgb(70, 60, 180, 75),
            DeletedColor = Color.FromArgb(70, 220, 50, 50),
            ChangedColor = Color.FromArgb(70, 60, 120, 220),
            MovedColor = Color.FromArgb(70, 230, 190, 60),
            ConflictColor = Color.FromArgb(90, 240, 150, 20)
        };
    }
}
