// Stands in for the diff library's colour settings: the colours that added, deleted, changed and conflicting lines are painted in.
using Avalonia.Media;

namespace Codice.CM.Client.Differences.Graphic
{
    public class ColorConfiguration
    {
        public static ColorConfiguration Value { get { return mValue; } }

        public Color AddedColor { get; set; }
        public Color DeletedColor { get; set; }
        public Color ChangedColor { get; set; }
        public Color ConflictColor { get; set; }

        static readonly ColorConfiguration mValue = new ColorConfiguration
        {
            AddedColor = Color.FromArgb(70, 60, 180, 75),
            DeletedColor = Color.FromArgb(70, 220, 50, 50),
            ChangedColor = Color.FromArgb(70, 60, 120, 220),
            ConflictColor = Color.FromArgb(90, 240, 150, 20)
        };
    }
}
