using System.Threading.Tasks;

using Codice.CM.Client.Differences.Merge;

namespace BinaryMergeAvalonia
{
    /// <summary>
    /// Opens the binary merge window for a merge request.
    /// </summary>
    internal static class BinaryMergeWindowLauncher
    {
        internal static BinaryMergeWindow LaunchWindow(MergeToolInfo toolInfo)
        {
            BinaryMergeWindow window = new BinaryMergeWindow(toolInfo);
            window.Show();
            return window;
        }

        /// <summary>
        /// Completes when the window closes, saved or not.
        /// </summary>
        internal static Task LaunchDialogAsync(MergeToolInfo toolInfo)
        {
            TaskCompletionSource<bool> closed = new TaskCompletionSource<bool>();

            BinaryMergeWindow window = LaunchWindow(toolInfo);
            window.Closed += (sender, e) => closed.TrySetResult(true);

            return closed.Task;
        }
    }
}
