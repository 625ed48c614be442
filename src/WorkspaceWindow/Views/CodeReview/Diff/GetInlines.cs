/*
 * Builds the text runs for a moved item's path label, with one run per colored column region in
 * the order given. Region colors become background brushes, which are cached so that each color
 * gets one brush.
 */
using System.Collections.Generic;

using Avalonia.Media;
using Avalonia.Controls.Documents;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Diff
{
    internal static class GetInlines
    {
        internal static InlineCollection ForMovedItem(string pathDescription, List<ColorInsideLineTextRegion> movedColors)
        {
            InlineCollection result = new InlineCollection();
            foreach (ColorInsideLineTextRegion region in movedColors)
            {
                result.Add(BuildRunForRegion(pathDescription, region));
            }
            return result;
        }

        /// <summary>
        /// Takes the characters from InitialColumn up to, but not including, EndColumn. For
        /// example, InitialColumn 4 and EndColumn 9 give the 5 characters at indexes 4 to 8.
        /// String.Substring throws if the region falls outside the path. A region with no color
        /// gets no background.
        /// </summary>
        internal static Run BuildRunForRegion(string path, ColorInsideLineTextRegion region)
        {
            Run result = new Run(path.Substring(region.InitialColumn,
                region.EndColumn - region.InitialColumn));

            if (region.Color != null)
                result.Background = GetBackgroundBrush(region.Color);

            return result;
        }

        /// <summary>
        /// A static cache shared by every call. Brushes are added and never removed.
        /// </summary>
        private static Dictionary<ArgbColor, IBrush> mBrushes = new Dictionary<ArgbColor, IBrush>();

        static IBrush GetBackgroundBrush(ArgbColor argbColor)
        {
            IBrush result;
            if (mBrushes.TryGetValue(argbColor, out result))
                return result;

            // Each color component is cast to a byte before the Avalonia color is built.
            Color avaloniaColor = Color.FromArgb(
                (byte)argbColor.A, (byte)argbColor.R, (byte)argbColor.G, (byte)argbColor.B);

            result = new SolidColorBrush(avaloniaColor, 1);
            mBrushes.Add(argbColor, result);
            return result;
        }
    }
}
