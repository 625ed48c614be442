/*
 * Runs a search over diff entries on a background thread through a ThreadWaiter. StartOperation
 * picks the entries for the chosen scope and clears the results panel, then searches each entry in
 * turn, posting each non-empty list of hits to the UI thread. Cancellation works through a
 * volatile flag checked before each entry. Each run owns a TaskCompletionSource that completes
 * when its background work ends, so StopOperation returns a task that callers can await before
 * starting again. Before any run, the stored source is already completed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Codice.Client.BaseCommands.Differences;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.FindInFiles;
using PlasticGui.WorkspaceWindow.FindInFiles.GetFiles;

namespace PlasticAvalonia.WorkspaceWindow.FindInFiles
{
    /// <summary>
    /// One search at a time through the texts of a diff's entries, in the background; the hits of
    /// each file go to the results panel as it is searched.
    /// </summary>
    internal class FindInFilesOperation
    {
        /// <summary>
        /// The returned task completes once the running search, if any, has stopped.
        /// </summary>
        internal Task StopOperation()
        {
            // The flag only stops the loop before the next entry; a file already being searched is
            // finished first.
            mbCancelRequested = true;
            return mStopped.Task;
        }

        internal void StartOperation(
            IGetDiffViewEntries diffViewEntries,
            FindInFilesOptions options,
            DiffViewManager diffViewManager,
            FindInFilesResultsPanel results)
        {
            // Entries are gathered on the calling thread, before the background work starts.
            List<DiffViewEntry> entries = GetEntries(diffViewEntries, options.Scope);
            // Held in a local so the completion callback completes this run's source even if a
            // later run has replaced mStopped.
            TaskCompletionSource<bool> stopped = new TaskCompletionSource<bool>();

            // The cancel flag is shared, so awaiting StopOperation's task before calling this
            // keeps two runs from overlapping.
            mbCancelRequested = false;
            mStopped = stopped;
            results.Clear();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    foreach (DiffViewEntry entry in entries)
                    {
                        if (mbCancelRequested)
                            return;

                        List<FindInFileResult> found = Search(entry, options, diffViewManager);

                        // Posting keeps panel updates on the UI thread; found is a new list for
                        // each entry, so the posted call is the only code holding it.
                        if (found.Count > 0)
                            Avalonia.Threading.Dispatcher.UIThread.Post(() => results.AddResults(found));
                    }
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Completed first, so waiters on StopOperation are released even if the steps
                    // after it throw.
                    stopped.TrySetResult(true);

                    // An exception thrown inside the search loop ends the run and is reported
                    // here.
                    if (waiter.Exception != null)
                        ExceptionsHandler.HandleException(waiter.Exception);

                    // Reached both when the loop ends normally and when it returns early on
                    // cancellation.
                    results.SetSearchFinished();
                });
        }

        internal void Dispose()
        {
            mbCancelRequested = true;
        }

        // The newer side, or the older one for an item the diff deletes.
        static List<FindInFileResult> Search(
            DiffViewEntry entry, FindInFilesOptions options, DiffViewManager diffViewManager)
        {
            // Example: a deleted item has no right revision, so its left text is searched and its
            // hits are typed From; any other item has its right text searched, typed To.
            bool bFromSide = entry.Right.Revision == null;
            List<FindInFileResult> result = new List<FindInFileResult>();

            foreach (FindMatch match in FindInText.Find(diffViewManager.GetText(entry, bFromSide), options))
            {
                result.Add(new FindInFileResult
                {
                    Entry = entry,
                    Type = bFromSide ? FindResultType.From : FindResultType.To,
                    Match = match
                });
            }

            return result;
        }

        static List<DiffViewEntry> GetEntries(IGetDiffViewEntries diffViewEntries, FindInFilesScope scope)
        {
            switch (scope)
            {
                case FindInFilesScope.VisibleFiles:
                    return diffViewEntries.GetVisibleEntries();
                case FindInFilesScope.CurrentFile:
                    DiffViewEntry current = diffViewEntries.GetCurrentEntry();
                    // No current entry gives an empty list, so the run does nothing but mark the
                    // search finished.
                    return current == null ? new List<DiffViewEntry>() : new List<DiffViewEntry> { current };
                default:
                    // Covers All and any unrecognised scope value.
                    return diffViewEntries.GetAllEntries();
            }
        }

        volatile bool mbCancelRequested;
        /// <summary>
        /// Starts completed, so StopOperation before any run returns a finished task.
        /// </summary>
        TaskCompletionSource<bool> mStopped = CreateStopped();

        static TaskCompletionSource<bool> CreateStopped()
        {
            TaskCompletionSource<bool> result = new TaskCompletionSource<bool>();
            result.SetResult(true);
            return result;
        }
    }
}
