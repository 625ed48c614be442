// Stand-in for the GUI library's check behind the "client outdated" bar: the bar shows when this
// client can't read the workspace's metadata (written by another client version), else it hides.
using System;
using System.Text.Json;

using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow
{
    public class WorkspaceModeNotificationUpdater : IWorkspaceModeNotificationUpdater
    {
        public interface IWorkspaceModeNotificationPanel
        {
            void ShowNotification();
            void HideNotification();
        }

        public WorkspaceModeNotificationUpdater(
            WorkspaceInfo wkInfo,
            IWorkspaceModeNotificationPanel panel)
        {
            mWkInfo = wkInfo;
            mPanel = panel;
        }

        public void Update()
        {
            if (IsReadableByThisClient(mWkInfo))
            {
                mPanel.HideNotification();
                return;
            }

            mPanel.ShowNotification();
        }

        static bool IsReadableByThisClient(WorkspaceInfo wkInfo)
        {
            if (!WorkspaceMetadata.Exists(wkInfo.ClientPath))
                return true;

            try
            {
                return WorkspaceMetadata.Load(wkInfo.ClientPath) != null;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IWorkspaceModeNotificationPanel mPanel;
    }
}
