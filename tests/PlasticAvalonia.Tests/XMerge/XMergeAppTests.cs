/*
 * Drives the xmerge application through the same startup steps the program takes, inside a
 * headless Avalonia session, and checks the file it writes and the exit code it reports. Each test
 * writes its inputs into its own temporary directory and builds the command line with MergeArgs.
 * Start hands that command line to a desktop lifetime, initializes the app and drains the UI
 * dispatcher. A class handler installed in the constructor records every window that opens, so
 * tests can find the merge window or message box afterwards. Shutdown reads the exit code, and
 * Dispose undoes the handler, the windows and the directory.
 */
using System;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;

using Xunit;

using XMergeAvalonia;

namespace PlasticAvalonia.Tests.XMerge
{
    /// <summary>
    /// Starts the xmerge tool as the program does (its lifetime's arguments, then the framework's
    /// initialization), and reads the exit code its lifetime computes on shutdown.
    /// </summary>
    public class XMergeAppTests : IDisposable
    {
        public XMergeAppTests()
        {
            // A unique directory per test instance keeps the fixed file names used by Write from
            // colliding between tests.
            mDir = Path.Combine(Path.GetTempPath(), "xmerge-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(mDir);
            // The static flag is set before any app is created and cleared in Dispose, so it holds
            // only for the length of one test.
            XMergeApp.IsUnitTesting = true;

            mOpened = new System.Collections.Generic.List<Window>();
            // Registered on the Window class, so windows of every subclass are recorded, the merge
            // window and the message box included; the subscription is disposed in Dispose so it
            // stops adding to this instance's list.
            mSubscription = Window.WindowOpenedEvent.AddClassHandler(
                typeof(Window), (sender, e) => mOpened.Add((Window)sender));
        }

        [AvaloniaFact]
        public void MergeWindowResolvesTheConflictAndSavesTheResult()
        {
            string result = Path.Combine(mDir, "result.txt");
            string[] args = MergeArgs("a\nb\nc\nd\n", "a\nSRC\nc\nd\nsrc end\n", "A\nDST\nc\nd\n", result);

            ClassicDesktopStyleApplicationLifetime lifetime = Start(args);

            XMergeWindow window = mOpened.OfType<XMergeWindow>().Single();
            // Saving stays disabled while a conflict is unresolved.
            Assert.False(window.SavePanel.SaveAndExitButton.IsEnabled);
            Assert.Equal(1, window.ConflictsLeft);

            // Taking both puts the source's lines before the destination's: a, SRC, then A, DST,
            // followed by the unchanged c, d and the source's appended line.
            Click(FindButton(window, "Take both"));
            Click(window.SavePanel.SaveAndExitButton);

            Assert.Equal("a\nSRC\nA\nDST\nc\nd\nsrc end\n", File.ReadAllText(result));
            Assert.Equal(0, Shutdown(lifetime));
        }

        [AvaloniaFact]
        public void NextConflictBringsTheContributorPanesToItsLines()
        {
            // Two conflicts far apart; the source also adds 30 lines between them.
            string[] lines = Enumerable.Range(1, 200).Select(i => "line " + i).ToArray();
            // Inserting 30 lines after the 50th shifts every later source line down by 30, so
            // source index 179 lines up with base index 149.
            string[] source = lines.Take(50).Concat(Enumerable.Repeat("added", 30)).Concat(lines.Skip(50)).ToArray();
            string[] destination = (string[])lines.Clone();
            source[4] = source[179] = "source";
            destination[4] = destination[149] = "destination";
            Start(MergeArgs(string.Join("\n", lines), string.Join("\n", source),
                string.Join("\n", destination), Path.Combine(mDir, "result.txt")));

            XMergeWindow window = mOpened.OfType<XMergeWindow>().Single();
            // Layout runs before and after the jump so the editors have measured sizes and their
            // scroll offsets reflect the navigation.
            window.UpdateLayout();
            Click(FindButton(window, "Next conflict"));
            window.UpdateLayout();

            AvaloniaEdit.TextEditor[] panes = window.GetLogicalDescendantsOfType<AvaloniaEdit.TextEditor>().ToArray();
            // The assertions expect the panes in the order source, base, destination: base
            // scrolled near the second conflict, source 30 lines further on, destination aligned
            // with base.
            int baseTop = TopLine(panes[1]);
            Assert.InRange(baseTop, 100, 150);
            Assert.Equal(baseTop + 30, TopLine(panes[0]));
            Assert.Equal(baseTop, TopLine(panes[2]));
        }

        static int TopLine(AvaloniaEdit.TextEditor editor)
        {
            AvaloniaEdit.Rendering.TextView view = editor.TextArea.TextView;
            // Maps the current scroll offset to the document line drawn at the top of the
            // viewport.
            return view.GetDocumentLineByVisualTop(view.VerticalOffset).LineNumber;
        }

        [AvaloniaFact]
        public void AutomaticMergeWithoutConflictsSavesWithoutAWindow()
        {
            string result = Path.Combine(mDir, "result.txt");
            // Source changes b and destination appends d; these edits don't overlap, so automatic
            // mode merges them to a, b2, c, d.
            string[] args = MergeArgs("a\nb\nc\n", "a\nb2\nc\n", "a\nb\nc\nd\n", result)
                .Append("--automatic").ToArray();

            ClassicDesktopStyleApplicationLifetime lifetime = Start(args);

            // No window opens when nothing needs resolving.
            Assert.Empty(mOpened);
            Assert.Equal("a\nb2\nc\nd\n", File.ReadAllText(result));
            Assert.Equal(0, Shutdown(lifetime));
        }

        [AvaloniaFact]
        public void BadArgumentsShowTheUsageAndExitWithOne()
        {
            // Only --left is given, so the app shows a message box instead of the merge window.
            ClassicDesktopStyleApplicationLifetime lifetime = Start(
                new string[] { "--xmerge", "--left=" + Write("a.txt", "a\n") });

            Assert.IsType<AppUiFramework.Controls.MessageBox>(mOpened.Single());
            Assert.Equal(1, Shutdown(lifetime));
        }

        string[] MergeArgs(string baseText, string source, string destination, string result)
        {
            return new string[] {
                "--xmerge",
                "--base=" + Write("base.txt", baseText),
                "--left=" + Write("source.txt", source),
                "--right=" + Write("destination.txt", destination),
                "--result=" + result };
        }

        string Write(string name, string content)
        {
            string path = Path.Combine(mDir, name);
            File.WriteAllText(path, content);
            return path;
        }

        static ClassicDesktopStyleApplicationLifetime Start(string[] args)
        {
            ClassicDesktopStyleApplicationLifetime lifetime = new ClassicDesktopStyleApplicationLifetime();
            lifetime.Args = args;

            XMergeApp app = new XMergeApp();
            app.ApplicationLifetime = lifetime;
            app.Initialize();
            app.OnFrameworkInitializationCompleted();
            // Drains work queued on the UI dispatcher during startup, so windows are open and
            // automatic merges are done before the test inspects them.
            Dispatcher.UIThread.RunJobs();
            return lifetime;
        }

        static int Shutdown(ClassicDesktopStyleApplicationLifetime lifetime)
        {
            // Stays -1 if Exit never fires, so a missing exit shows up as a failed comparison.
            int exitCode = -1;
            // The handler must be attached before Shutdown, which raises the event.
            lifetime.Exit += (sender, e) => exitCode = e.ApplicationExitCode;
            lifetime.Shutdown();
            Dispatcher.UIThread.RunJobs();
            return exitCode;
        }

        static Button FindButton(Control root, string text)
        {
            return root.GetLogicalDescendantsOfType<Button>()
                .First(b => ButtonText(b) == text);
        }

        static string ButtonText(Button button)
        {
            // Reads text from content that is either a TextBlock or a plain string; any other
            // content yields null and never matches.
            return button.Content is TextBlock ? ((TextBlock)button.Content).Text : button.Content as string;
        }

        static void Click(Button button)
        {
            // A disabled button is not clicked, as with a real user; queued jobs run in either
            // case.
            if (button.IsEffectivelyEnabled)
                button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        public void Dispose()
        {
            // Reset first, so the static flag is cleared even if a later cleanup step throws.
            XMergeApp.IsUnitTesting = false;
            mSubscription.Dispose();
            foreach (Window window in mOpened)
                window.Close();
            Directory.Delete(mDir, true);
        }

        readonly string mDir;
        readonly System.Collections.Generic.List<Window> mOpened;
        readonly IDisposable mSubscription;
    }

    static class LogicalExtensions
    {
        internal static System.Collections.Generic.IEnumerable<T> GetLogicalDescendantsOfType<T>(this Control root)
        {
            // Filters Avalonia's logical descendants by type, which reaches controls nested
            // anywhere in the window's logical tree.
            return Avalonia.LogicalTree.LogicalExtensions.GetLogicalDescendants(root).OfType<T>();
        }
    }
}
