/*
 * Places a CopyToClipboardButton tied to a row into a shown window and checks that its inner
 * button is hidden until the pointer enters that row. Clicking it must put the given text on the
 * window's clipboard.
 */
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Xunit;

using PlasticAvalonia.WorkspaceWindow;

namespace PlasticAvalonia.Tests.Ui
{
    public class CopyToClipboardButtonTests
    {
        [AvaloniaFact]
        public void ShowsOnHoverAndCopiesTheTextItWasGiven()
        {
            Border row = new Border();
            CopyToClipboardButton copyButton = new CopyToClipboardButton(row);
            copyButton.SetTextToCopy("/main/task");

            StackPanel content = new StackPanel();
            content.Children.Add(row);
            content.Children.Add(copyButton);
            Window window = new Window { Content = content };
            window.Show();

            // The clickable part is a Button among the copy button's logical descendants.
            Button button = copyButton.GetLogicalDescendants().OfType<Button>().Single();
            Assert.False(button.IsVisible);

            // The pointer-entered event is raised on row, the control passed to the constructor,
            // which is what reveals the button.
            row.RaiseEvent(new PointerEventArgs(
                InputElement.PointerEnteredEvent, row, null, row, default, 0,
                new PointerPointProperties(), KeyModifiers.None));
            Assert.True(button.IsVisible);

            button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // Letting the UI queue run makes sure the copy has been carried out before the
            // clipboard is read.
            DialogDriver.RunPendingWork();

            Assert.Equal("/main/task", window.Clipboard.GetTextAsync().Result);
            window.Close();
        }
    }
}
