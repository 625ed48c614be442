/*
 * Starts the Avalonia desktop application. OnFrameworkInitializationCompleted reads the
 * command-line arguments and runs each setup step under a startup timer, then either answers a
 * plastic link or opens the main window. Links that arrive later through UrlsOpened go through the
 * same HandlePlasticLink dispatcher, which uses the WindowHandler, GuiHelpEvents and
 * OpenedCodeReviewWindows fields filled during startup. An optional command file is watched, and
 * each change opens the workspace named on its last line. ApplicationLifetime_Exit stops and
 * releases what startup created, and a startup-test mode ends the process with a numeric code
 * telling whether a window became active.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;

using Codice.LogWrapper;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.Connection;
using Codice.Client.Common.Encryption;
using Codice.Client.Common.Threading;
using Codice.Utils;
using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.MergeRequest;

using PlasticPipe.Certificates;

using AppUiFramework;
using AppUiFramework.Theme;
using AppUiFramework.Threading;

using PlasticAvalonia.Configuration;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using PlasticAvalonia.Ui;

using AvaloniaEdit.TextMate;
using XDiffGui.Semantic;

using Codice.Client.Common.EventTracking;
using CodiceApp.EventTracking;

namespace PlasticAvalonia
{
    public partial class PlasticApp : Application
    {
        /// <summary>
        /// Runs before OnFrameworkInitializationCompleted, so the URL handler is attached before
        /// any window exists; ApplicationLifetime_Exit detaches it again.
        /// </summary>
        public override void Initialize()
        {
            // STARTUP: Setup url handling.
            UrlsOpened += HandleUrlsOpened;

            // Set custom Application name.
            Name = "Unity Version Control";
        }

        /// <summary>
        /// Errors from any startup step are logged and shown to the user rather than propagated,
        /// and in that case the base method is never called.
        /// </summary>
        public override void OnFrameworkInitializationCompleted()
        {
            // Each named step added to this span is timed, and the finally block writes the whole
            // span to the debug log.
            TraceTimer.Span startupTimer = TraceTimer.GetTimer("Startup");
            IClassicDesktopStyleApplicationLifetime applicationLifetime = null;
            // Declared outside the try so that catch and finally can read it; it stays false if
            // the exception happens before the arguments are parsed, and then no test exit is
            // attempted.
            bool isStartupTest = false;
            try
            {
                applicationLifetime = GetDesktopApplicationLifetime(this);
                // A null lifetime means no desktop lifetime was set up, as when a visual designer
                // hosts the app. Only the theme is initialized, with no explicit dark setting, and
                // startup stops there.
                if (applicationLifetime == null)
                {
                    using (var lifetimeStartupTimer = startupTimer.Create("Initialize Theme for Visual Designer"))
                    {
                        AppTheme.Initialize(null, lifetimeStartupTimer);
                        return;
                    }
                }

                // The same argument type also parses URLs in HandleUrlsOpened and the lines of the
                // command file.
                PlasticArguments args = new PlasticArguments(applicationLifetime.Args);
                isStartupTest = args.IsStartupTest;
                if (isStartupTest) mLog.Debug("Startup test initialized");

                startupTimer.AddMeasured("Avalonia Framework Initialization", startupTimer.IniTime);

                InitializeFramework(applicationLifetime, args, startupTimer);

                // The base call runs last, and only if every earlier step succeeded.
                startupTimer.Add("Finished initialize avalonia Framework", () => base.OnFrameworkInitializationCompleted());
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat(
                    $"Error launching {APPLICATION_NAME}: {ex.Message}. {ex.StackTrace}");

                // After the error is shown, startup test mode ends the process with code 2 before
                // the finally block runs.
                GuiMessage.ShowError(ex.Message);
                if (isStartupTest) ExitStartupTest(STARTUP_TEST_UNHANDLED_EXCEPTION, applicationLifetime, mLog);
            }
            finally
            {
                mLog.Debug(startupTimer);
                if (isStartupTest)
                {
                    // A startup test passes only if at least one window is active once startup
                    // ends; this runs even after an exception, so that path exits twice at most,
                    // the first call ending the process. On X11 a shown window turns active only
                    // when the window manager's focus reaches it, after this returns, so the check
                    // runs a few seconds later on the UI thread.
                    Avalonia.Threading.DispatcherTimer.RunOnce(
                        () => ExitStartupTest(applicationLifetime.Windows.Where(w => w.IsActive).Any() ? STARTUP_TEST_SUCCESS : STARTUP_TEST_NO_ACTIVE_WINDOWS, applicationLifetime, mLog),
                        TimeSpan.FromSeconds(STARTUP_TEST_ACTIVATION_SECONDS));
                }
            }
        }

        /// <summary>
        /// The order matters: the rest API and ping loop must exist before the WindowHandler that
        /// takes them, and the WindowHandler must exist before links are handled or a window is
        /// launched.
        /// </summary>
        void InitializeFramework(
            IClassicDesktopStyleApplicationLifetime applicationLifetime,
            PlasticArguments args,
            TraceTimer.Span startupTimer)
        {
            // The exit handler undoes what this method sets up, and it unsubscribes itself.
            applicationLifetime.Exit += ApplicationLifetime_Exit;

            // The process ends when its last window closes, which is why the startup-test exit
            // switches to explicit shutdown.
            applicationLifetime.ShutdownMode = ShutdownMode.OnLastWindowClose;

            // These values are static, so the thinner lines apply to every diff view in the
            // process.
            XDiffGui.Drawing.AdornmentStyle.CURRENT_REGION_LINE_THICKNESS = 0.8;
            XDiffGui.Drawing.AdornmentStyle.LINE_THICKNESS = 0.8;

            startupTimer.Add("Init Localization", () => PlasticGui.InitLocalization.Init());
            startupTimer.Add("Register ClientHandlers", ClientHandlers.Register);

            // Skipped when IsUnitTesting is set, as is the theme setup below.
            if (!IsUnitTesting)
            {
                startupTimer.Add("Init ThreadWaiter", () => ThreadWaiter.Initialize(new PlasticThreadWaiterBuilder()));
            }

            startupTimer.Add("Init ServicePoint", ServicePointConfigurator.ConfigureServicePoint);
            startupTimer.Add("Init ChannelCertificateUiImpl", () => CertificateUi.RegisterHandler(new ChannelCertificateUiImpl()));
            // Each prompt gets a function built from this app that finds the foreground window at
            // the moment the prompt is needed.
            startupTimer.Add("Init ExceptionHandling", () => PlasticMethodExceptionHandling.InitializeAskCredentialsUi(
                new CredentialsUIImpl(GetForegroundWindow.BuildFunction(this))));
            startupTimer.Add("Init ClientEncryptionServiceProvider", () => ClientEncryptionServiceProvider.SetEncryptionPasswordProvider(
                new MissingEncryptionPasswordPromptHandler(GetForegroundWindow.BuildFunction(this))));

            if (!IsUnitTesting)
            {
                using (var themeStartupTimer = startupTimer.Create("Initialize Theme"))
                {
                    AppTheme.Initialize(args.UseDarkTheme, themeStartupTimer);
                }
            }

            // The next step fills this field from a file path. Its value, and the saver that
            // writes it back, go on to the WindowHandler and to link handling.
            mGuiHelpEvents = null;
            startupTimer.Add("Init SaveGuiHelpEvents", () =>
            {
                string guiHelpEventsPath = SaveGuiHelpEvents.GetPlasticFilePath();
                mGuiHelpEvents = GuiHelpEvents.InitFromFile(guiHelpEventsPath);
                mSaveGuiHelpEvents = SaveGuiHelpEvents.Init(guiHelpEventsPath, mGuiHelpEvents);
            });

            // Declared outside the lambda so that the WindowHandler and LaunchWindow steps can use
            // the value set inside it.
            Codice.Client.Common.WebApi.IPlasticWebRestApi restApi = null;
            startupTimer.Add("Init web rest api and event tracking", () =>
            {
                restApi = PlasticGui.Plastic.WebRestAPI;
                mEventSenderScheduler = EventTracking.Configure(
                restApi as CodiceApp.EventTracking.EventSender.IRestApi,
                    ApplicationIdentifier.Xplastic,
                    IdentifyEventPlatform.Get());

                // When Configure returns null, no ping loop is created and mPingEventLoop stays
                // null. The WindowHandler receives that null, and the exit handler checks for it.
                if (mEventSenderScheduler != null)
                {
                    mPingEventLoop = new PingEventLoop(
                    BuildGetEventExtraInfoFunction.ForPingEvent(GetForegroundWindow.BuildFunction(this)));
                    mPingEventLoop.Start();
                }
            });

            startupTimer.Add("Init OpenedCodeReviewWindows", () =>
                mOpenedCodeReviewWindows = new OpenedCodeReviewWindows()
            );

            startupTimer.Add("Init WindowHandler", () =>
                mWindowHandler = new WindowHandler(mPingEventLoop, mGuiHelpEvents, restApi, applicationLifetime, mOpenedCodeReviewWindows));

            startupTimer.Add("Init TextMate exception handler", () =>
                TextMate.RegisterExceptionHandler(ExceptionsHandler.HandleException));

            // For XDiff encoding support: register once for new Encoding.GetEncoding() calls
            startupTimer.Add("Register the CodePagesEncodingProvider", () =>
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance));

            // On macOS, when the arguments carry a link, startup ends here without opening a
            // window or watching a command file; links that reach the app through UrlsOpened are
            // still handled.
            if (args.HasToHandlePlasticLink() && PlatformIdentifier.IsMac() && !IsUnitTesting)
                return;

            // When the arguments carried a link and it was handled, no main window is launched.
            if (HandlePlasticLink(args, mWindowHandler, mGuiHelpEvents, mOpenedCodeReviewWindows))
                return;

            LaunchWindow(startupTimer, args, restApi);

            // Subscribes to every LostFocus routed event raised in the app; the subscription is
            // disposed on exit.
            mLostFocusSubscription = InputElement.LostFocusEvent.Raised.Subscribe(KeyboardDevice_PropertyChanged);

            // Set up only after a window has been launched, so a handled link skips the watcher.
            if (args.HasCommandFile)
                CreateCommandFileWatcher(args.CommandFile);

            // Semantic languages are enabled last, after the window is already up.
            startupTimer.Add("Initialize semanticmerge supported languages", () =>
                SemanticChecker.EnableLanguages(GetSemanticSupportedLanguages.ForPlatform()));
        }

        void LaunchWindow(
            TraceTimer.Span startupTimer,
            PlasticArguments args,
            Codice.Client.Common.WebApi.IPlasticWebRestApi restApi)
        {
            // The menu needs the WindowHandler, so it is initialized before the first window
            // opens.
            AppMenu.Initialize(mWindowHandler, PlasticFlavor.X);

            using (var launchStartupTimer = startupTimer.Create("Launch window"))
            {
                PlasticAvalonia.LaunchWindow.From(args, restApi, mWindowHandler, launchStartupTimer, PlasticFlavor.X);
            }
        }

        /// <summary>
        /// Parses the URLs the same way as command-line arguments. Because this runs from an event,
        /// any failure is logged with the URL list and shown to the user instead of being rethrown.
        /// </summary>
        void HandleUrlsOpened(object sender, UrlOpenedEventArgs args)
        {
            PlasticArguments arguments = new PlasticArguments(args.Urls);

            try
            {
                HandlePlasticLink(
                    arguments,
                    mWindowHandler,
                    mGuiHelpEvents,
                    mOpenedCodeReviewWindows);
            }
            catch (Exception ex)
            {
                mLog.Error(
                    "Error handling plastic links: [" +
                    string.Join(",", args.Urls) + "]", ex);
                GuiMessage.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Tests the link kinds in a fixed order and handles only the first that matches. Returns
        /// true when a link was handled and false when the arguments carry none.
        /// </summary>
        bool HandlePlasticLink(
            PlasticArguments args,
            WindowHandler windowHandler,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows)
        {
            if (args.HasToLaunchGluon())
            {
                // Uses the repository link when there is one, otherwise the file link.
                LaunchGluonX.WithArgs(args.RepositoryPlasticLink ?? args.FilePlasticLink);

                // A process that has run more than 10 seconds received the link later in its life,
                // so it keeps running. A process only 3 seconds old was started just to pass the
                // link on, so it exits with code 0.
                if ((DateTime.Now - System.Diagnostics.Process.GetCurrentProcess().StartTime).TotalSeconds > 10)
                    return true;

                Environment.Exit(0);
            }

            if (args.HasToOpenRepository())
            {
                // The locally known workspaces are passed so that the link can be matched against
                // them.
                OpenOrCreateWorkspace.FromPlasticLink(
                    args.RepositoryPlasticLink, windowHandler,
                    PlasticGui.Plastic.API.GetAllWorkspaces());

                return true;
            }

            if (args.HasToProcessFilePlasticLink())
            {
                PlasticProcessFilePlasticLink.ProcessLink(args.FilePlasticLink, windowHandler);
                return true;
            }

            if (args.HasToLaunchDiff())
            {
                LaunchDiffWindow.FromArgs(args, new DiffWindowLauncher(windowHandler));
                return true;
            }

            if (args.HasToLaunchCodeReview())
            {
                LaunchMergeRequestWindow.FromPlasticLink(
                    args.CodeReviewPlasticLink,
                    MergeRequestWindowLauncher.CreateForPlasticLink(
                        windowHandler, guiHelpEvents, openedCodeReviewWindows));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every field is null-checked because startup may have stopped early: in the designer,
        /// after a handled link or after an exception. The Exit subscription is removed first, so a
        /// second Exit event does not repeat this cleanup.
        /// </summary>
        private void ApplicationLifetime_Exit(object sender, ControlledApplicationLifetimeExitEventArgs e)
        {
            var applicationLifetime = GetDesktopApplicationLifetime(this);
            applicationLifetime.Exit -= ApplicationLifetime_Exit;

            mSaveGuiHelpEvents?.Stop();

            mPingEventLoop?.Stop();

            mEventSenderScheduler?.EndAndSendEvents();

            mLostFocusSubscription?.Dispose();

            // Events are turned off and the handler detached before disposal, so no change event
            // runs during teardown.
            if (mCommandFileWatcher != null)
            {
                mCommandFileWatcher.EnableRaisingEvents = false;
                mCommandFileWatcher.Changed -= CommandFileWatcher_Changed;
                mCommandFileWatcher.Dispose();
            }

            mWindowHandler?.Dispose();

            AppMenu.Dispose();

            // Unsubscribe
            UrlsOpened -= HandleUrlsOpened;
        }

        /// <summary>
        /// Only the last line of the file is read, as a command line in argument form. An empty
        /// file makes Last throw, and that error is logged and ignored like any other read failure.
        /// </summary>
        void CommandFileWatcher_Changed(object source, FileSystemEventArgs e)
        {
            string lastCommand;
            try
            {
                lastCommand = File.ReadLines(e.FullPath).Last();
            }
            catch (Exception ex)
            {
                mLog.WarnFormat("CommandFile: unable to read '{0}': {1}", e.FullPath, ex.Message);
                return;
            }

            PlasticArguments plasticArgs = new PlasticArguments(ArgumentsParser.ParseArguments(lastCommand));

            // The command must name both a workspace and a view; otherwise it is ignored with a
            // warning.
            if (!plasticArgs.HasWorkspace || !plasticArgs.ShowView)
            {
                mLog.WarnFormat("CommandFile: the command '{0}' is not valid", lastCommand);
                return;
            }

            // FileSystemWatcher raises Changed on a thread-pool thread, so opening the workspace
            // is handed to the GUI thread.
            GUIActionRunner.RunGuiAction(
                () => ((PlasticAvalonia.LaunchWindow.IWindowHandler)mWindowHandler).OpenWorkspace(
                    plasticArgs.WorkspacePath,
                    plasticArgs.ViewToShow,
                    false,
                    TraceTimer.Span.Empty));
        }

        /// <summary>
        /// Runs for every lost-focus event. It looks up the active workspace window and its focused
        /// element, returning early when either is missing.
        /// </summary>
        void KeyboardDevice_PropertyChanged((object Sender, RoutedEventArgs Event) args)
        {
            PlasticWindow activeWindow = WindowHandler.GetActiveWorkspaceWindow();

            if (activeWindow == null)
                return;

            if (activeWindow.FocusManager?.GetFocusedElement() == null)
                return;
        }

        /// <summary>
        /// Watches only the file named by commandFile, inside its directory. Only Changed events
        /// are handled, so creating or renaming the file does not trigger anything.
        /// </summary>
        void CreateCommandFileWatcher(string commandFile)
        {
            mCommandFileWatcher = new FileSystemWatcher();
            mCommandFileWatcher.Path = Path.GetDirectoryName(commandFile) ?? string.Empty;
            mCommandFileWatcher.Filter = Path.GetFileName(commandFile);
            mCommandFileWatcher.Changed += CommandFileWatcher_Changed;
            mCommandFileWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// A direct cast: a null lifetime gives null, while a lifetime of another type throws
        /// InvalidCastException.
        /// </summary>
        static IClassicDesktopStyleApplicationLifetime GetDesktopApplicationLifetime(Application application)
        {
            return (IClassicDesktopStyleApplicationLifetime)application.ApplicationLifetime;
        }

        static void ExitStartupTest(int exitCode, IClassicDesktopStyleApplicationLifetime applicationLifetime, ILog log)
        {
            // The code is logged with a readable message before the process is killed with that
            // same code.
            string exitMessage = GetStartupTestExitMessage(exitCode);
            log.Debug($"Startup test terminating with exit code {exitCode} : {exitMessage}");

            // Avoids calling IClassicDesktopStyleApplicationLifetime.Shutdown() during 
            // the Application Exit event phase causing a NotifyExit() validation failure.
            applicationLifetime.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // It would be preferable to do a clean desktop shutdown rather than killing 
            // the process.  However, Desktop.Shutdown() is only valid in the windows-created 
            // and cannot be invoked during Application.Exit or forever-loops (such as slow code).
            Environment.Exit(exitCode);
        }

        /// <summary>
        /// Process exit codes for startup test mode.
        /// </summary>
        const int STARTUP_TEST_SUCCESS = 0;
        const int STARTUP_TEST_NO_ACTIVE_WINDOWS = 1;
        const int STARTUP_TEST_UNHANDLED_EXCEPTION = 2;
        /// <summary>
        /// Delay in seconds between the end of startup and the active-window check.
        /// </summary>
        const int STARTUP_TEST_ACTIVATION_SECONDS = 5;

        /// <summary>
        /// Unknown codes get a generic message.
        /// </summary>
        static string GetStartupTestExitMessage(int exitCode)
        {
            if (exitCode == STARTUP_TEST_SUCCESS) return "Success";
            if (exitCode == STARTUP_TEST_UNHANDLED_EXCEPTION) return "Unhandled exception";
            if (exitCode == STARTUP_TEST_NO_ACTIVE_WINDOWS) return "No active windows";
            return "Unexpected exit code";
        }

        static readonly ILog mLog = LogManager.GetLogger("PlasticApp");

        /// <summary>
        /// Application name used in the startup error log.
        /// </summary>
        internal const string APPLICATION_NAME = "plasticx";

        /// <summary>
        /// Non-null only when a command file was given on the command line.
        /// </summary>
        FileSystemWatcher mCommandFileWatcher;
        IDisposable mLostFocusSubscription;
        WindowHandler mWindowHandler;
        SaveGuiHelpEvents mSaveGuiHelpEvents;
        EventSenderScheduler mEventSenderScheduler;
        PingEventLoop mPingEventLoop;
        GuiHelpEvents mGuiHelpEvents;
        OpenedCodeReviewWindows mOpenedCodeReviewWindows;

        /// <summary>
        /// Set by tests to skip the thread waiter, the theme setup and the macOS link early return.
        /// </summary>
        internal static bool IsUnitTesting { get; set; }
    }
}
