using System.IO;

using Avalonia.Controls;

using Codice.CM.Client.Differences.Merge;

namespace XMergeAvalonia
{
    internal static class LaunchXDiffWindow
    {
        /// <summary>
        /// Opens the diff of the request's left and right files, owned by the given window when
        /// there is one; onClosed, when given, runs once the window closes.
        /// </summary>
        internal static XDiffWindow ForMergeToolInfo(
            MergeToolInfo toolInfo, Window owner, System.Action onClosed)
        {
            XDiffWindow window = new XDiffWindow(
                File.ReadAllText(toolInfo.Left.FileName),
                toolInfo.Left.SymbolicName,
                toolInfo.Left.FileName,
                File.ReadAllText(toolInfo.Right.FileName),
                toolInfo.Right.SymbolicName,
                toolInfo.Right.FileName,
                toolInfo.ComparisonMethod);

            if (onClosed != null)
                window.Closed += (sender, e) => onClosed();

            if (owner != null)
                window.Show(owner);
            else
                window.Show();

            return window;
        }
    }
}
