/*
 * Starts the desktop GUI process and picks which of four Avalonia application classes to run from
 * the parsed command-line flags. The same flags also name the tool-specific logging config, which
 * is set up before any Avalonia code runs. Main hooks process-wide handlers for unhandled
 * exceptions and assembly loads, then builds and runs the app with the classic desktop lifetime.
 * Any exception that escapes the run goes to ExceptionsHandler. The finally block shuts the
 * lifetime down, if one was created, and unhooks both handlers.
 */
using System;
using System.IO;
using System.Reflection;

using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;

using CodiceApp.EventTracking.Plastic;

using PlasticGui;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.LogWrapper;
using Codice.Utils;

using AppUiFramework.Theme;
using PlasticAvalonia.Configuration;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia
{
    public class Program
    {
        // Initialization code. Don't use any Avalonia, third-party APIs or any
        // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
        // yet and stuff might break.
        [STAThread]
        public static void Main(string[] args)
        {
            // SemanticMergeApp looks this span up again with TraceTimer.GetTimer("Startup") to add
            // the framework timings, so the name must match.
            TraceTimer.Span startupTimer = TraceTimer.Create("Startup");

            startupTimer.Add("Init GuiMessage", () => GuiMessage.Initialize(new PlasticGuiMessage(null)));

            PlasticArguments plasticArguments = new PlasticArguments(args);

            // The name is resolved before logging is configured because it picks the log config
            // file: with LaunchXMerge set, logging reads "xmerge.log.conf".
            string applicationName = GetApplicationName(plasticArguments);

            startupTimer.Add(
                "Init Logging",
                () => ConfigureLogging(applicationName));

            PlasticGuiConfig.SetConfigFile("plasticgui.conf");

            // Attached before the app is built, so exceptions raised on any thread during startup
            // and while running reach ExceptionsHandler; the finally block detaches it.
            AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;

            AppDomain.CurrentDomain.AssemblyLoad += CurrentDomain_AssemblyLoad;

            // Declared outside the try so finally can reach it. It stays null if BuildApp throws,
            // and the null-conditional chain in finally then skips the shutdown.
            AppBuilder builder = null;
            try
            {
                builder = BuildApp(plasticArguments);
                builder.StartWithClassicDesktopLifetime(args);
            }
            catch (Exception ex)
            {
                // Passes true in the slot where HandleUnhandledException passes IsTerminating,
                // because the app's run has already ended at this point.
                ExceptionsHandler.TrackAndHandleUnhandledException(
                    ex,
                    true,
                    PlasticGui.EventTracking.GetEventCloudOrganization.FromCurrentWorkspace);
            }
            finally
            {
                ((IClassicDesktopStyleApplicationLifetime)builder?.Instance?.ApplicationLifetime)?.Shutdown(0);

                AppDomain.CurrentDomain.UnhandledException -= HandleUnhandledException;
                AppDomain.CurrentDomain.AssemblyLoad -= CurrentDomain_AssemblyLoad;
            }
        }

        // Avalonia configuration, don't remove; also used by visual designer.
        public static AppBuilder BuildAvaloniaApp()
        {
            // With null arguments every flag check in ConfigureBuilder is false, so this path
            // always configures PlasticApp.
            return BuildApp(null);
        }

        static AppBuilder BuildApp(PlasticArguments args)
        {
            AppBuilder builder = ConfigureBuilder(args)
                .UsePlatformDetect()
                .LogToTrace();
            return builder;
        }

        static AppBuilder ConfigureBuilder(PlasticArguments args)
        {
            // The checks run in order, so if several flags are set XMerge wins, then
            // SemanticMerge, then BinMerge. The null-conditional comparisons let BuildAvaloniaApp
            // pass null.
            if (args?.LaunchXMerge == true)
                return AppBuilder.Configure<XMergeApp>();

            if (args?.LaunchSemanticMerge == true)
                return AppBuilder.Configure<SemanticMergeApp>();

            if (args?.LaunchBinMerge == true)
                return AppBuilder.Configure<BinaryMergeApp>();

            return AppBuilder.Configure<PlasticApp>();
        }

        /// <summary>
        /// Unlike ConfigureBuilder, this reads args directly, so it needs a non-null argument. A
        /// bin-merge launch falls through to "plasticx" here.
        /// </summary>
        static string GetApplicationName(PlasticArguments args)
        {
            if (args.LaunchXMerge)
                return "xmerge";

            if (args.LaunchSemanticMerge)
                return SemanticMergeApp.APPLICATION_NAME;

            return "plasticx";
        }

        static void HandleUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            ExceptionsHandler.TrackAndHandleUnhandledException(
                (Exception)args.ExceptionObject,
                args.IsTerminating,
                PlasticGui.EventTracking.GetEventCloudOrganization.FromCurrentWorkspace);
        }

        static void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            // Returns at once unless debug logging is on, so no file is inspected for each loaded
            // assembly in normal runs.
            if (mLog == null || !mLog.IsDebugEnabled())
                return;

            // Dynamic assemblies have no file on disk, and reading their Location is not
            // supported.
            if (args.LoadedAssembly.IsDynamic)
                return;

            // Assemblies loaded from bytes report an empty Location, which leaves no file to
            // measure.
            if (string.IsNullOrEmpty(args.LoadedAssembly.Location))
                return;

            try
            {
                string assemblyInfo = string.Format(
                    "Loaded assembly {0}", args.LoadedAssembly.Location);

                FileInfo fileInfo = new FileInfo(args.LoadedAssembly.Location);

                if (fileInfo.Exists)
                {
                    // The size is appended right after the path with no space, for example "Loaded
                    // assembly /x/a.dll(12 KB)".
                    assemblyInfo += string.Format("({0})",
                       SizeConverter.ConvertToSizeString(fileInfo.Length));
                }

                mLog.Debug(assemblyInfo);
            }
            catch (Exception ex)
            {
                // Failures are logged at debug level and not rethrown, so a problem in this
                // handler cannot escape into the assembly load.
                mLog.DebugFormat(
                   "Error logging the loaded assembly '{0}' {1}",
                   args.LoadedAssembly.Location, ex.Message);

                mLog.DebugFormat(
                    "Stack trace: {0}", ex.StackTrace);
            }
        }

        static void ConfigureLogging(string applicationName)
        {
            try
            {
                string configFile = GetLogConfigFile(
                    string.Format("{0}.log.conf", applicationName),
                    applicationName);

                // Any failure in the lookup, writing or configuring is swallowed by the empty
                // catch, so startup continues without logging.
                Configurator.Configure(configFile);

                mLog.InfoFormat(string.Format(
                    "{0} version: {1}",
                    AppDomain.CurrentDomain.FriendlyName,
                    Assembly.GetExecutingAssembly().GetName().Version));
            }
            catch
            {
            }
        }

        static string GetLogConfigFile(string configfile, string applicationName)
        {
            // Looks in the application folder first. For "xmerge" that is <app
            // path>/xmerge.log.conf; only if that file is absent does it fall back to the per-user
            // config folder.
            string configFilePath = Path.Combine(
                ApplicationLocation.GetAppPath(), configfile);

            if (File.Exists(configFilePath))
                return configFilePath;

            configFilePath = UserConfigFolder.GetConfigFile(configfile);

            // When the user copy is also missing, a default is generated there, so the returned
            // path names an existing file unless the write fails.
            if (!File.Exists(configFilePath))
            {
                WriteLogConfiguration.To(
                    configFilePath,
                    applicationName,
                    GetAssemblyName());
            }

            return configFilePath;
        }

        static string GetAssemblyName()
        {
            // This name goes to the generated log configuration: "plasticx" on macOS and "plastic"
            // elsewhere.
            if (PlatformIdentifier.IsMac())
                return "plasticx";

            return "plastic";
        }

        static readonly ILog mLog = LogManager.GetLogger("Program");
    }
}
