// Stand-in for the GUI library's rules on when a view shows its help panel.
using Codice.CM.Common;

using AppUiFramework.Help;

namespace PlasticGui.Help
{
    public static class ShowHelp
    {
        /// <summary>
        /// An empty result shows the view's help (why it may be empty); a full one hides it,
        /// unless the user asked for the help.
        /// </summary>
        public static void ForQueryView(
            WorkspaceInfo wkInfo,
            GuiHelp guiHelp,
            ViewType viewType,
            int objectsCount,
            string filterText,
            string query,
            HelpPanel helpPanel,
            bool showAlways = false)
        {
            if (helpPanel == null)
                return;

            if (!showAlways && objectsCount > 0)
            {
                helpPanel.Hide();
                return;
            }

            helpPanel.Show(
                viewType,
                objectsCount == 0 && !string.IsNullOrEmpty(filterText) ?
                    PlasticLocalization.GetString(PlasticLocalization.Name.FilterEmptyStateWarning) :
                    null,
                null);
        }

        /// <summary>
        /// The locks view shows its help only when the user asks for it.
        /// </summary>
        public static void ForLocks(
            GuiHelp guiHelp, HelpPanel helpPanel, bool bIsCloud, bool showAlways)
        {
            if (helpPanel == null || !showAlways)
                return;

            helpPanel.Show(ViewType.LocksView, null, null);
        }
    }
}
