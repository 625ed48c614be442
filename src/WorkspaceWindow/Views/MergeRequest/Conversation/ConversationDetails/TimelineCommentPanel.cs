/*
 * Builds one entry of a merge request conversation timeline as a grid: an avatar with a type badge
 * in the left column, and a header, an editable comment body, an optional replies expander and an
 * optional reply box stacked in the right column. The comment's type picks the header sentence,
 * made of localized text runs with the names and values in semibold, followed by a quiet-coloured
 * "time ago" suffix. For a merge comment whose changeset id can be read, the header becomes a wrap
 * panel with a clickable changeset link, and clicking it sends the stored id to the ILaunchDiffs
 * callback. The owner must call Dispose to release the child panels and unhook the unhide button's
 * click handler.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Controls;
using static AppUiFramework.Controls.RichTextBox.UsersCompletionPopup;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.Client.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;

using ComponentConversationComment = PlasticGui.WorkspaceWindow.MergeRequest.Conversation.ConversationComment;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails
{
    internal class TimelineCommentPanel : Grid
    {
        /// <summary>
        /// Callback the panel uses to open diffs; it receives the merge changeset id read from the
        /// comment during construction.
        /// </summary>
        internal interface ILaunchDiffs
        {
            void LaunchChangesetDiffs(long changesetId);
        }

        /// <summary>
        /// ChangesetLinkLabel stays null unless the comment is a merge with a readable changeset
        /// id, and UnhideBranchButton stays null unless the constructor got bShowUnhideBranchButton
        /// set to true.
        /// </summary>
        internal TextBlock CommentLabel { get { return mCommentLabel; } }
        internal RepObjectLinkLabel ChangesetLinkLabel { get { return mChangesetLinkLabel; } }
        internal CommentActionsButton CommentActionsButton { get { return mCommentActionsButton; } }
        internal Button UnhideBranchButton { get { return mUnhideBranchButton; } }

        /// <summary>
        /// The two collaborators are kept in fields because the click handlers call them long after
        /// construction; everything visible is created at once by BuildComponents.
        /// </summary>
        internal TimelineCommentPanel(
            Codice.CM.Common.RepositorySpec repSpec,
            ConversationComment comment,
            ResolvedUser currentUser,
            IConversationDetailsPanelOperations conversationDetailsPanelOperations,
            ILaunchDiffs launchDiffs,
            IDataProvider usersProvider,
            string mergeDestinationBranchName,
            bool bShowUnhideBranchButton)
        {
            mLaunchDiffs = launchDiffs;
            mConversationDetailsPanelOperations = conversationDetailsPanelOperations;

            BuildComponents(
                repSpec,
                comment,
                currentUser,
                conversationDetailsPanelOperations,
                usersProvider,
                mergeDestinationBranchName,
                bShowUnhideBranchButton);
        }

        /// <summary>
        /// Not an IDisposable implementation, so the owner has to call it. The reply panel and
        /// changeset link only exist for some comments, hence the null-conditional calls; the
        /// actions button and comment panel are always created.
        /// </summary>
        internal void Dispose()
        {
            mWriteReplyPanel?.Dispose();
            mChangesetLinkLabel?.Dispose();
            mCommentActionsButton.Dispose();
            mCommentPanel.Dispose();

            // The handler is detached through the same catcher and handler that attached it in
            // BuildComponents.
            if (mUnhideBranchButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(mUnhideBranchButton, UnhideBranchButton_Click);
        }

        void ChangesetDiffLinkLabel_Click(object sender, RoutedEventArgs e)
        {
            // Reads mMergeChangesetId, which TryGetMergeChangesetId filled while the header was
            // built; the link only exists when that call succeeded.
            mLaunchDiffs.LaunchChangesetDiffs(mMergeChangesetId);
        }

        void UnhideBranchButton_Click(object sender, RoutedEventArgs e)
        {
            mConversationDetailsPanelOperations.UnhideBranch();
        }

        /// <summary>
        /// Lays out the grid with an Auto column for the avatar and a Star column for the content,
        /// and four Auto rows: header, comment body, replies, reply box. Rows with no child
        /// collapse to zero height, so a comment with no replies and no text shows only the first
        /// two rows.
        /// </summary>
        void BuildComponents(
            Codice.CM.Common.RepositorySpec repSpec,
            ConversationComment comment,
            ResolvedUser currentUser,
            IConversationDetailsPanelOperations conversationDetailsPanelOperations,
            IDataProvider usersProvider,
            string mergeDestinationBranchName,
            bool bShowUnhideBranchButton)
        {
            ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));
            ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));

            RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));
            RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));
            RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));
            RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));

            AvatarImageWithOverlay avatar = new AvatarImageWithOverlay(
                comment.Owner,
                comment.CommentType);

            // Also assigns mCommentLabel and mChangesetLinkLabel through out parameters, and may
            // set mMergeChangesetId as a side effect.
            Control commentTextControl = BuildCommentTextControl(
                repSpec,
                comment,
                mergeDestinationBranchName,
                out mCommentLabel,
                out mChangesetLinkLabel);

            mCommentPanel = new EditableCommentPanel(
                comment,
                conversationDetailsPanelOperations,
                usersProvider)
            {
                Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft
            };

            // EnterEditMode is handed over as a callback, so choosing edit in the actions menu
            // switches the comment panel into edit mode.
            mCommentActionsButton = new CommentActionsButton(
                comment,
                conversationDetailsPanelOperations,
                mCommentPanel.EnterEditMode);
            // Only the comment's owner sees the actions, and only while the comment can still be
            // edited or deleted.
            mCommentActionsButton.IsVisible = CanUserPerformCommentActions(comment, currentUser);

            if (bShowUnhideBranchButton)
            {
                mUnhideBranchButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.BranchUnHideTest));
                mUnhideBranchButton.VerticalAlignment = VerticalAlignment.Center;
                mUnhideBranchButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
                mEventExceptionsCatcher.SetClickEvent(mUnhideBranchButton, UnhideBranchButton_Click);
            }

            DockPanel header = new DockPanel();

            // The control array is built conditionally because mUnhideBranchButton is null when
            // the button is not requested, and a null child must not be passed in.
            header.AddChildren(
                null, null,
                commentTextControl,
                bShowUnhideBranchButton
                    ? new Control[] { mCommentActionsButton, mUnhideBranchButton }
                    : new Control[] { mCommentActionsButton });

            // Always constructed, but attached to the grid further down only when the comment has
            // at least one reply.
            RepliesExpander repliesExpander = new RepliesExpander(
                comment,
                currentUser.User,
                conversationDetailsPanelOperations,
                usersProvider);

            Grid.SetColumn(avatar, 0);
            Grid.SetRow(avatar, 0);

            Grid.SetColumn(header, 1);
            Grid.SetRow(header, 0);

            Grid.SetColumn(mCommentPanel, 1);
            Grid.SetRow(mCommentPanel, 1);

            Grid.SetColumn(repliesExpander, 1);
            Grid.SetRow(repliesExpander, 2);

            Children.Add(avatar);
            Children.Add(header);
            Children.Add(mCommentPanel);
            if (comment.Replies.Count > 0)
            {
                Children.Add(repliesExpander);
            }
            // A comment with null or empty text gets no reply box, and row 3 stays empty.
            if (!String.IsNullOrEmpty(comment.GetText()))
            {
                mWriteReplyPanel = new WriteReplyPanel(
                    comment,
                    currentUser.Name,
                    conversationDetailsPanelOperations,
                    usersProvider);

                Grid.SetColumn(mWriteReplyPanel, 1);
                Grid.SetRow(mWriteReplyPanel, 3);
                Children.Add(mWriteReplyPanel);
            }
        }

        /// <summary>
        /// Returns the bare label for every comment except a merge whose changeset id can be read;
        /// in that case it returns a wrap panel holding the label, a changeset link and a separate
        /// time-ago block. The id is written by ref straight into mMergeChangesetId, where the
        /// link's click handler later finds it.
        /// </summary>
        Control BuildCommentTextControl(
            Codice.CM.Common.RepositorySpec repSpec,
            ConversationComment comment,
            string mergeDestinationBranchName,
            out TextBlock commentLabel,
            out RepObjectLinkLabel changesetLinkLabel)
        {
            commentLabel = BuildCommentTextBlock(comment, mergeDestinationBranchName);

            changesetLinkLabel = null;
            // Lowercased so the relative time reads as the end of the sentence rather than
            // starting a new one.
            string timeAgo = Time.GetTimeAgoString(comment.Info.LocalTimeStamp).ToLower().PrependWhitespace();

            if (comment.CommentType != ComponentConversationComment.Type.Merged ||
                !comment.TryGetMergeChangesetId(ref mMergeChangesetId))
            {
                // In the single-block case the time is appended as one more run inside the label,
                // so it wraps together with the rest of the sentence.
                AddTimeAgoInline(commentLabel, timeAgo);
                return commentLabel;
            }

            return BuildMergeRequestMergedPanel(
                repSpec, mMergeChangesetId, timeAgo, commentLabel, out changesetLinkLabel);
        }

        /// <summary>
        /// Finishes the sentence begun by BuildMergeRequestMergedTextBlock and adds the link. For
        /// changeset 42 the link text is "cs:42". Clicking it calls the diff launcher, and the two
        /// lambdas build the link target and the spec only when they are asked for.
        /// </summary>
        Panel BuildMergeRequestMergedPanel(
            Codice.CM.Common.RepositorySpec repSpec,
            long mergeChangesetId,
            string timeAgo,
            TextBlock commentLabel,
            out RepObjectLinkLabel changesetLinkLabel)
        {
            commentLabel.Inlines.Add(new Run(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestFullMergedLabel)
                    .PrependWhitespace().AppendWhitespace()));

            changesetLinkLabel = new RepObjectLinkLabel(
                ChangesetDiffLinkLabel_Click,
                () => GetDiffPlasticLink.FromChangesetId(repSpec, mergeChangesetId),
                () => GetChangesetSpec(repSpec, mergeChangesetId),
                true);

            changesetLinkLabel.TextBlock.FontWeight = FontWeight.SemiBold;
            // The 3-unit top margin moves the link down a little inside the wrap panel, next to
            // the label's text.
            changesetLinkLabel.Margin = new Thickness(0, 3, 0, 0);
            changesetLinkLabel.Text = "cs:" + mergeChangesetId.ToString();

            return BuildCommentTextPanel(new Control[] { commentLabel, changesetLinkLabel, BuildTimeAgoTextBlock(timeAgo) });
        }

        /// <summary>
        /// Dispatches on the comment type to the matching sentence builder. Any type not listed
        /// here, including the review accepted, rejected and pending types, falls through to the
        /// review status sentence.
        /// </summary>
        static TextBlock BuildCommentTextBlock(
            ConversationComment comment,
            string mergeDestinationBranchName)
        {
            if (comment.CommentType == ComponentConversationComment.Type.RenamedTitle)
                return BuildRenamedTitleTextBlock(comment);

            if (comment.CommentType == ComponentConversationComment.Type.RequestedChangeFromYourself ||
                comment.CommentType == ComponentConversationComment.Type.RequestedChangeFromOthers ||
                comment.CommentType == ComponentConversationComment.Type.RequestedReviewFromOthers)
                return BuildRequestedReviewFromTextBlock(comment);

            if (comment.CommentType == ComponentConversationComment.Type.Ready ||
                comment.CommentType == ComponentConversationComment.Type.NotReady ||
                comment.CommentType == ComponentConversationComment.Type.Open ||
                comment.CommentType == ComponentConversationComment.Type.Blocked ||
                comment.CommentType == ComponentConversationComment.Type.Closed ||
                comment.CommentType == ComponentConversationComment.Type.Reopened)
                return BuildMergeRequestStatusTextBlock(comment);

            if (comment.CommentType == ComponentConversationComment.Type.Merged)
                return BuildMergeRequestMergedTextBlock(comment, mergeDestinationBranchName);

            if (comment.CommentType == ComponentConversationComment.Type.ShowBranch ||
                comment.CommentType == ComponentConversationComment.Type.HideBranch)
                return BuildMergeRequestBranchVisibilityTextBlock(comment);

            if (comment.CommentType == ComponentConversationComment.Type.ChangedDestination)
                return BuildChangedMergeRequestDestinationTextBlock(comment);

            return BuildReviewStatusTextBlock(comment);
        }

        /// <summary>
        /// Writes "owner renamed title" and, when the old and new titles can be read, appends "old
        /// to new" with both titles in semibold. If they cannot be read, the sentence ends after
        /// the label.
        /// </summary>
        static TextBlock BuildRenamedTitleTextBlock(ConversationComment comment)
        {
            TextBlock commentTextBlock = BuildTextBlock();

            AddFieldValueInline(commentTextBlock, comment.Owner.Name);
            commentTextBlock.Inlines.Add(
                new Run(PlasticLocalization.GetString(PlasticLocalization.Name.ConversationRenamedTitleTimelineLabel)
                .PrependWhitespace()));

            if (!comment.TryGetRenamedTitleData(out string previousTitle, out string newTitle))
                return commentTextBlock;

            AddFieldValueInline(commentTextBlock, previousTitle.PrependWhitespace());
            commentTextBlock.Inlines.Add(
                new Run(PlasticLocalization.GetString(PlasticLocalization.Name.To)
                .PrependWhitespace()));
            AddFieldValueInline(commentTextBlock, newTitle.PrependWhitespace());

            return commentTextBlock;
        }

        /// <summary>
        /// When the review was self-requested, the chosen label already says so and no names
        /// follow. Otherwise the comma-separated list of requested members is appended in semibold.
        /// </summary>
        static TextBlock BuildRequestedReviewFromTextBlock(ConversationComment comment)
        {
            bool isSelfRequestedReview = IsSelfRequestedReview(comment);
            TextBlock commentTextBlock = BuildTextBlock();

            AddFieldValueInline(commentTextBlock, comment.Owner.Name);

            commentTextBlock.Inlines.Add(new Run(
                GetRequestedReviewFromString(comment.CommentType, isSelfRequestedReview).PrependWhitespace()));

            if (!isSelfRequestedReview)
            {
                commentTextBlock.Inlines.Add(new Run(
                    GetRequestedReviewFromNames(comment.RequestedFrom).PrependWhitespace())
                {
                    FontWeight = FontWeight.SemiBold
                });
            }

            return commentTextBlock;
        }

        /// <summary>
        /// Owner, a fixed review status label, then the lowercased status text. A type that
        /// GetReviewStatusString does not handle adds only whitespace after the label.
        /// </summary>
        static TextBlock BuildReviewStatusTextBlock(ConversationComment comment)
        {
            TextBlock commentTextBlock = BuildTextBlock();

            AddFieldValueInline(commentTextBlock, comment.Owner.Name);
            commentTextBlock.Inlines.Add(new Run(
                PlasticLocalization.GetString(PlasticLocalization.Name.ConversationReviewStatusTimelineLabel).PrependWhitespace()));

            commentTextBlock.Inlines.Add(new Run(
                GetReviewStatusString(comment.CommentType).PrependWhitespace()));

            return commentTextBlock;
        }

        static TextBlock BuildMergeRequestStatusTextBlock(ConversationComment comment)
        {
            TextBlock commentTextBlock = BuildTextBlock();

            AddFieldValueInline(commentTextBlock, comment.Owner.Name);

            commentTextBlock.Inlines.Add(new Run(
                GetMergeRequestStatusString(comment.CommentType).PrependWhitespace()));

            return commentTextBlock;
        }

        /// <summary>
        /// Produces "owner &lt;partial merged label&gt; destination". For merges that have a
        /// changeset id, BuildMergeRequestMergedPanel appends the full merged label to this same
        /// block.
        /// </summary>
        static TextBlock BuildMergeRequestMergedTextBlock(
            ConversationComment comment, string mergeDestinationBranchName)
        {
            TextBlock commentTextBlock = BuildTextBlock();

            AddFieldValueInline(commentTextBlock, comment.Owner.Name);

            commentTextBlock.Inlines.Add(new Run(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergePartialMergedLabel).PrependWhitespace()));

            AddFieldValueInline(commentTextBlock, mergeDestinationBranchName.PrependWhitespace());

            return commentTextBlock;
        }

        static TextBlock BuildMergeRequestBranchVisibilityTextBlock(ConversationComment comment)
        {
            TextBlock commentTextBlock = BuildTextBlock();

            AddFieldValueInline(commentTextBlock, comment.Owner.Name);

            commentTextBlock.Inlines.Add(new Run(
                GetMergeRequestBranchVisibilityString(comment.CommentType).PrependWhitespace()));

            // The destination branch name is optional; without it the sentence ends at the
            // visibility label.
            if (comment.DestinationBranchName != null)
                AddFieldValueInline(commentTextBlock, comment.DestinationBranchName.PrependWhitespace());

            return commentTextBlock;
        }

        static TextBlock BuildChangedMergeRequestDestinationTextBlock(ConversationComment comment)
        {
            TextBlock commentTextBlock = BuildTextBlock();

            AddFieldValueInline(commentTextBlock, comment.Owner.Name);
            commentTextBlock.Inlines.Add(new Run(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestTimelineChangedDestination)
                .PrependWhitespace()));

            // The from/to pair is shown only when both branch names are present; if either one is
            // missing, only the changed-destination label appears.
            if (comment.PreviousDestinationBranchName == null ||
                comment.DestinationBranchName == null)
                return commentTextBlock;

            AddFieldValueInline(commentTextBlock, comment.PreviousDestinationBranchName.PrependWhitespace());
            commentTextBlock.Inlines.Add(new Run(
                PlasticLocalization.GetString(PlasticLocalization.Name.To)
                .PrependWhitespace()));
            AddFieldValueInline(commentTextBlock, comment.DestinationBranchName.PrependWhitespace());

            return commentTextBlock;
        }

        /// <summary>
        /// A horizontal WrapPanel lets the label, the link and the time move onto the next line
        /// when the header is too narrow, instead of being clipped.
        /// </summary>
        static Panel BuildCommentTextPanel(params Control[] controls)
        {
            WrapPanel wrapPanel = new WrapPanel();
            wrapPanel.HorizontalAlignment = HorizontalAlignment.Left;
            wrapPanel.Orientation = Orientation.Horizontal;
            wrapPanel.Children.AddRange(controls);

            return wrapPanel;
        }

        /// <summary>
        /// Shared base for every header text: selectable, wrapping, vertically centred and indented
        /// by the default left margin.
        /// </summary>
        static TextBlock BuildTextBlock()
        {
            TextBlock textBlock = AppUiFramework.ControlBuilder.TextBlocks.CreateSelectableTextBlock();
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

            return textBlock;
        }

        static TextBlock BuildTimeAgoTextBlock(string timeAgo)
        {
            TextBlock timeAgoTextBlock = BuildTextBlock();
            // The margin is reset to zero because this block follows the link label inside the
            // wrap panel rather than the avatar.
            timeAgoTextBlock.Margin = new Thickness(0);
            timeAgoTextBlock.Text = timeAgo;
            timeAgoTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.ForegroundQuiet);

            return timeAgoTextBlock;
        }

        static void AddTimeAgoInline(TextBlock textBlock, string timeAgo)
        {
            textBlock.Inlines.Add(new Run(timeAgo)
            {
                Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.ForegroundQuiet)
            });
        }

        static void AddFieldValueInline(TextBlock textBlock, string value)
        {
            textBlock.Inlines.Add(new Run(value)
            {
                FontWeight = FontWeight.SemiBold
            });
        }

        /// <summary>
        /// Maps the three review outcome types to lowercased localized labels; every other type
        /// gets an empty string.
        /// </summary>
        static string GetReviewStatusString(ConversationComment.Type commentType)
        {
            return commentType switch
            {
                ComponentConversationComment.Type.ReviewRejected
                    => PlasticLocalization.GetString(
                        PlasticLocalization.Name.ConversationRejectedReview).ToLower(),
                ComponentConversationComment.Type.ReviewAccepted
                    => PlasticLocalization.GetString(
                        PlasticLocalization.Name.ConversationApprovedReview).ToLower(),
                ComponentConversationComment.Type.ReviewPending
                    => PlasticLocalization.GetString(
                        PlasticLocalization.Name.ConversationAskedChange).ToLower(),
                _ => String.Empty,
            };
        }

        /// <summary>
        /// NotReady and Reopened share one label, and Blocked and Closed share another; any other
        /// type gets an empty string.
        /// </summary>
        static string GetMergeRequestStatusString(ConversationComment.Type commentType)
        {
            return commentType switch
            {
                ComponentConversationComment.Type.Ready
                    => PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestReadyTimelineLabel),
                ComponentConversationComment.Type.NotReady
                or ComponentConversationComment.Type.Reopened
                    => PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestNotReadyTimelineLabel),
                ComponentConversationComment.Type.Blocked or ComponentConversationComment.Type.Closed
                    => PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestBlockedTimelineLabel),
                ComponentConversationComment.Type.Open
                    => PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestOpenTimelineLabel),
                _ => String.Empty,
            };
        }

        static string GetMergeRequestBranchVisibilityString(ConversationComment.Type commentType)
        {
            return commentType switch
            {
                ComponentConversationComment.Type.ShowBranch
                    => PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestTimelineShowBranch),
                ComponentConversationComment.Type.HideBranch
                    => PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestTimelineHideBranch),
                _ => string.Empty
            };
        }

        /// <summary>
        /// Each of the three request types has two labels, and isSelfRequestedReview picks between
        /// them. For example, RequestedChangeFromYourself gives the "from yourself to yourself"
        /// label when self-requested and the "to some other" label when not; any other type yields
        /// an empty string.
        /// </summary>
        static string GetRequestedReviewFromString(
            ConversationComment.Type commentType, bool isSelfRequestedReview)
        {
            return commentType switch
            {
                ComponentConversationComment.Type.RequestedChangeFromOthers
                    => isSelfRequestedReview ? PlasticLocalization.GetString(PlasticLocalization.Name.ConversationRequestedChangeFromYourselfTimelineLabel) : PlasticLocalization.GetString(PlasticLocalization.Name.ConversationRequestedChangeFromOthersTimelineLabel),
                ComponentConversationComment.Type.RequestedReviewFromOthers
                    => isSelfRequestedReview ? PlasticLocalization.GetString(PlasticLocalization.Name.ConversationRequestedReviewFromYourselfTimelineLabel) : PlasticLocalization.GetString(PlasticLocalization.Name.ConversationRequestedReviewFromOthersTimelineLabel),
                ComponentConversationComment.Type.RequestedChangeFromYourself
                    => isSelfRequestedReview ? PlasticLocalization.GetString(PlasticLocalization.Name.ConversationRequestedChangeFromYourselfToYourselfTimelineLabel) : PlasticLocalization.GetString(PlasticLocalization.Name.ConversationRequestedChangeFromYourselfToSomeOtherTimelineLabel),
                _ => String.Empty,
            };
        }

        /// <summary>
        /// Joins member names with ", ": members named alpha and beta give "alpha, beta", and an
        /// empty list gives an empty string.
        /// </summary>
        static string GetRequestedReviewFromNames(List<Codice.CM.Common.SecurityMember> requestedFrom)
        {
            List<string> requestedFromNames = new List<string>(requestedFrom.Count);
            requestedFrom.ForEach(r => requestedFromNames.Add(r.Name));

            return string.Join(", ", requestedFromNames);
        }

        /// <summary>
        /// For changeset 42 in a repository named repo, whose server display string is S, the
        /// result is "cs:42@rep:repo@repserver:S".
        /// </summary>
        static string GetChangesetSpec(Codice.CM.Common.RepositorySpec repSpec, long changesetId)
        {
            return string.Format("{0}{1}@{2}{3}@{4}{5}", "cs:", changesetId,
                "rep:", repSpec.Name,
                "repserver:", ResolveServer.ToDisplayString(repSpec.Server));
        }

        /// <summary>
        /// True only when exactly one member was requested and that member is the comment's owner.
        /// A request to the owner plus another member, or to nobody, counts as not self-requested.
        /// </summary>
        static bool IsSelfRequestedReview(ConversationComment comment)
        {
            return comment.RequestedFrom.Count == 1 && comment.Owner.Equals(comment.RequestedFrom[0]);
        }

        static bool CanUserPerformCommentActions(
            ConversationComment comment, ResolvedUser currentUser)
        {
            // Compares the current user with comment.Info.Owner; edit and delete rights are
            // checked on the comment itself.
            return currentUser.User.Equals(comment.Info.Owner)
                && (comment.CanBeEdited() || comment.CanBeDeleted());
        }

        /// <summary>
        /// Draws a 32x32 user avatar with a circular badge pinned to its bottom-right corner. The
        /// badge stacks an outer bright ellipse, a smaller ellipse coloured by comment type and the
        /// type's icon, in that order, so each later child is drawn over the earlier ones.
        /// </summary>
        class AvatarImageWithOverlay : Panel
        {
            internal AvatarImageWithOverlay(Codice.CM.Common.SecurityMember owner, ConversationComment.Type commentType)
            {
                var avatar = new AppUiFramework.Controls.AvatarImage
                {
                    UserName = owner.Name,
                    Width = 32,
                    Height = 32
                };

                int overlaySize = 20;
                int overlayBorder = 4;

                // With overlaySize 20, integer division gives a shift of 5 units right and 5 down,
                // so the badge sticks out past the avatar's corner.
                Panel overlay = new Panel()
                {
                    RenderTransform = new TranslateTransform(overlaySize / 4, overlaySize / 4)
                };

                Image commentImage = AppUiFramework.ControlBuilder.Images.CreateImage(GetCommentImage(commentType));
                commentImage.Width = commentImage.Height = GetCommentImageSize(commentType);

                Ellipse ellipseOverlay1 = new Ellipse()
                {
                    Fill = ThemeBrushes.GetBrush(ThemeBrushes.Name.ForegroundBright),
                    Width = overlaySize,
                    Height = overlaySize
                };

                // 20 minus the border of 4 gives 16, so when both circles are centred a bright
                // ring 2 units wide shows around the coloured circle.
                Ellipse ellipseOverlay2 = new Ellipse()
                {
                    Fill = GetBackgroundBrush(commentType),
                    Width = overlaySize - overlayBorder,
                    Height = overlaySize - overlayBorder
                };

                overlay.Children.Add(ellipseOverlay1);
                overlay.Children.Add(ellipseOverlay2);
                overlay.Children.Add(commentImage);

                overlay.HorizontalAlignment = HorizontalAlignment.Right;
                overlay.VerticalAlignment = VerticalAlignment.Bottom;

                Children.Add(avatar);
                Children.Add(overlay);
            }

            /// <summary>
            /// Picks the badge icon from the comment type, drawn in the inverted foreground colour
            /// so it stands out on the coloured circle. Several types share an icon, for example
            /// Ready, Blocked and Closed; any type not listed returns null.
            /// </summary>
            IImage GetCommentImage(ConversationComment.Type commentType)
            {
                return commentType switch
                {
                    ConversationComment.Type.RenamedTitle
                        => PlasticImages.GetImage(PlasticImages.Name.MergeRequestIcon, ThemeBrushes.Name.ForegroundInverted),
                    ConversationComment.Type.RequestedReviewFromOthers
                    or ConversationComment.Type.RequestedChangeFromOthers
                    or ConversationComment.Type.RequestedChangeFromYourself
                    or ConversationComment.Type.ReviewPending
                        => PlasticImages.GetImage(PlasticImages.Name.ReviewRequestedIcon, ThemeBrushes.Name.ForegroundInverted),
                    ConversationComment.Type.ReviewAccepted
                        => PlasticImages.GetImage(PlasticImages.Name.ReviewAcceptedIcon, ThemeBrushes.Name.ForegroundInverted),
                    ConversationComment.Type.ReviewRejected
                        => PlasticImages.GetImage(PlasticImages.Name.ReviewRejectedIcon, ThemeBrushes.Name.ForegroundInverted),
                    ConversationComment.Type.Ready
                    or ConversationComment.Type.Blocked
                    or ConversationComment.Type.Closed
                        => PlasticImages.GetImage(PlasticImages.Name.MergeRequestClosedIcon, ThemeBrushes.Name.ForegroundInverted),
                    ConversationComment.Type.NotReady
                    or ConversationComment.Type.Reopened
                        => PlasticImages.GetImage(PlasticImages.Name.MergeRequestNewCommentIcon, ThemeBrushes.Name.ForegroundInverted),
                    ConversationComment.Type.Open
                        => PlasticImages.GetImage(PlasticImages.Name.MergeRequestOpenIcon, ThemeBrushes.Name.ForegroundInverted),
                    ConversationComment.Type.Merged
                        => PlasticImages.GetImage(PlasticImages.Name.MergeRequestMergedIcon, ThemeBrushes.Name.ForegroundInverted),
                    ConversationComment.Type.ShowBranch
                        => PlasticImages.GetImage(PlasticImages.Name.ShowBranchIcon, ThemeBrushes.Name.ForegroundInverted),
                    ConversationComment.Type.HideBranch
                        => PlasticImages.GetImage(PlasticImages.Name.HideBranchIcon, ThemeBrushes.Name.ForegroundInverted),
                    ConversationComment.Type.ChangedDestination
                        => PlasticImages.GetImage(PlasticImages.Name.BranchIcon, ThemeBrushes.Name.ForegroundInverted),
                    _ => null
                };
            }

            double GetCommentImageSize(ConversationComment.Type commentType)
            {
                // The renamed-title icon is drawn at 10 units and every other icon at 12, both
                // inside the 16-unit inner circle.
                return commentType == ConversationComment.Type.RenamedTitle ? 10 : 12;
            }

            /// <summary>
            /// Groups the types into background colours: branch-related types, review requests and
            /// Open, accepted reviews, an alert group, the NotReady/Reopened group and Merged. Any
            /// type not listed returns null.
            /// </summary>
            static IBrush GetBackgroundBrush(ConversationComment.Type commentType)
            {
                return commentType switch
                {
                    ConversationComment.Type.RenamedTitle
                    or ConversationComment.Type.ShowBranch
                    or ConversationComment.Type.HideBranch
                    or ConversationComment.Type.ChangedDestination
                        => ThemeBrushes.GetBrush(ThemeBrushes.Name.BranchBackground),
                    ConversationComment.Type.RequestedReviewFromOthers
                    or ConversationComment.Type.RequestedChangeFromOthers
                    or ConversationComment.Type.RequestedChangeFromYourself
                    or ConversationComment.Type.ReviewPending
                    or ConversationComment.Type.Open
                        => ThemeBrushes.GetBrush(ThemeBrushes.Name.ReviewRequestedBackground),
                    ConversationComment.Type.ReviewAccepted
                        => ThemeBrushes.GetBrush(ThemeBrushes.Name.BadgeRevisionCreated),
                    ConversationComment.Type.ReviewRejected
                    or ConversationComment.Type.Ready
                    or ConversationComment.Type.Blocked
                    or ConversationComment.Type.Closed
                        => ThemeBrushes.GetBrush(ThemeBrushes.Name.ForegroundAlert),
                    ConversationComment.Type.NotReady
                    or ConversationComment.Type.Reopened
                        => ThemeBrushes.GetBrush(ThemeBrushes.Name.BadgeRevisionReplaced),
                    ConversationComment.Type.Merged
                        => ThemeBrushes.GetBrush(ThemeBrushes.Name.BadgeMerge),
                    _ => null
                };
            }
        }

        /// <summary>
        /// Attaches the unhide button's click handler; Dispose detaches it again through this same
        /// instance.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Filled by TryGetMergeChangesetId while the header is built, and read when the changeset
        /// link is clicked.
        /// </summary>
        long mMergeChangesetId;

        readonly ILaunchDiffs mLaunchDiffs;
        readonly IConversationDetailsPanelOperations mConversationDetailsPanelOperations;

        /// <summary>
        /// Assigned through out parameters of BuildCommentTextControl; mChangesetLinkLabel stays
        /// null for every comment that has no merge changeset link.
        /// </summary>
        TextBlock mCommentLabel;
        RepObjectLinkLabel mChangesetLinkLabel;
        EditableCommentPanel mCommentPanel;
        CommentActionsButton mCommentActionsButton;
        /// <summary>
        /// Null for comments without text, and mUnhideBranchButton is null unless it was requested;
        /// Dispose checks both before using them.
        /// </summary>
        WriteReplyPanel mWriteReplyPanel;
        Button mUnhideBranchButton;
    }
}
