/*
 * Shows a horizontally centred segmented control with three localized choices for viewing a newer
 * revision of a reviewed item. A segment change reaches SegmentedControl_Click through the
 * EventExceptionsCatcher, which calls the matching method on the operations object. That object
 * drives the panel back through IPanel to enable or disable the buttons, or to select the first
 * segment. SetPanelOperations must run before the user can click, because the handler calls
 * mOperations without a null check. Dispose unhooks the handler before it disposes the button
 * group.
 */
using System;

using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges
{
    internal class DiffNewerRevisionsInBranchPanel : DockPanel, 
        DiffNewerRevisionsInBranchPanelOperations.IPanel
    {
        internal DiffNewerRevisionsInBranchPanel()
        {
            BuildComponents();
        }

        internal void SetPanelOperations(DiffNewerRevisionsInBranchPanelOperations operations)
        {
            mOperations = operations;
        }

        /// <summary>
        /// Unhooks the same handler that BuildComponents registered through the catcher, then
        /// disposes the group. Call this once, when the panel is discarded.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectedSegmentChangedEvent(mButtonGroup, SegmentedControl_Click);
            mButtonGroup.Dispose();
        }

        void DiffNewerRevisionsInBranchPanelOperations.IPanel.DisableButtons()
        {
            // Disabling the whole group blocks every segment at once.
            mButtonGroup.IsEnabled = false;
        }

        void DiffNewerRevisionsInBranchPanelOperations.IPanel.EnableButtons()
        {
            mButtonGroup.IsEnabled = true;
        }

        void DiffNewerRevisionsInBranchPanelOperations.IPanel.SelectViewRevisionWithCommentsButton()
        {
            // Selects segment 0, the one that ViewRevisionWithComments handles.
            mButtonGroup.SelectedSegment = VIEW_REVISION_WITH_COMMENTS_SEGMENT;
        }

        /// <summary>
        /// Maps the selected segment index to an operation. An index outside 0..2 matches no case
        /// and does nothing.
        /// </summary>
        void SegmentedControl_Click(object sender, EventArgs e)
        {
            switch (mButtonGroup.SelectedSegment)
            {
                case VIEW_REVISION_WITH_COMMENTS_SEGMENT:
                    mOperations.ViewRevisionWithComments();
                    break;
                case VIEW_LAST_IN_BRANCH_SEGMENT:
                    mOperations.ViewLastInBranch();
                    break;
                case DIFF_WITH_HEAD_SEGMENT:
                    mOperations.ViewDiffWithHead();
                    break;
            }
        }

        void BuildComponents()
        {
            // Clips to bounds and centres horizontally, so the group keeps its natural width
            // inside a wider parent.
            ClipToBounds = true;
            HorizontalAlignment = HorizontalAlignment.Center;
            mButtonGroup = new ButtonGroup();
            // The segments must be added in this order, because the index constants below depend
            // on it: 0 is comments, 1 is last in branch, 2 is diff with head.
            mButtonGroup.AddSegments(PlasticLocalization.GetString(PlasticLocalization.Name.ViewRevisionWithComments),
                PlasticLocalization.GetString(PlasticLocalization.Name.ViewLastRevisionInBranch),
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffWithBranchHead));

            Children.Add(mButtonGroup);

            // The handler is registered only after the segments exist and the group has been
            // added.
            mEventExceptionsCatcher.SetSelectedSegmentChangedEvent(mButtonGroup, SegmentedControl_Click);
        }

        ButtonGroup mButtonGroup;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Not assigned in the constructor; SetPanelOperations supplies it.
        /// </summary>
        DiffNewerRevisionsInBranchPanelOperations mOperations;

        /// <summary>
        /// Positions of the segments as they were added in BuildComponents.
        /// </summary>
        const int VIEW_REVISION_WITH_COMMENTS_SEGMENT = 0;
        const int VIEW_LAST_IN_BRANCH_SEGMENT = 1;
        const int DIFF_WITH_HEAD_SEGMENT = 2;
    }
}
