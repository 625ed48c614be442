/*
 * Shows, in a tree, the differences of a repository object picked in a details view, and passes
 * the first selected difference to a container that calculates it in a separate diff viewer. The
 * constructor wires a DiffTreeView, covered by an overlay progress control, to a DifferencesLogic
 * built for details views. That logic fills the tree and then calls AfterFillDiffs.
 * UpdateSelectedObject stores the repository and object and fills only while the panel is visible,
 * and Refresh repeats the fill for the stored object. Tree selection changes arrive, delayed,
 * through IDelayedSelectionDidChangeListener, which either resets the viewer to its empty panel or
 * asks the container to calculate the diff.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;

using AppUiFramework.Controls;
using Codice.Client.BaseCommands.Differences;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow.Diff;

using PlasticAvalonia.Diff;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo
{
    /// <summary>
    /// The changed files of the branch or changeset the details show; the selected one's diff
    /// goes to the diff viewer beside the view that holds the details.
    /// </summary>
    internal class DiffPanel : DockPanel, IDelayedSelectionDidChangeListener
    {
        /// <summary>
        /// Implemented by the view that owns the diff viewer; this panel only calls CalculateDiff,
        /// always with the first selected difference.
        /// </summary>
        internal interface IDiffViewerContainer
        {
            void SetDiffViewerVisible(bool isVisible, bool isCloseButtonClick);
            bool IsDiffViewerVisible();
            void CalculateDiff(ClientDiffInfo diffInfo);
        }

        /// <summary>
        /// Called from AfterFillDiffs once each fill of the tree is done.
        /// </summary>
        internal interface ICalculateMainBranchDiffsListener
        {
            void UpdatePropertiesVisibility();
        }

        internal DiffTreeView DiffTreeView { get { return mDiffTreeView; } }
        internal DifferencesLogic DifferencesLogic { get { return mDifferencesLogic; } }

        internal DiffPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            DiffViewer diffViewer,
            OverlappedView overlappedView,
            NotifyStatusBar notifyStatusBar,
            PlasticWindow window,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            DiffModeSelector diffModeSelector,
            ICalculateMainBranchDiffsListener calculateMainBranchDiffsListener,
            IWorkspaceWindow workspaceWindow,
            Control parentControl,
            IDiffViewerContainer diffViewerContainer,
            string calculateEmbeddedContentFeatureEventName)
        {
            // The repository is kept in a field because UpdateSelectedObject may store a new one
            // while hidden and Refresh reads it later.
            mRepSpec = repSpec;
            mDiffViewer = diffViewer;
            mDiffViewerContainer = diffViewerContainer;
            mCalculateMainBranchDiffsListener = calculateMainBranchDiffsListener;
            mCalculateEmbeddedContentFeatureEventName = calculateEmbeddedContentFeatureEventName;

            // The same progress controls reach both the tree and the differences logic, so a
            // fill's progress shows over the tree and in the status bar.
            OverlayProgressControl overlayProgressControl = new OverlayProgressControl();
            IProgressControls progressControls =
                new ProgressControlsForViews(notifyStatusBar, overlayProgressControl);

            // The panel passes itself as the delayed selection listener, so tree selection changes
            // come back to OnDelayedSelectionDidChange.
            mDiffTreeView = new DiffTreeView(
                wkInfo,
                overlappedView,
                window,
                notifyStatusBar,
                this,
                null,
                progressControls,
                null,
                null,
                null,
                null,
                null,
                workspaceWindow,
                null,
                false);

            overlayProgressControl.AddTargetControl(mDiffTreeView);
            Children.Add(overlayProgressControl);

            // AfterFillDiffs is handed in as the callback the logic runs after filling the tree.
            mDifferencesLogic = DifferencesLogic.BuildForDetailsView(
                mDiffTreeView,
                diffModeSelector,
                progressControls,
                AfterFillDiffs);
        }

        /// <summary>
        /// While the panel is hidden only the object is kept; Refresh fills it when shown.
        /// </summary>
        internal void UpdateSelectedObject(RepositorySpec repSpec, RepObjectInfo selectedObjectInfo)
        {
            mRepSpec = repSpec;
            mSelectedObject = selectedObjectInfo;

            if (!IsVisible)
                return;

            Refresh();
        }

        internal void Refresh()
        {
            // There is nothing to fill before an object is set, or after Clear or Dispose reset it
            // to null.
            if (mSelectedObject == null)
                return;

            // A feature-use event is tracked on every refresh only when the owner gave an event
            // name; a null or empty name skips tracking.
            if (!string.IsNullOrEmpty(mCalculateEmbeddedContentFeatureEventName))
                Codice.Client.Common.EventTracking.TrackFeatureUseEvent.For(
                    mRepSpec, mCalculateEmbeddedContentFeatureEventName);

            mDifferencesLogic.FillData(mRepSpec, mSelectedObject);
        }

        /// <summary>
        /// Selects the file the descriptor names; the selected row, or null when there is none.
        /// </summary>
        internal void SelectDiffViewEntryDescriptor(
            DiffViewEntryDescriptor descriptor, out ClientDiffInfo clientDiffInfo)
        {
            // Left null when no item's path matches, and then the tree selection is not touched.
            clientDiffInfo = null;

            // Only ClientDiffInfo items are checked, in tree order; the first whose path the
            // descriptor matches wins and later matches are ignored.
            foreach (ClientDiffInfo diff in mDiffTreeView.Items.OfType<ClientDiffInfo>())
            {
                if (!descriptor.Matches(diff.DiffWithMount.Difference.Path))
                    continue;

                clientDiffInfo = diff;
                mDiffTreeView.SelectedItem = diff;
                return;
            }
        }

        internal void Clear()
        {
            // With the object cleared, a later Refresh does nothing until UpdateSelectedObject
            // gives a new one.
            mSelectedObject = null;
            mDiffTreeView.Fill(new List<ClientDiff>());

            if (mDiffViewer != null)
                mDiffViewer.ShowNoItemsSelectedPanel(true);
        }

        internal void Dispose()
        {
            mSelectedObject = null;
            mDiffTreeView.Dispose();
        }

        void IDelayedSelectionDidChangeListener.OnDelayedSelectionDidChange()
        {
            // Only the first selected difference is sent on, even when several rows are selected.
            List<ClientDiffInfo> selected = mDiffTreeView.GetSelectedDiffs();

            if (selected.Count == 0)
            {
                // mDiffViewer and mDiffViewerContainer may each be null; calls through them are
                // then skipped.
                if (mDiffViewer != null)
                    mDiffViewer.ShowNoItemsSelectedPanel(true);
                return;
            }

            if (mDiffViewerContainer != null)
                mDiffViewerContainer.CalculateDiff(selected[0]);
        }

        void AfterFillDiffs()
        {
            // Each fill resets the viewer to its no-items-selected panel.
            if (mDiffViewer != null)
                mDiffViewer.ShowNoItemsSelectedPanel(true);

            // Unlike the viewer and the container, this listener is called without a null check,
            // so the constructor must receive one.
            mCalculateMainBranchDiffsListener.UpdatePropertiesVisibility();
        }

        /// <summary>
        /// Replaced by UpdateSelectedObject and reset to null by Clear and Dispose.
        /// </summary>
        RepositorySpec mRepSpec;
        RepObjectInfo mSelectedObject;

        readonly DiffTreeView mDiffTreeView;
        readonly DifferencesLogic mDifferencesLogic;
        readonly DiffViewer mDiffViewer;
        readonly IDiffViewerContainer mDiffViewerContainer;
        readonly ICalculateMainBranchDiffsListener mCalculateMainBranchDiffsListener;
        readonly string mCalculateEmbeddedContentFeatureEventName;
    }
}
