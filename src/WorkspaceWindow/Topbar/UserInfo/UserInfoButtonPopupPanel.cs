/*
 * Builds the flyout content for the user avatar button. It has a header with the current user's
 * large avatar and name, plus a dashboard link button for cloud profiles. Below come a labelled
 * UserListPanel of profiles and a manage-accounts button, with separators between the sections.
 * Picks in the list go straight to the selectedUserChanged callback given to the constructor, and
 * the manage-accounts click calls the other callback. SetSelectedUser refreshes the header and the
 * list together, and Dispose disposes the list and detaches the click handlers registered while
 * building.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using PlasticGui;
using Codice.Utils;
using static PlasticGui.WorkspaceWindow.Topbar.UpdateWorkspaceInfoBar;

namespace PlasticAvalonia.WorkspaceWindow.Topbar.UserInfo
{
    using UserInfo = PlasticGui.WorkspaceWindow.Topbar.UpdateWorkspaceInfoBar.UserInfo;

    internal class UserInfoButtonPopupPanel : StackPopupPanel
    {
        internal UserInfoButtonPopupPanel(
            Action<UserInfo> selectedUserChanged,
            Action manageAccountsClicked)
        {
            mManageAccountsClicked = manageAccountsClicked;
            BuildComponents(selectedUserChanged);
        }

        internal void Dispose()
        {
            mUserListPanel.Dispose();

            // Each unset mirrors a SetClickEvent made while building, using the same button and
            // handler.
            mEventExceptionsCatcher.UnsetClickEvent(
                mManageAccountsButton, ManageAccountsButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mOpenCloudDashboardButton, OpenCloudDashboardButton_Click);
        }

        internal void SetUsers(List<UserInfo> users)
        {
            mUserListPanel.SetUsers(users);
        }

        /// <summary>
        /// Expects a non-null user with a server profile, since its fields are read directly. The
        /// dashboard button and the 10-unit spacer are toggled as opposites: a cloud profile shows
        /// the button, and any other profile shows the spacer, so the header keeps a gap before the
        /// separator.
        /// </summary>
        internal void SetSelectedUser(UserInfo user)
        {
            mCurrentAvatarImage.UserName = user.UserName;
            mCurrentUserTextBlock.Text = user.UserName;
            mCurrentAvatarImage.IsAdmin = user.IsAdmin;
            mOpenCloudDashboardButton.IsVisible = user.ServerProfile.IsCloud();
            mOpenUserDashboardMargin.IsVisible = !mOpenCloudDashboardButton.IsVisible;

            mUserListPanel.SetSelectedUser(user);
        }

        void OpenCloudDashboardButton_Click(object sender, RoutedEventArgs e)
        {
            // The click is wired only to the dashboard button, which SetSelectedUser shows just
            // for cloud profiles.
            OpenBrowser.TryOpen(UnityUrl.UnityDashboard.Plastic.Get());
        }

        void ManageAccountsButton_Click(object sender, RoutedEventArgs e)
        {
            mManageAccountsClicked();
        }

        /// <summary>
        /// The list callback is handed on to UserListPanel rather than stored, since this panel
        /// itself does not react to list picks.
        /// </summary>
        void BuildComponents(Action<UserInfo> selectedUserChanged)
        {
            MinWidth = 240;
            Margin = new Thickness(0, 5);

            Children.Add(CreateHeaderPanel());
            Children.Add(CreateSeparator());
            Children.Add(CreateUsersPanel(selectedUserChanged));
            Children.Add(CreateSeparator());
            Children.Add(CreateManageAccountsButton());
        }

        Control CreateHeaderPanel()
        {
            StackPanel result = new StackPanel();

            // The top margin reuses MANAGE_ACCOUNTS_ICON_SIZE, giving 20 units of space above the
            // 64-unit avatar.
            mCurrentAvatarImage = new AvatarImage
            {
                Width = CURRENT_AVATAR_SIZE,
                Height = CURRENT_AVATAR_SIZE,
                BorderThickness = 1,
                Margin = new Thickness(0, MANAGE_ACCOUNTS_ICON_SIZE, 0, 0)
            };
            mCurrentAvatarImage.HorizontalAlignment = HorizontalAlignment.Center;

            mCurrentUserTextBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            mCurrentUserTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            ControlBuilder.TextBlocks.AddH4Class(mCurrentUserTextBlock);
            mCurrentUserTextBlock.Margin = new Thickness(0, 10, 0, 5);

            mOpenCloudDashboardButton = CreateOpenCloudDashboardButton();
            mOpenCloudDashboardButton.HorizontalAlignment = HorizontalAlignment.Center;
            mOpenCloudDashboardButton.Margin = new Thickness(0, 0, 0, 5);
            // Registered here and removed in Dispose with the same handler reference.
            mEventExceptionsCatcher.SetClickEvent(
                mOpenCloudDashboardButton, OpenCloudDashboardButton_Click);

            // Spacer shown in place of the dashboard button for non-cloud profiles; it stays
            // hidden until SetSelectedUser decides.
            mOpenUserDashboardMargin = new Panel();
            mOpenUserDashboardMargin.Height = 10;
            mOpenUserDashboardMargin.IsVisible = false;

            result.Children.Add(mCurrentAvatarImage);
            result.Children.Add(mCurrentUserTextBlock);
            result.Children.Add(mOpenCloudDashboardButton);
            result.Children.Add(mOpenUserDashboardMargin);
            return result;
        }

        static Button CreateOpenCloudDashboardButton()
        {
            Button result = ControlBuilder.Buttons.CreateFlatButton();
            StackPanel container = new StackPanel();
            container.Spacing = 5;
            container.Orientation = Orientation.Horizontal;

            container.Children.Add(ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.OpenLink), OPEN_ICON_SIZE));

            container.Children.Add(new TextBlock 
            { 
                Text = PlasticLocalization.GetString(PlasticLocalization.Name.OpenCloudDashboard),
                VerticalAlignment = VerticalAlignment.Center
            });

            result.Content = container;
            return result;
        }

        Control CreateUsersPanel(Action<UserInfo> selectedUserChanged)
        {
            StackPanel result = new StackPanel();

            TextBlock profilesLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.UserProfiles));
            profilesLabel.FontWeight = FontWeight.DemiBold;
            profilesLabel.Margin = new Thickness(5, 10, 0, 10);

            // Receives the selection callback directly, so picking a profile bypasses this panel
            // and reaches the owner's handler.
            mUserListPanel = new UserListPanel(selectedUserChanged);
            mUserListPanel.Margin = new Thickness(0, 0, 0, 5);

            result.Children.Add(profilesLabel);
            result.Children.Add(mUserListPanel);
            return result;
        }

        Button CreateManageAccountsButton()
        {
            Image manageAccountsIcon = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.IconManageAccounts), 
                MANAGE_ACCOUNTS_ICON_SIZE);

            StackPanel container = new StackPanel();
            container.Orientation = Orientation.Horizontal;

            TextBlock title = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.ManageAccountsCommand));
            title.FontWeight = FontWeight.DemiBold;
            title.VerticalAlignment = VerticalAlignment.Center;
            title.HorizontalAlignment = HorizontalAlignment.Center;
            title.Margin = new Thickness(10, 0, 0, 0);

            container.Children.Add(manageAccountsIcon);
            container.Children.Add(title);

            // Kept in a field so Dispose can detach its click handler.
            mManageAccountsButton = ControlBuilder.Buttons.CreateComboBoxItemButton();
            mManageAccountsButton.Content = container;
            mManageAccountsButton.Padding = new Thickness(13, 5);
            mEventExceptionsCatcher.SetClickEvent(
                mManageAccountsButton, ManageAccountsButton_Click);

            return mManageAccountsButton;
        }

        static Panel CreateSeparator()
        {
            Panel result = ControlBuilder.Separators.CreateHorizontalSeparator();
            result.Margin = new Thickness(0, 3);
            return result;
        }

        TextBlock mCurrentUserTextBlock;
        AvatarImage mCurrentAvatarImage;
        Button mOpenCloudDashboardButton;
        Panel mOpenUserDashboardMargin;
        UserListPanel mUserListPanel;
        Button mManageAccountsButton;
        Action mManageAccountsClicked;

        const double CURRENT_AVATAR_SIZE = 64;
        const double MANAGE_ACCOUNTS_ICON_SIZE = 20;
        const double OPEN_ICON_SIZE = 12;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
