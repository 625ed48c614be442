using System;
using System.IO;

using Xunit;

namespace PlasticAvalonia.Tests.Core
{
    [CollectionDefinition("Home", DisableParallelization = true)]
    public class HomeCollection
    {
        // The run's own HOME: what a test's background work writes after its TempHome has gone
        // lands here, never in the user's home.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void PointHomeAtTheRunsFolder()
        {
            string home = System.IO.Path.Combine(
                System.IO.Path.GetTempPath(), "tests-home-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
        }
    }

    /// <summary>
    /// Points HOME (and so the user config folder and the stand-in server) at a fresh folder,
    /// with the client configured on a server named "local".
    /// </summary>
    internal class TempHome : IDisposable
    {
        internal const string SERVER = "local";

        internal string Path { get { return mHome; } }

        internal TempHome()
        {
            mOldHome = Environment.GetEnvironmentVariable("HOME");
            mHome = System.IO.Path.Combine(
                System.IO.Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(mHome);
            Environment.SetEnvironmentVariable("HOME", mHome);

            StandInServer.ClientConfiguration.Configure(SERVER, "alice");
        }

        public void Dispose()
        {
            // What the test's views still have queued (background results) runs against its HOME.
            if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
                Ui.DialogDriver.RunPendingWork();

            Environment.SetEnvironmentVariable("HOME", mOldHome);
            Directory.Delete(mHome, true);
        }

        readonly string mOldHome;
        readonly string mHome;
    }
}
