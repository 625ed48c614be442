/*
 * Builds one entry in a merge request conversation for a code review comment tied to a file line.
 * The top row shows an avatar and an author, action and time line. Below it sits an expander whose
 * header is a clickable "line N: path" link plus at most one status badge, and whose body holds
 * the editable comment, any replies and a reply box. The constructor stores the comment,
 * repository spec and navigation callbacks, then BuildComponents creates every child control. Link
 * clicks go out through INavigate, and the owner must call Dispose to release child panels and
 * detach the handlers registered through the event catcher.
 */
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;

using AppUiFramework;
using AppUiFramework.Controls;
using static AppUiFramework.Controls.RichTextBox.UsersCompletionPopup;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using PlasticAvalonia.Controls;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails
{
    /// <summary>
    /// Lays out a two-column, two-row grid: the avatar sits alone in the top-left cell, and the
    /// right column holds the author line above the expander.
    /// </summary>
    public class FileChangeCommentPanel : Grid
    {
        /// <summary>
        /// Returns the expander created in BuildComponents; the constructor always runs that
        /// method, so this is never null after construction.
        /// </summary>
        internal Expander Expander { get { return mExpander; } }
        internal CommentActionsButton CommentActionsButton { get { return mCommentActionsButton; } }

        internal FileChangeCommentPanel(
            ConversationComment comment,
            ResolvedUser currentUser,
            RepositorySpec repSpec,
            IConversationDetailsPanelOperations conversationDetailsPanelOperations,
            INavigate navigate,
            IDataProvider usersProvider)
        {
            // These fields must be set before BuildComponents runs, because it reads mRepSpec when
            // it creates the resolved badge.
            mComment = comment;
            mRepSpec = repSpec;
            mNavigate = navigate;

            BuildComponents(
                comment,
                currentUser,
                conversationDetailsPanelOperations,
                navigate,
                usersProvider);
        }

        /// <summary>
        /// Recomputes the header text from the stored comment, so a change to its ItemPath after
        /// construction shows up only when this is called.
        /// </summary>
        internal void RedrawItemPaths()
        {
            mCommentSpecTextBlock.Text = GetCommentSpecText(mComment);
        }

        /// <summary>
        /// The resolved badge exists only for comments applied in a changeset, so it can be null
        /// here; the other children are always created.
        /// </summary>
        internal void Dispose()
        {
            mWriteReplyPanel?.Dispose();
            mCommentActionsButton.Dispose();
            mResolvedBadgePanel?.Dispose();
            mCommentPanel.Dispose();
            // Detaches the click handler attached in BuildComponents through the same catcher
            // instance.
            mEventExceptionsCatcher.UnsetClickEvent(mLinkLabel, LinkLabel_Click);
        }

        /// <summary>
        /// Navigates to the comment's line in the code review only when the comment has an item
        /// path. Otherwise the header shows a generic file label and the click does nothing.
        /// </summary>
        void LinkLabel_Click(object sender, System.EventArgs e)
        {
            if (string.IsNullOrEmpty(mComment.ItemPath)) return;

            TrackFeatureUseEvent.For(
                mRepSpec,
                "navigate to code review comment from conversation");

            // The item id is looked up from the revision each time the link is clicked, not when
            // the panel is built. The line comes from the comment's location spec.
            mNavigate.ToComment(
                mComment.Info.RepId,
                PlasticGui.Plastic.API.GetRevisionInfo(mRepSpec, mComment.Info.RevisionId).ItemId,
                mComment.Info.RevisionId,
                mComment.Info.ChangesetId,
                mComment.Info.Id,
                CodeReviewCommentLocationSpec.GetLine(mComment.Info));
        }

        /// <summary>
        /// Called back by the actions button when editing is chosen. It expands the expander first,
        /// because the editable panel lives inside its content and would stay hidden if collapsed.
        /// </summary>
        void EnterEditMode()
        {
            if (!mExpander.IsExpanded)
                mExpander.IsExpanded = true;

            mCommentPanel.EnterEditMode();
        }

        void BuildComponents(
            ConversationComment comment,
            ResolvedUser currentUser,
            IConversationDetailsPanelOperations conversationDetailsPanelOperations,
            INavigate navigate,
            IDataProvider usersProvider)
        {
            // The auto column fits the 32-pixel avatar, and the star column gives the rest of the
            // width to the text and the expander.
            ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));
            ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));

            RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));
            RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));

            AvatarImage avatarImage = new AvatarImage
            {
                UserName = comment.Owner.Name,
                Width = 32,
                Height = 32,
            };

            DockPanel basicCommentPanel = new DockPanel();

            TextBlock commentedByTextBlock = ControlBuilder.TextBlocks.CreateSelectableTextBlock();
            commentedByTextBlock.VerticalAlignment = VerticalAlignment.Center;
            commentedByTextBlock.Margin = ControlBuilder.Margin.DefaultLeft;
            // The name, action and time are separate runs so that only the name is semibold and
            // only the time is gray.
            commentedByTextBlock.Inlines.Add(
                new Run(comment.Owner.Name)
                {
                    FontWeight = FontWeight.SemiBold
                });

            // GetActionText yields text only for approve, reject and needs-update status comments;
            // other comment types get null from it.
            commentedByTextBlock.Inlines.Add(new Run(GetActionText(comment).PrependWhitespace()));
            // The relative time string is lowercased so it reads as part of the sentence after the
            // name and action.
            commentedByTextBlock.Inlines.Add(new Run(Codice.Client.Common.Time.GetTimeAgoString(
                comment.Info.LocalTimeStamp).ToLower().PrependWhitespace())
            {
                Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.GrayColor),
            });

            var commentPanel = BuildFileChangeContentPanel(
                comment, currentUser,
                conversationDetailsPanelOperations,
                usersProvider);
            commentPanel.Margin = ControlBuilder.Margin.DefaultTop;

            mCommentActionsButton = new CommentActionsButton(
                comment,
                conversationDetailsPanelOperations,
                EnterEditMode);

            // The button is always created but shown only to the comment's owner, so Dispose can
            // release it without a null check.
            mCommentActionsButton.IsVisible = currentUser.User.Equals(comment.Info.Owner);

            basicCommentPanel.AddChildren(null, null, commentedByTextBlock, mCommentActionsButton);

            DockPanel headerCommentPanel = new DockPanel();

            // An AppliedInChangesetId of -1 means the comment was not applied in any changeset.
            bool isIntegrated = comment.Info.AppliedInChangesetId != -1;
            // The comment counts as rebutted when any reply is a rejected-status reply.
            bool isRebutted = comment.Replies.Any(r =>
                r.CommentType == ConversationComment.Type.CodeReviewStatusRejected);
            // The comment counts as answered only when it is a question and has at least one reply
            // of any type.
            bool isAnswered = comment.Info.Type == CodeReviewCommentType.Question &&
                comment.Replies.Any();

            mCommentSpecTextBlock = new TextBlockAutoTooltip();
            mCommentSpecTextBlock.Text = GetCommentSpecText(comment);
            mCommentSpecTextBlock.FontWeight = FontWeight.SemiBold;
            mCommentSpecTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;

            mLinkLabel = ControlBuilder.Buttons.CreateLinkLabel(mCommentSpecTextBlock);
            mLinkLabel.Margin = new Thickness(0, 1, 0, 0);
            mLinkLabel.VerticalAlignment = VerticalAlignment.Center;
            mLinkLabel.HorizontalAlignment = HorizontalAlignment.Left;

            mEventExceptionsCatcher.SetClickEvent(mLinkLabel, LinkLabel_Click);

            // Only one badge is shown, in priority order: applied, then rebutted, then answered.
            // For example, an answered question that was also applied in changeset 42 shows only
            // the applied badge.
            if (isIntegrated)
            {
                mResolvedBadgePanel = new ResolvedBadgePanel(
                    comment.Info.RepId,
                    comment.Info.AppliedInChangesetId,
                    mRepSpec,
                    navigate);

                headerCommentPanel.AddChildren(null, null, mLinkLabel, mResolvedBadgePanel);
            }
            else if (isRebutted)
            {
                var resolvedByDevBadgePanel = new DiscardedBadgePanel();
                headerCommentPanel.AddChildren(null, null, mLinkLabel, resolvedByDevBadgePanel);
            }
            else if (isAnswered)
            {
                var answeredBadgePanel = new AnsweredQuestionBadgePanel();
                headerCommentPanel.AddChildren(null, null, mLinkLabel, answeredBadgePanel);
            } else
            {
                headerCommentPanel.AddChildren(null, null, mLinkLabel);
            }

            mExpander = ControlBuilder.Expanders.CreateExpander(commentPanel);
            // The content background is cleared so the expanded body keeps the background of the
            // surrounding panel.
            ExpanderProperties.SetContentBackground(mExpander, null);
            mExpander.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            // Comments that show any badge start collapsed, and open items start expanded.
            mExpander.IsExpanded = !(isIntegrated || isRebutted || isAnswered);
            mExpander.Header = headerCommentPanel;

            SetColumn(avatarImage, 0);
            SetRow(avatarImage, 0);

            SetColumn(basicCommentPanel, 1);
            SetRow(basicCommentPanel, 0);

            SetColumn(mExpander, 1);
            SetRow(mExpander, 1);

            Children.Add(avatarImage);
            Children.Add(basicCommentPanel);
            Children.Add(mExpander);
        }

        /// <summary>
        /// Maps the three status-change comment types to localized action text. Every other type,
        /// including ordinary comments, returns null.
        /// </summary>
        static string GetActionText(ConversationComment comment)
        {
            switch (comment.CommentType)
            {
                case ConversationComment.Type.CodeReviewRejected:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.CodeReviewStatusRejected);
                case ConversationComment.Type.CodeReviewApproved:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.CodeReviewStatusApproved);
                case ConversationComment.Type.CodeReviewNeedsUpdateSourceChangeset:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.CodeReviewCheckUpdateTheChangeset);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds header text such as "&lt;prefix&gt; 10: src/file.cs". If the comment has no item
        /// path, the localized file-path label is used in lowercase instead.
        /// </summary>
        static string GetCommentSpecText(ConversationComment comment)
        {
            string prefix = PlasticLocalization.GetString(PlasticLocalization.Name.LineStatus);
            int line = int.Parse(comment.Info.LocationSpec) + 1;
            string location = string.IsNullOrEmpty(comment.ItemPath) ?
                PlasticLocalization.GetString(PlasticLocalization.Name.FilePath).ToLower() : comment.ItemPath;
            return string.Format("{0} {1}: {2}", prefix, line.ToString(), location);
        }

        /// <summary>
        /// Stacks the editable comment, the replies expander and the reply box. It also assigns
        /// mCommentPanel and mWriteReplyPanel, which Dispose and EnterEditMode rely on.
        /// </summary>
        Panel BuildFileChangeContentPanel(
            ConversationComment comment,
            ResolvedUser currentUser,
            IConversationDetailsPanelOperations conversationDetailsPanelOperations,
            IDataProvider usersProvider)
        {
            StackPanel contentPanel = new StackPanel();

            mCommentPanel = new EditableCommentPanel(
                comment,
                conversationDetailsPanelOperations,
                usersProvider);
            mCommentPanel.Margin = ControlBuilder.Margin.DefaultLeft;

            contentPanel.Children.Add(mCommentPanel);

            // The replies expander is added only when replies exist, so a comment with no replies
            // shows the reply box directly under its text.
            if (comment.Replies.Count > 0)
            {
                contentPanel.Children.Add(new RepliesExpander(
                    comment,
                    currentUser.User,
                    conversationDetailsPanelOperations,
                    usersProvider));
            }

            mWriteReplyPanel = new WriteReplyPanel(
                comment,
                currentUser.Name,
                conversationDetailsPanelOperations,
                usersProvider);
            contentPanel.Children.Add(mWriteReplyPanel);

            return contentPanel;
        }

        /// <summary>
        /// A rounded badge with a check icon, the "linked in" text and a "cs:N" text that acts as a
        /// link through pointer events instead of a button.
        /// </summary>
        class ResolvedBadgePanel : Border
        {
            internal ResolvedBadgePanel(
                RepId repId,
                long resolvedChangesetId,
                RepositorySpec repSpec,
                INavigate navigate)
            {
                mRepId = repId;
                mResolvedChangesetId = resolvedChangesetId;
                mRepSpec = repSpec;
                mNavigate = navigate;
                BuildComponents(resolvedChangesetId);
            }

            /// <summary>
            /// Detaches both pointer handlers attached in BuildComponents, using the same catcher
            /// instance.
            /// </summary>
            internal void Dispose()
            {
                mEventExceptionsCatcher.UnsetPointerPressedEvent(mLinkLabel, LinkLabel_PointerPressed);
                mEventExceptionsCatcher.UnsetPointerReleasedEvent(mLinkLabel, LinkLabel_PointerReleased);
            }

            /// <summary>
            /// Marking the press handled keeps it from bubbling to ancestor controls such as the
            /// expander header this badge sits in.
            /// </summary>
            void LinkLabel_PointerPressed(object sender, RoutedEventArgs e)
            {
                e.Handled = true;
            }

            /// <summary>
            /// Marking the release handled keeps it from reaching ancestors. Navigation happens
            /// only if the pointer is still over the link, so pressing and then dragging off the
            /// link cancels the action.
            /// </summary>
            void LinkLabel_PointerReleased(object sender, PointerReleasedEventArgs e)
            {
                e.Handled = true;

                if (!IsPointerHover(e, mLinkLabel))
                    return;

                TrackFeatureUseEvent.For(
                    mRepSpec,
                    "navigate to applied code review changeset from conversation");

                mNavigate.ToAppliedChangeset(mRepId, mResolvedChangesetId);
            }

            void BuildComponents(long resolvedChangesetId)
            {
                CornerRadius = new CornerRadius(9);
                Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.BackgroundPrimary2);

                StackPanel contentPanel = new StackPanel();
                contentPanel.Margin = new Thickness(10, 1, 10, 2);
                contentPanel.Orientation = Orientation.Horizontal;

                Image checkImage = ControlBuilder.Images.CreateImage(
                    PlasticImages.GetImage(PlasticImages.Name.FullCheck), 10);

                TextBlock linkedInCsTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewLinkedInCs));
                linkedInCsTextBlock.VerticalAlignment = VerticalAlignment.Center;
                linkedInCsTextBlock.Margin = ControlBuilder.Margin.DefaultLeft;

                // The link text is the changeset id with a "cs:" prefix, e.g. "cs:42". The hand
                // cursor and link color are the only cues that it is clickable.
                mLinkLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                    "cs:" + resolvedChangesetId.ToString());
                mLinkLabel.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.LinkButtonForeground);
                mLinkLabel.Cursor = Cursors.Hand;
                mLinkLabel.VerticalAlignment = VerticalAlignment.Center;
                mLinkLabel.Margin = ControlBuilder.Margin.DefaultLeft;

                mEventExceptionsCatcher.SetPointerPressedEvent(mLinkLabel, LinkLabel_PointerPressed);
                mEventExceptionsCatcher.SetPointerReleasedEvent(mLinkLabel, LinkLabel_PointerReleased);

                contentPanel.Children.Add(checkImage);
                contentPanel.Children.Add(linkedInCsTextBlock);
                contentPanel.Children.Add(mLinkLabel);

                Child = contentPanel;
            }

            /// <summary>
            /// Hit-tests every visual under the release point, in this border's coordinates, and
            /// reports whether the target control is among them.
            /// </summary>
            bool IsPointerHover(PointerReleasedEventArgs e, Control targetControl)
            {
                return this.GetVisualsAt(e.GetPosition(this)).Any(c => targetControl == c);
            }

            TextBlock mLinkLabel;
            readonly RepId mRepId;
            readonly long mResolvedChangesetId;
            readonly RepositorySpec mRepSpec;
            readonly INavigate mNavigate;
            readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        }

        /// <summary>
        /// Has the same shape and colors as the resolved badge, but with fixed answered text and no
        /// link, so it registers no handlers and needs no Dispose.
        /// </summary>
        class AnsweredQuestionBadgePanel : Border
        {
            internal AnsweredQuestionBadgePanel()
            {
                BuildComponents();
            }

            void BuildComponents()
            {
                CornerRadius = new CornerRadius(9);
                Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.BackgroundPrimary2);

                StackPanel contentPanel = new StackPanel();
                contentPanel.Margin = new Thickness(10, 1, 10, 2);
                contentPanel.Orientation = Orientation.Horizontal;

                Image checkImage = ControlBuilder.Images.CreateImage(
                    PlasticImages.GetImage(PlasticImages.Name.FullCheck), 10);

                TextBlock linkedInCsTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewAnswered));
                linkedInCsTextBlock.Margin = ControlBuilder.Margin.DefaultLeft;

                contentPanel.Children.Add(checkImage);
                contentPanel.Children.Add(linkedInCsTextBlock);

                Child = contentPanel;
            }
        }

        /// <summary>
        /// A text-only badge with a different background and wider horizontal padding than the
        /// other two badges.
        /// </summary>
        class DiscardedBadgePanel : Border
        {
            internal DiscardedBadgePanel()
            {
                BuildComponents();
            }

            void BuildComponents()
            {
                CornerRadius = new CornerRadius(9);
                Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.BackgroundPrimary1);

                StackPanel contentPanel = new StackPanel();
                contentPanel.Margin = new Thickness(12, 1, 12, 2);
                contentPanel.Orientation = Orientation.Horizontal;

                TextBlock linkedInCsTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewDiscarded));

                contentPanel.Children.Add(linkedInCsTextBlock);

                Child = contentPanel;
            }
        }

        /// <summary>
        /// Implemented by the owner of the panel. ToComment gets ids from the comment and a line
        /// from its location spec, and ToAppliedChangeset gets the changeset id shown in the
        /// resolved badge.
        /// </summary>
        public interface INavigate
        {
            void ToComment(
                RepId repId,
                long itemId,
                long revisionId,
                long changesetId,
                long commentId,
                int line);
            void ToAppliedChangeset(RepId repId, long changesetId);
        }

        /// <summary>
        /// These controls are created in BuildComponents; mResolvedBadgePanel stays null unless the
        /// comment was applied in a changeset.
        /// </summary>
        CommentActionsButton mCommentActionsButton;
        WriteReplyPanel mWriteReplyPanel;
        ResolvedBadgePanel mResolvedBadgePanel;
        EditableCommentPanel mCommentPanel;
        Expander mExpander;
        TextBlock mCommentSpecTextBlock;
        Button mLinkLabel;
        readonly ConversationComment mComment;
        readonly RepositorySpec mRepSpec;
        readonly INavigate mNavigate;
        /// <summary>
        /// Each panel has its own catcher, and Dispose must use the same instance to unset the
        /// handler that BuildComponents set.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
