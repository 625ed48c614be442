// Stand-in for the GUI library's notifiers that refresh the pending, incoming and shelved
// changes shown by the workspace window after an operation changed them.
using System;

namespace PlasticGui.WorkspaceWindow
{
    public interface IPendingChangesUpdater
    {
        void Update(DateTime lastUpdateTime);
    }

    public interface IIncomingChangesUpdater
    {
        void Update(DateTime lastUpdateTime);
    }

    public interface IShelvedChangesUpdater
    {
        void Update(DateTime lastUpdateTime);
    }
}
