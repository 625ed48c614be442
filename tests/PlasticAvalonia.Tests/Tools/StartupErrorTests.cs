/*
 * Checks that a startup failure in each of the three merge tools shows a message box and ends the
 * run with exit code 1. The constructor turns on all three IsUnitTesting flags and gives
 * GuiMessage a PlasticGuiMessage with no owner window; Dispose undoes both. The tests use
 * ToolAppDriver.Run, which closes message boxes as they open so the main loop can finish.
 */
using System;
using System.IO;
using System.Linq;

using Avalonia;
using Avalonia.Headless.XUnit;

using Codice.Client.Common;

using Xunit;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Tests.Tools
{
    public class StartupErrorTests : IDisposable
    {
        public StartupErrorTests()
        {
            XMergeApp.IsUnitTesting = true;
            SemanticMergeApp.IsUnitTesting = true;
            BinaryMergeApp.IsUnitTesting = true;
            GuiMessage.Initialize(new PlasticGuiMessage(null));
        }

        [AvaloniaTheory]
        [InlineData("--xmerge", "nosuchfile.txt", "nosuchfile.txt")]
        [InlineData("--semanticmerge", "nosuchfile.cs", "nosuchfile.cs")]
        [InlineData("--binmerge", "b.txt", "both must be images")]
        public void AnErrorAtStartIsShownAndTheToolExitsWithOne(string tool, string left, string message)
        {
            // b.txt is written for every row, but only the --binmerge row passes it as left.
            mDriver.Write("b.txt", "b\n");
            Application app = tool == "--xmerge" ? new XMergeApp()
                : tool == "--semanticmerge" ? new SemanticMergeApp() : (Application)new BinaryMergeApp();

            int exitCode = mDriver.Run(app,
                tool, "--left=" + mDriver.Path_(left), "--right=" + mDriver.Write("a.txt", "a\n"));

            Assert.Contains(message,
                mDriver.Opened.OfType<AppUiFramework.Controls.MessageBox>().Single().Text);
            Assert.Equal(1, exitCode);
        }

        [AvaloniaFact]
        public void AThreeWayMergeWithAMissingFileShowsItAndExitsWithOne()
        {
            string source = mDriver.Write("source.cs", "class A\n{\n}\n");
            int exitCode = mDriver.Run(new SemanticMergeApp(), "--semanticmerge", "--base=" + source,
                "--left=" + source, "--right=" + mDriver.Path_("nosuchfile.cs"),
                "--result=" + mDriver.Path_("r.cs"));

            Assert.Contains("nosuchfile.cs",
                mDriver.Opened.OfType<AppUiFramework.Controls.MessageBox>().Single().Text);
            Assert.Equal(1, exitCode);
            // The missing destination stops the merge before anything is written, so no result
            // file is left behind.
            Assert.False(File.Exists(mDriver.Path_("r.cs")));
        }

        public void Dispose()
        {
            GuiMessage.Initialize(null);
            XMergeApp.IsUnitTesting = false;
            SemanticMergeApp.IsUnitTesting = false;
            BinaryMergeApp.IsUnitTesting = false;
            mDriver.Dispose();
        }

        readonly ToolAppDriver mDriver = new ToolAppDriver();
    }
}
