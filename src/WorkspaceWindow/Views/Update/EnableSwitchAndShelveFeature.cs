using AppUiFramework.Controls.DialogHostAvalonia;

using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui.SwitchAndShelve;
using PlasticGui.WorkspaceWindow.Open;

namespace PlasticAvalonia.WorkspaceWindow.Views.Update
{
    /// <summary>
    /// Whether a switch with pending changes shelves them: on once the user chose to shelve the
    /// pending changes when switching (kept in the client configuration).
    /// </summary>
    internal class EnableSwitchAndShelveFeature : IEnableSwitchAndShelveFeature
    {
        internal EnableSwitchAndShelveFeature(WorkspaceInfo wkInfo, DialogHost dialogHost)
        {
            mWkInfo = wkInfo;
            mDialogHost = dialogHost;
        }

        bool IEnableSwitchAndShelveFeature.IsEnabled()
        {
            return ClientConfig.Get().GetClientConfigData().GetPendingChangesOnSwitchAction()
                == UserAction.Stash;
        }

        readonly WorkspaceInfo mWkInfo;
        readonly DialogHost mDialogHost;
    }
}
