/*
 * Puts a UserInfoPanel in the driver's window, gives it two profiles for the same user on "local"
 * and "remote", and picks the remote one from the panel's flyout. The default server in the client
 * configuration must follow the pick, and the listener must hear exactly one change. Controls are
 * reached by fixed child indexes and by Find, a recursive walk of the panel and content tree, so a
 * change to the panel's layout breaks the casts or lookups here.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Xunit;

using Codice.Client.Common;
using PlasticGui.WorkspaceWindow.Topbar;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Topbar;
using PlasticAvalonia.WorkspaceWindow.Topbar.UserInfo;

namespace PlasticAvalonia.Tests.Home
{
    [Collection("Home")]
    public class UserInfoPanelTests : Topbar.IHomeContainer, UserInfoPanel.IUserInfoChangeListener
    {
        [AvaloniaFact]
        public void PickingAnotherUserProfileMakesItsServerTheDefaultAndManageAccountsGoesHome()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                // Configures "local" for alice and resets so ClientConfig starts with "local" as
                // the default server.
                StandInServer.ClientConfiguration.Configure("local", "alice");
                ClientConfig.Reset();

                UserInfoPanel panel = new UserInfoPanel(this, this);
                driver.Owner.Content = panel;
                panel.SetUsers(new List<UpdateWorkspaceInfoBar.UserInfo>
                {
                    NewUser("local"), NewUser("remote")
                });

                // Relies on the panel's first child being a panel whose first child is the flyout
                // button; any other layout throws on the cast or the index.
                Button button = (Button)((Panel)panel.Children[0]).Children[0];
                Panel popup = (Panel)((Flyout)button.Flyout).Content;
                // Each radio button's Tag holds its UserInfo, so the remote one is found through
                // its profile's server.
                RadioButton remote = Find<RadioButton>(popup)
                    .Single(r => ((UpdateWorkspaceInfoBar.UserInfo)r.Tag).ServerProfile.Server == "remote");
                // The check is set before the click because raising the event alone does not
                // change IsChecked.
                remote.IsChecked = true;
                remote.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                Assert.Equal("remote", ClientConfig.Get().GetDefaultServer());
                Assert.Equal(1, mSelectionChanges);

                // Manage accounts is taken as the last button in the popup's tree order.
                Button manageAccounts = Find<Button>(popup).Last();
                manageAccounts.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                Assert.Equal(1, mHomeShown);
            }
        }

        /// <summary>
        /// Every profile belongs to alice and is named "alice@" plus the server, for example
        /// "alice@remote".
        /// </summary>
        static UpdateWorkspaceInfoBar.UserInfo NewUser(string server)
        {
            return new UpdateWorkspaceInfoBar.UserInfo
            {
                UserName = "alice",
                ServerProfile = new ServerProfile { Name = "alice@" + server, Server = server }
            };
        }

        /// <summary>
        /// Walks the tree depth first, yielding the root before its descendants; only Panel
        /// children, ContentControl content and Decorator child are followed, so controls under
        /// other containers are not found.
        /// </summary>
        static IEnumerable<T> Find<T>(Control root)
        {
            if (root is T found)
                yield return found;

            IEnumerable<Control> children =
                root is Panel panel ? panel.Children :
                root is ContentControl content && content.Content is Control child ? new[] { child } :
                root is Decorator decorator && decorator.Child != null ? new[] { decorator.Child } :
                Enumerable.Empty<Control>();

            foreach (Control c in children)
                foreach (T t in Find<T>(c))
                    yield return t;
        }

        void Topbar.IHomeContainer.ShowHomePanel() { mHomeShown++; }
        void Topbar.IHomeContainer.HideHomePanel() { }
        bool Topbar.IHomeContainer.IsHomePanelVisible() { return false; }

        void UserInfoPanel.IUserInfoChangeListener.OnSelectionChanged() { mSelectionChanges++; }

        int mHomeShown;
        int mSelectionChanges;
    }
}
