/*
 * Shows a branch's changesets in a ListBox sorted by id, with a PropertiesPanel for the selected
 * one below, and drives the diff display for whichever is selected. Refresh queries the changesets
 * in a worker, and Fill restores the previous selection or picks the newest changeset. Every load
 * goes through ShowDiffs, which records mShownChangesetId, computes the differences in a worker
 * and hands them to IShowDiffs. Selections made by code go through SelectSilently and trigger no
 * load. User selections ask IBeforeShowDiffs first and revert to the shown changeset if unsaved
 * changes cancel them.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Templates;

using AppUiFramework.ControlBuilder;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff.Type;
using PlasticAvalonia.WorkspaceWindow.Views.Properties;
using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff.Type
{
    /// <summary>
    /// The changesets of a reviewed branch, oldest first, over the properties of the selected one;
    /// selecting one shows its differences, unless unsaved edits keep the previous one.
    /// </summary>
    internal class ReviewChangesetByChangesetPanel : DockPanel
    {
        internal ListBox ChangesetsList { get { return mChangesetsList; } }

        internal ReviewChangesetByChangesetPanel(
            RepositorySpec repSpec,
            BranchInfo reviewedBranch,
            IProgressControls progressControls,
            IBeforeShowDiffs beforeShowDiffs,
            IShowDiffs showDiffs,
            IGetDifferences getDifferences,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            IWorkspaceWindow workspaceWindow)
        {
            mRepSpec = repSpec;
            mReviewedBranch = reviewedBranch;
            mProgressControls = progressControls;
            mBeforeShowDiffs = beforeShowDiffs;
            mShowDiffs = showDiffs;
            mGetDifferences = getDifferences;

            BuildComponents(launchDiffs, workspaceWindow);
        }

        /// <summary>
        /// Unhooks the selection handler before the properties panel is disposed.
        /// </summary>
        internal void Dispose()
        {
            mChangesetsList.SelectionChanged -= ChangesetsList_SelectionChanged;
            mPropertiesPanel.Dispose();
        }

        /// <summary>
        /// Reads the branch's changesets again, keeping the selected one (the last, at first),
        /// and shows its differences if they are not the ones shown.
        /// </summary>
        internal void Refresh()
        {
            // -1 stands for nothing selected; no changeset matches it, so Fill falls back to the
            // last one.
            long selectedId = SelectedChangeset == null ? -1 : SelectedChangeset.ChangesetId;
            string query = string.Format(
                "find changeset where branch='{0}'", mReviewedBranch.BranchName);

            List<ChangesetInfo> changesets = null;

            mProgressControls.ShowProgress(string.Empty);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Only the first result set of the query is read; it is sorted by ascending
                    // id, so the last item has the highest id.
                    changesets = PlasticGui.Plastic.API.FindQuery(mRepSpec, query).Result[0]
                        .Cast<ChangesetInfo>().OrderBy(c => c.ChangesetId).ToList();
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        mProgressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    // Reached only when the query succeeded; on error the list keeps its previous
                    // items.
                    Fill(changesets, selectedId);
                });
        }

        /// <summary>
        /// The next ShowSelectedChangesetDiffs shows the selected changeset's differences even if
        /// they were the last ones shown.
        /// </summary>
        internal void CleanPreviousSelection()
        {
            mShownChangesetId = -1;
        }

        /// <summary>
        /// The descriptor waits until the next ShowDiffs consumes it. If the id is not listed or is
        /// already selected, the selected changeset is shown again with force; if nothing is
        /// selected either, nothing is shown and the descriptor waits.
        /// </summary>
        internal void SelectChangeset(long changesetId, DiffViewEntryDescriptor selectedItem)
        {
            mPendingSelectedItem = selectedItem;

            ChangesetInfo changeset = mChangesets.FirstOrDefault(c => c.ChangesetId == changesetId);

            if (changeset == null || changeset == SelectedChangeset)
            {
                ShowDiffs(changeset ?? SelectedChangeset, true);
                return;
            }

            // Selected silently so the selection handler does not start a second, unforced load.
            SelectSilently(changeset);
            ShowDiffs(changeset, true);
        }

        /// <summary>
        /// Skips the load when the selected changeset is the one already shown, unless
        /// CleanPreviousSelection reset the shown id.
        /// </summary>
        internal void ShowSelectedChangesetDiffs()
        {
            ShowDiffs(SelectedChangeset, false);
        }

        ChangesetInfo SelectedChangeset { get { return mChangesetsList.SelectedItem as ChangesetInfo; } }

        void Fill(List<ChangesetInfo> changesets, long selectedId)
        {
            // mChangesets is the lookup list for SelectChangeset and for the revert in the
            // selection handler.
            mChangesets = changesets;
            mChangesetsList.ItemsSource = changesets;

            // Example: with ids 5, 7 and 9, a selectedId of 7 keeps 7; a selectedId of -1 or 6
            // picks 9; an empty list gives null, so nothing is selected or shown.
            ChangesetInfo selected = changesets.FirstOrDefault(c => c.ChangesetId == selectedId) ??
                changesets.LastOrDefault();

            SelectSilently(selected);
            // The properties follow the selection even when no diffs are loaded.
            mPropertiesPanel.UpdateSelectedObject(selected);

            // Only the mode on show loads its differences.
            if (Parent != null)
                ShowDiffs(selected, false);
        }

        void ChangesetsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mbIsSelectingSilently)
                return;

            // Asked before any load; when it cancels, the list silently returns to the shown
            // changeset, or to no selection if none was shown yet.
            if (mBeforeShowDiffs.IsCanceledByUnsavedChanges())
            {
                SelectSilently(mChangesets.FirstOrDefault(c => c.ChangesetId == mShownChangesetId));
                return;
            }

            ShowDiffs(SelectedChangeset, false);
        }

        /// <summary>
        /// bForce shows the changeset again even if it is the one already shown. The shown id and
        /// properties are set before the worker starts, so an unforced request for the same
        /// changeset is skipped while it loads.
        /// </summary>
        void ShowDiffs(ChangesetInfo changeset, bool bForce)
        {
            if (changeset == null || (!bForce && changeset.ChangesetId == mShownChangesetId))
                return;

            // The pending descriptor goes to this load only and is cleared, so later loads receive
            // none.
            DiffViewEntryDescriptor selectedItem = mPendingSelectedItem;
            mPendingSelectedItem = null;
            mShownChangesetId = changeset.ChangesetId;
            mPropertiesPanel.UpdateSelectedObject(changeset);

            mShowDiffs.ShowWaitingAnimation();

            ShowDiffsData data = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Built in the worker; each load gets its own BranchResolver.
                    data = new ShowDiffsData
                    {
                        Metadata = new DiffViewObjectMetadata(changeset) { RepSpec = mRepSpec },
                        Diffs = mGetDifferences.ForChangeset(mRepSpec, changeset),
                        BranchResolver = new BranchResolver()
                    };
                },
                /*afterOperationDelegate*/ delegate
                {
                    mShowDiffs.HideWaitingAnimation();

                    if (waiter.Exception != null)
                    {
                        // mShownChangesetId keeps this changeset's id after an error; a forced
                        // show, or a show after CleanPreviousSelection, loads it again.
                        mProgressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    mShowDiffs.For(data, selectedItem, true, null);
                });
        }

        /// <summary>
        /// The flag is reset in finally, so a throwing selection change cannot leave the handler
        /// muted.
        /// </summary>
        void SelectSilently(ChangesetInfo changeset)
        {
            mbIsSelectingSilently = true;
            try
            {
                mChangesetsList.SelectedItem = changeset;
            }
            finally
            {
                mbIsSelectingSilently = false;
            }
        }

        void BuildComponents(
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            IWorkspaceWindow workspaceWindow)
        {
            mChangesetsList = new ListBox();
            mChangesetsList.SelectionMode = SelectionMode.Single;
            // Each row reads "cs:", the id, two spaces and the comment; a null item gets empty
            // text.
            mChangesetsList.ItemTemplate = new FuncDataTemplate<ChangesetInfo>(
                (changeset, scope) => TextBlocks.CreateTextBlock(changeset == null ? string.Empty :
                    string.Format("cs:{0}  {1}", changeset.ChangesetId, changeset.Comment)), true);
            mChangesetsList.SelectionChanged += ChangesetsList_SelectionChanged;

            mPropertiesPanel = new PropertiesPanel(
                mRepSpec, launchDiffs, workspaceWindow, bIsObjectLinkClickable: true);

            // Docked at the bottom and added before the list, so the list, as the last child,
            // fills the space above it.
            DockPanel.SetDock(mPropertiesPanel, Dock.Bottom);
            Children.Add(mPropertiesPanel);
            Children.Add(mChangesetsList);
        }

        List<ChangesetInfo> mChangesets = new List<ChangesetInfo>();
        /// <summary>
        /// -1 means no changeset has been shown yet.
        /// </summary>
        long mShownChangesetId = -1;
        /// <summary>
        /// True only inside SelectSilently, while the selection handler returns at once.
        /// </summary>
        bool mbIsSelectingSilently;
        DiffViewEntryDescriptor mPendingSelectedItem;
        ListBox mChangesetsList;
        PropertiesPanel mPropertiesPanel;

        readonly RepositorySpec mRepSpec;
        readonly BranchInfo mReviewedBranch;
        readonly IProgressControls mProgressControls;
        readonly IBeforeShowDiffs mBeforeShowDiffs;
        readonly IShowDiffs mShowDiffs;
        readonly IGetDifferences mGetDifferences;
    }
}
