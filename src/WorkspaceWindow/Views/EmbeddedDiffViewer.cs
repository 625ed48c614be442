/*
 * Places a diff viewer as a collapsible lower pane in a vertical split under a given content
 * control. It also serves as the viewer's container, selected-entry provider, save listener,
 * semantic-info updater and file navigator. Most of these callbacks go to the DetailsView's
 * DiffPanel, which is supplied later through SetDetailsView. Until then, or while it has no
 * DiffPanel, they do nothing or return null. Go-to-declaration selects the matching tree entry,
 * stores a scroll target and then shows the diff. The scroll helper, registered to run after the
 * viewer sets its differences info, moves the view to the target.
 */
using Avalonia.Controls;
using Avalonia.Layout;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;

using PlasticGui.WorkspaceWindow.Diff;
using PlasticAvalonia.Diff;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo;
using static PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.DiffPanel;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges;
using SemanticMergeAvalonia.Merge;
using XDiffGui;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    internal class EmbeddedDiffViewer : 
        PlasticSplitView,
        IDiffViewerContainer,
        ISelectedDiffViewEntryProvider,
        IAfterSaveChangesListener,
        IMultiFileSemanticDiffInfoUpdater,
        IFileNavigator
    {
        internal DiffViewer DiffViewer { get => mDiffViewer; }

        internal EmbeddedDiffViewer(
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            Control contentControl,
            double diffViewerHeightPercent,
            int diffViewerMinHeight
            ) : base(contentControl, Orientation.Vertical)
        {
            mRepSpec = repSpec;
            BuildComponents(
                wkInfo,
                window,
                out mDiffViewer,
                out mScrollAndHighlight
                );

            // Called after BuildComponents, which assigns mDiffViewer through an out parameter so
            // the fields can stay readonly.
            SetSubview(mDiffViewer,diffViewerHeightPercent, diffViewerMinHeight, -1);
        }

        internal void Dispose()
        {
            mDiffViewer.Dispose();
        }

        void BuildComponents(
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            out DiffViewer diffViewer,
            out ScrollAndHighlightInDiffViewer scrollAndHighlight)
        {
            // The viewer receives this object for several of the callback interfaces it
            // implements.
            diffViewer = new DiffViewer(
                wkInfo,
                new Codice.Client.Common.BranchResolver(),
                window,
                this,
                null,
                null,       // no save in region functionality is needed
                this,
                this,
                true,
                this);

            diffViewer.SetAfterSaveChangesListener(this);

            scrollAndHighlight = new ScrollAndHighlightInDiffViewer(
                diffViewer);

            // Runs scrollAndHighlight after the viewer loads differences, which is when a scroll
            // target from GoToDeclaration takes effect.
            diffViewer.SetRunAfterSetDifferencesInfo(scrollAndHighlight);
        }

        internal void SetDetailsView(DetailsView detailsView)
        {
            mDetailsView = detailsView;
        }

        void IDiffViewerContainer.SetDiffViewerVisible(bool isVisible, bool isCloseButtonClick)
        {
            if (isVisible)
            {
                ShowSubview();
            }
            else
            {
                HideSubview();
                // Only a close-button hide records the usage event and asks the details view to
                // collapse its differences. Other hides only hide the pane.
                if (isCloseButtonClick)
                {
                    TrackFeatureUseEvent.For(
                        mRepSpec, "embedded diff viewer close");
                    mDetailsView?.CollapseDifferencesFromCloseButton();
                }
            }
        }

        bool IDiffViewerContainer.IsDiffViewerVisible()
        {
            return IsSubViewVisible();
        }

        void IDiffViewerContainer.CalculateDiff(ClientDiffInfo diffInfo)
        {
            mDiffViewer.ShowDiffFromDiff(
                diffInfo.DiffWithMount.Mount.Mount,
                diffInfo.DiffWithMount.Difference);
        }

        DiffViewEntry ISelectedDiffViewEntryProvider.GetSelectedDiffViewEntry()
        {
            // No entry is provided until SetDetailsView has supplied a details view with a
            // DiffPanel.
            if (mDetailsView?.DiffPanel == null)
                return null;

            return SelectedDiffViewEntry.GetSingle(
                mDetailsView.DiffPanel.DiffTreeView,
                mDiffViewer);
        }

        void IAfterSaveChangesListener.AfterSaveChanges(string file)
        {
            if (mDetailsView?.DiffPanel == null)
                return;

            DiffWindowOperations.AfterSaveChanges(
                file,
                mDetailsView.DiffPanel.DiffTreeView,
                mDiffViewer);
        }

        Codice.CM.SemanticMerge.SemanticDiffInfo IMultiFileSemanticDiffInfoUpdater.GetSemanticDiffInfo()
        {
            // Null when there is no details view or no DiffPanel.
            return mDetailsView?.DiffPanel?.DifferencesLogic.GetSemanticDiffInfo();
        }

        void IMultiFileSemanticDiffInfoUpdater.UpdateSemanticDiffInfo(
            Codice.CM.SemanticMerge.SemanticDiffInfo semanticDiffInfo)
        {
            mDetailsView?.DiffPanel?.DifferencesLogic.UpdateSemanticDiffInfo(semanticDiffInfo);
        }

        void IFileNavigator.GoToDeclarationOnLeft(Codice.Tree.Declaration declaration)
        {
            GoToDeclaration(declaration, ScrollMergeRequestWindowDiffViewer.EntryType.Left);
        }

        void IFileNavigator.GoToDeclarationOnRight(Codice.Tree.Declaration declaration)
        {
            GoToDeclaration(declaration, ScrollMergeRequestWindowDiffViewer.EntryType.Right);
        }

        void GoToDeclaration(
            Codice.Tree.Declaration declaration, 
            ScrollMergeRequestWindowDiffViewer.EntryType entryType)
        {
            if (mDetailsView?.DiffPanel == null)
                return;

            // Selects the tree entry that matches the declaration. clientDiffInfo comes back null
            // when none matches, and then nothing scrolls or shows.
            mDetailsView.DiffPanel.SelectDiffViewEntryDescriptor(
                PlasticGui.Diff.Semantic.DeclarationItemDescriptor.GetEntryDescriptor(
                    declaration),
                    out ClientDiffInfo clientDiffInfo
                );

            if( clientDiffInfo == null) return;

            DiffViewEntry diffViewEntry = mDiffViewer.GetCachedDiffViewEntry(clientDiffInfo.DiffWithMount.Mount.Mount,
                                                                clientDiffInfo.DiffWithMount.Difference);

            // The target is stored before ShowDiffFromDiffViewEntry, so it is in place when the
            // differences are loaded. The line comes from the declaration's start line, on the
            // side given by entryType.
            mScrollAndHighlight.SetScrollTarget(
                diffViewEntry,
                declaration.LocationSpan.StartLine,
                entryType);

            mDiffViewer.ShowDiffFromDiffViewEntry(diffViewEntry);
        }

        DetailsView mDetailsView;
        readonly DiffViewer mDiffViewer;
        readonly ScrollAndHighlightInDiffViewer mScrollAndHighlight;
        readonly RepositorySpec mRepSpec;
    }
}
