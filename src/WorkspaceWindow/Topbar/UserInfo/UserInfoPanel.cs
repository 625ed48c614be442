/*
 * Hosts the user avatar button and ties it to profile persistence. Loading a user list selects its
 * first entry without saving anything. A choice made by the user saves that profile through
 * ProfilesConfig and notifies the IUserInfoChangeListener. A request to manage accounts opens the
 * home panel.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using PlasticGui;
using static PlasticGui.WorkspaceWindow.Topbar.UpdateWorkspaceInfoBar;

namespace PlasticAvalonia.WorkspaceWindow.Topbar.UserInfo
{
    using UserInfo = PlasticGui.WorkspaceWindow.Topbar.UpdateWorkspaceInfoBar.UserInfo;

    internal class UserInfoPanel : Panel
    {
        internal UserInfoPanel(
            Topbar.IHomeContainer homeContainer, IUserInfoChangeListener userInfoChangeListener)
        {
            mHomeContainer = homeContainer;
            mUserInfoChangeListener = userInfoChangeListener;

            BuildComponents();
        }

        internal void Dispose()
        {
            mUserButton.Dispose();
        }

        /// <summary>
        /// SetSelectedUser raises the selection callback synchronously, so the flag is set around
        /// these calls to keep a programmatic load from saving a profile; the finally clears it
        /// even if the update throws.
        /// </summary>
        internal void SetUsers(List<UserInfo> users)
        {
            mIsUpdatingCombo = true;

            try
            {
                mUserButton.SetUsers(users);
                mUserButton.SetSelectedUser(
                    GetDefaultProfile(users));
            }
            finally
            {
                mIsUpdatingCombo = false;
            }
        }

        /// <summary>
        /// Example: with three users the first is chosen; with none, null is returned, which in the
        /// button only clears the avatar name.
        /// </summary>
        static UserInfo GetDefaultProfile(List<UserInfo> users)
        {
            return users.Count == 0 ? null : users[0];
        }

        void UserInfoComboBox_SelectionChanged()
        {
            if (mIsUpdatingCombo)
                return;

            // The button raises this callback only after storing a non-null user, so selectedEntry
            // is not null here.
            UserInfo selectedEntry = mUserButton.SelectedUser;

            ProfilesConfig.SaveProfile(selectedEntry.ServerProfile);
            mUserInfoChangeListener.OnSelectionChanged();
        }

        void ManageAccounts_Clicked()
        {
            mHomeContainer.ShowHomePanel();
        }

        void BuildComponents()
        { 
            mUserButton = new UserInfoButton(UserInfoComboBox_SelectionChanged, ManageAccounts_Clicked);
            mUserButton.Margin = new Thickness(5, 0, 0, 0);
            Children.Add(mUserButton);
        }

        UserInfoButton mUserButton;
        bool mIsUpdatingCombo;

        readonly Topbar.IHomeContainer mHomeContainer;
        readonly IUserInfoChangeListener mUserInfoChangeListener;

        internal interface IUserInfoChangeListener
        {
            void OnSelectionChanged();
        }
    }
}
