/*
 * Lets the user build a set of reviewers, shown as removable badges inside a bordered area. The
 * set lives in a HashSet, and every change rebuilds all badges through RefreshBadges, which swaps
 * the area's child between an empty-state hint and a scrolling wrap panel of badges. Reviewers are
 * picked in a SelectUserGroupPopup hosted in a flyout, opened from the drop-down button or by
 * tapping the area. The popup reports toggles through IListener, and removals made here are pushed
 * back with SetSelectedReviewers; opening the flyout hands the popup the current set. Dispose
 * detaches handlers and disposes the badges and the popup.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.Input;
using Avalonia.VisualTree;

using Codice.CM.Common;

using AppUiFramework.Controls;
using AppUiFramework.Theme;
using AppUiFramework.Exceptions;

using Avalonia.Interactivity;
using PlasticAvalonia.WorkspaceWindow.Security;

using DropDownButton = AppUiFramework.Controls.DropDownButton;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs.Reviewers
{
    internal class ReviewersPanel : StackPanel, SelectUserGroupPopup.IListener
    {
        /// <summary>
        /// Returns a new list, so callers cannot change the internal set; its order follows HashSet
        /// enumeration.
        /// </summary>
        internal List<SEID> Reviewers
        {
            get { return new List<SEID>(mReviewers); }
        }

        internal ReviewersPanel(string server)
        {
            // A HashSet keeps one entry per reviewer as defined by SEID equality, so adding the
            // same user twice gives one badge.
            mReviewers = new HashSet<SEID>();

            BuildComponents(
                server, out mReviewersArea, out mBadgesPanel, out mBadgesScrollViewer, out mEmptyStateLabel,
                out mPopup, out mFlyout, out mDropDownButton, out mRemoveAllLink);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetFlyoutOpenedEvent(mFlyout, Flyout_Opened);
            mEventExceptionsCatcher.UnsetTappedEvent(mReviewersArea, ReviewersArea_Tapped);
            mEventExceptionsCatcher.UnsetClickEvent(mRemoveAllLink, RemoveAllLink_Click);

            // Badges are disposed before the popup; children that are not ReviewerBadge are
            // skipped.
            foreach (Control badge in mBadgesPanel.Children)
                (badge as ReviewerBadge)?.Dispose();

            mPopup.Dispose();
        }

        /// <summary>
        /// The popup is synced before the rebuild so that its selection matches the now empty set.
        /// </summary>
        private void RemoveAllLink_Click(object sender, RoutedEventArgs e)
        {
            mReviewers.Clear();
            mPopup.SetSelectedReviewers(mReviewers);
            RefreshBadges();
        }

        /// <summary>
        /// Taps inside a badge's button bubble up to this area. Searching ancestors including the
        /// source itself catches a tap on the button or on its content, so only taps on empty space
        /// or on the hint open the flyout.
        /// </summary>
        private void ReviewersArea_Tapped(object sender, TappedEventArgs e)
        {
            if (e.Source is Visual sourceVisual &&
                sourceVisual.FindAncestorOfType<Button>(true) != null)
                return;

            mFlyout.ShowAt(mDropDownButton);
        }

        /// <summary>
        /// The change is posted at Background priority instead of being applied at once; isSelected
        /// true adds the user and false removes them.
        /// </summary>
        void SelectUserGroupPopup.IListener.OnUserToggled(SEID user, bool isSelected)
        {
            Dispatcher.UIThread.Post(() =>
            {
                if (isSelected)
                {
                    AddReviewer(user);
                    return;
                }

                RemoveReviewer(user);
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Passes the live set, not a copy, so the popup starts from the current selection,
        /// including users added with AddReviewer.
        /// </summary>
        private void Flyout_Opened(object sender, EventArgs e)
        {
            mPopup.OnPopupOpened(mReviewers);
        }

        /// <summary>
        /// The popup is not told here; it gets the set the next time the flyout opens. Adding an
        /// existing user still rebuilds the badges.
        /// </summary>
        internal void AddReviewer(SEID user)
        {
            mReviewers.Add(user);
            RefreshBadges();
        }

        /// <summary>
        /// A user not in the set returns early without rebuilding the badges.
        /// </summary>
        private void RemoveReviewer(SEID user)
        {
            if (!mReviewers.Contains(user))
                return;

            mReviewers.Remove(user);
            RefreshBadges();
        }

        /// <summary>
        /// Unlike a toggle from the popup, a badge deletion starts here, so the popup must be
        /// updated to match.
        /// </summary>
        private void OnBadgeDeleteClicked(SEID reviewer)
        {
            RemoveReviewer(reviewer);
            mPopup.SetSelectedReviewers(mReviewers);
        }

        /// <summary>
        /// Each refresh disposes and rebuilds every badge; for example, removing one of two
        /// reviewers disposes both old badges and creates one new badge. The remove-all link is
        /// shown only while at least one reviewer is left.
        /// </summary>
        private void RefreshBadges()
        {
            foreach (Control badge in mBadgesPanel.Children)
                (badge as ReviewerBadge)?.Dispose();

            mBadgesPanel.Children.Clear();
            mRemoveAllLink.IsVisible = mReviewers.Count > 0;

            if (mReviewers.Count == 0)
            {
                mReviewersArea.Child = mEmptyStateLabel;
                return;
            }

            foreach (SEID reviewer in mReviewers)
            {
                // Each delete callback closes over its own reviewer, so a badge removes only the
                // user it shows.
                SEID captured = reviewer;

                mBadgesPanel.Children.Add(new ReviewerBadge(
                    captured,
                    () => OnBadgeDeleteClicked(captured)));
            }

            mReviewersArea.Child = mBadgesScrollViewer;
        }

        /// <summary>
        /// The reviewers area is built first because the header's drop-down button needs the flyout
        /// that CreateReviewersArea creates.
        /// </summary>
        private void BuildComponents(
            string server,
            out Border reviewersArea,
            out Panel badgesPanel,
            out ScrollViewer badgesScrollViewer,
            out TextBlock emptyStateLabel,
            out SelectUserGroupPopup popup,
            out Flyout flyout,
            out DropDownButton dropDownButton,
            out Button removeAllLink)
        {
            reviewersArea = CreateReviewersArea(
                server,
                out badgesPanel,
                out badgesScrollViewer,
                out emptyStateLabel,
                out popup,
                out flyout);

            Children.Add(CreateHeaderArea(flyout, out dropDownButton, out removeAllLink));
            Children.Add(reviewersArea);
        }

        private DockPanel CreateHeaderArea(
            Flyout flyout,
            out DropDownButton dropDownButton,
            out Button removeAllLink)
        {
            dropDownButton = AppUiFramework.ControlBuilder.Buttons.CreateFlatDropDownButton(
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.SelectReviewersLabel));

            dropDownButton.HorizontalAlignment = HorizontalAlignment.Left;
            dropDownButton.MinHeight = 0;
            dropDownButton.Padding = new Thickness(5);

            dropDownButton.Flyout = flyout;

            removeAllLink = AppUiFramework.ControlBuilder.Buttons.CreateLinkLabel(
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.RemoveAllLinkLabel));

            removeAllLink.VerticalAlignment = VerticalAlignment.Center;
            removeAllLink.IsVisible = false;
            mEventExceptionsCatcher.SetClickEvent(removeAllLink, RemoveAllLink_Click);

            // The button and the link fill two slots of the DockPanel; the null arguments leave
            // the other slots empty.
            return new DockPanel().AddChildren(null, null, dropDownButton, removeAllLink, null);
        }

        private Border CreateReviewersArea(
            string server,
            out Panel badgesPanel,
            out ScrollViewer badgesScrollViewer,
            out TextBlock emptyStateLabel,
            out SelectUserGroupPopup popup,
            out Flyout flyout)
        {
            // Styled like a text box. The 32 minimum and 120 maximum heights bound the area, and
            // the scroll viewer takes over when badges exceed the maximum.
            Border result = new Border();
            result.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.TextBoxBackground);
            result.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.TextBoxBorder);
            result.BorderThickness = new Thickness(1);
            result.CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Default);
            result.Padding = new Thickness(5, 2);
            result.Margin = new Thickness(0, 2, 0, 0);
            result.MinHeight = 32;
            result.MaxHeight = REVIEWERS_AREA_MAX_HEIGHT;

            mEventExceptionsCatcher.SetTappedEvent(result, ReviewersArea_Tapped);

            TextBlock label = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.NoReviewersSelectedHint));

            label.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.TextSecondary);
            label.VerticalAlignment = VerticalAlignment.Center;
            label.HorizontalAlignment = HorizontalAlignment.Left;
            label.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

            Panel panel = new WrapPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal
            };

            // Horizontal scrolling is disabled so the wrap panel gets a finite width and wraps
            // badges onto new rows; vertical scrolling appears only when needed.
            ScrollViewer scrollViewer = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            scrollViewer.Content = panel;

            // This panel is passed as the popup's listener, which routes toggles to OnUserToggled.
            SelectUserGroupPopup selectUserGroupPopup = new SelectUserGroupPopup(
                server,
                this);

            Flyout popupFlyout = new Flyout
            {
                Content = selectUserGroupPopup,
                Placement = PlacementMode.BottomEdgeAlignedLeft,
                ShowMode = FlyoutShowMode.Standard
            };

            mEventExceptionsCatcher.SetFlyoutOpenedEvent(popupFlyout, Flyout_Opened);

            badgesPanel = panel;
            badgesScrollViewer = scrollViewer;
            emptyStateLabel = label;
            popup = selectUserGroupPopup;
            flyout = popupFlyout;
            // The set is empty at construction, so the area starts with the hint; RefreshBadges
            // later swaps in the scroll viewer.
            result.Child = label;
            return result;
        }

        const double REVIEWERS_AREA_MAX_HEIGHT = 120;

        readonly Border mReviewersArea;
        readonly Panel mBadgesPanel;
        readonly ScrollViewer mBadgesScrollViewer;
        readonly TextBlock mEmptyStateLabel;
        readonly SelectUserGroupPopup mPopup;
        readonly Flyout mFlyout;
        readonly DropDownButton mDropDownButton;
        readonly Button mRemoveAllLink;
        readonly HashSet<SEID> mReviewers;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
