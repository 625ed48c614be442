/*
 * Shows the differences between a source changeset and a destination changeset or shelve, as a
 * file list beside a text diff. UpdateData loads the difference list in the background and hands
 * it to the list. The list's first selection comes back through OnSelectedDifferenceChanged, which
 * loads both sides' texts in the background and fills the text panel. mPendingLoads counts loads
 * in flight for IsLoading, and each completion drops its result when a newer request or selection
 * has replaced it.
 */
using System.Collections.Generic;

using Avalonia.Controls;

using Codice.CM.Client.Differences;
using Codice.CM.Common;
using Codice.Client.Common.Threading;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff;
using XMergeAvalonia;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    /// <summary>
    /// The changed files of a diff request on the left and the selected file's text diff on the
    /// right. The files and their contents load in the background.
    /// </summary>
    internal partial class DiffView : Grid, DiffTreeView.ISelectionListener
    {
        internal DiffTreeView DiffTreeView { get { return mDiffTreeView; } }
        internal TextDiffPanel DiffPanel { get { return mDiffPanel; } }
        /// <summary>
        /// True while any background load, of the list or of a file's texts, has not completed.
        /// </summary>
        internal bool IsLoading { get { return mPendingLoads > 0; } }

        internal DiffView(DiffWindowParameters parameters)
        {
            mDiffTreeView = new DiffTreeView(this);

            // A fixed 300-pixel list and a 4-pixel splitter, with the text panel taking the rest;
            // the list keeps the default column 0.
            ColumnDefinitions = new ColumnDefinitions("300,4,*");
            GridSplitter splitter = new GridSplitter();
            Grid.SetColumn(splitter, 1);
            Grid.SetColumn(mDiffPanel, 2);
            Children.Add(mDiffTreeView);
            Children.Add(splitter);
            Children.Add(mDiffPanel);

            UpdateData(parameters);
        }

        /// <summary>
        /// The diff shown inside a view (the shelve diff of the pending changes view) rather than
        /// in its own window; the views that refresh after its operations fill the parameters the
        /// caller left empty.
        /// </summary>
        internal static DiffView CreateForView(
            DiffWindowParameters parameters,
            IWorkspaceWindow workspaceWindow,
            PlasticAvalonia.Ui.NotifyStatusBar notifyStatusBar,
            Avalonia.Controls.Window window,
            IRefreshableView containerView,
            IRefreshableView shelvesView)
        {
            // Only an empty WorkspaceWindow is filled; one the caller set is kept.
            if (parameters.WorkspaceWindow == null)
                parameters.WorkspaceWindow = workspaceWindow;

            return new DiffView(parameters);
        }

        internal void UpdateData(DiffWindowParameters parameters)
        {
            mParameters = parameters;
            OnDataUpdated(parameters);
            List<FileDifference> differences = null;

            // Incremented before the work starts and decremented first thing in the completion, so
            // failed and stale loads also end the count.
            mPendingLoads++;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    differences = RepositoryDifferences.Calculate(
                        parameters.RepSpec,
                        parameters.SourceChangesetId,
                        parameters.DestinationChangesetId,
                        parameters.DestinationIsShelve);
                },
                delegate
                {
                    mPendingLoads--;

                    // A failed load is reported and leaves the list as it was.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.HandleException(waiter.Exception);
                        return;
                    }

                    // A newer request replaced this one while it loaded.
                    if (mParameters != parameters)
                        return;

                    mDiffTreeView.SetDifferences(differences);
                });
        }

        void DiffTreeView.ISelectionListener.OnSelectedDifferenceChanged(FileDifference difference)
        {
            // Null arrives when the selection is cleared; there is nothing to load.
            if (difference == null)
                return;

            // Taken before the background work so that the texts come from the repository of the
            // request that was current at selection time.
            RepositorySpec repSpec = mParameters.RepSpec;
            string sourceText = null;
            string destinationText = null;

            mPendingLoads++;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    sourceText = RepositoryDifferences.GetText(repSpec, difference.SourceHash);
                    destinationText = RepositoryDifferences.GetText(repSpec, difference.DestinationHash);
                },
                delegate
                {
                    mPendingLoads--;

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.HandleException(waiter.Exception);
                        return;
                    }

                    // Dropped when another difference was selected while the texts loaded; that
                    // selection's own load fills the panel.
                    if (mDiffTreeView.SelectedDifference != difference)
                        return;

                    mDiffPanel.SetTexts(
                        sourceText, GetSideName(difference.Path, mParameters.SourceChangesetId, false),
                        difference.Path,
                        destinationText, GetSideName(difference.Path,
                            mParameters.DestinationChangesetId, mParameters.DestinationIsShelve),
                        difference.Path,
                        ComparisonMethod.IgnoreNone);
                    // Moves to the first difference of the new texts.
                    mDiffPanel.GoToDifference(0);
                });
        }

        partial void OnDataUpdated(DiffWindowParameters parameters);

        static string GetSideName(string path, long changesetId, bool isShelve)
        {
            // Gives the path, " - ", and the localized changeset or shelve title with the id; only
            // the destination side can be a shelve.
            return string.Format("{0} - {1}", path, PlasticLocalization.GetString(isShelve ?
                PlasticLocalization.Name.DiffShelveTitle :
                PlasticLocalization.Name.DiffChangesetTitle, changesetId));
        }

        DiffWindowParameters mParameters;
        int mPendingLoads;

        readonly DiffTreeView mDiffTreeView;
        readonly TextDiffPanel mDiffPanel = new TextDiffPanel();
    }
}
