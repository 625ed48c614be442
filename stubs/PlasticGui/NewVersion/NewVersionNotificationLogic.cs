// Stands in for the GUI library's new-version notices: what shows them (offline, none arrive).
using System;

namespace PlasticGui.NewVersion
{
    public class NewVersionNotificationLogic
    {
        public interface IApplicationCloser
        {
            bool Close();
        }

        public interface IPushNotification
        {
            void ShowForUpdate();
            void ShowForInstall(Action installNewVersionAction);
            void Hide();
            void NotifyDownloadNewVersionStarted();
        }
    }
}
