// Stand-in for the GUI library's rules on when a view shows its help panel.
using System;
using System.Collections.Generic;

using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Mount;

using AppUiFramework.Help;
using PlasticGui.Help.Actions;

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
        /// <summary>
        /// A merge still pending wins; otherwise the help (ignore rules, undo) shows when the
        /// user asks for it, or warns when the filter hides every change.
        /// </summary>
        public static void ForPendingChanges(
            GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp,
            WorkspaceInfo wkInfo,
            WorkspaceStatusResult statusResult,
            IDictionary<MountPoint, IList<PendingMergeLink>> pendingMergeLinks,
            bool hasAllMergeChangesRequiredError,
            WorkspaceStatusOptions options,
            PendingMergeLink mergeInProgressLink,
            string filterText,
            int changesCount,
            HelpPanel helpPanel,
            bool showAlways)
        {
            if (helpPanel == null)
                return;

            if (mergeInProgressLink != null)
            {
                helpPanel.Show(
                    ViewType.PendingChangesView,
                    PlasticLocalization.GetString(PlasticLocalization.Name.HelpPendingChangesMergeInProgress),
                    new[] { Link(PlasticLocalization.Name.HelpLinkLaunchMerge, HelpAction.LaunchMerge) });
                return;
            }

            if (changesCount == 0 && !string.IsNullOrEmpty(filterText))
            {
                helpPanel.Show(
                    ViewType.PendingChangesView,
                    PlasticLocalization.GetString(PlasticLocalization.Name.FilterEmptyStateWarning),
                    null);
                return;
            }

            if (!showAlways)
            {
                helpPanel.Hide();
                return;
            }

            helpPanel.Show(
                ViewType.PendingChangesView,
                PlasticLocalization.GetString(PlasticLocalization.Name.HelpPendingChanges),
                new[]
                {
                    Link(PlasticLocalization.Name.HelpLinkUnityIgnoreRules, HelpAction.AddUnityIgnoreRules),
                    Link(PlasticLocalization.Name.HelpLinkVisualStudioIgnoreRules, HelpAction.AddVisualStudioIgnoreRules),
                    Link(PlasticLocalization.Name.HelpLinkUndoChanges, HelpAction.UndoChanges)
                });
        }

        /// <summary>
        /// Shown when the user asks for it; a plain refresh hides it and reports the refresh.
        /// </summary>
        public static void ForWorkspaceExplorer(
            GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp,
            WorkspaceInfo wkInfo,
            HelpPanel helpPanel,
            bool showAlways,
            Action afterRefreshAction)
        {
            if (helpPanel == null)
                return;

            if (!showAlways)
            {
                helpPanel.Hide();

                if (afterRefreshAction != null)
                    afterRefreshAction();
                return;
            }

            helpPanel.Show(
                ViewType.ItemsView,
                PlasticLocalization.GetString(PlasticLocalization.Name.HelpWorkspaceExplorer),
                new[]
                {
                    Link(PlasticLocalization.Name.HelpLinkUpdate, HelpAction.Update),
                    Link(PlasticLocalization.Name.HelpLinkUnityIgnoreRules, HelpAction.AddGitIgnore),
                    Link(PlasticLocalization.Name.HelpLinkVisualStudioIgnoreRules, HelpAction.AddDotIgnore)
                });
        }

        /// <summary>
        /// The merge view shows its help text when the user asks for it, with links to the
        /// actions the view registers.
        /// </summary>
        public static void ForMergeView(HelpPanel helpPanel)
        {
            helpPanel.Show(
                ViewType.MergeView,
                null,
                new[]
                {
                    Link(PlasticLocalization.Name.HelpLinkProcessAllMerges, HelpAction.ProcessAllMerges),
                    Link(PlasticLocalization.Name.ExplainMerge, HelpAction.ExplainMerge),
                    Link(PlasticLocalization.Name.CloseViewTooltip, HelpAction.CloseMergeView)
                });
        }

        static KeyValuePair<string, HelpAction> Link(PlasticLocalization.Name text, HelpAction action)
        {
            return new KeyValuePair<string, HelpAction>(PlasticLocalization.GetString(text), action);
        }

        /// <summary>
        /// The branch explorer shows its help when the diagram has nothing since the date
        /// filter's start, or when drawing every changeset was slow: then it offers to draw only
        /// the relevant ones.
        /// </summary>
        public static void ForBranchExplorer(
            GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp,
            BrExTree tree,
            DateTime dateFilterStart,
            int calculationTimeMs,
            bool bDisplayOnlyRelevantChangesets,
            HelpPanel helpPanel,
            bool showAlways)
        {
            if (helpPanel == null)
                return;

            bool bIsEmpty = tree == null || tree.GetChangesetsSortedByDate().Count == 0;
            bool bIsSlow = !bDisplayOnlyRelevantChangesets &&
                calculationTimeMs > SLOW_BRANCH_EXPLORER_MS;

            if (!showAlways && !bIsEmpty && !bIsSlow)
            {
                helpPanel.Hide();
                return;
            }

            List<KeyValuePair<string, HelpAction>> links = new List<KeyValuePair<string, HelpAction>>();

            if (!bDisplayOnlyRelevantChangesets)
                links.Add(new KeyValuePair<string, HelpAction>(
                    PlasticLocalization.GetString(PlasticLocalization.Name.OnlyRelevantChangesetsFilter),
                    HelpAction.ONLY_RELEVANT_BRANCHES));

            links.Add(new KeyValuePair<string, HelpAction>(
                PlasticLocalization.GetString(PlasticLocalization.Name.Settings),
                HelpAction.SETTINGS));

            helpPanel.Show(ViewType.BranchExplorerView, null, links);
        }

        /// <summary>
        /// The sync view shows its help only when the user asks for it.
        /// </summary>
        public static void ForSyncRepositories(
            GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, HelpPanel helpPanel, bool showAlways)
        {
            if (helpPanel == null || !showAlways)
                return;

            helpPanel.Show(ViewType.SyncReplicationView, null, null);
        }

        const int SLOW_BRANCH_EXPLORER_MS = 5000;
    }
}
