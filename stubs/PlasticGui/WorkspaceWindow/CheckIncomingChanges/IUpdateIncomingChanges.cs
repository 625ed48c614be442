// Stand-in for the GUI library's incoming changes notice contract: the banner told to show (with
// its severity and the action its button runs) or hide for a workspace.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.CheckIncomingChanges
{
    public enum Severity
    {
        Info,
        Alert
    }

    public enum Action
    {
        Update,
        ShowIncomingChanges
    }

    public interface IUpdateIncomingChanges
    {
        void Show(
            WorkspaceInfo wkInfo,
            string infoText,
            string actionText,
            string tooltipText,
            Severity severity,
            Action action);

        void Hide(WorkspaceInfo wkInfo);
    }
}
