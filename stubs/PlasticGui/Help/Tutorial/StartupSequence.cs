// Stand-in for the GUI library's start-up guide: the sidebar buttons it points new users at, each
// until the help events record that its view was opened once.
using System.Collections.Generic;

namespace PlasticGui.Help.Tutorial
{
    public class StartupSequence
    {
        public static StartupSequence Instance { get; } = new StartupSequence();

        public List<ViewType> GetViewButtonsToHighlight()
        {
            GuiHelpEvents guiHelpEvents = GuiHelpEvents.InitFromFile(SaveGuiHelpEvents.GetPlasticFilePath());

            List<ViewType> result = new List<ViewType>();
            foreach (KeyValuePair<ViewType, string> guidedView in GUIDED_VIEWS)
            {
                if (!guiHelpEvents.HasEvent(guidedView.Value))
                    result.Add(guidedView.Key);
            }

            return result;
        }

        static readonly Dictionary<ViewType, string> GUIDED_VIEWS = new Dictionary<ViewType, string>
        {
            { ViewType.SyncView, "sync-view-open" }
        };
    }
}
