/*
 * Exercises the semantic merge tool end to end on small C# sources built from BASE by string
 * replacement. It covers a two-way diff of declarations; three-way merges resolved by a click, by
 * --autoresolve and by --automatic; a conflicts report; fallbacks to the text merge window; and
 * the usage box for bad arguments. Tests that must see the app's own run to the end use
 * ToolAppDriver.Run and its exit code. The rest use Start, inspect the opened windows, and read
 * the exit code from Shutdown.
 */
using System;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;

using Xunit;

using SemanticMergeAvalonia.Diff;
using SemanticMergeAvalonia.Merge;
using XMergeAvalonia;

namespace PlasticAvalonia.Tests.Tools
{
    public class SemanticMergeAppTests : IDisposable
    {
        public SemanticMergeAppTests()
        {
            SemanticMergeApp.IsUnitTesting = true;
        }

        [AvaloniaFact]
        public void DiffListsDeclarationsAddedDeletedChangedAndMoved()
        {
            // Each replacement yields one expected entry. F returns 2, G is removed from A and
            // placed at the top of B, and class C becomes D, which the diff reports as a deletion
            // plus an addition.
            string right = BASE
                .Replace("return 1;", "return 2;")
                .Replace(G, string.Empty)
                .Replace("    class B\n    {\n", "    class B\n    {\n" + G)
                .Replace("    class C\n    {\n    }\n", "    class D\n    {\n    }\n");

            ClassicDesktopStyleApplicationLifetime lifetime = mDriver.Start(new SemanticMergeApp(),
                "--semanticmerge",
                "--left=" + mDriver.Write("left.cs", BASE),
                "--right=" + mDriver.Write("right.cs", right));

            DiffWindow window = mDriver.Opened.OfType<DiffWindow>().Single();
            // The list holds ListBoxItems whose Content is the description string, so the items
            // are unwrapped before comparing.
            Assert.Equal(
                new[] {
                    "Changed method N.A.F()",
                    "Moved method G() from N.A to N.B",
                    "Deleted class N.C",
                    "Added class N.D" },
                window.DifferencesList.ItemsSource.Cast<ListBoxItem>().Select(i => i.Content).ToArray());
            Assert.Equal(0, ToolAppDriver.Shutdown(lifetime));
        }

        [AvaloniaFact]
        public void MergeResolvesTheConflictingDeclarationAndSavesTheResult()
        {
            string result = mDriver.Path_("result.cs");
            ClassicDesktopStyleApplicationLifetime lifetime = mDriver.Start(
                new SemanticMergeApp(), MergeArgs(result));

            MergeWindow window = mDriver.Opened.OfType<MergeWindow>().Single();
            // Both sides change F's return value (2 on the source, 3 on the destination), so F is
            // the only conflict. G's move and H's addition touch different declarations and merge
            // without one.
            Assert.Equal("changed/changed: method N.A.F() (unresolved)",
                window.ConflictsList.ItemsSource.Cast<ListBoxItem>().Single().Content);
            Assert.False(window.SaveButton.IsEnabled);

            // Keeping the source takes return 2. With H from the destination and G moved into B,
            // that gives MERGED.
            ToolAppDriver.Click(window.KeepSourceButton);
            ToolAppDriver.Click(window.SaveButton);

            Assert.Equal(MERGED, File.ReadAllText(result));
            Assert.Equal(0, ToolAppDriver.Shutdown(lifetime));
        }

        [AvaloniaFact]
        public void AutomaticResolutionSavesWithoutAWindow()
        {
            string result = mDriver.Path_("result.cs");
            ClassicDesktopStyleApplicationLifetime lifetime = mDriver.Start(
                new SemanticMergeApp(), MergeArgs(result).Append("--autoresolve=src").ToArray());

            Assert.Empty(mDriver.Opened);
            Assert.Equal(MERGED, File.ReadAllText(result));
            Assert.Equal(0, ToolAppDriver.Shutdown(lifetime));
        }

        [AvaloniaFact]
        public void ConflictsReportIsWrittenWithoutAWindowAndTheRunEndsWithZero()
        {
            string report = mDriver.Path_("report.txt");
            // The report is asked for while the F conflict is still unresolved, yet the run is
            // expected to end with 0.
            int exitCode = mDriver.Run(new SemanticMergeApp(),
                MergeArgs(mDriver.Path_("result.cs")).Append("--conflictsreport=" + report).ToArray());

            Assert.Empty(mDriver.Opened);
            Assert.Equal(
                new[] { "1 conflicts", "changed/changed: method N.A.F() (line 5)" },
                File.ReadAllLines(report));
            Assert.Equal(0, exitCode);
        }

        [AvaloniaFact]
        public void AutomaticMergeWithoutConflictsSavesWithoutAWindow()
        {
            string result = mDriver.Path_("result.cs");
            // With return 1 the destination leaves F as in BASE, so only the source changes F and
            // --automatic has no conflict to stop on.
            ClassicDesktopStyleApplicationLifetime lifetime = mDriver.Start(new SemanticMergeApp(),
                MergeArgs(result, "return 1;").Append("--automatic").ToArray());

            Assert.Empty(mDriver.Opened);
            Assert.Equal(MERGED, File.ReadAllText(result));
            Assert.Equal(0, ToolAppDriver.Shutdown(lifetime));
        }

        [AvaloniaFact]
        public void FilesThatDontParseFallBackToTheTextMergeTool()
        {
            // The source drops the semicolon after return 2, so it no longer parses and the tool
            // opens the text merge window instead.
            mDriver.Start(new SemanticMergeApp(),
                "--semanticmerge",
                "--base=" + mDriver.Write("base.cs", BASE),
                "--left=" + mDriver.Write("source.cs", BASE.Replace("return 1;", "return 2")),
                "--right=" + mDriver.Write("destination.cs", BASE),
                "--result=" + mDriver.Path_("result.cs"));

            Assert.IsType<XMergeWindow>(mDriver.Opened.Single());
        }

        [AvaloniaFact]
        public void AnotherLanguageFallsBackToTheTextMergeTool()
        {
            // Plain .txt inputs are not handled semantically and also get the text merge window.
            mDriver.Start(new SemanticMergeApp(),
                "--semanticmerge",
                "--base=" + mDriver.Write("base.txt", "a\n"),
                "--left=" + mDriver.Write("source.txt", "b\n"),
                "--right=" + mDriver.Write("destination.txt", "c\n"),
                "--result=" + mDriver.Path_("result.txt"));

            Assert.IsType<XMergeWindow>(mDriver.Opened.Single());
        }

        [AvaloniaFact]
        public void BadArgumentsShowTheUsageAndExitWithOne()
        {
            // Giving only --left, with no --right, counts as bad arguments: the usage box lists
            // the --autoresolve choices and shutdown reports 1.
            ClassicDesktopStyleApplicationLifetime lifetime = mDriver.Start(new SemanticMergeApp(),
                "--semanticmerge", "--left=" + mDriver.Write("left.cs", BASE));

            AppUiFramework.Controls.MessageBox usage =
                Assert.IsType<AppUiFramework.Controls.MessageBox>(mDriver.Opened.Single());
            Assert.Contains("--autoresolve=src|dst|base", usage.Text);
            Assert.Equal(1, ToolAppDriver.Shutdown(lifetime));
        }

        /// <summary>
        /// destinationReturn defaults to return 3;, which conflicts with the source's return 2;.
        /// Passing return 1; keeps F unchanged on the destination side and leaves no conflict. Each
        /// call writes the three files under fixed names in the driver's folder.
        /// </summary>
        string[] MergeArgs(string result, string destinationReturn = "return 3;")
        {
            // The source changes F and moves G into B; the destination changes F too and adds H.
            string source = BASE
                .Replace("return 1;", "return 2;")
                .Replace(G, string.Empty)
                .Replace("    class B\n    {\n", "    class B\n    {\n" + G);
            string destination = BASE
                .Replace("return 1;", destinationReturn)
                .Replace(G, G + H);

            return new string[] {
                "--semanticmerge",
                "--base=" + mDriver.Write("base.cs", BASE),
                "--left=" + mDriver.Write("source.cs", source),
                "--right=" + mDriver.Write("destination.cs", destination),
                "--result=" + result };
        }

        public void Dispose()
        {
            SemanticMergeApp.IsUnitTesting = false;
            mDriver.Dispose();
        }

        readonly ToolAppDriver mDriver = new ToolAppDriver();

        /// <summary>
        /// G and H begin and end with a newline, so removing or inserting them keeps a blank line
        /// between members; MERGED depends on this exact spacing.
        /// </summary>
        const string G = "\n        void G()\n        {\n        }\n";
        const string H = "\n        void H()\n        {\n        }\n";

        const string BASE =
            "namespace N\n{\n    class A\n    {\n        int F()\n        {\n            return 1;\n        }\n" +
            G +
            "    }\n\n    class B\n    {\n    }\n\n    class C\n    {\n    }\n}\n";

        /// <summary>
        /// MERGED is BASE with F returning 2, H in A where G was, and G at the top of B. Class C is
        /// kept because neither side changes it.
        /// </summary>
        const string MERGED =
            "namespace N\n{\n    class A\n    {\n        int F()\n        {\n            return 2;\n        }\n" +
            H +
            "    }\n\n    class B\n    {\n" + G + "    }\n\n    class C\n    {\n    }\n}\n";
    }
}
