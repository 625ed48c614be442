/*
 * Builds a RepObjectLinkLabel from a click handler that counts opens, a link getter and a spec
 * getter. Clicking the link calls the handler, and the copy-spec menu item puts the spec getter's
 * current value on the clipboard. Disable then makes the label unclickable and hides that menu
 * item.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Xunit;

using PlasticAvalonia.WorkspaceWindow.Views;

namespace PlasticAvalonia.Tests.Ui
{
    public class RepObjectLinkLabelTests
    {
        [AvaloniaFact]
        public void LinkOpensTheObjectAndItsMenuCopiesTheSpecAsItIsNow()
        {
            int opened = 0;
            string spec = "br:/main/task@code@local";
            RepObjectLinkLabel label = new RepObjectLinkLabel(
                (sender, e) => opened++, () => "plastic://link", () => spec);
            label.Text = "/main/task";

            Window window = new Window { Content = label };
            window.Show();

            label.LinkButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Assert.Equal(1, opened);

            // spec is changed after the label was built, so the copied text shows the getter is
            // called at copy time.
            spec = "br:/main/renamed@code@local";
            label.CopySpecMenuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            DialogDriver.RunPendingWork();
            Assert.Equal("br:/main/renamed@code@local", window.Clipboard.GetTextAsync().Result);

            label.Disable();
            Assert.False(label.IsClickable);
            Assert.False(label.CopySpecMenuItem.IsVisible);

            window.Close();
        }
    }
}
