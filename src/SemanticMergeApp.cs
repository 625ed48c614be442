/*
 * Runs the semantic merge and diff GUI as an Avalonia application. Once the framework is ready it
 * sets up theme, localization, threading and encodings, then turns the command-line arguments into
 * a SemanticToolInfo and opens one outcome. That outcome is a semantic diff window, a semantic
 * merge window, a text merge or diff window when the language is unknown or parsing fails, or a
 * windowless conflict resolution or report. LaunchWindow stores the parsed info and the result
 * file's last write time in two fields. The lifetime's Exit handler reads them back to set the
 * process exit code, which is 0 only for the diff and windowless modes or when the result file was
 * written after startup.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

using Codice.LogWrapper;

using PlasticGui;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.Utils;

using AppUiFramework.Controls;
using AppUiFramework.Theme;
using AppUiFramework.Threading;
using MergetoolGui.Merge;
using SemanticMergeAvalonia;

namespace PlasticAvalonia
{
    class SemanticMergeApp : Application
    {
        internal const string APPLICATION_NAME = "semanticmerge";
        /// <summary>
        /// When set, theme setup and ThreadWaiter initialization are skipped; the rest of the
        /// framework setup and the window launch still run.
        /// </summary>
        internal static bool IsUnitTesting { get; set; }

        public override void Initialize()
        {
            Name = "Semantic Merge Tool";
        }

        public override void OnFrameworkInitializationCompleted()
        {
            using (TraceTimer.Span startupTimer = TraceTimer.GetTimer("Startup"))
            {
                try
                {
                    // Adds to the "Startup" span created in Main, so the log holds one timing
                    // report covering both the process start and the framework start.
                    startupTimer.AddMeasured("Avalonia Framework Initialization", startupTimer.IniTime);

                    InitializeFramework(startupTimer);

                    startupTimer.Add(
                        "Finished initialize avalonia Framework",
                        () => base.OnFrameworkInitializationCompleted());
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat(
                        $"Error launching {APPLICATION_NAME}: {ex.Message}. {ex.StackTrace}");
                    // No request was launched, so the exit code is 1. The error is shown once the
                    // main loop runs: a box closed before it would end the app before its exit
                    // code is set.
                    mSemanticToolInfo = null;
                    PlasticDispatcher.Post(() => GuiMessage.ShowError(ex.Message));
                }
                finally
                {
                    // Logged in both outcomes, so a failed launch still records how far startup
                    // got.
                    mLog.Debug(startupTimer.ToString());
                }
            }
        }

        /// <summary>
        /// Unsubscribes first so the exit code is computed once. It then replaces whatever code
        /// Shutdown was called with, including the 0 passed after a silent merge.
        /// </summary>
        private void ApplicationLifetime_Exit(object sender, ControlledApplicationLifetimeExitEventArgs e)
        {
            GetDesktopApplicationLifetime().Exit -= ApplicationLifetime_Exit;
            e.ApplicationExitCode = GetExitCode(mSemanticToolInfo, mResultFileLastWriteTime);
        }

        private IClassicDesktopStyleApplicationLifetime GetDesktopApplicationLifetime()
        {
            // Returns null under any other lifetime, such as the visual designer's.
            // InitializeFramework checks for that before touching Args, ShutdownMode or Exit.
            return ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
        }

        private void InitializeFramework(TraceTimer.Span startupTimer)
        {
            startupTimer.AddMeasured(
                "Avalonia Framework Initialization", startupTimer.IniTime);

            var desktopApplicationLifetime = GetDesktopApplicationLifetime();

            if (desktopApplicationLifetime == null)
            {
                // Without a desktop lifetime only the light theme is loaded, and the method
                // returns without hooking Exit or opening a window.
                using (TraceTimer.Span initTimer = startupTimer.Create(
                    "Initialize Theme for Visual Designer"))
                {
                    AppTheme.Initialize(false, initTimer);
                }
                return;
            }

            if (!IsUnitTesting)
            {
                using (TraceTimer.Span initTimer = startupTimer.Create(
                    "Initialize Theme"))
                {
                    // The dark theme choice comes from the same raw arguments that Program parsed,
                    // read again through a new PlasticArguments.
                    AppTheme.Initialize(
                        new PlasticArguments(
                            desktopApplicationLifetime.Args).UseDarkTheme,
                        initTimer);
                }
            }

            // The process ends when the last window closes. Modes that open no window instead post
            // a Shutdown themselves.
            desktopApplicationLifetime.ShutdownMode = ShutdownMode.OnLastWindowClose;
            // Hooked before LaunchWindow runs, so every launch path, including usage and early
            // returns, ends through ApplicationLifetime_Exit.
            desktopApplicationLifetime.Exit += ApplicationLifetime_Exit;

            // Set before LaunchWindow so the values are already in place when any diff or merge
            // window is built.
            XDiffGui.Drawing.AdornmentStyle.CURRENT_REGION_LINE_THICKNESS = 0.8d;
            XDiffGui.Drawing.AdornmentStyle.LINE_THICKNESS = 0.8d;

            startupTimer.Add(
                "Init Localization",
                () => PlasticGui.InitLocalization.Init());

            if (!IsUnitTesting)
                startupTimer.Add(
                    "Init ThreadWaiter",
                    () => Codice.Client.Common.Threading.
                        ThreadWaiter.Initialize(new AppUiFramework.Threading.PlasticThreadWaiterBuilder()));

            startupTimer.Add(
                "Init TextMate exception handler",
                () => AvaloniaEdit.TextMate.TextMate.RegisterExceptionHandler(
                    ExceptionsHandler.HandleException));

            // Registering this provider makes the legacy Windows code page encodings available
            // through Encoding.GetEncoding on .NET.
            startupTimer.Add(
                "Register the CodePagesEncodingProvider",
                () => System.Text.Encoding.RegisterProvider(
                    System.Text.CodePagesEncodingProvider.Instance));

            LaunchWindow(desktopApplicationLifetime);
        }

        private void LaunchWindow(
            IClassicDesktopStyleApplicationLifetime applicationLifetime)
        {
            SemanticCommandLineArguments args = new SemanticCommandLineArguments(
                applicationLifetime.Args,
                1);

            // Usage leaves mSemanticToolInfo null, so the process later exits with code 1.
            if (args.IsDisplayUsage || !args.HasArguments)
            {
                ShowUsage();
                return;
            }

            mSemanticToolInfo = CommandLineInfoParser.
                GetSemanticToolInfo(args, null, false);

            if (mSemanticToolInfo == null)
            {
                ShowUsage();
                return;
            }

            // Captured before any window opens, so GetExitCode can tell whether the result file
            // changed. For example, 10:00 now and 10:05 at exit gives 0, while an untouched file
            // gives equal ticks and 1.
            mResultFileLastWriteTime = GetResultFileLastWriteTime(
                GetResultFile(mSemanticToolInfo));

            if (mSemanticToolInfo.FileLanguage == Codice.Tree.Language.Unknown)
            {
                // mSemanticToolInfo and the start time are already stored, so the text tools
                // opened here still get an exit code from the result file.
                ManageUnsupportedFileLanguage(mSemanticToolInfo, args);
                return;
            }

            if (!SemanticMergeAvalonia.SemanticMergeLauncher.TryGetParser(
                mSemanticToolInfo, out var parser))
                return;

            // The automatic conflict resolution and conflicts report modes do the work without a
            // window, then end the app once its main loop runs; GetExitCode returns 0 for both.
            if (mSemanticToolInfo.AutomaticConflictResolution != null)
            {
                // Runs synchronously during framework setup. Shutdown is posted because the main
                // loop has not started yet, and with no window the app would otherwise stay open.
                DebugHandler.ResolveConflicts(
                    mSemanticToolInfo,
                    AutomaticExternal3WayMergeToolExecutor.Build());
                PlasticDispatcher.Post(() => applicationLifetime.Shutdown());
                return;
            }

            if (mSemanticToolInfo.ConflictsReportFile != null)
            {
                DebugHandler.PrintConflictsReport(
                    mSemanticToolInfo,
                    AutomaticExternal3WayMergeToolExecutor.Build());
                PlasticDispatcher.Post(() => applicationLifetime.Shutdown());
                return;
            }

            // Passes the raw lifetime arguments along so the merge path can rebuild a text-merge
            // MergeToolInfo if semantic parsing fails.
            LaunchSemanticTool(mSemanticToolInfo, parser, applicationLifetime.Args, applicationLifetime);
        }

        static void LaunchSemanticTool(
            SemanticToolInfo semanticToolInfo,
            IParser parser,
            string[] args,
            IClassicDesktopStyleApplicationLifetime applicationLifetime)
        {
            if (semanticToolInfo.IsSemanticDiff())
            {
                LaunchDiffWindow(semanticToolInfo, parser);
                return;
            }

            LaunchMergeWindow(semanticToolInfo, parser, args, applicationLifetime);
        }

        static void LaunchDiffWindow(SemanticToolInfo semanticToolInfo, IParser parser)
        {
            DiffController diffController = new DiffController(
                semanticToolInfo, parser, null);

            // The merge source is built before the window is constructed, so the window receives a
            // controller that already holds the parsed contents.
            diffController.BuildMergeSource();

            SemanticMergeAvalonia.Diff.DiffWindow diffWindow = new SemanticMergeAvalonia.Diff.
                DiffWindow(diffController);

            diffWindow.Show();
        }

        /// <summary>
        /// An async void method cannot be awaited, so LaunchWindow returns at the first await and
        /// the framework setup finishes before the merge window exists. The try/catch here is the
        /// only place its exceptions are caught.
        /// </summary>
        static async void LaunchMergeWindow(
            SemanticToolInfo semanticToolInfo,
            IParser parser,
            string[] args,
            IClassicDesktopStyleApplicationLifetime applicationLifetime)
        {
            try
            {
                MergeController mergeController = new MergeController(
                    semanticToolInfo,
                    parser,
                    Codice.CM.Client.Differences.Graphic.ColorConfiguration.Value,
                    new Automatic3WayMergeExecutor(),
                    new ThreeWayMergeExecutor(),
                    new TwoWayMergeExecutor(),
                    new DifferencesExecutor());

                mergeController.BuildMergeSource();

                // A true result means the merge was finished without the semantic window, and the
                // app is shut down. The Exit handler then sets the real exit code from whether the
                // result file was saved.
                if (await AutomaticOrSilentMerge.Handle(
                    semanticToolInfo,
                    mergeController,
                    new SemanticMergeAvalonia.Merge.GetResultFileDialog(new Window())))
                {
                    PlasticDispatcher.Post(()=>applicationLifetime.Shutdown(0));
                    return;
                }

                // If any file failed to parse or to rebuild, the semantic view is dropped and the
                // text merge window opens from the original arguments.
                if (mergeController.MergeSource.ErrorContainer.HasUnparsedFiles()
                    || mergeController.MergeSource.ErrorContainer.HasUnrebuiltFiles())
                {
                    LaunchToolFor(args, (mergeToolInfo) =>
                    {
                        MergeInfo mergeInfo = new MergeInfo(mergeToolInfo);
                        XMergeAvalonia.XMergeWindowLauncher.
                           LaunchWindow(mergeToolInfo, mergeInfo);
                    });
                    return;
                }

                var mergeWindow = new SemanticMergeAvalonia.Merge.MergeWindow(
                    mergeController);

                mergeWindow.Show();
            }
            catch (Exception ex)
            {
                // Shown once the main loop runs: a box closed before it would end the app before
                // its exit code is set.
                PlasticDispatcher.Post(() => ExceptionsHandler.HandleException(ex));
            }
        }

        /// <summary>
        /// Only FileNotFoundException is reported here. Other exceptions propagate, and from
        /// LaunchMergeWindow they reach its catch.
        /// </summary>
        static void LaunchToolFor(string[] args, Action<MergeToolInfo> launcher)
        {
            try
            {
                MergeToolInfo info = MergeToolInfoCreator.BuildMergeToolInfo(
                    args, false);

                if (info == null)
                {
                    ShowUsage();
                    return;
                }

                launcher(info);
            }
            catch (System.IO.FileNotFoundException ex)
            {
                mLog.ErrorFormat(
                    $"Error launching {APPLICATION_NAME}: {ex.Message}. {ex.StackTrace}");
                GuiMessage.ShowError(ex.Message);
            }
        }

        void ManageUnsupportedFileLanguage(SemanticToolInfo info, SemanticCommandLineArguments args)
        {
            // The arguments are rebuilt as a plain array so the text tools parse the same command
            // line the semantic parser received.
            MergeToolInfo mergeToolInfo = MergeToolInfoCreator.BuildMergeToolInfo(
                args.GetArgsAsArray(), false);

            if (mergeToolInfo == null)
            {
                ShowUsage();
                return;
            }

            if (info.IsSemanticDiff())
            {
                XMergeAvalonia.LaunchXDiffWindow.ForMergeToolInfo(
                    mergeToolInfo, null, null);
                return;
            }

            MergeInfo mergeInfo = new MergeInfo(mergeToolInfo);

            XMergeAvalonia.XMergeWindowLauncher.LaunchWindow(mergeToolInfo, mergeInfo);
        }

        /// <summary>
        /// Exit codes: info is null after usage or a startup failure, giving 1. Conflict
        /// resolution, conflict report and diff give 0. A merge gives 0 only when the result file's
        /// write time moved past the one recorded at launch.
        /// </summary>
        static int GetExitCode(SemanticToolInfo info, DateTime resultFileLastWriteTime)
        {
            if (info == null)
                return 1;

            if (info.AutomaticConflictResolution != null
                || info.ConflictsReportFile != null)
                return 0;

            if (info.IsSemanticDiff())
                return 0;

            var resultFile = GetResultFile(info);

            if (HasSavedResultFile(resultFile, resultFileLastWriteTime))
                return 0;

            return 1;
        }

        static bool HasSavedResultFile(string resultFile, DateTime resultFileLastWriteTime)
        {
            // The comparison is strict, so a file whose timestamp is unchanged counts as not
            // saved.
            return GetResultFileLastWriteTime(resultFile).Ticks >
                resultFileLastWriteTime.Ticks;
        }

        static DateTime GetResultFileLastWriteTime(string resultFile)
        {
            // An empty path or a missing file maps to MinValue, so a result file first created
            // during the session counts as newer.
            if (string.IsNullOrEmpty(resultFile))
                return DateTime.MinValue;

            if (!System.IO.File.Exists(resultFile))
                return DateTime.MinValue;

            return new System.IO.FileInfo(resultFile).LastWriteTime;
        }

        static string GetResultFile(SemanticToolInfo info)
        {
            // Only the first contributor's result file is checked, so ItemContributors must hold
            // at least one entry.
            return info.ItemContributors[0].ResultFile;
        }

        static void ShowUsage()
        {
            // The usage text is formatted with the process name from
            // GetProcessName.ForPlasticX(true) and shown in a selectable-text box with no owner
            // window.
            MessageBox.ShowSelectableMessage(
                null,
                SemanticLocalization.GetString(SemanticLocalization.Name.UsageDialogTitle),
                SemanticLocalization.GetString(SemanticLocalization.Name.WelcomeTitle),
                SemanticLocalization.GetString(SemanticLocalization.Name.UsageText,
                    GetProcessName.ForPlasticX(true)),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information,
                AppUiFramework.DialogResult.OK,
                USAGE_DIALOG_WIDTH,
                double.NaN,
                true,
                ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.Text));
        }

        const double USAGE_DIALOG_WIDTH = 1040d;

        static readonly ILog mLog = LogManager.GetLogger("SemanticMergeApp");

        /// <summary>
        /// Set by LaunchWindow and read by the Exit handler; it stays null, and the exit code is 1,
        /// whenever no request was launched.
        /// </summary>
        Codice.CM.SemanticMerge.Gui.Model.SemanticToolInfo mSemanticToolInfo;
        DateTime mResultFileLastWriteTime;
    }
}
