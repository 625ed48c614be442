/*
 * Builds the color-by-user section of the Branch Explorer options: a header with an on/off switch
 * and an add-user button, and a scrollable list with one BrExUserColorPanel per configured user,
 * sorted by user name resolved on the server. The panel keeps no user colors of its own. Adding
 * users through AddUsersDialog, deleting, recoloring and toggling the option are all forwarded to
 * its IListener, and SetData replaces the shown list and switch state. Row panels are disposed
 * when their list containers are cleared, and Dispose unhooks the header handlers and empties the
 * list.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Avalonia.Controls.Templates;

using PlasticGui;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;
using AppUiFramework.Exceptions;

using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.Client.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByUser
{
    internal class ColorByUserPanel : 
        DockPanel,
        BrExUserColorPanel.IUserColorPanelListener
    {
        /// <summary>
        /// OnBrExUserColorChanged receives popupClosed true only when the row's color picker popup
        /// has closed, as reported by BrExUserColorPanel.
        /// </summary>
        internal interface IListener
        {
            void OnBrExUserColorsAdded(List<BrExUserColor> userColor);
            void OnBrExUserColorDeleted(BrExUserColor userColor);
            void OnBrExUserColorChanged(BrExUserColor userColor, bool popupClosed);
            void OnPreferenceChanged(bool isEnabled);
        }

        internal ColorByUserPanel(
            RepositorySpec repSpec,
            Window parentWindow,
            IListener listener,
            List<ResolvedUser> availableUsers,
            List<BrExUserColor> userColors,
            bool isColorByUserOptionEnabled)
        {
            mRepSpec = repSpec;
            mParentWindow = parentWindow;
            mListener = listener;
            // A copy is kept, so later changes to the caller's list do not change which users the
            // add dialog offers.
            mAvailableUsers = new List<ResolvedUser>(availableUsers);

            BuildComponents(
                userColors,
                isColorByUserOptionEnabled,
                repSpec,
                out mToggleSwitch,
                out mAddUserButton,
                out mUsersList);
        }

        internal void SetData(
            List<BrExUserColor> userColors,
            bool isColorByUserOptionEnabled)
        {
            // OrderBy makes one server name lookup per user each time this sequence is enumerated,
            // because no list is built here.
            mUsersList.ItemsSource = userColors
                .OrderBy(u => PlasticGui.Plastic.API.GetUserName(
                    mRepSpec.Server,
                    new SEID(u.SeidData)));
            mToggleSwitch.IsChecked = isColorByUserOptionEnabled;
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mAddUserButton, AddUserButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mToggleSwitch, ToggleSwitch_Clicked);

            // ItemsSource is cleared before the clearing handler is removed, so containers
            // released by this reset can still reach UsersList_ContainerClearing and dispose their
            // row panels.
            mUsersList.ItemsSource = null;
            mEventExceptionsCatcher.UnsetContainerClearingEvent(
                mUsersList, UsersList_ContainerClearing);
        }

        void BrExUserColorPanel.IUserColorPanelListener.OnDeleteButtonClicked(BrExUserColor userColor)
        {
            mListener.OnBrExUserColorDeleted(userColor);
        }

        /// <summary>
        /// The row's popupClosed flag arrives here as saveConfig and is forwarded unchanged.
        /// </summary>
        void BrExUserColorPanel.IUserColorPanelListener.OnColorChanged(
            BrExUserColor userColor,
            bool saveConfig)
        {
            mListener.OnBrExUserColorChanged(userColor, saveConfig);
        }

        async void AddUserButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UsersData data = await AddUsersDialog.SelectUsers(
                    mParentWindow, mAvailableUsers);

                // A false Result ends the handler without notifying the listener.
                if (!data.Result)
                    return;

                List<BrExUserColor> addedUsers = new List<BrExUserColor>();
                foreach (ResolvedUser user in data.Users)
                {
                    // Each selected user becomes a new BrExUserColor built only from its SEID
                    // data.
                    addedUsers.Add(BrExUserColor.CreateFromSEIDData(user.User.Data));
                }

                mListener.OnBrExUserColorsAdded(addedUsers);
            }
            catch (System.Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void ToggleSwitch_Clicked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool; null counts as disabled.
            bool isEnabled = mToggleSwitch.IsChecked == true;

            // Feature use is tracked only when the option is turned on, not when it is turned off.
            if (isEnabled)
                TrackFeatureUseEvent.For(mRepSpec, "branch explorer changeset color by user");

            mListener.OnPreferenceChanged(isEnabled);
        }

        void UsersList_ContainerClearing(
            object sender,
            ContainerClearingEventArgs e)
        {
            Avalonia.Controls.Presenters.ContentPresenter container =
                e.Container as Avalonia.Controls.Presenters.ContentPresenter;
            // Only ContentPresenter containers are searched; anything else is ignored.
            if (container == null)
                return;

            // The row panel holds a color picker and a click handler that are released only
            // through Dispose, so it is disposed when its container is cleared.
            BrExUserColorPanel panel = container.FindDescendantOfType<BrExUserColorPanel>();
            panel?.Dispose();
        }

        void BuildComponents(
            List<BrExUserColor> userColors,
            bool isColorByUserOptionEnabled,
            RepositorySpec repSpec,
            out ToggleSwitch toggleSwitch,
            out Button addUserButton,
            out ItemsControl usersList)
        {
            this.AddChildren(BuildHeaderPanel(
                isColorByUserOptionEnabled,
                out toggleSwitch,
                out addUserButton), null,
                BuildContentPanel(
                    userColors,
                    repSpec,
                    out usersList));
        }

        Control BuildHeaderPanel(
            bool isColorByUserOptionEnabled,
            out ToggleSwitch toggleSwitch,
            out Button addUserButton)
        {
            DockPanel dockPanel = new DockPanel();

            toggleSwitch = ToggleSwitches.CreateToggleSwitch();
            toggleSwitch.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
            toggleSwitch.IsChecked = isColorByUserOptionEnabled;

            addUserButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.AddUserButton));
            addUserButton.MinHeight = 0;
            addUserButton.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.normal);
            addUserButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultRight;

            dockPanel.AddChildren(null, toggleSwitch, null, addUserButton, null);

            mEventExceptionsCatcher.SetClickEvent(addUserButton, AddUserButton_Click);
            mEventExceptionsCatcher.SetClickEvent(toggleSwitch, ToggleSwitch_Clicked);

            return dockPanel;
        }

        Control BuildContentPanel(
            List<BrExUserColor> userColors,
            RepositorySpec repSpec,
            out ItemsControl usersList)
        {
            usersList = new ItemsControl();
            usersList.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.GridBackground);
            // Each item gets a new BrExUserColorPanel with this panel as its listener; the
            // template ignores its arguments, and the row picks up its item through DataContext.
            usersList.DataTemplates.Add(new FuncDataTemplate<BrExUserColor>(
                (_, _) => new BrExUserColorPanel(
                        repSpec.Server,
                        this)));
            // ToList materializes the sorted list, so the name lookups for sorting run once here.
            usersList.ItemsSource = userColors
                .OrderBy(u => PlasticGui.Plastic.API.GetUserName(
                    repSpec.Server,
                    new SEID(u.SeidData)))
                .ToList();

            mEventExceptionsCatcher.SetContainerClearingEvent(
                usersList, UsersList_ContainerClearing);

            ScrollViewer scrollViewer = new ScrollViewer();
            scrollViewer.Content = usersList;
            return scrollViewer;
        }

        readonly ToggleSwitch mToggleSwitch;
        readonly Button mAddUserButton;
        readonly ItemsControl mUsersList;

        readonly RepositorySpec mRepSpec;
        readonly Window mParentWindow;
        readonly IListener mListener;
        readonly List<ResolvedUser> mAvailableUsers;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
