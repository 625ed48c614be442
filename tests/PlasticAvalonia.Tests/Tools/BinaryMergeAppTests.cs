/*
 * Drives the binary merge tool headlessly through ToolAppDriver. Each test writes its inputs into
 * the driver's temporary folder and starts the app with command-line arguments. It then takes the
 * single window the app opened, clicks its buttons, checks what changed, and shuts the lifetime
 * down expecting exit code 0. The constructor sets the static IsUnitTesting flag and Dispose
 * clears it, so the flag is on only while this class's tests run. xUnit builds a new instance per
 * test, so each test also gets its own driver and folder.
 */
using System;
using System.IO;
using System.Linq;

using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;

using Xunit;

using BinaryMergeAvalonia;
using ImagesAvalonia.ImageDiff;

namespace PlasticAvalonia.Tests.Tools
{
    public class BinaryMergeAppTests : IDisposable
    {
        public BinaryMergeAppTests()
        {
            BinaryMergeApp.IsUnitTesting = true;
        }

        [AvaloniaFact]
        public void ImageDiffShowsBothImagesAndTheirProperties()
        {
            // With two image files as left and right and no base or result, the test expects the
            // app to open an ImageDiffWindow.
            ClassicDesktopStyleApplicationLifetime lifetime = mDriver.Start(new BinaryMergeApp(),
                "--binmerge",
                "--left=" + mDriver.Write("left.png", Convert.FromBase64String(RED_2X1)),
                "--right=" + mDriver.Write("right.png", Convert.FromBase64String(BLUE_3X2)));

            ImageDiffWindow window = mDriver.Opened.OfType<ImageDiffWindow>().Single();
            Assert.False(window.RightProperties.IsVisible);

            // A toggle button's click checks it first.
            ((Avalonia.Controls.Primitives.ToggleButton)window.PropertiesView.Button).IsChecked = true;
            // Click only raises the Click event, so without the IsChecked set above the view would
            // see the toggle still unchecked and keep the right properties hidden.
            ToolAppDriver.Click(window.PropertiesView.Button);

            Assert.True(window.RightProperties.IsVisible);
            // The headless platform decodes no pixels, so the pixel size isn't checked here.
            Assert.StartsWith("right.png\n", window.RightProperties.Text);
            // The size line reports the byte count written to right.png from BLUE_3X2, followed by
            // the format line.
            Assert.EndsWith("\nFile size: 72 bytes\nFormat: PNG", window.RightProperties.Text);
            Assert.Equal(0, ToolAppDriver.Shutdown(lifetime));
        }

        [AvaloniaFact]
        public void MergeTakesTheChosenContributorAndSavesIt()
        {
            string result = mDriver.Path_("result.bin");
            // The three inputs differ in content and length, so the saved bytes show which side
            // was taken: { 4 } can only come from the destination.
            ClassicDesktopStyleApplicationLifetime lifetime = mDriver.Start(new BinaryMergeApp(),
                "--binmerge",
                "--base=" + mDriver.Write("base.bin", new byte[] { 1, 2 }),
                "--left=" + mDriver.Write("source.bin", new byte[] { 1, 2, 3 }),
                "--right=" + mDriver.Write("destination.bin", new byte[] { 4 }),
                "--result=" + result);

            BinaryMergeWindow window = mDriver.Opened.OfType<BinaryMergeWindow>().Single();
            // Save stays disabled until a contributor is chosen; ToolAppDriver.Click ignores
            // disabled buttons, so clicking Save first would write nothing.
            Assert.False(window.SaveButton.IsEnabled);

            ToolAppDriver.Click(window.TakeDestinationButton);
            ToolAppDriver.Click(window.SaveButton);

            Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(result));
            Assert.Equal(0, ToolAppDriver.Shutdown(lifetime));
        }

        public void Dispose()
        {
            // Reset here so a later test class that starts BinaryMergeApp without setting the flag
            // sees it off.
            BinaryMergeApp.IsUnitTesting = false;
            mDriver.Dispose();
        }

        readonly ToolAppDriver mDriver = new ToolAppDriver();

        const string RED_2X1 =
            "iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAIAAAB7QOjdAAAADUlEQVR4nGP4z8AARAAI/gH/xp559wAAAABJRU5ErkJggg==";
        const string BLUE_3X2 =
            "iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAIAAAASFvFNAAAAD0lEQVR4nGNgYPgPQzAWADXeBfvilmCeAAAAAElFTkSuQmCC";
    }
}
