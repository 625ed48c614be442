// Stands in for the GUI library's check of a changelist's name: not empty and, when it changes,
// not the name of another changelist of the workspace nor of the built-in default one.
using Codice.CM.Common;

using StandInServer;

namespace PlasticGui.WorkspaceWindow.PendingChanges.Changelists
{
    public static class ChangelistCreationValidation
    {
        public static void Validation(
            WorkspaceInfo wkInfo,
            string changelistName,
            bool bChangelistNameHasChanged,
            IPlasticDialogCloser closer,
            IProgressControls progressControls)
        {
            if (string.IsNullOrWhiteSpace(changelistName))
            {
                progressControls.ShowError(
                    PlasticLocalization.GetString(PlasticLocalization.Name.EmptyNameError));
                return;
            }

            if (bChangelistNameHasChanged &&
                (changelistName == PlasticLocalization.GetString(PlasticLocalization.Name.DefaultChangelist) ||
                Workspaces.GetMetadata(wkInfo).Changelists.Exists(c => c.Name == changelistName)))
            {
                progressControls.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.ChangelistAlreadyExistsError, changelistName));
                return;
            }

            closer.CloseDialog();
        }
    }
}
