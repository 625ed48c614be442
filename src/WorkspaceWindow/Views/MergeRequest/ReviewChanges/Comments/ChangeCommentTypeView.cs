/*
 * Shows a three-segment button group for choosing the kind of a review comment: request a change,
 * ask a question or add a comment. It keeps that group in step with a ChangeCommentTypePanelLogic
 * in both directions. When the user picks a segment, SelectedSegment_Changed reports the matching
 * type through CommentTypeSelected. When SetCommentType is called from code, it stores the type in
 * the logic and then selects the segment under a guard flag, so the change handler does not report
 * it back. Dispose releases the group and unhooks the handler.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Comments;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Comments
{
    internal class ChangeCommentTypeView : DockPanel
    {
        internal ButtonGroup ButtonGroup
        {
            get
            {
                return mButtonGroup;
            }
        }

        internal ChangeCommentTypeView(
            ChangeCommentTypePanelLogic logic)
        {
            mLogic = logic;
            BuildComponents(out mButtonGroup);
        }

        /// <summary>
        /// The logic is updated first and the visible selection second. A type with no segment maps
        /// to NONE_SEGMENT (-1), which is still assigned to the group.
        /// </summary>
        internal void SetCommentType(
            CodeReviewCommentType type)
        {
            mLogic.SetCommentType(type);
            SelectButtonGroupSegment(GetSegment(type));
        }

        internal void Dispose()
        {
            mButtonGroup.Dispose();
            mEventExceptionsCatcher.UnsetSelectedSegmentChangedEvent(mButtonGroup, SelectedSegment_Changed);
        }

        /// <summary>
        /// Selections made through SelectButtonGroupSegment come back here with the flag set and
        /// are dropped, so only user clicks reach CommentTypeSelected.
        /// </summary>
        void SelectedSegment_Changed(
            object sender,
            EventArgs e)
        {
            if (mIsUpdatingSegments)
                return;

            mLogic.CommentTypeSelected(GetCommentType(mButtonGroup.SelectedSegment));
        }

        void SelectButtonGroupSegment(int segment)
        {
            // The flag is set around the assignment because setting SelectedSegment raises
            // SelectedSegment_Changed.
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

        void BuildComponents(out ButtonGroup buttonGroup)
        {
            buttonGroup = ControlBuilder.ButtonGroups.CreateButtonGroup();

            buttonGroup.AddSegments(
                PlasticLocalization.GetString(PlasticLocalization.Name.CommentTypeRequestChange),
                PlasticLocalization.GetString(PlasticLocalization.Name.CommentTypeAskQuestion),
                PlasticLocalization.GetString(PlasticLocalization.Name.CommentTypeAddComment));
            buttonGroup.SetButtonsMinHeight(BUTTONS_HEIGHT);
            buttonGroup.SetButtonsPadding(new Thickness(14, 0));

            // Segment indexes follow the order passed to AddSegments (request change 0, question
            // 1, comment 2), and the segment constants must keep matching that order.
            buttonGroup.AddClassToSegment("crChange", REQUEST_CHANGE_SEGMENT);
            buttonGroup.AddClassToSegment("crQuestion", ASK_QUESTION_SEGMENT);
            buttonGroup.AddClassToSegment("crComment", ADD_COMMENT_SEGMENT);

            buttonGroup.SetTooltip(
                PlasticLocalization.GetString(PlasticLocalization.Name.RequestChangeTooltip), REQUEST_CHANGE_SEGMENT);
            buttonGroup.SetTooltip(
                PlasticLocalization.GetString(PlasticLocalization.Name.AskQuestionTooltip), ASK_QUESTION_SEGMENT);
            buttonGroup.SetTooltip(
                PlasticLocalization.GetString(PlasticLocalization.Name.AddCommentTooltip), ADD_COMMENT_SEGMENT);

            // The handler is attached through the catcher, and Dispose detaches it with the same
            // handler.
            mEventExceptionsCatcher.SetSelectedSegmentChangedEvent(buttonGroup, SelectedSegment_Changed);

            Children.Add(buttonGroup);
        }

        static int GetSegment(CodeReviewCommentType type)
        {
            switch (type)
            {
                case CodeReviewCommentType.ChangeRequest:
                    return REQUEST_CHANGE_SEGMENT;

                case CodeReviewCommentType.Question:
                    return ASK_QUESTION_SEGMENT;

                case CodeReviewCommentType.Comment:
                    return ADD_COMMENT_SEGMENT;

                default:
                    return NONE_SEGMENT;
            }
        }

        /// <summary>
        /// This is the reverse of GetSegment, except that any other index falls back to Comment,
        /// for example 2 or -1 both give Comment.
        /// </summary>
        static CodeReviewCommentType GetCommentType(int segment)
        {
            switch (segment)
            {
                case REQUEST_CHANGE_SEGMENT:
                    return CodeReviewCommentType.ChangeRequest;
                case ASK_QUESTION_SEGMENT:
                    return CodeReviewCommentType.Question;
            }

            return CodeReviewCommentType.Comment;
        }

        /// <summary>
        /// True only while SelectButtonGroupSegment is assigning the selection.
        /// </summary>
        bool mIsUpdatingSegments;

        const int NONE_SEGMENT = -1;
        const int REQUEST_CHANGE_SEGMENT = 0;
        const int ASK_QUESTION_SEGMENT = 1;
        const int ADD_COMMENT_SEGMENT = 2;
        const double BUTTONS_HEIGHT = 24;

        readonly ChangeCommentTypePanelLogic mLogic;

        readonly ButtonGroup mButtonGroup;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
