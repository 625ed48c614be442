/*
 * Checks that a colour picked in the user colour panel's palette is applied to the bound user
 * colour at once and reported again when the palette closes. The panel is hosted in a shown
 * window, its picker flyout is opened, the first swatch is clicked and then the flyout is hidden.
 * The listener stores the popupClosed flag of each colour-change callback, so the preview
 * notification and the closing one can be told apart.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Xunit;

using AppUiFramework.Controls;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByUser;

namespace PlasticAvalonia.Tests.Ui
{
    public class UserColorPanelTests
    {
        [AvaloniaFact]
        public void PickedColourIsPreviewedAndSavedWhenThePaletteCloses()
        {
            Listener listener = new Listener();
            BrExUserColorPanel panel = new BrExUserColorPanel("local", listener);
            BrExUserColor userColor = BrExUserColor.CreateFromSEIDData("jane");
            panel.DataContext = userColor;

            Window window = new Window { Content = panel };
            window.Show();

            // Single also asserts that the panel holds exactly one ColorPickerButton.
            ColorPickerButton picker = panel.GetLogicalDescendants().OfType<ColorPickerButton>().Single();
            picker.Flyout.ShowAt(picker);
            // Lets the flyout open and build its swatches before they are read.
            DialogDriver.RunPendingWork();

            // The casts expect the flyout content to be a Panel of swatch Buttons. The swatch's
            // own background colour is the value the panel must apply.
            Button swatch = ((Panel)((Flyout)picker.Flyout).Content).Children.OfType<Button>().First();
            Color picked = ((ISolidColorBrush)swatch.Background).Color;
            swatch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            // The click alone gives one notification with popupClosed false, and the colour is
            // already on the user colour.
            Assert.Equal(new[] { false }, listener.Closings.ToArray());
            Assert.Equal(picked, userColor.Color);

            picker.Flyout.Hide();
            DialogDriver.RunPendingWork();

            // Hiding the flyout adds a second notification, this time with true, and the colour
            // stays the picked one.
            Assert.Equal(new[] { false, true }, listener.Closings.ToArray());
            Assert.Equal(picked, userColor.Color);
            window.Close();
        }

        class Listener : BrExUserColorPanel.IUserColorPanelListener
        {
            /// <summary>
            /// popupClosed flags in the order the panel reported them.
            /// </summary>
            internal readonly List<bool> Closings = new List<bool>();

            public void OnDeleteButtonClicked(BrExUserColor userColor)
            {
            }

            public void OnColorChanged(BrExUserColor userColor, bool popupClosed)
            {
                Closings.Add(popupClosed);
            }
        }
    }
}
