/*
 * Shows a top-bar banner that slides into view when a workspace has shelved changes. It offers a
 * split button that opens the shelve in a merge view and a menu item that discards it. Initialize
 * supplies the collaborators and SetWorkspace sets the workspace to watch; the interface's Show
 * and Hide calls act only when their workspace matches that one. Show stores the repository and
 * shelve and moves the panel to its visible offset, while Hide clears both and moves it back up,
 * animated by a render-transform transition.
 */
using System;

using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Transformation;

using Codice.CM.Common;

using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.CheckShelvedChanges;
using PlasticGui.WorkspaceWindow.Merge;
using PlasticGui.WorkspaceWindow.Topbar;

namespace PlasticAvalonia.WorkspaceWindow.Topbar
{
    internal class ShelvedChangesNotificationPanel : Border, 
        IUpdateShelvedChangesNotification
    {
        internal ShelvedChangesNotificationPanel()
        {
            BuildComponents(
                out mViewShelveButton, out mDiscardMenuItem);

            // Hide runs before the transition is registered, so the initial hidden offset is
            // applied at once instead of animating.
            Hide();

            SetupVisibilityAnimation();
        }

        /// <summary>
        /// Until this runs the collaborator fields are null, and the view-shelve click returns
        /// early without a merge launcher.
        /// </summary>
        internal void Initialize(
            IViewSwitcher viewSwitcher,
            IMergeViewLauncher mergeViewLauncher,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IRefreshView refreshView)
        {
            mViewSwitcher = viewSwitcher;
            mMergeViewLauncher = mergeViewLauncher;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mRefreshView = refreshView;
        }

        /// <summary>
        /// Switching workspace hides any banner left over from the previous workspace.
        /// </summary>
        internal void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
            Hide();
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mViewShelveButton, ViewShelveButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDiscardMenuItem, DiscardMenuItem_Click);
        }

        void IUpdateShelvedChangesNotification.Show(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            ChangesetInfo shelveInfo)
        {
            // Notifications for any other workspace are ignored, so a result for a previous
            // workspace cannot show the banner.
            if (!mWkInfo.Equals(wkInfo))
                return;

            mRepSpec = repSpec;
            mCurrentShelveInfo = shelveInfo;

            // Setting the transform starts the 600 ms ease-out transition from the -38px offset
            // down to 0.
            RenderTransform = mVisibleRenderTransform;
        }

        void IUpdateShelvedChangesNotification.Hide(
            WorkspaceInfo wkInfo)
        {
            if (!wkInfo.Equals(mWkInfo))
                return;

            Hide();
        }

        void ViewShelveButton_Click(
            object sender,
            EventArgs e)
        {
            // There is nothing to open unless a shelve is currently shown and Initialize has
            // provided a launcher.
            if (mCurrentShelveInfo == null || mMergeViewLauncher == null)
                return;

            mMergeViewLauncher.MergeFrom(
                mRepSpec, mCurrentShelveInfo, EnumMergeType.MergeShelve, true);
        }

        void Hide()
        {
            // Clearing the stored shelve here means a view click after hiding does nothing.
            mRepSpec = null;
            mCurrentShelveInfo = null;

            RenderTransform = mHiddenRenderTransform;
        }

        void DiscardMenuItem_Click(
            object sender,
            RoutedEventArgs e)
        {
            // Discarding is delegated, passing the current workspace and shelve, this panel, the
            // updater, the view switcher and the refresh view.
            ShelvedChangesNotificationPanelOperations.DiscardShelvedChanges(
                mWkInfo,
                mCurrentShelveInfo,
                this,
                mShelvedChangesUpdater,
                mViewSwitcher,
                mRefreshView);
        }

        void BuildComponents(
            out SplitButton viewShelveButton,
            out MenuItem discardMenuItem)
        {
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.PendingChangesBackgroundBorder);
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.PendingChangesBackground);
            BorderThickness = new Thickness(1);
            Margin = new Thickness(0, 5, 0, 5);
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.CornerL0);
            Padding = new Thickness(5, 0, 5, 0);

            DockPanel notificationPanelInnerContent = new DockPanel();

            Image icoShelve = AppUiFramework.ControlBuilder.Images.CreateImage(null, 15);
            icoShelve.Margin = new Thickness(5, 0, 0, 0);
            icoShelve.Source = AppUiFramework.PlasticImages.GetImage(
                AppUiFramework.PlasticImages.Name.ShelveBannerIcon,
                ThemeBrushes.Name.NotificationBannerIcon);

            TextBlock label = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock();
            label.FontWeight = FontWeight.DemiBold;
            label.TextTrimming = TextTrimming.CharacterEllipsis;
            label.VerticalAlignment = VerticalAlignment.Center;
            label.Margin = new Thickness(5, 0, 0, 0);
            label.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.ShelveBannerLabel);

            ToolTip.SetTip(label, PlasticLocalization.GetString(
                PlasticLocalization.Name.ShelveBannerLabelTooltip));

            viewShelveButton = AppUiFramework.ControlBuilder.Buttons.CreateSplitButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.BtnViewShelve));
            viewShelveButton.VerticalAlignment = VerticalAlignment.Center;
            viewShelveButton.MinHeight = 0;
            viewShelveButton.Padding = new Thickness(15, 2, 15, 2);
            viewShelveButton.Margin = new Thickness(10, 3, 0, 3);

            viewShelveButton.Flyout = CreateButtonMenu(
                out discardMenuItem);

            ToolTip.SetTip(mViewShelveButton, PlasticLocalization.GetString(
                PlasticLocalization.Name.BtnViewShelveTooltip));

            mEventExceptionsCatcher.SetClickEvent(viewShelveButton, ViewShelveButton_Click);

            DockPanel.SetDock(icoShelve, Dock.Left);
            DockPanel.SetDock(mViewShelveButton, Dock.Right);

            notificationPanelInnerContent.Children.Add(icoShelve);
            notificationPanelInnerContent.Children.Add(mViewShelveButton);
            // The label is added last so it fills the remaining width, trimmed with an ellipsis
            // when space is short.
            notificationPanelInnerContent.Children.Add(label);

            Child = notificationPanelInnerContent;
        }

        /// <summary>
        /// Builds the split button's drop-down with a single discard item, returning the item so
        /// Dispose can unregister its handler.
        /// </summary>
        MenuFlyout CreateButtonMenu(
            out MenuItem discardMenuItem)
        {
            discardMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.BtnDeleteShelve));
            mEventExceptionsCatcher.SetClickEvent(discardMenuItem, DiscardMenuItem_Click);

            return MenuBuilder.BuildMenuFlyout(new Control[] { discardMenuItem });
        }

        void SetupVisibilityAnimation()
        {
            Avalonia.Animation.TransformOperationsTransition transition =
                new Avalonia.Animation.TransformOperationsTransition();
            transition.Duration = TimeSpan.FromMilliseconds(600);
            transition.Property = Visual.RenderTransformProperty;
            transition.Easing = new ExponentialEaseOut();

            Transitions = new Transitions();
            Transitions.Add(transition);
        }

        /// <summary>
        /// The hidden offset moves the panel 38 pixels up; the visible offset puts it back at its
        /// layout position.
        /// </summary>
        readonly static TransformOperations mHiddenRenderTransform =
            TransformOperations.Parse("translateY(-38px)");
        readonly static TransformOperations mVisibleRenderTransform =
            TransformOperations.Parse("translateY(0px)");

        readonly SplitButton mViewShelveButton;
        readonly MenuItem mDiscardMenuItem;

        WorkspaceInfo mWkInfo;

        IViewSwitcher mViewSwitcher;
        IMergeViewLauncher mMergeViewLauncher;
        IShelvedChangesUpdater mShelvedChangesUpdater;
        IRefreshView mRefreshView;

        RepositorySpec mRepSpec;
        ChangesetInfo mCurrentShelveInfo;

        readonly EventExceptionsCatcher
            mEventExceptionsCatcher = new EventExceptionsCatcher();
    }

}
