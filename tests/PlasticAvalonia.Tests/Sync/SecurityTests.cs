/*
 * Checks SelectUserGroupPopup against a server configured for alice, with carol and bob added as
 * users and a "developers" group containing bob. The popup lists groups before users, sorted by
 * name, and alice appears even though only carol and bob were added. Bob's box is checked because
 * he is passed as already selected. Filtering by "CAR" leaves only the users header and carol.
 * Pressing space on a row reports the toggle through the popup's IListener.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using Xunit;

using AppUiFramework;
using Codice.CM.Common;
using PlasticGui;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Security;

namespace PlasticAvalonia.Tests.Sync
{
    [Collection("Home")]
    public class SecurityTests
    {
        [AvaloniaFact]
        public void ThePickerListsTheServersGroupsAndUsersFiltersThemAndReportsTheOnesChosen()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                StandInServer.ClientConfiguration.Configure("local", "alice");
                driver.CreateRepository("code");
                StandInServer.ServerData server = StandInServer.Store.LoadServer("local");
                // The users are added out of order; the assertion below expects them listed
                // alphabetically.
                server.Users.AddRange(new[] { "carol", "bob" });
                server.Groups["developers"] = new List<string> { "bob" };
                StandInServer.Store.SaveServer("local", server);

                Listener listener = new Listener();
                SelectUserGroupPopup popup = new SelectUserGroupPopup("local", listener);
                // The popup is placed in a shown, themed window so that its controls exist in the
                // visual tree the helpers search.
                Window window = new Window { Content = popup };
                window.Styles.Add(new Avalonia.Themes.Fluent.FluentTheme());
                window.Show();

                // The SEID passed here marks bob as already selected, which is why his check box
                // is set below.
                popup.OnPopupOpened(new[] { new SEID("bob") });
                DialogDriver.RunPendingWork();

                Assert.Equal(
                    new[]
                    {
                        PlasticLocalization.GetString(PlasticLocalization.Name.SMTreeGroupsLabel), "developers",
                        PlasticLocalization.GetString(PlasticLocalization.Name.SMTreeUsersLabel), "alice", "bob", "carol"
                    },
                    Rows(popup));
                Assert.True(Item(popup, "bob").GetVisualDescendants().OfType<CheckBox>().Single().IsChecked);

                FilterEntry filterEntry = popup.GetVisualDescendants().OfType<FilterEntry>().Single();
                // Upper case still matches "carol", so the filter ignores case. The groups header
                // is dropped because no group matches.
                filterEntry.Text = "CAR";
                filterEntry.ApplyFilter();
                DialogDriver.RunPendingWork();

                Assert.Equal(
                    new[] { PlasticLocalization.GetString(PlasticLocalization.Name.SMTreeUsersLabel), "carol" },
                    Rows(popup));

                // Carol was not preselected, so the space key makes the listener report her as
                // selected.
                Item(popup, "carol").RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Space });

                Assert.Equal(new[] { "carol selected" }, listener.Toggled);
                window.Close();
            }
        }

        /// <summary>
        /// Reads the rows as the first ItemsControl's source, turned into text. Headers and members
        /// therefore both appear as their ToString values.
        /// </summary>
        static IEnumerable<string> Rows(SelectUserGroupPopup popup)
        {
            return popup.GetVisualDescendants().OfType<ItemsControl>().First().ItemsSource
                .Cast<object>().Select(r => r.ToString());
        }

        /// <summary>
        /// Single throws if no row shows the name, or if more than one does, so a missing or
        /// duplicated member fails the test here.
        /// </summary>
        static SelectUserGroupPopupItem Item(SelectUserGroupPopup popup, string name)
        {
            return popup.GetVisualDescendants().OfType<SelectUserGroupPopupItem>()
                .Single(i => ((SecurityMember)i.DataContext).Name == name);
        }

        class Listener : SelectUserGroupPopup.IListener
        {
            internal List<string> Toggled { get; } = new List<string>();

            void SelectUserGroupPopup.IListener.OnUserToggled(SEID user, bool isSelected)
            {
                // Stores each toggle as text, such as "carol selected", so a test can compare the
                // whole sequence with one assertion.
                Toggled.Add(user.Data + (isSelected ? " selected" : " unselected"));
            }
        }
    }
}
