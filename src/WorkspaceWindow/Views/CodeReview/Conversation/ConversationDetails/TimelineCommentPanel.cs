/*
 * Renders one entry of a code review conversation timeline as a grid with up to four rows: avatar
 * with status badge plus header line, the comment body, a RepliesExpander with the replies, and a
 * box for writing a reply. BuildComponents runs once from the constructor. The header wording
 * depends on the comment type: a review request, either to someone else or to the owner, or a
 * status change such as approval, rejection or fixes request. The actions button's edit action
 * opens the body panel's edit mode and is visible only to the comment owner. The replies row
 * appears only when there are direct replies, and the reply box only when the comment text is not
 * empty.
 */
using System;

using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.Common;

using AppUiFramework;
using AppUiFramework.Theme;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using static AppUiFramework.Controls.RichTextBox.UsersCompletionPopup;

using PlasticGui.WorkspaceWindow.CodeReview.Conversation;
using PlasticGui.WorkspaceWindow.CodeReview;
using Codice.CM.Common;
using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Conversation.ConversationDetails
{
    internal class TimelineCommentPanel : Grid
    {
        /// <summary>
        /// Exposes the header's actions button to the code that hosts this panel.
        /// </summary>
        internal CommentActionsButton CommentActionsButton { get { return mCommentActionsButton; } }

        internal TimelineCommentPanel(
            ConversationComment comment,
            ResolvedUser currentUser,
            IConversationCommentOperations conversationCommentOperations,
            IDataProvider usersProvider)
        {
            BuildComponents(
                comment,
                currentUser,
                conversationCommentOperations,
                usersProvider);
         }

        internal void Dispose()
        {
            // mWriteReplyPanel stays null when the comment text was empty, hence the
            // null-conditional; the other two are assigned on every build.
            mWriteReplyPanel?.Dispose();
            mCommentActionsButton.Dispose();
            mCommentPanel.Dispose();
        }

        void BuildComponents(
            ConversationComment comment,
            ResolvedUser currentUser,
            IConversationCommentOperations conversationCommentOperations,
            IDataProvider usersProvider)
        {
            // Column 0 fits the avatar and column 1 takes the rest. Rows are 0 header, 1 body, 2
            // replies, 3 reply box; each is Auto, so a row with nothing placed in it takes no
            // height.
            ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));
            ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));

            RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));
            RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));
            RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));
            RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));

            // Unlike the 22-pixel reply avatars, this one is 32 pixels and carries a badge chosen
            // from the comment type.
            AvatarImageWithOverlay avatar = new AvatarImageWithOverlay(
                comment.Owner, comment.CommentType);

            DockPanel headerPanel = new DockPanel();

            TextBlock textBlock = BuildTextBlock(comment);

            mCommentPanel = new EditableCommentPanel(
                comment,
                conversationCommentOperations,
                usersProvider)
            {
                Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft
            };

            // Visible only when the resolved current user's User equals the comment owner; edit is
            // wired to this comment's body panel.
            mCommentActionsButton = new CommentActionsButton(
                comment,
                conversationCommentOperations,
                mCommentPanel.EnterEditMode)
            {
                IsVisible = currentUser.User.Equals(comment.Info.Owner)
            };

            headerPanel.AddChildren(
                null, null,
                textBlock,
                mCommentActionsButton,
                null);

            // Created for every comment but attached to the grid only when there is at least one
            // direct reply, as checked below.
            RepliesExpander repliesExpander = new RepliesExpander(
                comment, 
                currentUser.User,
                conversationCommentOperations,
                usersProvider);

            SetColumn(avatar, 0);
            SetRow(avatar, 0);

            SetColumn(headerPanel, 1);
            SetRow(headerPanel, 0);

            SetColumn(mCommentPanel, 1);
            SetRow(mCommentPanel, 1);

            SetColumn(repliesExpander, 1);
            SetRow(repliesExpander, 2);

            Children.Add(avatar);
            Children.Add(headerPanel);
            Children.Add(mCommentPanel);

            if (comment.Replies.Count > 0)
                Children.Add(repliesExpander);

            // A comment whose GetText is null or empty gets no reply box, and mWriteReplyPanel is
            // left null for Dispose to skip. The reply box receives the current user's name.
            if (!string.IsNullOrEmpty(comment.GetText()))
            {
                mWriteReplyPanel = new WriteReplyPanel(
                    comment,
                    currentUser.Name,
                    conversationCommentOperations,
                    usersProvider);

                SetColumn(mWriteReplyPanel, 1);
                SetRow(mWriteReplyPanel, 3);

                Children.Add(mWriteReplyPanel);
            }
        }

        static TextBlock BuildTextBlock(ConversationComment comment)
        {
            // Only RequestedReview uses the "requested review" wording; every other type goes
            // through the status wording.
            if (comment.CommentType == ConversationComment.Type.RequestedReview)
                return BuildRequestedReviewFromTextBlock(comment);

            return BuildStatusTextBlock(comment);
        }

        static TextBlock BuildRequestedReviewFromTextBlock(ConversationComment comment)
        {
            TextBlock textBlock = TextBlocks.CreateSelectableTextBlock();
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
            textBlock.Inlines.Add(new Run(comment.Owner.Name)
            {
                FontWeight = FontWeight.SemiBold
            });

            // When owners match, a single self-request phrase follows the name. Otherwise the line
            // reads owner, request phrase, then the requested reviewer's name in semibold, each
            // part separated by a prepended space.
            if (comment.Owner.Equals(comment.RequestedReviewFrom))
            {
                textBlock.Inlines.Add(new Run(PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.ConversationSelfReviewRequestedNotify)
                                .PrependWhitespace()));
            }
            else
            {
                textBlock.Inlines.Add(new Run(PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.ConversationReviewRequestedNotify)
                                .PrependWhitespace()));
                textBlock.Inlines.Add(new Run(comment.RequestedReviewFrom.Name
                    .PrependWhitespace())
                {
                    FontWeight = FontWeight.SemiBold
                });
            }

            // Same dimmed, lowercased relative time as the status line, appended after the names.
            textBlock.Inlines.Add(new Run(Time
                .GetTimeAgoString(comment.Info.LocalTimeStamp).ToLower().PrependWhitespace())
            {
                Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Text_Disabled)
            });

            return textBlock;
        }

        static TextBlock BuildStatusTextBlock(ConversationComment comment)
        {
            TextBlock textBlock = TextBlocks.CreateSelectableTextBlock();
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
            textBlock.Inlines.Add(new Run(comment.Owner.Name)
            {
                FontWeight = FontWeight.SemiBold
            });
            // Line shape: owner name in semibold, the status phrase, the lowercased status word,
            // then the dimmed relative time.
            textBlock.Inlines.Add(new Run(PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.ConversationStatusNotify).PrependWhitespace()));
            textBlock.Inlines.Add(new Run(GetStatusString(comment.CommentType).PrependWhitespace()));
            textBlock.Inlines.Add(new Run(Time
                .GetTimeAgoString(comment.Info.LocalTimeStamp).ToLower().PrependWhitespace())
            {
                Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Text_Disabled)
            });

            return textBlock;
        }

        /// <summary>
        /// Lowercased so the word fits inside the sentence; types other than the three listed
        /// return an empty string.
        /// </summary>
        static string GetStatusString(ConversationComment.Type commentType)
        {
            switch (commentType)
            {
                case ConversationComment.Type.Rejection:
                    return PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.ReviewChangesTypeRejection).ToLower();

                case ConversationComment.Type.Approval:
                    return PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.ReviewChangesTypeApproval).ToLower();

                case ConversationComment.Type.FixesRequest:
                    return PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.ReviewChangesTypeFixesRequest).ToLower();

                default:
                    return "";
            }
        }

        /// <summary>
        /// Avatar with a small round status badge pinned to its bottom-right corner.
        /// </summary>
        class AvatarImageWithOverlay : Panel
        {
            internal AvatarImageWithOverlay(
                SecurityMember owner,
                ConversationComment.Type commentType)
            {
                AvatarImage userImage = new AvatarImage()
                {
                    UserName = owner.Name,
                    Width = 32,
                    Height = 32
                };

                // Sizes used below: the outer ring is 20 pixels, the coloured disc 16 (20 minus
                // the gap of 4), the icon 12. Stacked in one Panel they share a centre, so the
                // outer circle shows a 2-pixel ring in the view background colour around the disc.
                int imageSize = 20;
                int statusImageSize = 12;
                int gap = 4;

                // After aligning to the bottom-right, the integer translation of 20 / 4 = 5 pixels
                // in both directions pushes the badge past the avatar's corner. RenderTransform
                // moves only the drawing, not the layout.
                Panel statusControl = new Panel()
                {
                    RenderTransform = new TranslateTransform(imageSize / 4, imageSize / 4)
                };

                Image statusImage = Images.CreateImage(GetStatusImage(commentType));
                statusImage.Width = statusImage.Height = statusImageSize;

                Ellipse circle = new Ellipse()
                {
                    Fill = ThemeBrushes.GetBrush(ThemeBrushes.Name.ViewBackground)
                };
                circle.Width = circle.Height = imageSize;

                Ellipse circleBackground = new Ellipse()
                {
                    Fill = GetBackgroundBrush(commentType)
                };
                circleBackground.Width = circleBackground.Height = imageSize - gap;

                statusControl.Children.Add(circle);
                statusControl.Children.Add(circleBackground);
                statusControl.Children.Add(statusImage);

                statusControl.HorizontalAlignment = HorizontalAlignment.Right;
                statusControl.VerticalAlignment = VerticalAlignment.Bottom;

                Children.Add(userImage);
                Children.Add(statusControl);
            }

            /// <summary>
            /// Changes requested and review requested share one icon; any other type returns null.
            /// </summary>
            IImage GetStatusImage(ConversationComment.Type commentType)
            {
                switch (commentType)
                {
                    case ConversationComment.Type.Rejection:
                        return PlasticImages.GetImage(
                            PlasticImages.Name.ConversationStatusRejected,
                            ThemeBrushes.Name.Status_Success);

                    case ConversationComment.Type.FixesRequest:
                    case ConversationComment.Type.RequestedReview:
                        return PlasticImages.GetImage(
                            PlasticImages.Name.ConversationStatusChangesRequested,
                            ThemeBrushes.Name.Status_Success);

                    case ConversationComment.Type.Approval:
                        return PlasticImages.GetImage(
                            PlasticImages.Name.ConversationStatusApproved,
                            ThemeBrushes.Name.Status_Success);
                }

                return null;
            }

            /// <summary>
            /// Grouped the same way as GetStatusImage; other types get null, so the disc has no
            /// fill.
            /// </summary>
            static IBrush GetBackgroundBrush(ConversationComment.Type commentType)
            {
                switch (commentType)
                {
                    case ConversationComment.Type.Rejection:
                        return ThemeBrushes.GetBrush(ThemeBrushes.Name.ConversationReviewRejectedIcon);

                    case ConversationComment.Type.FixesRequest:
                    case ConversationComment.Type.RequestedReview:
                        return ThemeBrushes.GetBrush(ThemeBrushes.Name.ConversationReviewFixesRequestedIcon);

                    case ConversationComment.Type.Approval:
                        return ThemeBrushes.GetBrush(ThemeBrushes.Name.ConversationReviewApprovedIcon);
                }

                return null;
            }
        }

        /// <summary>
        /// Kept only so Dispose can release them, and so the button can be exposed through
        /// CommentActionsButton.
        /// </summary>
        EditableCommentPanel mCommentPanel;
        CommentActionsButton mCommentActionsButton;
        WriteReplyPanel mWriteReplyPanel;
    }
}
