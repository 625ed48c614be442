/*
 * Builds the code review conversation view as a scrolling two-column grid. The left column holds
 * the description and the comment thread; the right column holds the reviewers and email
 * subscription panels. The constructor creates every child panel once. After that, the owner
 * pushes data through SetComments, SetReviewers and the subscription methods, which forward to the
 * matching child. Dispose tears down the four children and the width binding made during
 * construction, so the owner must call it when the view is discarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;
using static AppUiFramework.Controls.RichTextBox.UsersCompletionPopup;
using AppUiFramework.Theme;

using Codice.CM.Common;
using Codice.Client.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.CodeReview.Conversation;

using ConversationControls = PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Conversation.ConversationDetails;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Conversation
{
    public class ConversationPanel : Panel
    {
        internal ConversationPanel(
            RepositorySpec repSpec,
            long reviewId,
            IConversationCommentOperations conversationCommentOperations,
            IReviewersPanelOperations reviewersPanelOperations,
            IEmailSubscriptionStatusOperations emailSubscriptionStatusOperations,
            Window parent,
            ConversationControls.FileChangeCommentPanel.INavigate navigate,
            IDataProvider usersProvider)
        {
            BuildComponents(
                repSpec, 
                reviewId, 
                conversationCommentOperations, 
                reviewersPanelOperations, 
                emailSubscriptionStatusOperations, 
                parent, 
                navigate, 
                usersProvider);
        }

        /// <summary>
        /// Splits one list between two panels: the first Description-type comment goes to the
        /// description panel and every other type goes to the details panel. If no comment is of
        /// Description type, null is passed. If several are, only the first is shown and the rest
        /// are dropped, because the Where below excludes every Description comment.
        /// </summary>
        internal void SetComments(List<ConversationComment> comments, ResolvedUser currentUser)
        {
            mDescriptionPanel.SetDescription(comments.FirstOrDefault(item => 
                item.CommentType == ConversationComment.Type.Description));

            mConversationDetailsPanel.SetComments(comments.Where(item => 
                item.CommentType != ConversationComment.Type.Description), 
                currentUser);
        }

        internal void SetReviewers(List<Reviewer> reviewers)
        {
            mReviewersPanel.SetReviewers(reviewers);
        }

        internal void SetEmailSubscriptionStatusPanelVisibility(bool isVisible)
        {
            mEmailSubscriptionStatusPanel.IsVisible = isVisible;
        }

        internal void EnableSubscriptionButton()
        {
            mEmailSubscriptionStatusPanel.EnableSubscriptionButton();
        }

        internal void DisableSubscriptionButton()
        {
            mEmailSubscriptionStatusPanel.DisableSubscriptionButton();
        }

        internal void SetSubscriptionStatus(SubscriptionStatus status)
        {
            mEmailSubscriptionStatusPanel.SetSubscriptionStatus(status);
        }

        /// <summary>
        /// Only the description panel can veto here: cancel is whatever it sets.
        /// </summary>
        internal void HandleUnsavedDescription(out bool cancel)
        {
            mDescriptionPanel.HandleUnsavedDescription(out cancel);
        }

        internal void RedrawItemPaths()
        {
            mConversationDetailsPanel.RedrawItemPaths();
        }

        /// <summary>
        /// Not IDisposable, so the owner must call this explicitly, or the width binding keeps the
        /// email panel tracking the reviewers panel.
        /// </summary>
        internal void Dispose()
        {
            mDescriptionPanel.Dispose();
            mReviewersPanel.Dispose();
            mEmailSubscriptionStatusPanel.Dispose();
            mConversationDetailsPanel.Dispose();

            foreach (IDisposable bindingToDispose in mBindingsToDispose)
            {
                bindingToDispose.Dispose();
            }
        }

        /// <summary>
        /// Creates the children in the order they are laid out and wires the one width binding
        /// between the two right-hand panels.
        /// </summary>
        void BuildComponents(
            RepositorySpec repSpec,
            long reviewId, 
            IConversationCommentOperations conversationCommentOperations,
            IReviewersPanelOperations reviewersPanelOperations,
            IEmailSubscriptionStatusOperations emailSubscriptionStatusOperations,
            Window parent, 
            ConversationControls.FileChangeCommentPanel.INavigate navigate,
            IDataProvider usersProvider)
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Background);

            Grid grid = new Grid();
            // 40 units of horizontal margin and 20 vertical around the whole grid.
            grid.Margin = new Avalonia.Thickness(40, 20);

            // Horizontal scrolling is disabled, so the grid is constrained to the viewport width
            // and the star column shrinks instead of scrolling sideways.
            ScrollViewer scrollViewer = new ScrollViewer
            {
                VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
            };

            mDescriptionPanel = new DescriptionPanel(repSpec, reviewId, parent, usersProvider);

            mReviewersPanel = new ReviewersPanel(reviewersPanelOperations);
            mReviewersPanel.VerticalAlignment = VerticalAlignment.Top;
            mReviewersPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft * 2;

            mEmailSubscriptionStatusPanel = new EmailSubscriptionStatusPanel(repSpec, emailSubscriptionStatusOperations);
            mEmailSubscriptionStatusPanel.VerticalAlignment = VerticalAlignment.Top;
            mEmailSubscriptionStatusPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft * 2;
            // Hidden until the owner calls SetEmailSubscriptionStatusPanelVisibility(true).
            mEmailSubscriptionStatusPanel.IsVisible = false;

            mConversationDetailsPanel = new ConversationControls.ConversationDetailsPanel(repSpec,
                conversationCommentOperations, navigate, usersProvider);

            StackPanel mainContent = new StackPanel
            {
                Spacing = 10,
                Children = { mDescriptionPanel, mConversationDetailsPanel }
            };

            StackPanel rightPanel = new StackPanel
            {
                Spacing = 10,
                Children = { mReviewersPanel, mEmailSubscriptionStatusPanel },
            };

            // The email panel's Width follows the reviewers panel's laid-out width, so the two
            // stacked boxes line up in the right column.
            BindWidths(mEmailSubscriptionStatusPanel, mReviewersPanel);

            // Column 0 takes whatever width the auto-sized right column leaves. With a 1000-wide
            // viewport and a 350-wide right panel, the left column gets the rest minus the 80
            // units of margin.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            Grid.SetColumn(mainContent, 0);
            Grid.SetColumn(rightPanel, 1);

            grid.Children.Add(mainContent);
            grid.Children.Add(rightPanel);

            scrollViewer.Content = grid;
            Children.Add(scrollViewer);
        }

        /// <summary>
        /// Maps each change of the source's Bounds to its Width and pushes it into the target's
        /// Width. The returned subscription is kept so Dispose can stop it.
        /// </summary>
        void BindWidths(Control target, Control source)
        {
            IObservable<double> widthObservable = source.GetBindingObservable(BoundsProperty)
                .Select(x => x.Value.Width);

            IDisposable widthBinding = target.Bind(WidthProperty, widthObservable);

            mBindingsToDispose.Add(widthBinding);
        }

        /// <summary>
        /// Bindings created by BindWidths, released in Dispose.
        /// </summary>
        List<IDisposable> mBindingsToDispose = new List<IDisposable>();

        DescriptionPanel mDescriptionPanel;
        ConversationControls.ConversationDetailsPanel mConversationDetailsPanel;
        ReviewersPanel mReviewersPanel;
        EmailSubscriptionStatusPanel mEmailSubscriptionStatusPanel;
    }
}
