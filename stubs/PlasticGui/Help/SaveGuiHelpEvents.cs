// Stand-in for the GUI library's saver of the help events: writes them to the user config folder
// every minute and once more when stopped.
using Codice.Client.Common.Threading;
using Codice.Utils;

namespace PlasticGui.Help
{
    public class SaveGuiHelpEvents
    {
        public static string GetPlasticFilePath()
        {
            return UserConfigFolder.GetConfigFile("guihelpevents.conf");
        }

        public static SaveGuiHelpEvents Init(string path, GuiHelpEvents guiHelpEvents)
        {
            SaveGuiHelpEvents result = new SaveGuiHelpEvents(path, guiHelpEvents);
            result.mTimer = ThreadWaiter.GetTimer(SAVE_INTERVAL_MS, result.Save);
            result.mTimer.Start();
            return result;
        }

        public void Stop()
        {
            mTimer.Stop();
            Save();
        }

        SaveGuiHelpEvents(string path, GuiHelpEvents guiHelpEvents)
        {
            mPath = path;
            mGuiHelpEvents = guiHelpEvents;
        }

        void Save()
        {
            mGuiHelpEvents.SaveToFile(mPath);
        }

        IPlasticTimer mTimer;

        readonly string mPath;
        readonly GuiHelpEvents mGuiHelpEvents;

        const int SAVE_INTERVAL_MS = 60 * 1000;
    }
}
