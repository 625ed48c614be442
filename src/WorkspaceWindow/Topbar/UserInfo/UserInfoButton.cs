/*
 * Shows the selected user's avatar as a button that opens a flyout holding a
 * UserInfoButtonPopupPanel, where the user can pick another profile or ask to manage accounts. A
 * pick in the popup flows back through Popup_SelectedUserChanged into SetSelectedUser.
 * SetSelectedUser updates the avatar, tooltip and popup, then raises the owner's selection
 * callback. The button stays hidden until a non-null user is first selected.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using AppUiFramework;

using static PlasticGui.WorkspaceWindow.Topbar.UpdateWorkspaceInfoBar;
using AppUiFramework.Controls;

namespace PlasticAvalonia.WorkspaceWindow.Topbar.UserInfo
{
    using UserInfo = PlasticGui.WorkspaceWindow.Topbar.UpdateWorkspaceInfoBar.UserInfo;

    internal class UserInfoButton : Panel
    {
        internal UserInfo SelectedUser { get { return mSelectedUser; } }

        internal UserInfoButton(System.Action onSelectionChanged, System.Action manageAccountsClicked)
        {
            mOnSelectionChanged = onSelectionChanged;
            mManageAccountsClicked = manageAccountsClicked;
            BuildComponents();
        }

        internal void Dispose()
        {
            mPopupPanel.Dispose();
        }

        internal void SetUsers(List<UserInfo> users)
        {
            mPopupPanel.SetUsers(users);
        }

        /// <summary>
        /// Returns early when the user equals the current one, so the owner's callback fires only
        /// on a change. A null user only clears the avatar's name; the stored selection, button
        /// visibility, popup and callback are left untouched.
        /// </summary>
        internal void SetSelectedUser(UserInfo user)
        {
            if (mSelectedUser == user)
                return;

            if (user == null)
            {
                mAvatarImage.UserName = string.Empty;
                return;
            }

            mSelectedUser = user;
            mButton.IsVisible = true;
            mAvatarImage.UserName = user.UserName;
            mAvatarImage.IsAdmin = user.IsAdmin;
            ToolTip.SetTip(mButton, GetTooltipText(user));

            mPopupPanel.SetSelectedUser(mSelectedUser);
            mOnSelectionChanged();
        }

        /// <summary>
        /// Example: a user named build who is an admin gets the tooltip "build (admin)"; a
        /// non-admin user gets just the name.
        /// </summary>
        static string GetTooltipText(UserInfo user)
        {
            string result = user.UserName;

            if (user.IsAdmin)
                result += " (admin)";

            return result;
        }

        /// <summary>
        /// The flyout is hidden before applying the selection, so it closes even when the same user
        /// is picked and SetSelectedUser returns early.
        /// </summary>
        void Popup_SelectedUserChanged(UserInfo user)
        {
            mFlyout.Hide();
            SetSelectedUser(user);
        }

        void ManageAccounts_Clicked()
        {
            mFlyout.Hide();
            mManageAccountsClicked();
        }

        void BuildComponents()
        {
            mButton = ControlBuilder.SideBar.CreateSideBarButton();
            mButton.BorderThickness = new Thickness(0);
            mButton.Background = Brushes.Transparent;
            mButton.Content = CreateButtonContent();
            mButton.Cursor = Cursors.Hand;
            // Hidden until SetSelectedUser receives its first non-null user.
            mButton.IsVisible = false;

            mPopupPanel = new UserInfoButtonPopupPanel(
                Popup_SelectedUserChanged, ManageAccounts_Clicked);

            mFlyout = new Flyout();
            mFlyout.Placement = PlacementMode.Bottom;
            mFlyout.Content = mPopupPanel;

            // Attaching the flyout to the button makes a click open the popup panel below it.
            mButton.Flyout = mFlyout;

            Children.Add(mButton);
        }

        Panel CreateButtonContent()
        {
            StackPanel container = new StackPanel();
            container.Orientation = Orientation.Horizontal;

            mAvatarImage = ControlBuilder.AvatarImages.Create(null, 32);
            container.Children.Add(mAvatarImage);

            return container;
        }

        UserInfo mSelectedUser;
        AvatarImage mAvatarImage;
        Button mButton;
        UserInfoButtonPopupPanel mPopupPanel;
        Flyout mFlyout;

        readonly System.Action mOnSelectionChanged;
        readonly System.Action mManageAccountsClicked;
    }
}
