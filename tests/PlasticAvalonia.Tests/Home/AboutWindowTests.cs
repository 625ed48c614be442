/*
 * Shows the About window as a task after configuring the server and user. It checks that the
 * version, server and user appear in its text blocks. Clicking close must complete the task.
 */
using System.Threading.Tasks;

using Avalonia.Headless.XUnit;
using Xunit;

using Codice.Client.Common;
using Codice.Utils;

using PlasticAvalonia.Tests.Ui;

namespace PlasticAvalonia.Tests.Home
{
    [Collection("Home")]
    public class AboutWindowTests
    {
        [AvaloniaFact]
        public void AboutShowsTheVersionAndTheServerAndUserTheClientWorksWith()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                ClientConfig.Configure("local", "alice");

                Task shown = AboutWindow.ShowAsync("About", driver.Owner);
                AboutWindow window = driver.GetDialog<AboutWindow>();

                Assert.Contains(ApplicationVersion.GetExecutingAssemblyVersion().ToString(), window.VersionTextBlock.Text);
                Assert.Contains("local", window.ServerTextBlock.Text);
                Assert.Contains("alice", window.ServerTextBlock.Text);

                DialogDriver.Click(window.CloseButton);
                // The task returned by ShowAsync is completed once the close button has been
                // clicked.
                Assert.True(shown.IsCompleted);
            }
        }
    }
}
