/*
 * Draws prebuilt text centered inside a rectangle and does nothing when no text layout is given.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing
{
    internal static class TextDrawer
    {
        internal static void DrawCenteredText(
            DrawingContext context, TextLayout text, Rect bounds)
        {
            if (text == null)
                return;

            // The offset is half the spare space on each axis. Text larger than the bounds gets a
            // negative offset, so it overflows evenly on both sides rather than being clipped.
            Point textPoint = new Point(
                bounds.X + (bounds.Width - text.Width) / 2,
                bounds.Y + (bounds.Height - text.Height) / 2);

            text.Draw(context, textPoint);
        }
    }
}
