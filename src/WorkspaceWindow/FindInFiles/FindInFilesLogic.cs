/*
 * Coordinates find in files for a workspace window: launching asks for options in a dialog, shows
 * the results panel and starts a search that fills it, and closing stops the search and hides the
 * panel.
 */
using Avalonia.Controls;

using Codice.Client.BaseCommands.Differences;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticAvalonia.WorkspaceWindow.FindInFiles.Dialogs;
using PlasticGui.WorkspaceWindow.FindInFiles;
using PlasticGui.WorkspaceWindow.FindInFiles.GetFiles;

namespace PlasticAvalonia.WorkspaceWindow.FindInFiles
{
    internal static class FindInFilesLogic
    {
        /// <summary>
        /// Being async void, it catches failures from the dialog, the stop and the start itself and
        /// passes them to the exception handler.
        /// </summary>
        internal static async void LaunchFindInFiles(
            Window window,
            FindInFilesOperation findInFilesOperation,
            IGetDiffViewEntries diffViewEntries,
            DiffViewManager diffViewManager,
            WorkspaceInfo wkInfo,
            FindInFilesResultsPanel results,
            RowDefinition resultsRow,
            GridSplitter splitter,
            RowDefinition splitterRow,
            double targetHeight)
        {
            try
            {
                // Stopping begins before the dialog opens and is awaited after it closes, so the
                // previous search winds down while the user chooses options.
                var stopOperation = findInFilesOperation.StopOperation();

                FindInFilesOptions options =
                    await FindInFilesDialog.GetFindInFilesOptionsAsync(
                        wkInfo, window);
                await stopOperation;

                // A null result starts nothing and leaves the panel as it was.
                if (options == null)
                    return;

                FindInFilesResultsPanel.Show(
                    results,
                    resultsRow,
                    splitter,
                    splitterRow,
                    targetHeight);

                findInFilesOperation.StartOperation(
                    diffViewEntries,
                    options,
                    diffViewManager,
                    results);
            }
            catch (System.Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        internal static void CloseFindInFiles(
            FindInFilesOperation findInFilesOperation,
            FindInFilesResultsPanel results,
            RowDefinition resultsRow,
            GridSplitter splitter,
            RowDefinition splitterRow,
            out double currentHeight)
        {
            findInFilesOperation.StopOperation();

            // Hide returns the panel's height at close through currentHeight, the same kind of
            // value LaunchFindInFiles takes as targetHeight.
            FindInFilesResultsPanel.Hide(
                results,
                resultsRow,
                splitter,
                splitterRow,
                out currentHeight);
        }
    }
}
