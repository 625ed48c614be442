/*
 * Builds the smallest rectangle that covers both given bounds.
 */
using System;

using Codice.Client.BaseCommands.BranchExplorer;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization
{
    internal static class BrExConnectionRectangle
    {
        internal static BrExRectangle CreateConnectionRectangle(
            BrExRectangle sourceBounds,
            BrExRectangle destinationBounds)
        {
            int minLeft = Math.Min(sourceBounds.Left, destinationBounds.Left);
            int minTop = Math.Min(sourceBounds.Top, destinationBounds.Top);

            int maxRight = Math.Max(sourceBounds.Right, destinationBounds.Right);
            int maxBottom = Math.Max(sourceBounds.Bottom, destinationBounds.Bottom);

            // Clamped at zero so inverted bounds never give a negative size; e.g. Left 0/Right 10
            // and Left 20/Right 30 give Left 0, width 30.
            int width = Math.Max(maxRight - minLeft, 0);
            int height = Math.Max(maxBottom - minTop, 0);

            return new BrExRectangle(minLeft, minTop, width, height);
        }
    }
}
