/*
 * Opens the three-way merge window. LaunchWindow returns the shown window, while LaunchDialogAsync
 * returns a task that completes when the window closes, whether or not it was saved.
 */
using System.Threading.Tasks;

using Codice.CM.Client.Differences.Merge;

namespace XMergeAvalonia
{
    internal static class XMergeWindowLauncher
    {
        internal static XMergeWindow LaunchWindow(MergeToolInfo toolInfo, MergeInfo mergeInfo)
        {
            XMergeWindow window = new XMergeWindow(toolInfo, mergeInfo);
            window.Show();
            return window;
        }

        /// <summary>
        /// The task ends when the merge window closes, saved or not.
        /// </summary>
        internal static Task LaunchDialogAsync(MergeToolInfo toolInfo, MergeInfo mergeInfo)
        {
            TaskCompletionSource<bool> result = new TaskCompletionSource<bool>();
            XMergeWindow window = new XMergeWindow(toolInfo, mergeInfo);
            window.Closed += (sender, e) => result.TrySetResult(true);
            // Show, not ShowDialog, so the window is not modal; the task alone tells the caller it
            // is done.
            window.Show();
            return result.Task;
        }
    }
}
