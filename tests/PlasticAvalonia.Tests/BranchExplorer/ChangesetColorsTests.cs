/*
 * Puts the per-user colour panel in a window of its own, with two user colours and a recording
 * Listener. It then clicks a colour swatch, a row's last button and the on/off switch by raising
 * click events, and checks what the listener got each time.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Xunit;

using AppUiFramework.Controls;
using Codice.Client.Common;
using Codice.CM.Common;

using PlasticAvalonia.Tests.Core;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByUser;

namespace PlasticAvalonia.Tests.BranchExplorer
{
    [Collection("Home")]
    public class ChangesetColorsTests
    {
        [AvaloniaFact]
        public void UserColorRowsReportAPickedColourADeletionAndTheSwitch()
        {
            using (new TempHome())
            {
                RepositorySpec repSpec = StandInServer.Store.CreateRepository(TempHome.SERVER, "code").GetRepSpec();
                // Two user colours made from names alone, with no resolved users.
                BrExUserColor zoe = BrExUserColor.CreateFromSEIDData("zoe");
                BrExUserColor bob = BrExUserColor.CreateFromSEIDData("bob");
                Listener listener = new Listener();

                Window window = new Window();
                ColorByUserPanel panel = new ColorByUserPanel(repSpec, window, listener,
                    new List<ResolvedUser>(), new List<BrExUserColor> { zoe, bob }, false);
                window.Content = panel;
                window.Show();

                List<BrExUserColorPanel> rows = panel.GetLogicalDescendants().OfType<BrExUserColorPanel>().ToList();
                // Rows come out ordered by name, bob before zoe, though zoe was passed first; each
                // row's first non-null text is the name.
                Assert.Equal(new[] { "bob", "zoe" },
                    rows.Select(r => r.GetLogicalDescendants().OfType<TextBlock>().First(t => t.Text != null).Text));

                // rows[1] is therefore zoe; the first swatch in its picker's flyout is clicked.
                ColorPickerButton picker = rows[1].GetLogicalDescendants().OfType<ColorPickerButton>().Single();
                Button swatch = ((Panel)((Flyout)picker.Flyout).Content).GetLogicalDescendants().OfType<Button>().First();
                swatch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                // The listener gets zoe's own colour object, whose colour is now the swatch's.
                Assert.Same(zoe, listener.Changed);
                Assert.Equal(((SolidColorBrush)swatch.Background).Color, zoe.Color);

                // The last button in bob's row reports bob as deleted.
                rows[0].GetLogicalDescendants().OfType<Button>().Last()
                    .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                Assert.Same(bob, listener.Deleted);

                ToggleSwitch toggle = panel.GetLogicalDescendants().OfType<ToggleSwitch>().Single();
                // Raising the click doesn't toggle the switch, so it is turned on first.
                toggle.IsChecked = true;
                toggle.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                Assert.True(listener.IsEnabled);
            }
        }

        /// <summary>
        /// Keeps the last value of each call; added colours are ignored.
        /// </summary>
        class Listener : ColorByUserPanel.IListener
        {
            internal BrExUserColor Changed;
            internal BrExUserColor Deleted;
            internal bool IsEnabled;

            public void OnBrExUserColorsAdded(List<BrExUserColor> userColor)
            {
            }

            public void OnBrExUserColorDeleted(BrExUserColor userColor)
            {
                Deleted = userColor;
            }

            public void OnBrExUserColorChanged(BrExUserColor userColor, bool popupClosed)
            {
                Changed = userColor;
            }

            public void OnPreferenceChanged(bool isEnabled)
            {
                IsEnabled = isEnabled;
            }
        }
    }
}
