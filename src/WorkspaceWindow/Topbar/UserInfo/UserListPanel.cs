/*
 * Shows a list of users as card-style radio buttons and reports the checked user to a callback
 * given at construction. Each card carries its UserInfo in Tag, so selection is read and set by
 * walking Children rather than through a separate list. SetUsers builds the cards and wires each
 * click through an EventExceptionsCatcher. A click reads the checked card back through
 * GetSelectedUser and passes it on, and Dispose unhooks the click handlers from the current cards.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework.Exceptions;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.Topbar.UserInfo
{
    using UserInfo = PlasticGui.WorkspaceWindow.Topbar.UpdateWorkspaceInfoBar.UserInfo;

    internal class UserListPanel : StackPanel
    {
        /// <summary>
        /// The callback receives the newly checked user, or null if no card is checked when a click
        /// arrives.
        /// </summary>
        internal UserListPanel(Action<UserInfo> selectedUserChanged)
        {
            mSelectedUserChanged = selectedUserChanged;
        }

        internal void Dispose()
        {
            DisposeEvents();
        }

        /// <summary>
        /// Walks the cards in display order and returns the Tag of the first checked one; returns
        /// null when the list is empty or nothing is checked.
        /// </summary>
        internal UserInfo GetSelectedUser()
        {
            foreach (RadioButton radioButton in Children)
            {
                if (radioButton.IsChecked.Value)
                    return (UserInfo)radioButton.Tag;
            }

            return null;
        }

        internal void SetSelectedUser(UserInfo user)
        {
            foreach (RadioButton radioButton in Children)
            {
                // Every card is assigned, so the previous selection is unchecked in the same pass;
                // cards match by UserInfo.Equals, not by reference.
                radioButton.IsChecked = ((UserInfo)radioButton.Tag).Equals(user);
            }
        }

        internal void SetUsers(List<UserInfo> users)
        {
            Children.Clear();

            DisposeEvents();

            foreach (UserInfo user in users)
            {
                RadioButton cardRadioButton = Buttons.CreateCardRadioButton();
                cardRadioButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultHorizontal;
                // Tag is the only link from a card back to its user, and GetSelectedUser and
                // SetSelectedUser rely on it.
                cardRadioButton.Tag = user;
                cardRadioButton.Content = BuildUserPanel(user);

                // Clicks go through the shared catcher, so DisposeEvents must unset them through
                // the same instance.
                mEventExceptionsCatcher.SetClickEvent(cardRadioButton, RadioButton_Click);

                Children.Add(cardRadioButton);
            }
        }

        void DisposeEvents()
        {
            foreach (RadioButton radioButton in Children)
            {
                mEventExceptionsCatcher.UnsetClickEvent(radioButton, RadioButton_Click);
            }
        }

        void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            // Reads the checked state after the click instead of using sender, so the callback
            // always gets what the panel reports as selected.
            mSelectedUserChanged.Invoke(GetSelectedUser());
        }

        static StackPanel BuildUserPanel(UserInfo user)
        {
            StackPanel panel = new StackPanel();
            panel.Orientation = Avalonia.Layout.Orientation.Horizontal;

            AvatarImage avatarImage = new AvatarImage()
            {
                UserName = user.UserName,
                IsAdmin = user.IsAdmin,
                Width = ICON_SIZE,
                Height = ICON_SIZE
            };

            TextBlock textBlock = TextBlocks.CreateTextBlock(user.UserName);
            textBlock.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            textBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

            panel.Children.Add(avatarImage);
            panel.Children.Add(textBlock);
            return panel;
        }

        Action<UserInfo> mSelectedUserChanged;

        const double ICON_SIZE = 32f;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
