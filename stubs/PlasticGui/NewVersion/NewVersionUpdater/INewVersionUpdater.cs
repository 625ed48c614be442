// Stand-in for the GUI library's new-version checker, as its users see it.
using System;

namespace PlasticGui.NewVersion.NewVersionUpdater
{
    public interface INewVersionUpdater
    {
        // Raised on the UI thread each time a check finds a version newer than the running one.
        event Action NewVersionFound;

        // Null while no newer version is known.
        string NewVersion { get; }
        string InstallerPath { get; }

        void Start();
        void CheckNow();
    }
}
