/*
 * Runs a standalone merge or diff tool. At startup it sets up the theme, localization, threading,
 * TextMate error handling and extra code-page encodings, then reads the command-line arguments
 * into a merge tool description. Without usable arguments it shows a usage box; for a non-merge it
 * opens a diff window. For a merge it records the result file's write time, then either finishes
 * an automatic or silent merge and shuts down, or opens the merge window. On exit the process code
 * is 0 for a diff or a result file saved since startup, and 1 otherwise.
 */
using System;
using System.IO;
using System.Text;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using AvaloniaEdit.TextMate;
using Codice.LogWrapper;

using Codice;
using XDiffGui;
using XDiffGui.Drawing;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Client.Differences.Merge;
using Codice.Client.Common;
using PlasticAvalonia.Common.Avalonia;
using Codice.Client.Common.Threading;
using AppUiFramework.Theme;
using AppUiFramework.Controls;
using Span = AppUiFramework.Theme.TraceTimer.Span;
using AppUiFramework.Threading;
using DialogResult = AppUiFramework.DialogResult;
using MessageBox = AppUiFramework.Controls.MessageBox;
using MergetoolGui;
using MergetoolGui.Merge;
using PlasticGui;

namespace PlasticAvalonia
{
    internal class XMergeApp : Application
    {
        /// <summary>
        /// When set, theme and ThreadWaiter setup are skipped.
        /// </summary>
        internal static bool IsUnitTesting { get; set; }

        public override void Initialize()
        {
            Name = "XMerge Tool";
        }

        /// <summary>
        /// Startup runs inside one timer whose readings are logged at debug level even when startup
        /// fails. A throw leaves the try before the base initialization runs, and it is logged with
        /// its stack trace.
        /// </summary>
        public override void OnFrameworkInitializationCompleted()
        {
            using (Span startupTimer = TraceTimer.GetTimer("Startup"))
            {
                try
                {
                    startupTimer.AddMeasured("Avalonia Framework Initialization",
                        startupTimer.IniTime);

                    InitializeFramework(startupTimer);

                    startupTimer.Add("Finished initialize avalonia Framework",
                        () => base.OnFrameworkInitializationCompleted());
                }
                catch (Exception ex)
                {
                    mLog.ErrorFormat("Error launching {0}: {1}. {2}",
                        APPLICATION_NAME, ex.Message, ex.StackTrace);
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
            // A direct cast: a null lifetime comes back as null, while a lifetime of another kind
            // throws.
            return (IClassicDesktopStyleApplicationLifetime)ApplicationLifetime;
        }

        void InitializeFramework(Span startupTimer)
        {
            startupTimer.AddMeasured("Avalonia Framework Initialization",
                startupTimer.IniTime);

            IClassicDesktopStyleApplicationLifetime desktopLifetime =
                GetDesktopApplicationLifetime();

            // With no lifetime, only the theme is set up, with the dark-theme flag false, and no
            // window is opened.
            if (desktopLifetime == null)
            {
                using (Span subtimer = startupTimer.Create("Initialize Theme for Visual Designer"))
                {
                    AppTheme.Initialize(false, subtimer);
                }

                return;
            }

            if (!IsUnitTesting)
            {
                using (Span subtimer = startupTimer.Create("Initialize Theme"))
                {
                    AppTheme.Initialize(
                        new PlasticArguments(desktopLifetime.Args).UseDarkTheme,
                        subtimer);
                }
            }

            // The app ends when its last window closes; Exit is hooked so the exit code can be set
            // at that point.
            desktopLifetime.ShutdownMode = ShutdownMode.OnLastWindowClose;
            desktopLifetime.Exit += ApplicationLifetime_Exit;

            // Both thickness values are static, so they affect all diff drawing in the process.
            AdornmentStyle.CURRENT_REGION_LINE_THICKNESS = 0.8;
            AdornmentStyle.LINE_THICKNESS = 0.8;

            startupTimer.Add("Init Localization", () => InitLocalization.Init());

            if (!IsUnitTesting)
                startupTimer.Add("Init ThreadWaiter",
                    () => ThreadWaiter.Initialize(new
                        PlasticThreadWaiterBuilder()));

            //Should be launched before the TextMate renders something 
            startupTimer.Add("Init TextMate exception handler",
                () => AvaloniaEdit.TextMate.TextMate.RegisterExceptionHandler(
                    ExceptionsHandler.HandleException));

            //To avoid this exception
            // --> System.NotSupportedException: No data is available for encoding 1258. 
            // For information on defining a custom encoding, 
            //see the documentation for the Encoding.RegisterProvider method
            //Register the CodePagesEncodingProvider to enable all of the supported encodings.
            startupTimer.Add("Register the CodePagesEncodingProvider",
                () => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance));

            LaunchWindow(desktopLifetime);
        }

        void LaunchWindow(IClassicDesktopStyleApplicationLifetime applicationLifetime)
        {
            // A null result means the arguments did not yield a tool description, which leads to
            // the usage box and, later, exit code 1.
            mToolInfo = MergeToolInfoCreator.BuildMergeToolInfo(
                applicationLifetime.Args, false);

            if (mToolInfo == null)
            {
                ShowUsage();
                return;
            }

            if (!mToolInfo.IsMerging)
            {
                XMergeAvalonia.LaunchXDiffWindow.ForMergeToolInfo(
                    mToolInfo, null, null);
                return;
            }

            // The write time is taken before any merge runs, so GetExitCode can later compare
            // against it to tell whether the result was saved.
            mResultFileLastWriteTime = ResultSavedStatus.GetResultFileLastWriteTime(
                mToolInfo.ResultFile);

            var mergeInfo = new Codice.CM.Client.Differences.Merge.MergeInfo(mToolInfo);
            // When the merge is handled automatically or silently, no window opens; shutdown is
            // posted so it runs from the dispatcher loop after startup returns.
            if (AutomaticOrSilentMerge.Handle(mToolInfo, mergeInfo))
            {
                PlasticDispatcher.Post(() => applicationLifetime.Shutdown());
                return;
            }

            XMergeAvalonia.XMergeWindowLauncher.LaunchWindow(mToolInfo, mergeInfo);
        }

        void ShowUsage()
        {
            // No owner; the width is fixed at USAGE_DIALOG_WIDTH and the height is NaN, which
            // Avalonia treats as sized to content. The description is filled in with the process
            // name.
            MessageBox.ShowSelectableMessage(
                null,
                MergetoolLocalization.GetString(MergetoolLocalization.Name.UsageDialogTitle),
                MergetoolLocalization.GetString(MergetoolLocalization.Name.UsageTitle),
                MergetoolLocalization.GetString(
                    MergetoolLocalization.Name.UsageDescription,
                    GetProcessName.ForPlasticX(true)),
                MessageBoxButtons.OK,
                MessageBoxIcon.Info,
                DialogResult.OK,
                USAGE_DIALOG_WIDTH,
                double.NaN,
                true,
                ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.Plastic));
        }

        void ApplicationLifetime_Exit(object sender, ControlledApplicationLifetimeExitEventArgs e)
        {
            // Unsubscribes first so the code is set only once, then derives it from the tool info
            // and the stored write time.
            GetDesktopApplicationLifetime().Exit -= ApplicationLifetime_Exit;

            e.ApplicationExitCode = GetExitCode(
                mToolInfo, mResultFileLastWriteTime);
        }

        /// <summary>
        /// Examples: no tool info gives 1; a diff gives 0; a merge gives 0 only when
        /// HasSavedResultFile returns true for the result file against the write time taken at
        /// launch, and 1 otherwise.
        /// </summary>
        static int GetExitCode(
            MergeToolInfo info,
            DateTime resultFileLastWriteTime)
        {
            if (info == null)
                return 1;

            if (info.IsDiffing)
                return 0;

            return ResultSavedStatus.HasSavedResultFile(
                info.ResultFile, resultFileLastWriteTime) ? 0 : 1;
        }

        const double USAGE_DIALOG_WIDTH = 1040;
        internal const string APPLICATION_NAME = "xmerge";

        /// <summary>
        /// Stays at its default unless a merge is launched.
        /// </summary>
        DateTime mResultFileLastWriteTime;
        MergeToolInfo mToolInfo;

        static readonly ILog mLog =
            LogManager.GetLogger(nameof(XMergeApp));
    }
}
