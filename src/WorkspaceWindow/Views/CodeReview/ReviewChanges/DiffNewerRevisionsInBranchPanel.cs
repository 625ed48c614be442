/*
 * Shows a centered strip of three segmented buttons for a code review diff and turns each segment
 * choice into a call on the panel operations object. The operations object drives the panel back
 * through the IPanel interface to enable, disable or preselect segments. SetPanelOperations must
 * run before the user can pick a segment, because the click handler calls mOperations without a
 * check. The segment-changed handler is attached while the components are built and detached in
 * Dispose.
 */
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges
{
    internal class DiffNewerRevisionsInBranchPanel : Avalonia.Controls.DockPanel,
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

        internal void Dispose()
        {
            // Detaches the handler registered in BuildComponents; the same handler and translator
            // instances are needed to match that registration.
            EventExceptionsCatcher.UnsetSelectedSegmentChangedEvent(
                mButtonGroup, SegmentedControl_Click, mEventsTranslator);

            mButtonGroup.Dispose();
        }

        void DiffNewerRevisionsInBranchPanelOperations.IPanel.DisableButtons()
        {
            mButtonGroup.IsEnabled = false;
        }

        void DiffNewerRevisionsInBranchPanelOperations.IPanel.EnableButtons()
        {
            mButtonGroup.IsEnabled = true;
        }

        void DiffNewerRevisionsInBranchPanelOperations.IPanel.SelectViewRevisionWithCommentsButton()
        {
            mButtonGroup.SelectedSegment = VIEW_REVISION_WITH_COMMENTS_SEGMENT;
        }

        void SegmentedControl_Click(
            object sender,
            System.EventArgs e)
        {
            // The segment index maps to an operation: 0 views the revision with comments, 1 views
            // the last revision in the branch, 2 diffs with head. Any other value, such as no
            // selection, does nothing.
            switch(mButtonGroup.SelectedSegment)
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
            ClipToBounds = true;
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;

            mButtonGroup = new ButtonGroup();
            mButtonGroup.AddSegments(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffForRevisionButton),
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffForLastInBranch),
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffWithHeadButton));

            Children.Add(mButtonGroup);

            EventExceptionsCatcher.SetSelectedSegmentChangedEvent(
                mButtonGroup, SegmentedControl_Click, mEventsTranslator);
        }

        /// <summary>
        /// These indices must stay in step with the order of the labels passed to AddSegments in
        /// BuildComponents.
        /// </summary>
        const int VIEW_REVISION_WITH_COMMENTS_SEGMENT = 0;
        const int VIEW_LAST_IN_BRANCH_SEGMENT = 1;
        const int DIFF_WITH_HEAD_SEGMENT = 2;

        ButtonGroup mButtonGroup;
        PlasticGui.WorkspaceWindow.CodeReview.DiffNewerRevisionsInBranchPanelOperations mOperations;
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
