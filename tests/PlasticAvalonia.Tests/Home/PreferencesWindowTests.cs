/*
 * Opens PreferencesWindow on one tab, changes a setting on two tabs, presses OK and rereads
 * plasticgui.conf to check both were saved. It then reopens the window, changes a saved setting,
 * presses Cancel and checks the file still holds the earlier value. RunPendingWork after each
 * button lets the window finish closing before the file is read.
 */
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Xunit;

using PlasticGui;

using PlasticAvalonia.Preferences;
using PlasticAvalonia.Tests.Ui;

namespace PlasticAvalonia.Tests.Home
{
    [Collection("Home")]
    public class PreferencesWindowTests
    {
        [AvaloniaFact]
        public void OkSavesEveryTabsSettingsAndCancelKeepsThemAsTheyWere()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                Task shown = PreferencesWindow.ShowAsync(null, PlasticFlavor.PlasticX,
                    PreferencesToolbarArea.TabItem.CommentsOptions, driver.Owner, null, null);
                PreferencesWindow window = driver.GetDialog<PreferencesWindow>();

                // Only the selected tab's controls are effectively visible, so the shelves check
                // box is hidden until its tab is chosen.
                Assert.True(window.EmptyCommentWarningCheckBox.IsEffectivelyVisible);
                Assert.False(window.ShowShelvesViewCheckBox.IsEffectivelyVisible);
                window.EmptyCommentWarningCheckBox.IsChecked = false;

                window.ToolbarArea.SelectTab(PreferencesToolbarArea.TabItem.ShelvesOptions);
                Assert.True(window.ShowShelvesViewCheckBox.IsEffectivelyVisible);
                window.ShowShelvesViewCheckBox.IsChecked = true;

                DialogDriver.Click(window.OkButton);
                // Lets the close finish so the task returned by ShowAsync can complete.
                DialogDriver.RunPendingWork();
                Assert.True(shown.IsCompleted);

                // The config file is set again before Get so the assertions read what OK wrote to
                // disk.
                PlasticGuiConfig.SetConfigFile("plasticgui.conf");
                Assert.False(PlasticGuiConfig.Get().Configuration.ShowEmptyCommentWarning);
                Assert.True(PlasticGuiConfig.Get().Configuration.ShowShelvesView);

                PreferencesWindow.ShowAsync(null, PlasticFlavor.PlasticX,
                    PreferencesToolbarArea.TabItem.ShelvesOptions, driver.Owner, null, null);
                window = driver.GetDialog<PreferencesWindow>();
                // Reopening shows the value saved by the OK above.
                Assert.True(window.ShowShelvesViewCheckBox.IsChecked);
                window.ShowShelvesViewCheckBox.IsChecked = false;
                DialogDriver.Click(window.CancelButton);
                DialogDriver.RunPendingWork();

                PlasticGuiConfig.SetConfigFile("plasticgui.conf");
                // Cancel discarded the unchecking, so the value saved earlier is still true.
                Assert.True(PlasticGuiConfig.Get().Configuration.ShowShelvesView);
            }
        }
    }
}
