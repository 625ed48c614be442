/*
 * Runs the binary merge tool as an Avalonia application. It sets up theme, localization and
 * helpers, then reads the command-line arguments to open a binary merge window, an image diff
 * window, or a usage dialog when the arguments don't describe a run. Start-up steps are timed in a
 * TraceTimer span whose summary is logged, and a start-up exception is logged and shown once the
 * main loop runs. mToolInfo and mResultFileLastWriteTime, set while launching, are read on exit to
 * compute the exit code: 0 for a diff or a saved merge, 1 otherwise.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Styling;
using Avalonia.Controls.ApplicationLifetimes;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Client.Differences.Merge;
using Codice.Client.BaseCommands.Differences;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.LogWrapper;

using ImagesAvalonia.ImageDiff;
using ImagesAvalonia.ItemPreview.Factories;

using MergetoolGui;
using MergetoolGui.Merge;

using BinaryMergeAvalonia;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Theme;
using AppUiFramework.Threading;

using PlasticGui;

using XDiffGui.Drawing;

namespace PlasticAvalonia
{
    internal class BinaryMergeApp : Application
    {
        internal const string APPLICATION_NAME = "binmerge";

        /// <summary>
        /// When set, theme and ThreadWaiter initialization are skipped.
        /// </summary>
        internal static bool IsUnitTesting { get; set; }

        public override void Initialize()
        {
            Name = "BinMerge Tool";
        }

        public override void OnFrameworkInitializationCompleted()
        {
            using (TraceTimer.Span startupTimer = TraceTimer.GetTimer("Startup"))
            {
                try
                {
                    startupTimer.AddMeasured(
                        "Avalonia Framework Initialization",
                        startupTimer.IniTime);

                    // An exception from any step here, including opening the window, goes to the
                    // catch below, and base initialization then does not run.
                    InitializeFramework(startupTimer);

                    startupTimer.Add(
                        "Finished initialize avalonia Framework",
                        () => base.OnFrameworkInitializationCompleted());
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat($"Error launching {APPLICATION_NAME}: {ex.Message}. {ex.StackTrace}");
                    // Shown once the main loop runs: a box closed before it would end the app
                    // before its exit code is set.
                    PlasticDispatcher.Post(() => GuiMessage.ShowError(ex.Message));
                }
                finally
                {
                    mLog.Debug(startupTimer.ToString());
                }
            }
        }

        IClassicDesktopStyleApplicationLifetime GetDesktopApplicationLifetime()
        {
            // A lifetime of another type makes this cast throw; a null lifetime gives null, which
            // InitializeFramework checks.
            return (IClassicDesktopStyleApplicationLifetime)ApplicationLifetime;
        }

        void InitializeFramework(TraceTimer.Span startupTimer)
        {
            startupTimer.AddMeasured(
                "Avalonia Framework Initialization",
                startupTimer.IniTime);

            IClassicDesktopStyleApplicationLifetime desktopApplicationLifetime = GetDesktopApplicationLifetime();

            // Without a classic desktop lifetime, only the theme is set up, with false for the
            // dark-theme flag, and no window is launched.
            if (desktopApplicationLifetime == null)
            {
                using (TraceTimer.Span initializeThemeTimer = startupTimer.Create(
                           "Initialize Theme for Visual Designer"))
                {
                    AppTheme.Initialize(false, initializeThemeTimer);
                }

                return;
            }

            if(!IsUnitTesting)
            {
                using (TraceTimer.Span initializeThemeTimer = startupTimer.Create(
                           "Initialize Theme"))
                {
                    AppTheme.Initialize(
                        new PlasticArguments(desktopApplicationLifetime.Args).UseDarkTheme,
                        initializeThemeTimer);
                }
            }

            // Closing the last window ends the application and raises Exit, where the exit code is
            // set.
            desktopApplicationLifetime.ShutdownMode = ShutdownMode.OnLastWindowClose;
            desktopApplicationLifetime.Exit += ApplicationLifetime_Exit;

            // Static settings assigned once here, before LaunchWindow creates any view.
            AdornmentStyle.CURRENT_REGION_LINE_THICKNESS = 0.8;
            AdornmentStyle.LINE_THICKNESS = 0.8;

            startupTimer.Add(
                "Init Localization",
                () => InitLocalization.Init());

            if (!IsUnitTesting)
                startupTimer.Add(
                    "Init ThreadWaiter",
                    () => ThreadWaiter.Initialize(new AppUiFramework.Threading.PlasticThreadWaiterBuilder()));

            startupTimer.Add(
                "Init TextMate exception handler",
                () => AvaloniaEdit.TextMate.TextMate.RegisterExceptionHandler(ExceptionsHandler.HandleException));

            // Makes the legacy code-page encodings available through System.Text.Encoding, which
            // .NET does not include by default.
            startupTimer.Add(
                "Register the CodePagesEncodingProvider",
                () => System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance));

            LaunchWindow(desktopApplicationLifetime);
        }

        void LaunchWindow(IClassicDesktopStyleApplicationLifetime applicationLifetime)
        {
            mToolInfo = MergeToolInfoCreator.BuildMergeToolInfo(applicationLifetime.Args, false);

            // Null means the arguments describe neither a merge nor a diff; the usage dialog is
            // shown, and because mToolInfo stays null the exit code is 1.
            if (mToolInfo == null)
            {
                ShowUsage();
                return;
            }

            if (!mToolInfo.IsMerging)
            {
                LaunchImageDiff(mToolInfo);
                return;
            }

            // Captured before the window opens so GetExitCode can compare it with the result
            // file's state on exit.
            mResultFileLastWriteTime = ResultSavedStatus.GetResultFileLastWriteTime(mToolInfo.ResultFile);

            BinaryMergeWindowLauncher.LaunchWindow(mToolInfo);
        }

        void LaunchImageDiff(MergeToolInfo toolInfo)
        {
            // Both revisions must be supported image formats; otherwise an error is shown, no
            // window opens and the exit code is 1.
            if (!IsImageDiff(toolInfo, PreviewGeneratorFactory.Get()))
            {
                mToolInfo = null;
                PlasticDispatcher.Post(() => GuiMessage.ShowError(MergetoolLocalization.GetString(
                    MergetoolLocalization.Name.CantLaunchImageMerge)));
                return;
            }

            ImageDiffWindow.Show(
                toolInfo.Right.FileName,
                toolInfo.Left.FileName,
                toolInfo.Right.FileName,
                toolInfo.Left.SymbolicName,
                toolInfo.Right.SymbolicName,
                toolInfo.ComparisonMethod);
        }

        static bool IsImageDiff(
            MergeToolInfo toolInfo,
            PreviewGeneratorFactory previewGeneratorFactory)
        {
            // Both files must pass the format check; if the left one fails, the right one is not
            // checked.
            return SupportedImageDiffFormats.IsSupported(
                       toolInfo.Left.FileName, previewGeneratorFactory) &&
                   SupportedImageDiffFormats.IsSupported(
                       toolInfo.Right.FileName, previewGeneratorFactory);
        }

        void ShowUsage()
        {
            MessageBox.ShowSelectableMessage(
                null,
                MergetoolLocalization.GetString(MergetoolLocalization.Name.BinaryMergeHelp),
                MergetoolLocalization.GetString(MergetoolLocalization.Name.BinaryMergeShort),
                MergetoolLocalization.GetString(
                    MergetoolLocalization.Name.BinaryMergeLong,
                    GetProcessName.ForPlasticX(true)),
                MessageBoxButtons.Ok,
                MessageBoxIcon.Info,
                DialogResult.Ok,
                USAGE_DIALOG_WIDTH,
                double.NaN,
                canResize: true,
                fontFamily: ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.Overlock));
        }

        void ApplicationLifetime_Exit(object sender, ControlledApplicationLifetimeExitEventArgs e)
        {
            // The handler removes itself so it runs only once.
            GetDesktopApplicationLifetime().Exit -= ApplicationLifetime_Exit;

            e.ApplicationExitCode = GetExitCode(mToolInfo, mResultFileLastWriteTime);
        }

        static int GetExitCode(MergeToolInfo info, DateTime resultFileLastWriteTime)
        {
            // Null covers usage being shown, unsupported image formats, or a launch that never
            // reached the tool info.
            if (info == null)
                return 1;

            if (info.IsDiffing)
                return 0;

            // A merge exits with 0 only if HasSavedResultFile, given the launch-time write time,
            // reports the result saved; otherwise 1.
            return ResultSavedStatus.HasSavedResultFile(info.ResultFile, resultFileLastWriteTime) ?
                0 : 1;
        }

        MergeToolInfo mToolInfo;
        DateTime mResultFileLastWriteTime;

        const double USAGE_DIALOG_WIDTH = 1040;
        static readonly ILog mLog = LogManager.GetLogger("BinMergeApp");
    }
}
