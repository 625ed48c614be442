// Stands in for the GUI library's check that an item can be annotated: a controlled revision of
// a text file.
using Codice.Client.BaseCommands.Config;
using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow
{
    public static class AnnotateItemCheck
    {
        public static bool CanBeAnnotated(
            IGlobalConfig globalConfig,
            WorkspaceInfo wkInfo,
            string serverPath,
            string name,
            string extension,
            RevisionInfo revision)
        {
            return revision != null && revision.Type == EnumRevisionType.enTextFile;
        }

        public static void ShowCantAnnotateAlert()
        {
            GuiMessage.ShowInformation(
                PlasticLocalization.GetString(PlasticLocalization.Name.CantAnnotateItem));
        }
    }
}
