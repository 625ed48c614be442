/*
 * Shows a two-segment toggle that marks a review comment as a change request or a question, with
 * no selection meaning neither, and forwards the user's choice to the ChangeCommentTypePanelLogic
 * given to the constructor. Selections the user makes reach the logic through
 * SelectedSegment_Changed as clicked or unclicked calls. Selections set from code via
 * SetDefaultValue set the type on the logic directly and raise the guard flag, so the change
 * handler does not forward them a second time.
 */
using System;

using Avalonia;
using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Comments;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges.Comments
{
    internal class ChangeCommentTypeView : DockPanel
    {
        internal ChangeCommentTypeView(ChangeCommentTypePanelLogic logic)
        {
            mLogic = logic;

            BuildComponents();
        }

        /// <summary>
        /// Maps RequestChange to segment 0 and Question to segment 1; any other type clears the
        /// selection.
        /// </summary>
        internal void SetDefaultValue(CodeReviewCommentType type)
        {
            mLogic.SetCommentType(type);

            if (type == CodeReviewCommentType.RequestChange)
            {
                SelectButtonGroupSegment(REQUEST_CHANGE_SEGMENT);
                return;
            }

            if (type == CodeReviewCommentType.Question)
            {
                SelectButtonGroupSegment(ASK_QUESTION_SEGMENT);
                return;
            }

            SelectButtonGroupSegment(NONE_SEGMENT);
        }

        /// <summary>
        /// Disposes the button group before detaching the segment-changed handler.
        /// </summary>
        internal void Dispose()
        {
            mButtonGroup.Dispose();

            EventExceptionsCatcher.UnsetSelectedSegmentChangedEvent(
                mButtonGroup, SelectedSegment_Changed, mEventsTranslator);
        }

        /// <summary>
        /// A selection set through SelectButtonGroupSegment is skipped here, because
        /// SetDefaultValue has already told the logic the type. A selected index outside the three
        /// known segments is ignored.
        /// </summary>
        void SelectedSegment_Changed(object sender, EventArgs e)
        {
            if (mIsUpdatingSegments)
                return;

            switch (mButtonGroup.SelectedSegment)
            {
                case REQUEST_CHANGE_SEGMENT:
                    RequestChangeButtonClicked();
                    break;
                case ASK_QUESTION_SEGMENT:
                    AskQuestionButtonClicked();
                    break;
                case NONE_SEGMENT:
                    SegmentsUnselected();
                    break;
            }
        }

        void AskQuestionButtonClicked()
        {
            mLogic.AskQuestionClicked(true);
        }

        void RequestChangeButtonClicked()
        {
            mLogic.RequestChangeClicked(true);
        }

        /// <summary>
        /// Reached when the selection is cleared, so both comment kinds are reported as unclicked.
        /// </summary>
        void SegmentsUnselected()
        {
            mLogic.RequestChangeClicked(false);
            mLogic.AskQuestionClicked(false);
        }

        /// <summary>
        /// The flag is reset in finally, so an exception thrown while setting the selection cannot
        /// leave later user clicks ignored.
        /// </summary>
        void SelectButtonGroupSegment(int segment)
        {
            mIsUpdatingSegments = true;

            try
            {
                mButtonGroup.SelectedSegment = segment;
            }
            finally
            {
                mIsUpdatingSegments = false;
            }
        }

        void BuildComponents()
        {
            mButtonGroup = ControlBuilder.ButtonGroups.CreateButtonGroup();
            mButtonGroup.SelectionMode = ButtonGroup.SelectionModeType.One;

            // The order of these labels must match the segment constants: the first label is
            // segment 0 (request change) and the second is segment 1 (question).
            mButtonGroup.AddSegments(new string[] {
                PlasticLocalization.GetString(PlasticLocalization.Name.CommentAsIssue),
                PlasticLocalization.GetString(PlasticLocalization.Name.CommentAsQuestion) });

            mButtonGroup.SetButtonsMinHeight(BUTTONS_HEIGHT);
            mButtonGroup.SetButtonsPadding(new Thickness(14, 0));

            mButtonGroup.AddClassToSegment("crChange", REQUEST_CHANGE_SEGMENT);
            mButtonGroup.AddClassToSegment("crQuestion", ASK_QUESTION_SEGMENT);

            mButtonGroup.SetTooltip(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CommentAsIssueTooltip), REQUEST_CHANGE_SEGMENT);
            mButtonGroup.SetTooltip(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CommentAsQuestionTooltip), ASK_QUESTION_SEGMENT);

            EventExceptionsCatcher.SetSelectedSegmentChangedEvent(
                mButtonGroup, SelectedSegment_Changed, mEventsTranslator);

            Children.Add(mButtonGroup);
        }

        bool mIsUpdatingSegments;

        /// <summary>
        /// -1 means no segment is selected.
        /// </summary>
        const int NONE_SEGMENT = -1;
        const int REQUEST_CHANGE_SEGMENT = 0;
        const int ASK_QUESTION_SEGMENT = 1;

        const double BUTTONS_HEIGHT = 24;

        ChangeCommentTypePanelLogic mLogic;
        ButtonGroup mButtonGroup;

        ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
