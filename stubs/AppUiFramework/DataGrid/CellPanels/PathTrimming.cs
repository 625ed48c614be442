// Stands in for the UI framework's path shortening: drops leading path parts (keeping the
// root and the name) and puts an ellipsis in their place until the text fits a width.
using Avalonia.Controls;
using Avalonia.Media;

namespace AppUiFramework.DataGrid.CellPanels
{
    public interface ICalcTextSize
    {
        double GetWidth(string text);
    }

    public class CalcTextSize : ICalcTextSize
    {
        public CalcTextSize(TextBlock textBlock)
        {
            mTextBlock = textBlock;
        }

        public double GetWidth(string text)
        {
            FormattedText formatted = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(mTextBlock.FontFamily, mTextBlock.FontStyle, mTextBlock.FontWeight),
                mTextBlock.FontSize,
                null);
            return formatted.WidthIncludingTrailingWhitespace;
        }

        readonly TextBlock mTextBlock;
    }

    public static class PathTrimming
    {
        public static string TruncatePath(
            string path, float width, ICalcTextSize calcTextSize, ref bool wasTrimmed)
        {
            wasTrimmed = false;

            if (calcTextSize.GetWidth(path) <= width)
                return path;

            wasTrimmed = true;
            string[] parts = path.Split('/');

            // "/a/b/c" gives ["", "a", "b", "c"]: keep the first part and the name, drop the middle.
            for (int dropped = 1; dropped < parts.Length - 1; dropped++)
            {
                string candidate = parts[0] + "/" + ELLIPSIS + "/" +
                    string.Join("/", parts, dropped + 1, parts.Length - dropped - 1);

                if (calcTextSize.GetWidth(candidate) <= width)
                    return candidate;
            }

            string name = parts[parts.Length - 1];

            for (int length = name.Length - 1; length > 0; length--)
            {
                string candidate = ELLIPSIS + name.Substring(name.Length - length);

                if (calcTextSize.GetWidth(candidate) <= width)
                    return candidate;
            }

            return ELLIPSIS;
        }

        const string ELLIPSIS = "...";
    }
}
