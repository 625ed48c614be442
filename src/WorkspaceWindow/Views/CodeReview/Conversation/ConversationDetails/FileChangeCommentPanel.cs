/*
 * Builds the view of one file-change code review comment in a conversation: a two-column grid with
 * the author's avatar, a header line, and an expander. The header line shows the author's name,
 * the action and the elapsed time, plus an actions button. The expander's header is a link to the
 * commented file and line, plus a status badge. Its content holds the editable comment, any
 * replies and a reply box. The file link and the applied-changeset badge both send navigation
 * through the injected INavigate. Dispose unhooks the event handlers and disposes the child panels
 * that this class created.
 */
using System;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.VisualTree;

using AppUiFramework;
using static AppUiFramework.Controls.RichTextBox.UsersCompletionPopup;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.CodeReview.Conversation;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Conversation.ConversationDetails
{
    public class FileChangeCommentPanel : Grid
    {
        /// <summary>
        /// The three fields are assigned before BuildComponents runs because building reads them:
        /// the resolved badge receives mRepSpec, and the link click handler later relies on
        /// mComment, mRepSpec and mNavigate.
        /// </summary>
        internal FileChangeCommentPanel(
            ConversationComment comment,
            ResolvedUser currentUser,
            RepositorySpec repSpec,
            IConversationCommentOperations conversationCommentOperations,
            INavigate navigate,
            IDataProvider usersProvider)
        {
            mComment = comment;
            mRepSpec = repSpec;
            mNavigate = navigate;

            BuildComponents(
                comment, currentUser,
                conversationCommentOperations,
                navigate,
                usersProvider);
        }

        internal Expander Expander { get { return mExpander; } }
        internal CommentActionsButton CommentActionsButton { get { return mCommentActionsButton; } }

        /// <summary>
        /// Rebuilds the link text from the stored comment. GetCommentSpecText reads ItemPath and
        /// LocationSpec at call time, so the label reflects whatever values the comment holds when
        /// this runs.
        /// </summary>
        internal void RedrawItemPaths()
        {
            mCommentSpecTextBlock.Text = GetCommentSpecText(mComment);
        }

        internal void Dispose()
        {
            // The resolved badge exists only when the comment was applied in a changeset, so it
            // may be null here.
            mWriteReplyPanel?.Dispose();
            mCommentActionsButton.Dispose();
            mResolvedBadgePanel?.Dispose();

            mCommentPanel.Dispose();
            // The handler has to be removed through the same translator instance that
            // SetClickEvent used in BuildComponents.
            EventExceptionsCatcher.UnsetClickEvent(
                mLinkLabel,
                LinkLabel_Click,
                mEventsTranslator);
        }

        /// <summary>
        /// Does nothing when the comment has no item path; in that case the link shows the
        /// application title instead of a file. Otherwise the repository and comment ids come from
        /// casting Info to ObjectInRepInfo. The item id is looked up from the revision through the
        /// API, and the target line is taken from the comment's location spec.
        /// </summary>
        void LinkLabel_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(mComment.ItemPath))
                return;

            TrackFeatureUseEvent.For(
                mRepSpec, "navigate to code review comment from conversation");

            ObjectInRepInfo objectInRepInfo = (ObjectInRepInfo)mComment.Info;

            mNavigate.ToComment(
                objectInRepInfo.RepId,
                PlasticGui.Plastic.API.GetRevisionInfo(
                    mRepSpec, mComment.Info.RevisionId).ItemId,
                mComment.Info.RevisionId,
                mComment.Info.ChangesetId,
                objectInRepInfo.Id,
                CodeReviewCommentLocationSpec.GetLine(
                    mComment.Info));
        }

        /// <summary>
        /// Passed to CommentActionsButton as its edit callback. The editable panel lives inside the
        /// expander's content, so the expander is opened first to make the edit box visible.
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
            IConversationCommentOperations conversationCommentOperations,
            INavigate navigate,
            IDataProvider usersProvider)
        {
            // Column 0 sizes to the avatar and column 1 takes the remaining width. Row 0 holds the
            // header line and row 1 the expander, both auto-sized.
            ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));
            ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));
            RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));

            AvatarImage avatarImage = new AvatarImage
            {
                UserName = comment.Owner.Name,
                Width = 32,
                Height = 32
            };

            DockPanel headerPanel = new DockPanel();

            // Header text is three runs: the owner name in demi-bold, the action phrase, and the
            // relative time in lower case with the secondary text brush.
            TextBlock textBlock = ControlBuilder.TextBlocks.CreateSelectableTextBlock();

            textBlock.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            textBlock.Margin = ControlBuilder.Margin.DefaultLeft;
            textBlock.Inlines.Add(new Avalonia.Controls.Documents.Run(
                comment.Owner.Name) { FontWeight = FontWeight.DemiBold });
            textBlock.Inlines.Add(new Avalonia.Controls.Documents.Run(
                GetActionText(comment).PrependWhitespace()));
            textBlock.Inlines.Add(new Avalonia.Controls.Documents.Run(
                Time.GetTimeAgoString(
                    comment.Info.LocalTimeStamp).PrependWhitespace().ToLower())
            { Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.BrushTextSecondary) });

            Panel fileChangeContentPanel = BuildFileChangeContentPanel(
                comment, currentUser,
                conversationCommentOperations,
                usersProvider);

            fileChangeContentPanel.Margin = ControlBuilder.Margin.DefaultTop;

            mCommentActionsButton = new CommentActionsButton(
                comment,
                conversationCommentOperations,
                EnterEditMode);

            // The edit and delete style actions are only offered when the signed-in user is the
            // owner recorded in the comment info.
            mCommentActionsButton.IsVisible =
                currentUser.User.Equals(comment.Info.Owner);

            headerPanel.AddChildren(
                null,
                null,
                textBlock,
                mCommentActionsButton,
                null);

            DockPanel commentSpecPanel = new DockPanel();

            // AppliedInChangesetId of -1 means the comment was never applied. A comment counts as
            // discarded when any reply has the ResolvedDiscarded type. A question counts as
            // answered as soon as it has at least one reply of any type.
            bool hasBeenApplied = comment.Info.AppliedInChangesetId != -1;
            bool hasBeenDiscarded = comment.Replies.Any(r => r.CommentType == ConversationComment.Type.ResolvedDiscarded);
            bool hasBeenAnsweredQuestion = comment.Info.Type == CodeReviewCommentType.Question &&
                                           comment.Replies.Any();

            // FileChange link
            mCommentSpecTextBlock = new TextBlockAutoTooltip();
            // The link text is kept in a field so RedrawItemPaths can refresh it later without
            // rebuilding the panel.
            mCommentSpecTextBlock.Text = GetCommentSpecText(comment);
            mCommentSpecTextBlock.FontWeight = FontWeight.DemiBold;
            mCommentSpecTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;

            mLinkLabel = ControlBuilder.Buttons.CreateLinkLabel(mCommentSpecTextBlock);

            mLinkLabel.Margin = new Avalonia.Thickness (0, 1, 0, 0);
            mLinkLabel.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            mLinkLabel.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;

            // Click handling goes through EventExceptionsCatcher with this panel's translator;
            // Dispose removes it using the same pair.
            EventExceptionsCatcher.SetClickEvent(
                mLinkLabel,
                LinkLabel_Click,
                mEventsTranslator);

            // Badges are mutually exclusive, with applied checked first, then discarded, then
            // answered. For example, an applied question that also has replies shows only the
            // applied badge.
            if (hasBeenApplied)
            {
                mResolvedBadgePanel = new ResolvedBadgePanel(
                    ((ObjectInRepInfo)comment.Info).RepId,
                    comment.Info.AppliedInChangesetId,
                    mRepSpec,
                    navigate);

                commentSpecPanel.AddChildren(
                    null,
                    null,
                    mLinkLabel,
                    mResolvedBadgePanel,
                    null);
            }
            else if (hasBeenDiscarded)
            {
                // The discarded and answered badges are plain, non-interactive controls, so unlike
                // the resolved badge they are not kept in fields and need no disposal.
                Control discardBadge = new DiscardedBadgePanel();

                commentSpecPanel.AddChildren(
                    null,
                    null,
                    mLinkLabel,
                    discardBadge,
                    null);
            }
            else if (hasBeenAnsweredQuestion)
            {
                Control discardBadge = new AnsweredQuestionBadgePanel();

                commentSpecPanel.AddChildren(
                    null,
                    null,
                    mLinkLabel,
                    discardBadge,
                    null);
            }
            else
            {
                commentSpecPanel.AddChildren(
                    null,
                    null,
                    mLinkLabel,
                    null,
                    null);
            }

            mExpander = ControlBuilder.Expanders.CreateExpander(fileChangeContentPanel);
            // The content background is cleared so the comment body is drawn on the surrounding
            // background.
            ExpanderProperties.SetContentBackground(mExpander, null);

            mExpander.HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
            // Applied, discarded and answered comments start collapsed, showing only the header
            // link and badge; open comments start expanded.
            mExpander.IsExpanded = !hasBeenApplied && !hasBeenDiscarded && !hasBeenAnsweredQuestion;
            mExpander.Header = commentSpecPanel;

            SetColumn(avatarImage, 0);
            SetRow(avatarImage, 0);

            SetColumn(headerPanel, 1);
            SetRow(headerPanel, 0);

            SetColumn(mExpander, 1);
            SetRow(mExpander, 1);

            Children.Add(avatarImage);
            Children.Add(headerPanel);
            Children.Add(mExpander);
        }

        public interface INavigate
        {
            void ToComment(RepId repId, long itemId, long revisionId, long changesetId, long commentId, int line);
            void ToAppliedChangeset(RepId repId, long changesetId);
        }

        /// <summary>
        /// Maps the comment type to a localized action phrase for the header. Any type other than
        /// the three listed returns null.
        /// </summary>
        static string GetActionText(ConversationComment comment)
        {
            switch (comment.CommentType)
            {
                case ConversationComment.Type.ResolvedAsErrorFixed:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.CodeReviewCommentResolvedAsErrorFixed);
                case ConversationComment.Type.CommentUpdated:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.CodeReviewCommentUpdated);
                case ConversationComment.Type.Discarded:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.CodeReviewCommentResolvedAsDiscarded);
                default:
                    return null;
            }
        }

        static string GetCommentSpecText(ConversationComment comment)
        {
            string prefixText = PlasticLocalization.GetString(PlasticLocalization.Name.FileGuiLabel);
            int lineNumber = int.Parse(comment.Info.LocationSpec) + 1;
            string itemPath = string.IsNullOrEmpty(comment.ItemPath) ?
                PlasticLocalization.GetString(PlasticLocalization.Name.XApplicationTitle).ToLower() :
                comment.ItemPath;

            return string.Format("{0} {1}: {2}",
                prefixText, lineNumber.ToString(), itemPath);
        }

        /// <summary>
        /// Stacks the editable comment, then a replies expander only when the comment has replies,
        /// then the reply box, which is always added last. The editable panel and the reply box are
        /// stored in fields so that EnterEditMode and Dispose can reach them.
        /// </summary>
        Panel BuildFileChangeContentPanel(
            ConversationComment comment,
            ResolvedUser currentUser,
            IConversationCommentOperations conversationCommentOperations,
            IDataProvider usersProvider)
        {
            StackPanel commentPanel = new StackPanel();

            mCommentPanel = new EditableCommentPanel(
                comment, conversationCommentOperations, usersProvider);

            mCommentPanel.Margin = ControlBuilder.Margin.DefaultLeft;

            commentPanel.Children.Add(mCommentPanel);

            if (comment.Replies.Count > 0)
            {
                commentPanel.Children.Add(
                    new RepliesExpander(
                        comment,
                        currentUser.User,
                        conversationCommentOperations,
                        usersProvider));
            }

            mWriteReplyPanel = new WriteReplyPanel(
                comment,
                currentUser.Name,
                conversationCommentOperations,
                usersProvider);

            commentPanel.Children.Add(mWriteReplyPanel);

            return commentPanel;
        }

        /// <summary>
        /// These controls are created during BuildComponents rather than in the constructor, so
        /// they stay unset until the constructor's build call finishes.
        /// </summary>
        EditableCommentPanel mCommentPanel;
        CommentActionsButton mCommentActionsButton;
        WriteReplyPanel mWriteReplyPanel;
        ResolvedBadgePanel mResolvedBadgePanel;
        Expander mExpander;
        TextBlock mCommentSpecTextBlock;
        Button mLinkLabel;

        readonly ConversationComment mComment;
        readonly RepositorySpec mRepSpec;
        readonly INavigate mNavigate;
        /// <summary>
        /// One translator per panel, shared by the set and unset calls so they pair up.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        /// <summary>
        /// A rounded pill with a check icon, an "applied in" text and a cs:&lt;id&gt; link.
        /// Releasing the pointer over the link navigates to the changeset where the comment was
        /// applied.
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

            internal void Dispose()
            {
                // Both handlers are removed with the same translator they were registered with in
                // BuildComponents.
                EventExceptionsCatcher.UnsetPointerPressedEvent(
                    mLinkLabel,
                    LinkLabel_PointerPressed,
                    mEventsTranslator);

                EventExceptionsCatcher.UnsetPointerReleasedEvent(
                    mLinkLabel,
                    LinkLabel_PointerReleased,
                    mEventsTranslator);
            }

            /// <summary>
            /// Marking the press handled stops it from routing to ancestors. This badge sits inside
            /// the expander header, so an unhandled press could also reach the header.
            /// </summary>
            void LinkLabel_PointerPressed(object sender, RoutedEventArgs e)
            {
                e.Handled = true;
            }

            /// <summary>
            /// Navigation happens on release, and only when the pointer is still over the link. A
            /// press that is dragged off the link before release therefore does nothing, apart from
            /// being marked handled.
            /// </summary>
            void LinkLabel_PointerReleased(object sender, PointerReleasedEventArgs e)
            {
                e.Handled = true;

                if (!IsPointerHover(e, mLinkLabel))
                    return;

                TrackFeatureUseEvent.For(
                    mRepSpec, "navigate to applied code review changeset from conversation");

                mNavigate.ToAppliedChangeset(
                    mRepId,
                    mResolvedChangesetId);
            }

            void BuildComponents(long resolvedChangesetId)
            {
                CornerRadius = new Avalonia.CornerRadius(9);
                Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.CodeReviewTagBackground);

                var checkPanel = new StackPanel();
                {
                    checkPanel.Margin = new Avalonia.Thickness(10, 1, 10, 2);
                    checkPanel.Orientation = Avalonia.Layout.Orientation.Horizontal;

                    Avalonia.Controls.Image check = ControlBuilder.Images.CreateImage(
                        PlasticImages.GetImage(PlasticImages.Name.CheckTag), 10);

                    TextBlock textAndLink = ControlBuilder.TextBlocks.CreateTextBlock();

                    textAndLink.Inlines.Add(new Avalonia.Controls.Documents.Run(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewCommentAppliedIn).AppendWhitespace()));

                    // The changeset id is shown with a "cs:" prefix, so changeset 123 reads
                    // "cs:123". It is a TextBlock styled as a hyperlink, with a hand cursor,
                    // rather than a button.
                    mLinkLabel = ControlBuilder.TextBlocks.CreateTextBlock("cs:" + resolvedChangesetId.ToString());
                    mLinkLabel.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.HyperLinkLabelDefault);
                    mLinkLabel.Cursor = Cursors.Hand;

                    EventExceptionsCatcher.SetPointerPressedEvent(
                        mLinkLabel,
                        LinkLabel_PointerPressed,
                        mEventsTranslator);

                    EventExceptionsCatcher.SetPointerReleasedEvent(
                        mLinkLabel,
                        LinkLabel_PointerReleased,
                        mEventsTranslator);

                    // Wrapping the link in an InlineUIContainer lets it flow on the same line
                    // right after the localized "applied in" run.
                    Avalonia.Controls.Documents.InlineUIContainer textContainer =
                        new Avalonia.Controls.Documents.InlineUIContainer();
                    textContainer.Child = mLinkLabel;

                    textAndLink.Inlines.Add(textContainer);

                    textAndLink.Margin = ControlBuilder.Margin.DefaultLeft;

                    checkPanel.Children.Add(check);
                    checkPanel.Children.Add(textAndLink);
                }

                Child = checkPanel;
            }

            /// <summary>
            /// Hit-tests all visuals at the release point, measured relative to this badge, and
            /// reports whether the target control is among them.
            /// </summary>
            bool IsPointerHover(PointerReleasedEventArgs e, Control targetControl)
            {
                var hoverControls = this
                    .GetVisualsAt(e.GetPosition(this))
                    .Where(c => c == targetControl);
                return hoverControls.Any();
            }

            TextBlock mLinkLabel;

            readonly RepId mRepId;
            readonly long mResolvedChangesetId;
            readonly RepositorySpec mRepSpec;
            readonly INavigate mNavigate;
            readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
        }

        /// <summary>
        /// Same pill shape and background as the resolved badge, with a check icon and the
        /// answered-question label. It has no interaction.
        /// </summary>
        class AnsweredQuestionBadgePanel : Border
        {
            internal AnsweredQuestionBadgePanel()
            {
                BuildComponents();
            }

            void BuildComponents()
            {
                CornerRadius = new Avalonia.CornerRadius(9);
                Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.CodeReviewTagBackground);

                var checkPanel = new StackPanel();
                {
                    checkPanel.Margin = new Avalonia.Thickness(10, 1, 10, 2);
                    checkPanel.Orientation = Avalonia.Layout.Orientation.Horizontal;

                    Avalonia.Controls.Image check = ControlBuilder.Images.CreateImage(
                        PlasticImages.GetImage(PlasticImages.Name.CheckTag), 10);

                    TextBlock text = ControlBuilder.TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewQuestionMarkedAnswered));

                    text.Margin = ControlBuilder.Margin.DefaultLeft;

                    checkPanel.Children.Add(check);
                    checkPanel.Children.Add(text);
                }

                Child = checkPanel;
            }
        }

        /// <summary>
        /// Uses the discarded background and shows only text, with wider horizontal padding (12
        /// instead of 10) because there is no icon. It has no interaction.
        /// </summary>
        class DiscardedBadgePanel : Border
        {
            internal DiscardedBadgePanel()
            {
                BuildComponents();
            }

            void BuildComponents()
            {
                CornerRadius = new Avalonia.CornerRadius(9);
                Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.CodeReviewTagDiscardedBackground);

                var discardPanel = new StackPanel();
                {
                    discardPanel.Margin = new Avalonia.Thickness(12, 1, 12, 2);
                    discardPanel.Orientation = Avalonia.Layout.Orientation.Horizontal;

                    TextBlock text = ControlBuilder.TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CodeReviewCommentDiscarded));

                    discardPanel.Children.Add(text);
                }

                Child = discardPanel;
            }
        }
    }
}
